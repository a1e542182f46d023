using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.WPF.ATP.Commons.Extensions
{
    public static class WindowExtensions
    {
        ///<summary>
        /// The windows parent property is being used to set ownership.
        /// Owner = windows parents
        /// There is a need to keep track of windows that have opened child windows.
        /// List is needed to hold one or more parent window.
        ///</summary>
        private static List<Window> parentWindows;

        /// <summary>
        /// The stack starts empty: below the modal tools stands whatever MainWindow is when a
        /// window is shown (the shell, once it is up).
        /// </summary>
        static WindowExtensions() 
        {
            parentWindows = new List<Window>();
        }

        /// <summary>
        /// Shows the window modally, owned by the most recently opened modal tool, so nested
        /// dialogs stack correctly. A null window returns false without showing anything.
        /// </summary>
        public static bool? ShowModalTool(this Window window, Context context)
        {
            bool? showDialog = false;
            if (window != null)
            {
                // Set the LocalContext on the ToolViewModel if it is an IActivate
                IActivate activate = null;
                if (window is IActivate)
                {
                    activate = window as IActivate;
                }
                else if (window.DataContext != null && window.DataContext is IActivate)
                {
                    activate = window.DataContext as IActivate;
                }

                if (activate != null)
                {
                    List<Context> localContext = new List<Context>();
                    localContext.Add(context);
                    activate.LocalContext = localContext;
                    // An IActivate receives a one-item context list and is activated before
                    // showing, then deactivated after the dialog closes.
                    activate.ActivatePane(); // Setting the context will not cause deactivate to happen
                }

                // Owner is a part of the window that I want i.e. window.Owner = windows parent
                // Taken before this window is pushed. The first window the application creates
                // (the login, before the shell) is itself the MainWindow, and gets no owner.
                if (window.Owner == null && MainWindow(window) != window)
                {
                    window.Owner = MainWindow(window);
                }

                // Need to know who the parent is as well as the child windows
                parentWindows.Add(window);

                // Blocks until closed. While open, this window is the owner for any tool opened
                // from it, and it is popped once ShowDialog returns.
                showDialog = window.ShowDialog();

                parentWindows.Remove(window);

                if (activate != null)
                {
                    activate.Deactivate();
                }
            }

            return showDialog;
        }

        /// <summary>
        /// Returns the last pushed window. Reading Application.MainWindow from a non-UI thread
        /// throws InvalidOperationException, which yields null.
        /// </summary>
        public static Window GetMainWindow()
        {
            try
            {
                if (parentWindows != null && parentWindows.Count > 0)
                { 
                    return parentWindows[parentWindows.Count - 1]; 
                }
                else
                { 
                    return Application.Current.MainWindow; 
                }
            }
            catch (InvalidOperationException) {return null;}
        }

        public static int? GetWindowHandle(Window window)
        {
            int? ret = null;

            // A handle is only returned once the window is loaded; otherwise null.
            if (window != null && window.IsLoaded)
            {
                ret = new WindowInteropHelper(window).Handle.ToInt32();
            }

            return ret;
        }

        public static Window MainWindow(this Window window)
        {
            return GetMainWindow();
        }

        public static int? MainWindowHandle(this Window window)
        {
            return WindowExtensions.GetWindowHandle(WindowExtensions.GetMainWindow());
        }

        public static int? WindowHandle(this Window window)
        {
            return WindowExtensions.GetWindowHandle(window);
        }
    }
}
