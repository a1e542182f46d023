/*
 * Keeps its own copy of the naming environment, so that Name can build a reference string: the
 * environment's URL base, a slash, then the formalized "$topics:" name.
 */
using System.Collections;
using System.ComponentModel;

namespace TIBCO.EMS 
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class FederatedTopic : Topic
	{		
        Hashtable settings = null;
		string contextName = null;		
		internal FederatedTopic(string name, string jndiName, Hashtable env) 
			: base(name, jndiName)
		{
            // When jndiName is null, the plain topic name is used instead, so the context name
            // always has some value after the prefix.
            contextName = NamingUtil.Formalize("$topics:" + (jndiName != null ? jndiName: name));
            settings = new Hashtable(env);
		}

		public string Name 
		{
			get 
			{
				// $URL/contextName
				return NamingUtil.GetReferenceURLBase(settings) + "/" + contextName;
			} 
		}

	}
}
