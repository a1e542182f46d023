/*
 * Wraps a queue with a naming context path built from its JNDI name, or from its plain name when
 * that is null, plus a private copy of the environment settings. Name joins the reference URL base
 * taken from those settings to that path with a slash.
 */
using System;
using System.Collections;
using EMSTrace = TIBCO.EMS.Trace;

namespace TIBCO.EMS
{

    /// <summary>
    /// @hide
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    public class FederatedQueue : Queue
    {

        private Hashtable settings = null;
        private String contextName = null;

        internal FederatedQueue(String name, String jndiName, Hashtable env)
            : base(name, jndiName)
        {
            contextName = NamingUtil.Formalize("$queues:" + (jndiName != null ? jndiName : name));
            settings = new Hashtable(env);
        }

        public string Name
        {
            get
            {
                return NamingUtil.GetReferenceURLBase(settings) + "/" + contextName;
            }
        }
    }

}
