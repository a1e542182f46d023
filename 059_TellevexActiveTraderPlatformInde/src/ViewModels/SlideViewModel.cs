using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// One slide of a TransitionalItemsControl. SlideDataTemplateSelector picks the slide's
    /// template by TemplateKey ("IntroSlideDataTemplate", "QuickTourSlideDataTemplate" or any other
    /// for the default one).
    /// </summary>
    public class SlideViewModel : ObservableObject
    {
        private string _templateKey;

        public string TemplateKey
        {
            get { return _templateKey; }
            set
            {
                _templateKey = value;
                RaisePropertyChanged("TemplateKey");
            }
        }
    }
}
