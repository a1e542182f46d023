/*
 * Keeps its own copy of the naming environment it is given, so that Name can build a reference
 * string: the environment's URL base, a slash, then the formalized "$factories:" name.
 */
using System.Collections;
using System.ComponentModel;

namespace TIBCO.EMS 
{
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public class FederatedConnectionFactory : ConnectionFactory 
	{		
		Hashtable settings = null;
		string contextName = null;		
		internal FederatedConnectionFactory(string jndiName, string url, string id, Hashtable properties, 
			Hashtable env)		
			: base(url, id, properties) {
			// The name is prefixed with "$factories:" before NamingUtil.Formalize normalizes it,
			// so factory names sit in a separate space from the "$topics:" names.
			contextName = NamingUtil.Formalize("$factories:" + jndiName);
            settings = new Hashtable(env);		
		}

		public string Name {
			get {
				// $URL/contextName
				return NamingUtil.GetReferenceURLBase(settings) + "/" + contextName;
			} 
		}
	}
}
