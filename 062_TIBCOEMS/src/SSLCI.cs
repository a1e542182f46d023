/*
 * Pairs certificate data with an encoding, deriving the encoding through EMSSSL when a string is
 * given with encoding 0.
 */
namespace TIBCO.EMS
{
  internal class SSLCI
  {
    internal object data = null;
    internal int encoding = 0;
    internal SSLCI(object data,int encoding)
    { 
      this.data= data;
      this.encoding = encoding; 
      if (encoding == 0 && data != null && data is string) 
      { 
        this.encoding = EMSSSL.encodingFromFilename((string) data);
        this.data = EMSSSL.removeEncoding((string) data);
      } 
    }
  }
}
