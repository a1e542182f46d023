/*
 * Holds the main window's state, size and position as bindable properties. Each setter stores the
 * value in its backing field, then raises a property-changed notification under the property's
 * name. The constructor starts the window Normal at 1280 by 800; left and top stay 0 until set.
 */
using System.ComponentModel.Composition;
using Tellevex.Kali.Common.PAL;
using System.Windows;

namespace Tellevex.ActiveTrader.WPF.ATP.Commons.BusinessObjects
{
    /// <summary>
    /// Export with a Shared policy makes the composition container hand one single instance to
    /// every importer, so all parts share the same window values.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ApplicationModel : ObservableObject
    {
        public ApplicationModel()
        {
            CurrentWindowState = WindowState.Normal;
            // Setting the window width and height to the preset width and height values.
            WindowWidth = 1280;
            WindowHeight = 800;
        }

        public WindowState CurrentWindowState
        {
            get { return this._windowState; }
            // Notifies even when the value is unchanged; every setter passes its name as a
            // literal, so renaming a property means renaming its string too.
            set
            {
                this._windowState = value;
                this.RaisePropertyChanged("CurrentWindowState");
            }
        }

        public int WindowHeight
        {
            get { return this._windowHeight; }
            set
            {
                this._windowHeight = value;
                this.RaisePropertyChanged("WindowHeight");
            }
        }

        public int WindowWidth
        {
            get { return this._windowWidth; }
            set
            {
                this._windowWidth = value;
                this.RaisePropertyChanged("WindowWidth");
            }
        }


        public int WindowLeft
        {
            get { return this._windowLeft; }
            set
            {
                this._windowLeft = value;
                this.RaisePropertyChanged("WindowLeft");
            }
        }

        public int WindowTop
        {
            get { return this._windowTop; }
            set
            {
                this._windowTop = value;
                this.RaisePropertyChanged("WindowTop");
            }
        }

        private System.Windows.WindowState _windowState;

        private int _windowHeight;
        private int _windowWidth;
        private int _windowLeft;
        private int _windowTop;
    }
}
