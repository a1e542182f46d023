/*
 * Holds one news story's id, its text with the ".NaE" substring removed, and a document object;
 * each setter calls RaisePropertyChanged with the property's name.
 */
using System;
using Tellevex.Kali.Common.PAL;
using System.Xml.Linq;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class NewsStory : ObservableObject
    {

        string _storyID;
        string _storyContext;
        XDocument _storyDocument;

        public NewsStory()
        {
        }

        public string StoryID 
        {
            get { return _storyID; }
            set
            {
                _storyID = value;
                RaisePropertyChanged("StoryID");
            }
        }

        public string StoryContext
        {
            get { return _storyContext; }
            set
            {
                // Replace is called with no null check, so assigning null throws a
                // NullReferenceException before any notification is raised.
                _storyContext = value.Replace(".NaE", string.Empty); ;
                RaisePropertyChanged("StoryContext");
            }
        }

        public XDocument StoryDocument
        {
            get { return _storyDocument; }
            set
            {
                // Keeps the reference it is given; the document is not parsed or copied here.
                _storyDocument = value;
                RaisePropertyChanged("StoryDocument");
            }
        }

    }
}
