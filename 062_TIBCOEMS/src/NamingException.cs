/*
 * Defines NamingException, an EMSException that can carry a separate root-cause exception, and
 * several subclasses that only pass a reason string to it. The subclasses add no state or
 * behavior, so a catch block tells them apart by type alone.
 */
using System;

namespace TIBCO.EMS
{
    /// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.NamingException.xml" path='Class/Docs/*' />
    public class NamingException : EMSException {
        /// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.NamingException.NamingException__System.String.xml" path='Constructor/Docs[@for="NamingException.NamingException(System.String)"]/Descriptions/*' />
        public NamingException(String reason) : base(reason)
        {
            // The cause starts empty and is attached later through RootCause.
            _rootCause = null;
        }

        /// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.NamingException.RootCause.xml" path='Property[@name="RootCause"]/Description/*' />
        public System.Exception RootCause
        {
            get
            {
                return _rootCause;
            }
            set
            {
                // Assigning the exception itself is turned into null, so the cause chain never
                // points back at itself.
                if (value != this)
                {
                    _rootCause = value;
                }
                else
                {
                    _rootCause = null;
                }
            }
        }
        /// <summary>
        /// Null unless a cause other than this exception was assigned.
        /// </summary>
        private System.Exception _rootCause = null;
    }

    /// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.CommunicationException.xml" path='Class/Docs/*' />
    public class CommunicationException : NamingException {
        /// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.CommunicationException.CommunicationException__System.String.xml" path='Constructor/Docs[@for="CommunicationException.CommunicationException(System.String)"]/Descriptions/*' />
        public CommunicationException(String reason) : base(reason)
        {
        }
    }

    /// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.ConfigurationException.xml" path='Class/Docs/*' />
    public class ConfigurationException : NamingException {
        /// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.ConfigurationException.ConfigurationException__System.String.xml" path='Constructor/Docs[@for="ConfigurationException.ConfigurationException(System.String)"]/Descriptions/*' />
        public ConfigurationException(String reason) : base(reason)
        {
        }
    }

    /// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.CannotProceedException.xml" path='Class/Docs/*' />
    public class CannotProceedException : NamingException {
        /// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.CannotProceedException.CannotProceedException__System.String.xml" path='Constructor/Docs[@for="CannotProceedException.CannotProceedException(System.String)"]/Descriptions/*' />
        public CannotProceedException(String reason) : base(reason)
        {
        }
    }

    /// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.NameNotFoundException.xml" path='Class/Docs/*' />
    public class NameNotFoundException : NamingException {
        /// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.NameNotFoundException.NameNotFoundException__System.String.xml" path='Constructor/Docs[@for="NameNotFoundException.NameNotFoundException(System.String)"]/Descriptions/*' />
        public NameNotFoundException(String reason) : base(reason)
        {
        }
    }

    /// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.ServiceUnavailableException.xml" path='Class/Docs/*' />
    public class ServiceUnavailableException : NamingException {
        /// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.ServiceUnavailableException.ServiceUnavailableException__System.String.xml" path='Constructor/Docs[@for="ServiceUnavailableException.ServiceUnavailableException(System.String)"]/Descriptions/*' />
        public ServiceUnavailableException(String reason) : base(reason)
        {
        }
    }

    /// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.InvalidNameException.xml" path='Class/Docs/*' />
    public class InvalidNameException : NamingException {
        /// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.InvalidNameException.InvalidNameException__System.String.xml" path='Constructor/Docs[@for="InvalidNameException.InvalidNameException(System.String)"]/Descriptions/*' />
        public InvalidNameException(String reason) : base(reason)
        {
        }
    }

    /// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.AuthenticationException.xml" path='Class/Docs/*' />
    public class AuthenticationException : NamingException {
        /// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.AuthenticationException.AuthenticationException__System.String.xml" path='Constructor/Docs[@for="AuthenticationException.AuthenticationException(System.String)"]/Descriptions/*' />
        public AuthenticationException(String reason) : base(reason)
        {
        }
    }
}
