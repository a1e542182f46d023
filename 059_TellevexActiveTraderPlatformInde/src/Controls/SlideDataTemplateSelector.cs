using System.Windows;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    /// <summary>
    /// This class provides the logic for selecting of specific data template for slide.
    /// 
    /// Specific template will be choosed by template key which has been bound from view
    /// model.
    /// 
    /// </summary>
    public class SlideDataTemplateSelector : IDataTemplateSelector
    {
        /// <summary>
        /// Gets or sets introduction data template.
        /// </summary>
        public DataTemplate IntroductionDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets default data template.
        /// </summary>
        public DataTemplate DefaultDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets quick tour data template.
        /// </summary>
        public DataTemplate QuickTourDataTemplate { get; set; }

        /// <summary>
        /// This is the facility to select the specific data template according to
        /// item content.
        /// </summary>
        /// <param name="item">
        /// The data content which has been bound to a data template.
        /// </param>
        /// <param name="container">
        /// The container which the item has been bind to its data template.
        /// </param>
        /// <returns>
        /// The selected data template.
        /// </returns>
        public DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate templateSelected = null;

            // Anything that is not a SlideViewModel, including null, gets no template at all, not
            // the default one.
            if (null == item || !(item is SlideViewModel))
            {
                return templateSelected;
            }

            var vm = item as SlideViewModel;

            // Template keys are compared exactly and are case-sensitive; any other key, including
            // null, falls back to the default template.
            if ("IntroSlideDataTemplate" == vm.TemplateKey)
            {
                // If the matching template property was never set, this returns null.
                templateSelected = IntroductionDataTemplate;
            }
            else if ("QuickTourSlideDataTemplate" == vm.TemplateKey)
            {
                templateSelected = QuickTourDataTemplate;
            }
            else
            {
                templateSelected = DefaultDataTemplate;
            }

            return templateSelected;
        }
    }
}
