using System;
using System.Reflection;
using System.Resources;

namespace TIBCO.EMS
{
  ///<summary>This class handles the EMS C# API beta check.
  /// It reads the beta_expire resource and gets the beta expire time.
  /// The beta_expire value is expected in the format:
  ///
  /// MM/dd/yyyy
  ///
  /// If the resource does not exist, we do not print warning message and no
  /// expiration on the client side
  /// In the case that the resource exists:
  /// If property beta_expire is missing, or the datestring is in illegal, 
  /// print the appropriate warning message and set the expire time to 1ms which
  /// is effectively expire immediately.
  /// If property beta_expire in legal, print message about when this
  /// code expires.
  ///</summary>
  
  internal class TibemsxBetaCheck
  {
    internal static string betaExpireProp = null;
    internal static string BETA_EXPIRE_RESOURCE = "beta_expire";
    internal static string BETA_EXPIRE_PROP = "beta_expire";
    /// <summary>
    /// 0 means no expiry and 1 means expire immediately. The field is static, so a 1 set by
    /// invalidate() stays for later calls.
    /// </summary>
    internal static long betaExpireTime = 0;

    /// <summary>
    /// Returns the beta_expire time in milli-seconds.  If property beta_expire is not set
    /// this time is set to zero.  
    /// </summary>
    /// <returns>beta expire time in milli-seconds, or zero if not set, or 1 if set
    /// incorrectly</returns>
    internal static long getBetaExpireTimeMillis()
    {
      try
      {
        // A missing beta_expire resource surfaces as MissingManifestResourceException when the
        // string is read, and is caught below. That leaves betaExpireTime unchanged, normally 0.
        ResourceManager resLocator = new ResourceManager(BETA_EXPIRE_RESOURCE, System.Reflection.Assembly.GetExecutingAssembly());
        if (resLocator != null)
        {
          // resource bundle beta_expire.resources found
          // so this client will expire
          betaExpireProp = resLocator.GetString(BETA_EXPIRE_PROP);

          if (null == betaExpireProp)
          {
            // if beta_expire property value is not set
            // set expire time to 1 millisecond
            invalidate();
          } else
          {
            // write expire date from the beta_expire resource.
            // it should be in the form of MM/dd/yyyy
            System.Console.WriteLine("This is BETA code and will expire on: " + betaExpireProp);
            try
            {
              // Parsing uses the current culture, so MM/dd/yyyy is read correctly only where that
              // culture expects month first.
              DateTime betaDate = DateTime.Parse(betaExpireProp);

              // return the milliseconds
              return (betaDate.Ticks - Utilities.SHIFT_TIME) / 10000;
            } catch (System.Exception e)
            {
              // if bad date, set expire time to 1 millisecond
              invalidate();
            }
          }
        }else
        {
          // if the resource manager is not available then set expire time to
          // 1 millisecond
          invalidate();
        }
      } catch (MissingManifestResourceException missingResourceEx)
      {
        // ResourceManager couldn't find the resource.  That's ok.  It means
        // we are in the distribution mode
      } catch (System.Exception genEx)
      {
        // any other exceptions are unexpected and indicate an execution path that
        // may result in an unexpected error.
        invalidate();
      }

      // This is 0 when the resource is absent, or 1 once invalidate() has run.
      return betaExpireTime;
    }

    internal static string getBetaExpireTimeString()
    {
      // This stays empty when no date was read, so the notice then omits " on <date>". A date that
      // failed to parse still appears in the notice.
      string betaDateString = "";
      if (null != betaExpireProp)
        betaDateString = " on " + betaExpireProp;

      return "NOTICE: This Beta software expired" + betaDateString + 
              ".\nPlease contact TIBCO Software Inc. to obtain a replacement.\n\n";
    }

    /// <summary>
    /// Each call prints the notice again.
    /// </summary>
    private static void invalidate()
    {
      // set expire time to 1 millisecond
      betaExpireTime = 1;
      System.Console.WriteLine(getBetaExpireTimeString());
    }
  }
}
