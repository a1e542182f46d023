namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// status after connection request to the IxlaNex server 
    /// </summary>
    enum NetworkConnectionStatus
    {
        /// <summary>
        /// connection failed (see the exception in NetworkConnectorCompletionEventArgs for more details)
        /// </summary>
        Error = 0,

        /// <summary>
        /// connection established
        /// </summary>
        Connected = 1,

        /// <summary>
        /// connection request canceled for some reason (usually just before a timeout occurred)
        /// </summary>
        Canceled = 2
    }
}
