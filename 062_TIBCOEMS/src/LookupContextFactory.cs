using System;
using System.Collections;

namespace TIBCO.EMS
{

  public class LookupContextFactory 
  {    
    /// <summary>
    /// Define ldap context to be ILookupContext interface
    /// </summary>
    public const String LDAP_CONTEXT = "ldap";

    /// <summary>
    /// Defines name for the javax.jms.naming.Context to be ILookupContext interface
    /// </summary>
    public const String TIBJMS_NAMING_CONTEXT = "tibjmsnaming";

    /// <summary>
    /// Constructs LookupContextFactory instance
    /// </summary>
    public LookupContextFactory()
    {
    }


    /// <summary>
    /// Names are matched with case-sensitive Equals, so "LDAP" is rejected. A null props table
    /// selects the parameterless constructor of the chosen context.
    /// </summary>
    public ILookupContext CreateContext(String name, Hashtable props)
    {
      if (name == null)
        throw new System.ArgumentException("name cannot be null");

      if (name.Equals(TIBJMS_NAMING_CONTEXT))
      {
          if (null == props)
              return new LookupContext();
          return new LookupContext(props);
      }
      else if(name.Equals(LDAP_CONTEXT))
      {
          if (null == props)
              return new LdapLookupContext();
          return new LdapLookupContext(props);

      }

      throw new System.ArgumentException("Unknown context = " + name);
    }
  }
}
