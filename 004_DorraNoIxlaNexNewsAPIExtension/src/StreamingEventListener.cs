/*
 * Receives log entries from the streaming library and writes each message to the shared
 * EventLogger according to its level.
 */
namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    internal class StreamingEventListener : DorraNo.IxlaNex.API.News.EventsListener
    {
        private EventLogger m_Logger;

        public StreamingEventListener(EventLogger logger)
        {
            m_Logger = logger;
        }

        #region EventsListener

        /// <summary>
        /// Error, Warning, Info and Verbose go to the matching logger method; entries at any other
        /// level are dropped without being logged.
        /// </summary>
        public override void WriteLine(DorraNo.IxlaNex.API.News.LogInfo loginfo)
        {
            if (DorraNo.IxlaNex.API.News.LogLevel.Error == loginfo.LogLvl)
            {
                m_Logger.LogError(loginfo.Message);
            }
            else if (DorraNo.IxlaNex.API.News.LogLevel.Warning == loginfo.LogLvl)
            {
                m_Logger.LogWarning(loginfo.Message);
            }
            else if (DorraNo.IxlaNex.API.News.LogLevel.Info == loginfo.LogLvl)
            {
                m_Logger.LogInfo(loginfo.Message);
            }
            else if (DorraNo.IxlaNex.API.News.LogLevel.Verbose == loginfo.LogLvl)
            {
                m_Logger.LogVerbose(loginfo.Message);
            }
        }

        #endregion
    }
}
