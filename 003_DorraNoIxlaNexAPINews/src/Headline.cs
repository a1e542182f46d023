/*
 * Turns one raw headline line from the server into a headline object and exposes its pieces
 * through IHeadline. Parse strips a flag character and takes the resource ID from the left. It
 * then cuts relevance, story codes and tickers from the right and splits the synopsis from the
 * headline text. The wire is resolved from part of the resource ID. Ticker and story-code
 * properties come in two forms: the Valued ones return the stored text as received, the others
 * remove '#' followed by one or two digits. Any parse failure yields null instead of a headline.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
namespace DorraNo.IxlaNex.API.News
{
	/// <summary>
	/// This is a concrete class represents a headline you received from IxlaNex server via QUIP.
	/// </summary>
	internal class Headline : IHeadline
	{
		/// This is the date time that shown to end user
		private DateTime m_DisplayDT = new DateTime();
		/// This is the real date time when story was published 
		private DateTime m_PublishedDT = new DateTime();
		/// A resource ID string to identify the headline
		private string m_ResourceID = string.Empty;
		/// This is the headline text itself
		private string m_HeadlineText = string.Empty;
		/// Synopsis of given story
		private string m_Synopsis = string.Empty;
		/// Ticker symbols of given story in the form of exchange1:ticker1:ticker2;exchange2:ticker3;...
		private string m_Tickers = string.Empty;
		/// Story codes
		private string m_StoryCodes = string.Empty;
		/// Int32 value of  Relevancy
		private int m_Relevance = -1;
		/// whether the headline matched
		private bool m_Matched = false;
		/// wire service contains info of source wire name
		private IWireInfo m_WireInfo = null;
		/// alert take number: 0 if none
		private int m_AlertTakeNumber = 0;
		/// indicate whether this is an update
		private bool m_IsUpdate = false;
		/// a tag object
		private object m_Tag = null;


		/// Class Constructor, protected to prevent from instantiating by callers
		protected Headline()
		{
		}

		/// <summary>
		/// This static method parses the line from incoming data. If sth. wrong
		/// during parsing, it logs the line and returns null.
		/// </summary>
		/// <param name="line">
		/// A raw headline message
		/// </param>
		/// <returns>
		/// A Headline instance
		/// </returns>
		internal static IHeadline Parse(string line, List<IWireInfo> wires, IEventLogger logger)
		{
			// The untouched line is kept for the error log, because line is shortened step by step
			// below.
			string noRawLine = line;
			Headline result = new Headline();
			try
			{
				// '0' unmatched, '1' matched, '8' unmatched update, '9' matched update; any other
				// first character stays in the text and the headline counts as matched and not an
				// update. An empty line throws here and ends in the catch block.
				switch (line[0])
				{
					case '0':
						result.m_Matched = false;
						result.m_IsUpdate = false;
						line = line.Remove(0, 1); // remove first character indicating matched or not
						break;
					case '1':
						result.m_Matched = true;
						result.m_IsUpdate = false;
						line = line.Remove(0, 1);  // remove first character indicating matched or not
						break;
					case '8':
						result.m_Matched = false;
						result.m_IsUpdate = true;
						line = line.Remove(0, 1);  // remove first character indicating if matched
						break;
					case '9':
						result.m_Matched = true;
						result.m_IsUpdate = true;
						line = line.Remove(0, 1);  // remove first character indicating matched or not
						break;
					default:
						result.m_Matched = true;
						result.m_IsUpdate = false;
						break;
				}

				// firstly: parse out unique identifier

				// get resource ID
				int divider = line.IndexOf("||");
				// Without the "||" separator there is no resource ID, and null is returned without
				// logging.
				if (-1 == divider)
				{
					return null;
				}

				result.m_ResourceID = line.Substring(0, divider);
				// The first 12 characters of the resource ID give the published time. The display
				// time starts equal to it and changes only if the story codes carry a PC/dd.
				// entry.
				DateTimeHelper.TryParse(result.m_ResourceID.Substring(0, 12), out result.m_PublishedDT);
				result.m_DisplayDT = result.m_PublishedDT;
				// The rest is cut from the right, so the order of the following steps matters. For
				// example "Text^^Syn|EX1:AAA;EX2:BBB|A;B|REL:75" yields relevance 75, story codes
				// "A;B", tickers "EX1:AAA;EX2:BBB", synopsis "Syn" and headline "Text".
				line = line.Remove(0, divider + 2);

				// get relevance
				int relevanceMarker = line.LastIndexOf("|REL:");
				if (-1 != relevanceMarker)
				{
					// The text after "|REL:" must be a whole integer, or int.Parse throws and the
					// line is logged and dropped. Without the marker, relevance stays -1.
					result.m_Relevance = int.Parse(line.Substring(relevanceMarker + 5));
					line = line.Remove(relevanceMarker);
				}

				// second: parse out story codes
				int delimiter = line.LastIndexOf("|");
				int storyCodeIndex;
				if (-1 != delimiter)
				{
					result.m_StoryCodes = line.Substring(delimiter + 1);

					// dealing with the latest display date time
					storyCodeIndex = result.m_StoryCodes.LastIndexOf("PC/dd.");
					if (-1 != storyCodeIndex)
					{
						// The 12 characters after the last "PC/dd." replace the display time.
						// Fewer than 12 remaining characters throws and fails the whole parse.
						DateTimeHelper.TryParse(result.m_StoryCodes.Substring(storyCodeIndex + 6, 12), out result.m_DisplayDT);
					}

					line = line.Remove(delimiter);
				}

				// third: parse out tickers 
				delimiter = line.LastIndexOf("|");
				if (-1 != delimiter)
				{
					// the rest are tickers
					result.m_Tickers = line.Substring(delimiter + 1);
					line = line.Remove(delimiter);
				}

				// fourth: parse out synopsis
				delimiter = line.IndexOf("^^");
				if (-1 != delimiter)
				{
					// the rest are synopsis
					result.m_Synopsis = line.Substring(delimiter + 2);
					line = line.Remove(delimiter);
				}

				// what is left now is headline
				result.m_HeadlineText = line.Trim();
				// A headline such as "?02?Rates" carries alert take 2 in characters 1 and 2 and
				// becomes "Rates"; take 99 is stored as 0, the same as no take. Non-digits there
				// throw and fail the parse, and a bare "?02?" is kept as text because more than 4
				// characters are required.
				if (result.m_HeadlineText.Length > 4 && '?' == result.m_HeadlineText[0] && '?' == result.m_HeadlineText[3])
				{
					result.m_AlertTakeNumber = int.Parse(result.m_HeadlineText.Substring(1, 2));
					if (99 == result.m_AlertTakeNumber)
					{
						result.m_AlertTakeNumber = 0;
					}
					result.m_HeadlineText = result.m_HeadlineText.Remove(0, 4);
				}

				// get provider svc string
				string provideServiceString = result.m_ResourceID.Substring(12, 16);

				// get wire info
				IWireInfo info;
				// Characters 12 to 27 of the resource ID select the wire. A shorter ID throws and
				// is logged, while an unknown provider returns null without logging. On a match,
				// the entry is looked up again by its code and that result is stored.
				if (WireSources.FindWireInfoByProviderSrv(wires, provideServiceString, out info))
				{
					WireSources.FindWireInfo(wires, info.Code, out info); // normalize this view to a compatible one we used internally.
					result.m_WireInfo = info;
				}
				else
				{
					result = null;
				}
			}
			catch (Exception)
			{
				logger.LogError(ModuleLogID.HeadlineError, noRawLine);
				result = null;
			}
			return result;
		}

		#region IHeadline Members
		// interface defined property
		public string ResourceID
		{
			get { return m_ResourceID; }
		}

		// interface defined property
		public DateTime DisplayDateTime
		{
			get { return m_DisplayDT; }
		}

		// interface defined property
		public DateTime PublishedDateTime
		{
			get { return m_PublishedDT; }
		}

		// interface defined property
		public string HeadlineText
		{
			get { return m_HeadlineText; }
		}

		// interface defined property
		public string Synopsis
		{
			get { return m_Synopsis; }
		}

		// interface defined property
		public string TickerSymbols
		{
			get
			{
				// Joins the ticker-only list with ';', dropping exchanges and '#' suffixes:
				// "EX1:AAA#3;BBB" gives "AAA;BBB".
				StringBuilder joined = new StringBuilder();
				List<string> tickers = TickerSymbolList;
				tickers.ForEach(s => {
					if (joined.Length != 0)
					{
						joined.Append(";");
					}

					joined.Append(s);
				});
				return joined.ToString();
			}
		}
		public string ValuedTickerSymbols
		{
			get
			{
				// Same join, but the '#' suffixes are kept: "EX1:AAA#3;BBB" gives "AAA#3;BBB".
				StringBuilder joined = new StringBuilder();
				List<string> tickers = ValuedTickerSymbolList;
				tickers.ForEach(s =>
				{
					if (joined.Length != 0)
					{
					joined.Append(";");
					}

					joined.Append(s);
				});
				return joined.ToString();
			}
		}

		// interface defined property
		public string ExchangeTickerSymbols
		{
			get
			{
				if(string.IsNullOrEmpty(m_Tickers))
				{
					return string.Empty;
				}

				if(!m_Tickers.Contains("#"))
				{
					return m_Tickers;
				}
				StringBuilder rebuiltString = new StringBuilder(m_Tickers.Length);

				// Every run of '#' plus one or two digits is skipped and the text between runs is
				// copied: "EX:AAA#12;EX:BBB#3" becomes "EX:AAA;EX:BBB".
				MatchCollection matches = Regex.Matches(m_Tickers, @"(#\d{1,2})+");
				if(matches.Count != 0)
				{
					int i = 0;
					foreach(Match match in matches)
					{
						rebuiltString.Append(m_Tickers.Substring(i, match.Index - i));
						i = match.Index + match.Length;
					}

					// Copies whatever follows the last match; when the text ends with a suffix
					// there is nothing left to copy.
					if(i != m_Tickers.Length)
					{
						rebuiltString.Append(m_Tickers.Substring(i));
					}
				}

				return rebuiltString.ToString();
			}
		}
		public string ValuedExchangeTickerSymbols
		{
			get
			{
				return m_Tickers;
			}
		}

		public bool PrimaryTickerSymbol(out string exchange, out string ticker)
		{
			bool hasValue = ValuedPrimaryTickerSymbol(out exchange, out ticker);
			// Cuts the ticker at its first '#': "AAA#3" becomes "AAA".
			if(hasValue && ticker.Contains("#"))
			{
				int index = ticker.IndexOf('#');
				ticker = ticker.Substring(0, index);
			}
			return hasValue;
		}

		public bool ValuedPrimaryTickerSymbol(out string exchange, out string ticker)
		{
			List<string> allTickers = ValuedExchangeTickerSymbolList;
			if(allTickers.Count == 0)
			{
				exchange = string.Empty;
				ticker = string.Empty;
				return false;
			}

			// Only the first ';' entry counts. "EX1:AAA" gives exchange "EX1" and ticker "AAA", a
			// bare "AAA" gives an empty exchange, and any parts after the second are ignored.
			string[] parts = allTickers[0].Split(':');
			if(1 == parts.Length)
			{
				exchange = string.Empty;
				ticker = parts[0];
			}
			else
			{
				exchange = parts[0];
				ticker = parts[1];
			}

			return true;
		}

		public bool MultipleTickerSymbols
		{
			get
			{
				// Checks the stored text for ';', so a trailing separator also counts.
				return m_Tickers.Contains(";");
			}
		}
		public List<string> TickerSymbolList
		{
			get
			{
				List<string> all = ExchangeTickerSymbolList;
				List<string> result = new List<string>(all.Count);
				char[] sep = new char[]{':'};
				string[] parts;
				foreach (string str in all)
				{
					// Empty pieces are dropped, so ":AAA" gives "AAA". With two or more pieces the
					// second is taken, so "EX1:AAA" gives "AAA".
					parts = str.Split(sep, StringSplitOptions.RemoveEmptyEntries);
					if (parts.Length > 1)
					{
						result.Add(parts[1]);
					}
					else
					{
						result.Add(parts[0]);
					}
				}

				return result;
			}
		}

		// interface defined property
		public List<string> ValuedTickerSymbolList
		{
			get
			{
				List<string> result = new List<string>();
				result = ValuedExchangeTickerSymbolList;
				List<string> normalized = new List<string>(result.Count);
				char[] sep = new char[] { ':' };
				string[] parts;
				foreach (string str in result)
				{
					// Same reduction as TickerSymbolList, but on the unfiltered entries, so '#'
					// suffixes survive.
					parts = str.Split(sep, StringSplitOptions.RemoveEmptyEntries);
					if (parts.Length > 1)
					{
						normalized.Add(parts[1]);
					}
					else
					{
						normalized.Add(parts[0]);
					}
				}

				return normalized;
			}
		}

		// interface defined property
		public List<string> ExchangeTickerSymbolList
		{
			get
			{
				// Without any '#' the filtered and raw lists are equal, so the raw split is
				// reused.
				if(!m_Tickers.Contains("#"))
				{
					return ValuedExchangeTickerSymbolList;
				}

				string rebuiltString = ExchangeTickerSymbols;
				List<string> tickers = new List<string>();
				tickers.AddRange(rebuiltString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));

				return tickers;
			}
		}

		// interface defined property
		public List<string> ValuedExchangeTickerSymbolList
		{
			get
			{
				List<string> tickers = new List<string>();
				// Splits on ';' and drops empty entries, so an empty ticker text gives an empty
				// list.
				tickers.AddRange((new List<string>(m_Tickers.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))));
				return tickers;
			}
		}

		// interface defined property
		public string StoryCodes
		{
			get 
			{
				if (string.IsNullOrEmpty(m_StoryCodes))
				{
					return string.Empty;
				}

				if(!m_StoryCodes.Contains("#"))
				{
					return m_StoryCodes;
				}

				StringBuilder rebuiltString = new StringBuilder(m_StoryCodes.Length);

				// Same suffix removal as ExchangeTickerSymbols, applied to story codes: "A#1;B"
				// becomes "A;B".
				MatchCollection matches = Regex.Matches(m_StoryCodes, @"(#\d{1,2})+");
				if (matches.Count != 0)
				{
					int i = 0;
					foreach (Match match in matches)
					{
						rebuiltString.Append(m_StoryCodes.Substring(i, match.Index - i));
						i = match.Index + match.Length;
					}

					if (i != m_StoryCodes.Length)
					{
						rebuiltString.Append(m_StoryCodes.Substring(i));
					}
				}

				return rebuiltString.ToString();
			}
		}
		public string ValuedStoryCodes
		{
			get
			{
				return m_StoryCodes;
			}
		}

		// interface defined property
		public List<string> StoryCodeList
		{
			get 
			{
				if(!m_StoryCodes.Contains("#"))
				{
					return ValuedStoryCodeList;
				}

				string rebuiltString = StoryCodes;
				return new List<string>(rebuiltString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
			}
		}
		public List<string> ValuedStoryCodeList
		{
			get
			{
				return new List<string>(m_StoryCodes.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
			}
		}

		// interface defined property
		public int Relevance
		{
			get { return m_Relevance; }
		}

		// interface defined property
		public bool Matched
		{
			get { return m_Matched; }
		}

		public bool Missed
		{
			get { return !m_Matched; }
		}

		public bool HeadlineOnly
		{
			// Tested on the text left after Parse removed any alert-take prefix.
			get { return HeadlineText.StartsWith("*"); }
		}

		// interface defined property
		public string ProvideName
		{
			// The wire properties read m_WireInfo, which Parse assigns before returning any
			// headline and which nothing else sets.
			get { return m_WireInfo.ProviderName; }
		}

		// interface defined property
		public string ServiceName
		{
			get { return m_WireInfo.ServiceName; }
		}

		// interface defined property
		public string ProviderSvc
		{
			get { return m_WireInfo.ProviderSvc; }
		}

		// interface defined property
		public string DisplayWireID
		{
			get { return m_WireInfo.DisplayCode; }
		}

		// interface defined property
		public string ExtDisplayWireID
		{
			get { return m_WireInfo.ExtDisplayCode; }
		}

		// interface defined property
		public string WireDescription
		{
			get { return m_WireInfo.Description; }
		}

		// interface defined property
		public string WireCode
		{
			get { return m_WireInfo.Code; }
		}

		// interface defined property
		public bool IsUpdate
		{
			get { return m_IsUpdate; }
		}

		// interface defined property
		public int AlertTakeNumber
		{
			get { return m_AlertTakeNumber; }
		}

		public bool IsCompleteStory
		{
			get 
			{
				// True for any non-zero take; since Parse stores take 99 as 0, such a headline
				// reports false.
				return !(0 == m_AlertTakeNumber);
			}
		}

		// interface defined property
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
		// interface defined method
		public IHeadline Clone()
		{
			// MemberwiseClone copies fields shallowly, so the clone shares the same Tag object and
			// wire info with the original.
			return this.MemberwiseClone() as Headline;
		}

		#endregion
	}
}
