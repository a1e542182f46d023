/*
 * Shows a modal message box when the trigger passes MessageBoxEventArgs: a new Window, owned by
 * and centered on the application's main window, hosts a MessageBox user control that carries
 * those args. Both styles come from this action's WindowStyle and MessageBoxContentStyle through
 * bindings, and a button click in the control closes the window.
 */
namespace Tellevex.Ralrivik.Commons.Interactivity.InteractionRequest {
  using System.Windows;
  using System.Windows.Interactivity;
  using System.Windows.Data;
  using Tellevex.Ralrivik.Commons.Interactivity.UserControls;
  
  public class ShowMessageBoxAction : TriggerAction<FrameworkElement> {
    public static readonly DependencyProperty WindowStyleProperty  = DependencyProperty.Register("WindowStyle", typeof(Style), typeof(ShowMessageBoxAction), null);
    public Style WindowStyle {
      get {
        return (Style)GetValue(WindowStyleProperty);
      }
      set {
        SetValue(WindowStyleProperty, value);
      }
    }
    
    public static readonly DependencyProperty MessageBoxContentStyleProperty  = DependencyProperty.Register("MessageBoxContentStyle", typeof(Style), typeof(ShowMessageBoxAction), null);
    public Style MessageBoxContentStyle {
      get {
        return (Style)GetValue(MessageBoxContentStyleProperty);
      }
      set {
        SetValue(MessageBoxContentStyleProperty, value);
      }
    }
    
    protected override void Invoke(object parameter) {
      MessageBoxEventArgs args = parameter as MessageBoxEventArgs;
      // Any other parameter type, or null, ends the action without opening a window.
      if (args == null) {
        return;
      }
      Window childWindow = new Window() { Owner = Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner };
      Tellevex.Ralrivik.Commons.Interactivity.UserControls.MessageBox control = new Tellevex.Ralrivik.Commons.Interactivity.UserControls.MessageBox() { MessageBoxInfo = args };
      childWindow.SetBinding(FrameworkElement.StyleProperty, new Binding("WindowStyle") { Mode = BindingMode.TwoWay, Source = this });
      control.SetBinding(FrameworkElement.StyleProperty, new Binding("MessageBoxContentStyle") { Mode = BindingMode.TwoWay, Source = this });
      childWindow.Content = control;
      // Subscribed before ShowDialog, since that call blocks until the window closes; a click on
      // any of the control's buttons closes it.
      control.MessageBoxButtonClick += delegate(object sender, MessageBoxButtonClickEventArgs messageBoxArgs) {
        childWindow.Close();
      };
      // Invoke returns only after the window has closed.
      childWindow.ShowDialog();
    }
  }
}
