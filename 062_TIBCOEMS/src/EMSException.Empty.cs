using System;
using System.Security.Cryptography.X509Certificates;

namespace TIBCO.EMS
{
    public partial class EMSException : Exception
    {
    }
}
