/*
 * Holds one news headline as a set of bindable properties, where each setter stores its value and
 * then calls RaisePropertyChanged with the property's name. Text, Synopsis and the two-argument
 * constructor pass input through Strip, which drops angle-bracket tags and the ".NaE" substring
 * and trims the result. Provider and SymbolList normalise their values in their own setters, while
 * DisplayStoryDate and ToString build display text from the stored fields each time they are read.
 */
using System;
using Tellevex.Kali.Common.PAL;
using System.Text.RegularExpressions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class NewsHeadLine : ObservableObject
    {
        private string _text;
        private string _storyID;
        private string _synopsis;
        private string _providerID;
        private string _provider;
        private string _symbolList;
        private bool _isStoryRead;
        private DateTime _storyDate;
        private string _searchKey;
        private bool _isUpdate;

        /// <summary>
        /// Writes the fields directly, so no change notification is raised, but the headline is
        /// still cleaned by Strip.
        /// </summary>
        public NewsHeadLine(string storyId, string headline)
        {
            _storyID = storyId;
            _text = Strip(headline);
        }

        /// <summary>
        /// Leaves every field at its default (null strings, false flags, DateTime.MinValue) until
        /// the setters fill them in.
        /// </summary>
        public NewsHeadLine()
        {
        }

        public string StoryId
        {
            get { return _storyID; }
            set
            {
                _storyID = value;
                RaisePropertyChanged("StoryId");
            }
        }
        public string Text
        {
            get { return _text; }
            set
            {
                _text = Strip(value);
                RaisePropertyChanged("Text");
            }
        }

        public DateTime StoryDate
        {
            get { return _storyDate; }
            set
            {
                _storyDate = value;
                RaisePropertyChanged("StoryDate");
            }
        }

        /// <summary>
        /// Computed on each read; the "ET" label is appended as text and the time itself is not
        /// converted.
        /// </summary>
        public string DisplayStoryDate
        {
            get
            {
                // Only the date parts are compared, as short-date strings against the local clock,
                // so a story from earlier today shows just its time and any other day also shows
                // its date.
                if (StoryDate.Date.ToShortDateString().Equals(DateTime.Now.Date.ToShortDateString()))
                    return string.Format("{0} {1}", StoryDate.ToShortTimeString(), "ET");
                return string.Format("{0} {1} {2}", StoryDate.ToShortTimeString(), "ET", StoryDate.ToShortDateString());
            }
        }

        public string ProviderID
        {
            get { return _providerID; }
            set
            {
                _providerID = value;
                RaisePropertyChanged("ProviderID");
            }
        }

        public string Synopsis
        {
            get { return _synopsis; }
            set
            {
                _synopsis = Strip(value);
                RaisePropertyChanged("Synopsis");
            }
        }

        public string Provider
        {
            get { return _provider; }
            set
            {
                _provider = value;
                // A null or empty value is stored unchanged rather than upper-cased.
                if (!string.IsNullOrEmpty(_provider))
                {
                    _provider = _provider.ToUpper();
                }
                RaisePropertyChanged("Provider");
            }
        }


        public string SymbolList
        {
            get { return _symbolList; }
            set
            {
                _symbolList = value;
                // For example, "IBM.NaE;MSFT" becomes "IBM,MSFT"; a null or empty list is stored
                // as given.
                if (!string.IsNullOrEmpty(_symbolList))
                {
                    _symbolList = _symbolList.Replace(".NaE", string.Empty);
                    _symbolList = _symbolList.Replace(";", ",");
                }
                RaisePropertyChanged("SymbolList");
            }
        }

        public bool IsUpdate
        {
            get { return _isUpdate; }
            set
            {
                _isUpdate = value;
                RaisePropertyChanged("IsUpdate");
            }
        }

        public bool IsStoryRead
        {
            get { return _isStoryRead; }
            set
            {
                _isStoryRead = value;
                RaisePropertyChanged("IsStoryRead");
            }
        }

        public string SearchKey
        {
            get { return _searchKey; }
            set
            {
                _searchKey = value;
                RaisePropertyChanged("SearchKey");
            }
        }


        /// <summary>
        /// Returns null or empty input unchanged, and if any step throws, it returns the original
        /// text rather than a partly cleaned one.
        /// </summary>
        private string Strip(string text)
        {
            string result = text;
            try
            {
                if (!string.IsNullOrEmpty(result))
                {
                    // The non-greedy pattern removes each "<...>" span, including spans that cross
                    // line breaks, so "<b>IBM</b> up .NaE " becomes "IBM up" after the next two
                    // steps.
                    result = Regex.Replace(text, @"<(.|\n)*?>", string.Empty);

                    result = result.Replace(".NaE", string.Empty);

                    if (!string.IsNullOrEmpty(result))
                    {
                        result = result.Trim();
                    }
                }
            }

            catch (Exception)
            {
                result = text;
            }
            return result;
        }

        public override string ToString()
        {
            // Shows the text followed by the story date as two-digit month, day and year with
            // 12-hour time and AM/PM.
            return string.Format("{0} ({1:MM/dd/yy h:mm tt})", Text, StoryDate);
        }

      
       
    }

}
