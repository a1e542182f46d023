/*
 * Fetches the session's topic code list by posting a fixed command to the server's quip endpoint,
 * then parses the XML reply into TopicCode objects. Start queues the task with the task manager,
 * and Stop cancels it through the same manager. End receives the completion type and raw reply,
 * checks the status prefix, parses the body, and raises completion with the list or an error.
 * Cancel reports a Cancelled completion with a null result.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using DorraNo.IxlaNex.NewsAPI.Extension;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    internal class TopicCodesRetrieval:ITaskExt<List<ITopicCode>>
    {
        private ISessionInfo m_SessionInfo;
        private TasksManager m_TaskMgr;
        private EventLogger m_Logger;
        public TopicCodesRetrieval(ISessionInfo sessionInfo, TasksManager taskmgr, EventLogger logger):base(logger)
        {
            m_Logger = logger;
            m_SessionInfo = sessionInfo;
            m_TaskMgr = taskmgr;
            m_Logger.LogVerbose("Object is made.");
        }

        public override void Start()
        {
            m_Logger.LogVerbose("Starting.");
            m_TaskMgr.Enqueue(this);
            m_Logger.LogVerbose("Started.");
        }

        public override void Stop()
        {
            m_Logger.LogVerbose("Stopping.");
            m_TaskMgr.Cancel(this);
            m_Logger.LogVerbose("Stopped.");
        }

        public override bool Begin()
        {
            base.Begin();
            m_Logger.LogVerbose("Begin() is invoked.");
            Began = true;
            return true;
        }

        public override void End(CompletionType type, string typedata)
        {
            base.End(type, typedata);
            m_Logger.LogVerbose("End() is invoked.");

            TaskCompletedEventArgs<List<ITopicCode>> args;

            if (type == CompletionType.Success)
            {
                m_Logger.LogVerbose("Completed successfully.");

                try
                {
                    m_Logger.LogVerbose("Parsing response.");

                    // The reply layout matches the other tasks here: three status characters, one
                    // separator character, then the XML body.
                    string status = typedata.Substring(0, 3);
                    string response = typedata.Substring(4);

                    if (status.Equals("200"))
                    {
                        // Any XmlException from ProcessResponse, including one for a missing
                        // element, lands in the catch below as a TaskError, which
                        // LoginInfoRetrieval treats as non-fatal.
                        List<ITopicCode> result = ProcessResponse(response);
                        args = new TaskCompletedEventArgs<List<ITopicCode>>(type, result, "");
                        m_Logger.LogVerbose("Response parsed successfully.");
                    }
                    else
                    {
                        args = new TaskCompletedEventArgs<List<ITopicCode>>(CompletionType.TaskError, null, response);
                    }
                }
                catch (Exception)
                {
                    m_Logger.LogError("Failed to parse topic code retrieval response.");
                    // The raw reply is logged only at verbose level, next to the error entry, so
                    // the unparsable input can be inspected.
                    m_Logger.LogVerbose(typedata);
                    args = new TaskCompletedEventArgs<List<ITopicCode>>(CompletionType.TaskError, null, "Failed to parse topic codes respnse.");
                }
            }
            else
            {
                m_Logger.LogVerbose("Completed with failure.");
                args = new TaskCompletedEventArgs<List<ITopicCode>>(type, null, typedata);
            }

            OnComplete(args);
        }

        public override void Cancel()
        {
            m_Logger.LogVerbose("Cancel() is invoked.");
            TaskCompletedEventArgs<List<ITopicCode>> args = new TaskCompletedEventArgs<List<ITopicCode>>(CompletionType.Cancelled, null, "Cancelled.");
            OnComplete(args);
        }

        public override string URL
        {
            get 
            {
                return string.Format("{0}://{1}:{2}/slvrd/quip", m_SessionInfo.RequestProtocol, m_SessionInfo.ServerHostName, m_SessionInfo.ServerPort);
            }
        }

        public override string PostData
        {
            get
            {
                string command = "F client/TopicCodeList.xml";
                // The command's space and slash are percent-escaped, giving
                // "F%20client%2FTopicCodeList.xml". The tick is read on every access, so two reads
                // of this property give different bodies.
                return string.Format("sid={0}&cmd={1}&tick={2}", m_SessionInfo.SessionID, Uri.EscapeDataString(command), DateTime.Now.Ticks);
            }
        }
        public override string Name
        {
            get
            {
                return "TopicCodesRetrieval-" + UIDString;
            }
        }

        public override string Description
        {
            get
            {
                return this.URL;
            }
        }

        /// <summary>
        /// Expects a TopicCodeList holding one or more TopicCode elements, each containing CodeName
        /// and then Description in that order. Any other order, an extra child element or an empty
        /// list throws.
        /// </summary>
        private static List<ITopicCode> ProcessResponse(string response)
        {
            List<ITopicCode> topics = new List<ITopicCode>();

            StringReader stringReader = new StringReader(response);
            using (XmlReader reader = XmlReader.Create(stringReader))
            {
                // Reads the first node, whether that is a declaration or the root itself. In
                // either case ReadStartElement then moves to the root element on its own.
                reader.Read();
                reader.ReadStartElement("TopicCodeList");
                reader.MoveToContent();

                do
                {
                    reader.ReadStartElement("TopicCode");

                    TopicCode topicCode = new TopicCode();

                    reader.ReadStartElement("CodeName");
                    // ReadContentAsString consumes the text up to the closing tag, which leaves
                    // ReadEndElement positioned to close CodeName.
                    topicCode.Code = reader.ReadContentAsString();
                    reader.ReadEndElement();

                    reader.ReadStartElement("Description");
                    topicCode.Description = reader.ReadContentAsString();
                    reader.ReadEndElement();

                    topics.Add(topicCode);
                    // Closing TopicCode here leaves the reader placed so IsStartElement can
                    // find the next entry.
                    reader.ReadEndElement();
                }
                while (reader.IsStartElement("TopicCode"));
            }
            
            return topics;
        }

    }
}
