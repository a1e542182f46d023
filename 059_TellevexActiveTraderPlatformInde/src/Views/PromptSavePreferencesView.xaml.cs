using System.ComponentModel.Composition;
using System.Windows;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    /// <summary>
    /// Asks whether the changed layout is saved before another layout is shown or the program
    /// closes (ToolWindowLayout.PromptToSaveLayout): Yes closes it with DialogResult true, No with
    /// false.
    /// </summary>
    [Export("PromptSavePreferencesView", typeof(ATModalWindow))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class PromptSavePreferencesView : ATModalWindow
    {
        public PromptSavePreferencesView()
        {
            InitializeComponent();
        }

        private void OnYesClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
