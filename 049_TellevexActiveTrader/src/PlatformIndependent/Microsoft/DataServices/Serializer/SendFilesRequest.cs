namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices.Serializer
{
    /// <summary>
    /// The log files to send (full paths, each ended by ';') and the authorization code support
    /// gave the user.
    /// </summary>
    public class SendFilesRequest
    {
        public string FilePath { get; set; }

        public string AuthCode { get; set; }
    }
}
