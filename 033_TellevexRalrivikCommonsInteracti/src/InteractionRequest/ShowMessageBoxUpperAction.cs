/*
 * Declares the same two style properties as ShowMessageBoxAction, registered under this class, for
 * a trigger action attached to a FrameworkElement. Its Invoke only casts the parameter to
 * MessageBoxEventArgs and opens no window.
 */
namespace Tellevex.Ralrivik.Commons.Interactivity.InteractionRequest {
  using System.Windows;
  using System.Windows.Interactivity;
  using Tellevex.Ralrivik.Commons.Interactivity.UserControls;
  
  public class ShowMessageBoxUpperAction : TriggerAction<FrameworkElement> {
    private Window TargetChildWindow {
      get;
      set;
    }
    
    /// <summary>
    /// Registered with owner type ShowMessageBoxUpperAction, so the name WindowStyle does not clash
    /// with the registration in ShowMessageBoxAction.
    /// </summary>
    public static readonly DependencyProperty WindowStyleProperty  = DependencyProperty.Register("WindowStyle", typeof(Style), typeof(ShowMessageBoxUpperAction), null);
    public Style WindowStyle {
      get {
        return (Style)GetValue(WindowStyleProperty);
      }
      set {
        SetValue(WindowStyleProperty, value);
      }
    }
    
    public static readonly DependencyProperty MessageBoxContentStyleProperty  = DependencyProperty.Register("MessageBoxContentStyle", typeof(Style), typeof(ShowMessageBoxUpperAction), null);
    public Style MessageBoxContentStyle {
      get {
        return (Style)GetValue(MessageBoxContentStyleProperty);
      }
      set {
        SetValue(MessageBoxContentStyleProperty, value);
      }
    }
    
    protected override void Invoke(object parameter) {
      // The cast yields null for any parameter that is not MessageBoxEventArgs.
      MessageBoxEventArgs args = parameter as MessageBoxEventArgs;
    }
    
    private void ChildWindow_Loaded(object sender, RoutedEventArgs e) {
    }
  }
}
