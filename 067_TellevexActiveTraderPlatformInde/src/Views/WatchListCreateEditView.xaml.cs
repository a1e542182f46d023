/*
 * Modal dialog for creating or editing a watch list. It waits for its view model to finish a save,
 * then either ends with a true dialog result or shows a message saying why the save failed. The
 * constructor makes the view model the data context and subscribes to its property changes. The
 * handler acts only when IsBusy turns false while a save request is pending, which _editClicked
 * tracks. A name-already-exists error offers a Yes/No prompt that reruns the update command on
 * Yes, and closing the window unsubscribes from the view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    [Export("WatchListCreateEditView", typeof(ATModalWindow))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class WatchListCreateEditView : ATModalWindow
    {
        /// <summary>
        /// Set at construction and on each create/save click, and cleared only after a successful
        /// save, so IsBusy changes outside a pending save show no message.
        /// </summary>
        bool _editClicked;
        #region Constructor

        /// <summary>
        /// WatchListCreateEditView constructor
        /// </summary>
        [ImportingConstructor]
        public WatchListCreateEditView(IWatchListEditViewModel viewModel)
        {
            InitializeComponent();

            // data context must be viewmodel - it is used to bind data/commands to controls
            this.DataContext = viewModel;
            viewModel.PropertyChanged += OnViewModelPropertyChanged;

            nameTextBox.Focus();
            _editClicked = true;

            // Hooked here so the property-changed subscription is removed when the window closes.
            Closing += OnWatchListCreateEditViewClosing;
        }

        #endregion

        #region ViewModel event handler

        void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Names are lowered before matching, so "IsBusy" arrives here as "isbusy".
            switch (e.PropertyName.ToLowerInvariant())
            {
                case "isbusy":
                    {
                        var vm = sender as IWatchListEditViewModel;
                        // Only a finished operation (IsBusy false) during a pending save is
                        // handled; the cast takes the sender to be the edit view model.
                        if (_editClicked && vm.IsBusy == false)
                        {
                            // The buttons are re-enabled here because the Yes path below disables
                            // them while the update reruns.
                            buttonsContainer.IsEnabled = true;
                            string messageTitle;
                            string messageBody;
                            MessageButtonType buttonType = MessageButtonType.Ok;
                            switch (vm.SaveError)
                            {
                                case WatchListError.None:
                                    // Setting DialogResult to true ends the dialog with success;
                                    // the empty strings only satisfy definite assignment for the
                                    // shared message code below.
                                    DialogResult = true;
                                    messageTitle = string.Empty;
                                    messageBody = string.Empty;
                                    break;
                                case WatchListError.NoSymbolEntered:
                                    messageTitle = "No Symbol Entered";
                                    messageBody = "You need at least one symbol in a watch list.";
                                    break;
                                case WatchListError.NoWatchListNameEntered:
                                    messageTitle = "No Watch List Name Entered";
                                    messageBody = "Enter a name for your watch list";
                                    break;
                                case WatchListError.WatchListCannotBeSaved:
                                    messageTitle = "We can't save your watch list at this time";
                                    messageBody = "It's a temporary issue. Please try again later.";
                                    break;
                                case WatchListError.WatchListNameExists:
                                    messageTitle = "This name Is Already Being Used";
                                    // For a name of "Tech" the body reads: A watch list called
                                    // "Tech" already exists, followed by the replace question with
                                    // Yes and No buttons.
                                    messageBody = string.Format("A watch list called \"{0}\" already exists. Do you\nwant to replace it?", vm.WatchListName);
                                    buttonType = MessageButtonType.YesNo;
                                    break;
                                // Both of these errors return without a message and leave
                                // _editClicked set, so the next drop of IsBusy is still handled.
                                case WatchListError.UnknownSymbolEntered:
                                    return;
                                case WatchListError.InvalidWatchListName:
                                    return;
                                default:
                                    messageTitle = "Unknown Error";
                                    messageBody = "Unknown error. Please try again later.";
                                    break;
                            }

                            // Only the None case above sets DialogResult to true. Clearing the
                            // flag stops later busy changes from opening messages.
                            if (DialogResult == true)
                            {
                                _editClicked = false;
                                return;
                            }
                            var message = new ATMessageWindow(messageTitle, messageBody, buttonType);
                            if (buttonType == MessageButtonType.YesNo)
                            {
                                // The answer is read when the message window closes. On Yes the
                                // buttons are locked and the update command runs again. Its
                                // completion comes back through this same handler when IsBusy
                                // falls, with _editClicked still set.
                                message.Closed += (s, evt) =>
                                {
                                    ATMessageWindow mb = s as ATMessageWindow;
                                    if (mb != null)
                                    {
                                        if (mb.DialogResult.HasValue && mb.DialogResult.Value)
                                        {
                                            buttonsContainer.IsEnabled = false;
                                            vm.UpdateWatchListCommand.Execute(null);
                                        }
                                    }
                                };
                            }
                            // ShowDialog blocks until the message is dismissed.
                            message.ShowDialog();
                        }
                        break;
                    }
            }
        }

        #endregion

        #region Control event handler

        /// <summary>
        /// Called when the "Create / Save" button is clicked.
        /// </summary>
        void OnCreateButtonClicked(object sender, RoutedEventArgs e)
        {
            // Marks a pending save, so that the next time IsBusy drops to false the outcome is
            // reported.
            _editClicked = true;
        }


        /// <summary>
        /// Called when the "Cancel" button is clicked.
        /// </summary>
        void OnCancelButtonClicked(object sender, RoutedEventArgs e)
        {
            // The dialog result is set to false before the view model's cancel command runs.
            DialogResult = false;
            IWatchListEditViewModel vm = DataContext as IWatchListEditViewModel;
            vm.CancelUpdateWatchListCommand.Execute(null);
        }

        #endregion

        /// <summary>
        /// Moves focus out of the grid. Tab without Shift, which includes Ctrl+Tab, goes to the
        /// create/apply button. Shift+Tab goes to the name box. Return goes to the create/apply
        /// button. The event counts as handled when EscapeGridToElement returns true.
        /// </summary>
        private void CheckTabToCreateOrApplyButton(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Tab
                && Keyboard.Modifiers != ModifierKeys.Shift)
            {
                e.Handled = RadGridHelper.EscapeGridToElement(watchListGrid, sender as Control, createOrApplyButton);
            }
            else if (e.Key == System.Windows.Input.Key.Tab
                    && Keyboard.Modifiers == ModifierKeys.Shift)
            {
                e.Handled = RadGridHelper.EscapeGridToElement(watchListGrid, sender as Control, nameTextBox);
            }
            else if (e.Key == System.Windows.Input.Key.Return)
            {
                e.Handled = RadGridHelper.EscapeGridToElement(watchListGrid, sender as Control, createOrApplyButton);
            }
        }

        /// <summary>
        /// Detaches the handler so the view model no longer holds a reference to this closed window
        /// or calls into it.
        /// </summary>
        void OnWatchListCreateEditViewClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var viewModel = DataContext as IWatchListEditViewModel;
            if (viewModel != null)
                viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }
    }
}
