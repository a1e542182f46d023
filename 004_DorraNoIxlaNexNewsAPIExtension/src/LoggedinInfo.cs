namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    /// <summary>
    /// Cache logged in server and account info
    /// </summary>
    internal class LoggedinInfo
    {
        /// <summary>
        /// Replaced as a whole object on each login, and read and written only under a lock on this
        /// instance.
        /// </summary>
        public IServerInfo ServerInfo { get; set; }
        public IAccountInfo AccountInfo { get; set; }
    }
}
