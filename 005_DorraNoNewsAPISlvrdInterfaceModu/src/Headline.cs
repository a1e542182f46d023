/*
 * Turns one text line of a headline feed into an IHeadline and rejects bad input by returning null
 * rather than throwing. Parse strips a leading flag digit, takes the resource ID before "||" and
 * derives the display time from its first twelve digits. It then peels story codes, tickers and
 * synopsis off the end of the rest and resolves wire info from ID characters 12 to 27 through
 * WireSources. The result is read-only apart from Tag. Ticker and story-code lists are split on
 * first request and cached, and the wire properties read through the resolved wire info.
 */
namespace DorraNo.News.API.SlvrdInterfaceModule
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using DorraNo.IxlaNex.NewsAPI.Extension;

    internal class Headline : IHeadline
    {
        private string m_ResourceID = string.Empty;
        private DateTime m_DisplayDT;
        private DateTime m_PublishedDT;

        private string m_HeadlineText = string.Empty;
        private string m_Synopsis = string.Empty;
        public string m_Tickers = string.Empty;
        /// <summary>
        /// Built from m_Tickers on the first TickerSymbolList call and reused afterwards.
        /// </summary>
        private List<string> m_ExchangeTickers;
        private string m_StoryCodes = string.Empty;
        private List<string> m_Codes;

        /// <summary>
        /// Set from the leading flag digit; Missed is its negation.
        /// </summary>
        private bool m_Matched;

        private IWireInfo m_WireInfo;
        private bool m_IsUpdate;
        /// <summary>
        /// Stays zero unless the headline text began with a ?NN? tag; IsCompleteStory is true for
        /// any non-zero value.
        /// </summary>
        private int m_AlertTakeNumber;
        private object m_Tag;

        protected Headline()
        { }

        /// <summary>
        /// Any exception inside, such as from an empty line, a short or non-numeric ID or a failed
        /// wire lookup, yields null, as does a line without "||".
        /// </summary>
        public static IHeadline Parse(string line, List<IWireInfo> wires)
        {
            var headline = new Headline();
            try
            {
                // The first character encodes two flags: 0 means neither, 1 matched, 8 update, and
                // 9 matched update. Any other character stays part of the ID, and the headline
                // counts as matched and not an update.
                switch (line[0])
                {
                    case '0':
                        headline.m_Matched = false;
                        headline.m_IsUpdate = false;
                        line = line.Remove(0, 1);
                        break;
                    case '1':
                        headline.m_Matched = true;
                        headline.m_IsUpdate = false;
                        line = line.Remove(0, 1);
                        break;
                    case '8':
                        headline.m_Matched = false;
                        headline.m_IsUpdate = true;
                        line = line.Remove(0, 1);
                        break;
                    case '9':
                        headline.m_Matched = true;
                        headline.m_IsUpdate = true;
                        line = line.Remove(0, 1);
                        break;
                    default:
                        headline.m_Matched = true;
                        headline.m_IsUpdate = false;
                        break;
                }

                int pos = line.IndexOf("||");
                if (-1 == pos)
                {
                    return null;
                }

                headline.m_ResourceID = line.Substring(0, pos);
                // The first twelve ID characters are read as yyyyMMddHHmm with seconds set to
                // zero, and the published time copies this value.
                headline.m_DisplayDT = new DateTime(
                    Int32.Parse(headline.m_ResourceID.Substring(0, 4)),    // year
                    Int32.Parse(headline.m_ResourceID.Substring(4, 2)),    // month
                    Int32.Parse(headline.m_ResourceID.Substring(6, 2)),    // day
                    Int32.Parse(headline.m_ResourceID.Substring(8, 2)),    // hour
                    Int32.Parse(headline.m_ResourceID.Substring(10, 2)),    // minute
                    0);                                 // second;
                headline.m_PublishedDT = headline.m_DisplayDT;

                line = line.Remove(0, pos + 2);

                // Fields are removed from the end: text after the last '|' is story codes, text
                // after the next '|' is tickers, then text after the last "^^" is the synopsis.
                // "Title^^Sum|AAA;BBB|C1;C2" gives codes "C1;C2", tickers "AAA;BBB", synopsis
                // "Sum" and headline "Title". With only one '|', the single trailing field becomes
                // the story codes and the tickers stay empty.
                pos = line.LastIndexOf("|");
                if (-1 != pos)
                {
                    headline.m_StoryCodes = line.Substring(pos + 1);
                    line = line.Remove(pos);
                }

                pos = line.LastIndexOf("|");
                if (-1 != pos)
                {
                    headline.m_Tickers = line.Substring(pos + 1);
                    line = line.Remove(pos);
                }

                pos = line.LastIndexOf("^^");
                if (-1 != pos)
                {
                    headline.m_Synopsis = line.Substring(pos + 2);
                    line = line.Remove(pos);
                }

                headline.m_HeadlineText = line;

                //LOOK for alert completed tags
                if ('?' == headline.m_HeadlineText[0] && '?' == headline.m_HeadlineText[3])
                {
                    // A headline beginning with a tag such as "?03?" gets take number 3 and loses
                    // the four tag characters. An empty headline, or one starting with '?' but
                    // shorter than four characters, throws above and Parse returns null.
                    headline.m_AlertTakeNumber = Int32.Parse(headline.m_HeadlineText.Substring(1, 2));
                    headline.m_HeadlineText = headline.m_HeadlineText.Remove(0, 4);
                }

                // Sixteen characters from index 12 identify the wire. The provider-service lookup
                // is tried first and the provider lookup second, and failure of both rejects the
                // headline.
                var providersvc = headline.m_ResourceID.Substring(12, 16);
                if (!WireSources.FindWireInfoByProviderSrv(wires, providersvc, out headline.m_WireInfo))
                {
                    if (!WireSources.FindWireInfoByProvider(wires, providersvc, out headline.m_WireInfo))
                    {                        
                        headline = null;
                    }
                }
            }
            catch (Exception)
            {
                headline = null;
            }

            return headline;
        }

        public string ResourceID
        {
            get
            {
                return m_ResourceID;
            }
        }

        public DateTime DisplayDateTime
        {
            get
            {
                return m_DisplayDT;
            }
        }

        public DateTime PublishedDateTime
        {
            get
            {
                return m_PublishedDT;
            }
        }

        public string HeadlineText
        {
            get
            {
                return m_HeadlineText;
            }
        }

        public string Synopsis
        {
            get
            {
                return m_Synopsis;
            }
        }

        public string TickerSymbols
        {
            get
            {
                return m_Tickers;
            }
        }

        /// <summary>
        /// Returns the same string as TickerSymbols.
        /// </summary>
        public string ValuedTickerSymbols
        {
            get
            {
                return m_Tickers;
            }
        }

        public bool MultipleTickerSymbols
        {
            get
            {
                return m_Tickers.Contains(';');
            }
        }

        /// <summary>
        /// Appends to the caller's list without clearing it and returns the list's total count,
        /// which includes any items already there; StoryCodeList below clears first.
        /// </summary>
        public uint TickerSymbolList(List<string> exchangetickers)
        {
            if (m_ExchangeTickers == null)
            {
                m_ExchangeTickers = new List<string>(m_Tickers.Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries));
            }

            exchangetickers.AddRange(m_ExchangeTickers.ToArray());
            return (uint) exchangetickers.Count;
        }

        public string StoryCodes
        {
            get
            {
                return m_StoryCodes;
            }
        }

        /// <summary>
        /// Replaces the list contents, so the return value is just the number of story codes.
        /// </summary>
        public uint StoryCodeList(List<string> codes)
        {
            codes.Clear();
            if (m_Codes == null)
            {
                m_Codes = new List<string>(m_StoryCodes.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            }

            codes.AddRange(m_Codes.ToArray());
            return (uint)codes.Count;
        }

        public bool Matched
        {
            get
            {
                return m_Matched;
            }
        }

        public bool Missed
        {
            get
            {
                return !m_Matched;
            }
        }

        /// <summary>
        /// These wire properties read through m_WireInfo, which Parse resolved before returning the
        /// headline.
        /// </summary>
        public string ProvideName
        {
            get
            {
                return m_WireInfo.ProviderName;
            }
        }

        public string ServiceName
        {
            get
            {
                return m_WireInfo.ServiceName;
            }
        }

        public string ProviderSvc
        {
            get
            {
                return m_WireInfo.ProviderSvc;
            }
        }

        public string DisplayID
        {
            get
            {
                return m_WireInfo.DisplayCode;
            }
        }

        public string ExtDisplayWireID
        {
            get
            {
                return m_WireInfo.ExtDisplayCode;
            }
        }

        public string WireDescription
        {
            get
            {
                return m_WireInfo.Description;
            }
        }

        public bool IsUpdate
        {
            get
            {
               return m_IsUpdate;
            }
        }

        public int AlertTakeNumber
        {
            get
            {
                return m_AlertTakeNumber;
            }
        }

        public bool IsCompleteStory
        {
            get
            {
                return !(0 == m_AlertTakeNumber);
            }
        }

        public object Tag
        {
            get
            {
                return m_Tag;
            }

            set
            {
                m_Tag = value;
            }
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy: it shares the cached ticker and code lists and the
        /// Tag object with the original, and a list already built is reused by both.
        /// </summary>
        public IHeadline Clone()
        {
            return (Headline) MemberwiseClone();
        }
    }
}
