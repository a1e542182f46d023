/*
 * Looks up topic codes for a given prefix by chaining two asynchronous news operations. It first
 * searches the AM wire for at most one headline filtered to "PC/CodeList." plus the prefix. It
 * then reads that headline's story with the XMLNEWS style sheet and parses the table in the
 * content into code and description pairs. The search and story objects are kept in fields between
 * these steps, and every path ends by raising LookupCompleted with a CodeListEventArgs. Starting a
 * second lookup before the first completes replaces the stored prefix and search object.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.IO;

using DorraNo.IxlaNex.NewsAPI;
using DorraNo.IxlaNex.NewsAPI.Extension;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    class CodeListLookup : ICodeListLookup, IDisposable
    {
        protected NewsTrade m_NewsTrade;
        protected EventLogger m_Logger;
        private bool m_Disposed; //Keeps track of disposed state of the object. 

        private string m_CodePrefix;
        ISearch m_SearchObject;
        IStory m_StoryObject;

        internal CodeListLookup(NewsTrade newsTrade, EventLogger logger)
        {
            m_NewsTrade = newsTrade;
            m_Logger = logger;
            m_Logger.LogVerbose("Object is created.");
        }

        ~CodeListLookup()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only records that disposal happened; no resources are released. It is reached from both
        /// Dispose and the finalizer, and any repeat call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_Disposed)
            {
                m_Disposed = true;
            }
        }



        public bool LookupAsync(string codePrefix)
        {
            return LookupAsync(codePrefix, null);
        }
        
        /// <summary>
        /// The return value is whatever StartSearchAsync reports about starting the search; the
        /// codes arrive later through LookupCompleted. The userToken is passed through the search
        /// and the story read into the final event args.
        /// </summary>
        public bool LookupAsync(string codePrefix, object userToken)
        {
            m_CodePrefix = codePrefix;

            // We search for document with the first header , which should be the wire document.
            m_SearchObject = m_NewsTrade.CreateSearchObject();
            m_SearchObject.HeadlineLimit = 1;
            m_SearchObject.IncludeWires("AM");
            m_SearchObject.FilterString = "PC/CodeList." + codePrefix;
            m_SearchObject.SearchCompleted += new EventHandler<SearchCompletedEventArgs>(OnSearchCompleted);
            return m_SearchObject.StartSearchAsync(userToken);
        }

        void OnSearchCompleted(object sender, SearchCompletedEventArgs e)
        {
            // A failed or cancelled search passes its own Error and Cancelled flags through with
            // an empty list.
            if (e.Cancelled || e.Error)
            {
                OnLookupCompleted(new CodeListEventArgs(new List<ITopicCode>(), e.Error, e.Cancelled, "Failed to find codes.",e.UserToken));
                return;
            }

            m_SearchObject = null;
            List<IHeadline> headlines = e.Headlines;
            if (headlines.Count == 0)
            {
                // Finding no headline counts as an error (Error true, Cancelled false), not as an
                // empty success.
                OnLookupCompleted(new CodeListEventArgs(new List<ITopicCode>(), true, false, "Failed to find codes.", e.UserToken));
                return;
            }

            // we read the document itself
            m_StoryObject = m_NewsTrade.CreateStoryObject();
            m_StoryObject.StyleSheet = "XMLNEWS";
            m_StoryObject.StoryCompleted += new EventHandler<StoryCompletedEventArgs>(OnStoryCompleted);
            // With HeadlineLimit set to 1, headlines[0] is the only headline requested.
            m_StoryObject.ReadStoryAsync(headlines[0].ResourceID, e.UserToken);
        }

        void OnStoryCompleted(object sender, StoryCompletedEventArgs e)
        {
            if (e.Cancelled || e.Error)
            {
                OnLookupCompleted(new CodeListEventArgs(new List<ITopicCode>(), e.Error, e.Cancelled, "Failed to find codes.",e.UserToken));
                return;
            }

            m_StoryObject = null;
            // Parse failures never set the Error flag. ProcessCodeList logs them and returns what
            // it read, so the event can report success with a partial or empty list.
            List<ITopicCode> codeList = ProcessCodeList(e.Content);

            OnLookupCompleted(new CodeListEventArgs(codeList, false, false, "", e.UserToken));
        }

        public string CodePrefix {
            get { return m_CodePrefix; }
        }

        private void OnLookupCompleted(CodeListEventArgs e)
        {
            // With no subscribers the result is dropped silently.
            if (LookupCompleted != null)
            {
                LookupCompleted(this, e);
            }
        }

        public event EventHandler<CodeListEventArgs> LookupCompleted;

        List<ITopicCode> ProcessCodeList(string data)
        {
            List<ITopicCode> lstCodes = new List<ITopicCode>();
            try
            {
                string tableTag = "<table>";
                string tableEndTag = "</table>";
                // Slices from the first "<table>" through the end of the first "</table>", so the
                // XmlReader sees only that fragment. For "ab<table>x</table>z": tableStart is 2,
                // the end tag sits at 10, and the length is 10+8-2=16, which gives
                // "<table>x</table>". If a tag is missing, IndexOf returns -1 and Substring throws
                // into the catch below.
                int tableStart = data.IndexOf(tableTag);
                string table = data.Substring(tableStart, data.IndexOf(tableEndTag) + tableEndTag.Length - tableStart);

                using (XmlReader codeTable = XmlReader.Create(new StringReader(table)))
                {
                    // Read the header
                    // <table>
                    codeTable.Read();
                    // The header row must hold exactly two th cells. Their text is read and
                    // discarded.
                    codeTable.ReadStartElement("table");
                    // <tr> , i.e. skip to the next row
                    codeTable.MoveToContent();
                    // <tr> 
                    codeTable.ReadStartElement("tr");
                    // <th>
                    codeTable.ReadStartElement("th");
                    codeTable.ReadContentAsString();
                    codeTable.ReadEndElement();
                    // <th>
                    codeTable.ReadStartElement("th");
                    codeTable.ReadContentAsString();
                    codeTable.ReadEndElement();
                    // </tr>
                    codeTable.ReadEndElement();

                    // Now read the contents of the rows
                    while (codeTable.IsStartElement("tr"))
                    {
                        // <tr>
                        codeTable.ReadStartElement("tr");
                        TopicCode code = new TopicCode();
                        // <td>
                        codeTable.ReadStartElement("td");
                        code.Code = codeTable.ReadContentAsString();
                        codeTable.ReadEndElement();
                        // <td>
                        codeTable.ReadStartElement("td");
                        code.Description = codeTable.ReadContentAsString();
                        codeTable.ReadEndElement();
                        // </tr>
                        codeTable.ReadEndElement();
                        lstCodes.Add(code);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and the rows added before it are still returned.
                m_Logger.LogError("Codes parsing error:" + ex.Message);
            }


            return lstCodes;
        }
    }
}
