using System.Collections;
using System.Security.Cryptography.X509Certificates;

namespace TIBCO.EMS
{
  /// <summary>
  /// Encapsulates the server certificate and CA cert locations in the Windows System cert store.
  /// </summary>
  public class EMSSSLSystemStoreInfo
  {
    /// <summary>
    /// The defaults select the "My" store of the current user until a setter changes them.
    /// </summary>
    internal string _storeName = "My"; //System default store name
    internal StoreLocation _storeLocation = StoreLocation.CurrentUser; //Default store location
    /// <summary>
    /// Null means no certificate name has been set yet.
    /// </summary>
    internal string _certificateName = null; // Default certificate name is null
  
    /// <summary>
    /// The env table is not read here. Only the reference to this instance is stored, so setter
    /// calls made afterwards are still seen through p.storeInfo.
    /// </summary>
    internal void  initializeFromEnvironment(Hashtable env, SSLParams p)
    {
      p.storeInfo = this;
    }
    
    /// <summary>
    /// Set the certificate store name
    /// </summary>
    /// <param name="storeName">Name of the certificate store</param>
    public void SetCertificateStoreName(string storeName)
    {
      // Null is rejected, but an empty string is accepted.
      if (null == storeName) throw new System.ArgumentException("store name cannot be null");
      _storeName = storeName;
    }

    /// <summary>
    /// Set the certificate store location
    /// </summary>
    /// <param name="storeLocation">certificate store location</param>
    public void SetCertificateStoreLocation(StoreLocation storeLocation)
    {
      _storeLocation = storeLocation;
    }

    /// <summary>
    /// Set the certificate CN(CommonName)
    /// </summary>
    /// <param name="certName">A string containing the certificate CN (Common Name). If CN is specified
    /// then the "CN=" qualifier will be added, see SetCertificateNameAsFullSubjectDN
    /// </param>
    [System.Obsolete("Use EMSSSLSystemStoreInfo.SetCertificateNameAsFullSubjectDN instead.")]
    public void SetCertificateName(string certName)
    {
      if (null == certName) throw new System.ArgumentException("certificate name cannot be null");
      // This shares the field with SetCertificateNameAsFullSubjectDN, so the last call wins. For
      // example, "client-user" is stored as "CN=client-user".
      _certificateName = "CN=" + certName;
    }

    /// <summary>
    /// Set the certificate full subject DN 
    /// </summary>
    /// <param name="certName">A string containing the full subject of the certificate.
    ///  For example: CN=client-user, OU=OrgUnit, O=EMSOrg, C=USA
    ///  Note that the full subject string must not contain any white space after each ',' character
    /// </param>
    public void SetCertificateNameAsFullSubjectDN(string certName)
    {
      if (null == certName) throw new System.ArgumentException("certificate name cannot be null");
      // The value is stored as given, with no "CN=" prefix added.
      _certificateName = certName;
    }

  }
}
