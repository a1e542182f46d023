/*
 * Drives a chart tool by wrapping a tab chart view model taken from the composition container and
 * tying it to the base quote view model's symbol handling. Setting DisplaySymbol validates the
 * symbol, updates the link and error state, and calls RequestQuote, which passes the symbol to the
 * chart context and asks the chart for data. Two subject subscriptions copy chart changes into the
 * layout context and map user actions to analytics messages. The chart's saved view is restored by
 * SeedTicket and written back when the layout is saved. The subscriptions and the chart export are
 * released only when Deactivate runs on a non-reusable instance.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;

using Tellevex.AdvancedChart.Enums;
using Tellevex.AdvancedChart.Common;
using Tellevex.AdvancedChart.Common.Contracts;
using Tellevex.AdvancedChart.Common.Enums;
using Tellevex.AdvancedChart.Common.Extensions;
using Tellevex.AdvancedChart.Subjects;

using Tellevex.Ralrivik.Commons.Reactive;

using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.PAL;
using Tellevex.Kali.CommonUI.Services;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// Because the part is non-shared, every import gets its own view model and therefore its own
    /// chart model.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ChartViewModel : BaseQuoteViewModel
    {
        private ILog _logger;
        private ITabChartViewModel _chartModel;
        private ISubjectSubscriptionService _subjectSubscriptionService;
        private ChartApplicationService _chartApplicationService;
        private IConfiguration _productConfig;
        /// <summary>
        /// The Lazy export is kept so Deactivate can hand that same export back to the container;
        /// ChartModel holds its value.
        /// </summary>
        private Lazy<ITabChartViewModel> _chartViewModel;
        /// <summary>
        /// This subscription and the next are disposed only when Deactivate runs on a non-reusable
        /// instance.
        /// </summary>
        private IDisposable _userActionSubscription;
        private IDisposable _chartChangedSubscription;
        
        #region Constructors 

        /// <summary>
        /// Assigning ChartModel here runs SeedTicket at once, so a saved view is applied if a local
        /// context already exists.
        /// </summary>
        [ImportingConstructor]
        public ChartViewModel(
            ILog logger, 
            ChartApplicationService appService, 
            ISubjectSubscriptionService subjectSubscriptionService, 
            IConfiguration productConfig)
        {
            _logger = logger;
            _chartApplicationService = appService;
            _subjectSubscriptionService = subjectSubscriptionService;
            _productConfig = productConfig;

            this.ToolsInUseName = "Chart";

            // GetExport returns a Lazy wrapper, and reading Value creates the chart model.
            _chartViewModel = ClassFactory.Container.GetExport<ITabChartViewModel>();
            this.ChartModel = _chartViewModel.Value;

            // Being reusable makes Deactivate clear the chart but keep the chart model, the
            // subscriptions and the commands.
            this.IsReuseable = true;
            this.ConflationLevel = ConflationLevel.HighFrequency;

            SubscribeToChartEvents();
            InitializeCommands();
        }

        private void SubscribeToChartEvents()
        {
            // Chart changes are published for every chart, so each one is filtered to this
            // instance's chart before its serialized view is stored under "CurrentView", the key
            // SavingToolInLayout writes and SeedTicket reads.
            _chartChangedSubscription = _subjectSubscriptionService.GetEvent<ChartChangedSubject>()
                .Subscribe(change =>
                {
                    if (this.ChartModel != null && this.ChartModel == change.TabChartViewModel)
                    {
                        this.ToolLayoutProperties.ToolContext["CurrentView"] = ChartModel.CurrentView.Serialize();
                    }
                }
                );

            // Maps this chart's user actions to analytics names; for example, a Draw action from
            // the Indicator menu yields "Chart_Indicators".
            _userActionSubscription = _subjectSubscriptionService.GetEvent<UserActionSubject>()
                .Subscribe(userActionSubject =>
                {
                    if (this.ChartModel != null && this.ChartModel == userActionSubject.TabChartViewModel)
                    {
                        string omnitureMessage = string.Empty;
                        // Any action type or menu combination not listed leaves the message empty,
                        // so nothing is published for it.
                        switch (userActionSubject.ActionType)
                        {
                            case UserActionType.Draw:
                                omnitureMessage =
                                    userActionSubject.MenuType == ChartViewMenuType.Draw ?
                                            "Chart_Draw" :
                                            userActionSubject.MenuType == ChartViewMenuType.Indicator ?
                                                "Chart_Indicators" :
                                                string.Empty;
                                break;

                            case UserActionType.MenuItem:
                                omnitureMessage =
                                    userActionSubject.MenuItemType == ChartMenuItemType.SaveAsImage ?
                                        "Save_Chart" :
                                        userActionSubject.MenuItemType == ChartMenuItemType.ChartStyle ?
                                            "Chart_Settings" :
                                            string.Empty;
                                break;
                        }

                        if (!string.IsNullOrEmpty(omnitureMessage))
                        {
                            OmnitureSubject reportMsg = new OmnitureSubject
                            {
                                SourceViewname = ToolLayoutProperties.ContractName,
                                Event = OmnitureEvent.AnalyticsDataAndDashboard,
                                Source = OmnitureSource.StandaloneTickets,
                                TargetAction = omnitureMessage
                            };

                            // The report goes to every observer of the shared OmnitureSubject
                            // messaging instance.
                            MessagingService<OmnitureSubject>.Instance.NotifyObservers(reportMsg);
                        }
                    }
                }
                );
        }

        /// <summary>
        /// The toggle commands flip a setting on whichever advanced chart is selected when they
        /// run, so running one twice restores the original value.
        /// </summary>
        private void InitializeCommands()
        {
            //Right clicking on chart popup items
            ExportToCSVCommand = new RelayCommand<object>((obj) =>
            {
                Export(ExportFileType.CSV);
            }
            );

            ExportToExcelCommand = new RelayCommand<object>((obj) =>
            {
                Export(ExportFileType.XLS);
            }
            );

            SaveAsImageCommand = new RelayCommand<object>((obj) =>
            {
                ChartModel.SaveAsImage();
            }
            );
            //End of RightClicking menu commands

            ShowPreviousCloseCommand = new RelayCommand<object>((obj) =>
            {
                ChartModel.SelectedAdvancedChartViewModel.ChartSettings.ShowPreviousClose = !ChartModel.SelectedAdvancedChartViewModel.ChartSettings.ShowPreviousClose;
            }
            );

            ShowPriceVolumeCommand = new RelayCommand<object>((obj) =>
            {
                ChartModel.SelectedAdvancedChartViewModel.ChartSettings.ShowPriceVolumeDistribution = !ChartModel.SelectedAdvancedChartViewModel.ChartSettings.ShowPriceVolumeDistribution;
            }
            );

            ShowTabsCommand = new RelayCommand<object>((obj) =>
            {
                ChartModel.CurrentView.ShowTabHeader = !ChartModel.CurrentView.ShowTabHeader;
            }
            );

            ShowVolumeCommand = new RelayCommand<object>((obj) =>
            {
                ChartModel.SelectedAdvancedChartViewModel.ChartSettings.ShowVolume = !ChartModel.SelectedAdvancedChartViewModel.ChartSettings.ShowVolume;
            }
            );

            ShowExtendedHoursCommand = new RelayCommand<object>((obj) =>
            {
                ChartModel.SelectedAdvancedChartViewModel.ChartSettings.ShowExtendedHours = !ChartModel.SelectedAdvancedChartViewModel.ChartSettings.ShowExtendedHours;
            }
            );
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// A new chart model has the saved view applied before the change is raised, so bindings
        /// see the restored view; assigning null skips seeding.
        /// </summary>
        public ITabChartViewModel ChartModel
        {
            get
            {
                return _chartModel;
            }
            set
            {
                if (_chartModel != value)
                {
                    _chartModel = value;
                    this.SeedTicket();
                    RaisePropertyChanged("ChartModel");
                }
            }
        }

        /// <summary>
        /// Display Symbol
        /// Overrided DisplaySymbol so we can provide Streaming Service
        /// This is a kind of hack, once all View Model have adopted new interface or changed the architectural design, we can move this back to BaseQuoteViewModel
        /// 
        /// </summary>
        public override string DisplaySymbol
        {
            // The first entry of _symbolList is the displayed symbol; an empty list reads as null.
            get
            {
                // Make sure there is a symbol
                if (_symbolList.Count <= 0)
                {
                    return null;
                }

                return _symbolList[0];
            }
            set
            {
                // With no symbol yet, a non-blank value is adopted directly and a blank one is
                // ignored without any notification.
                if (_symbolList.Count == 0)
                {
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        this.ChangeSymbol(value);

                        if (this.ToolLayoutProperties.IsLinked)
                        {
                            this.GlobalContext.Symbol = value;
                        }


                        // Currencies skip the validity check; an unknown non-currency symbol gets
                        // an error and no symbol-list update, but a quote is still requested.
                        if (!IsCurrency(value) && IsInvalidSymbol(value))
                        {
                            this.SetError("DisplaySymbol", UnknownSymbolError);
                        }
                        else
                        {
                            this.ClearError("DisplaySymbol");
                            this.UpdateSymbolList();
                        }

                        RequestQuote();

                        RaisePropertyChanged("DisplaySymbol");
                    }

                    return;
                }

                // Streaming stops when the value is cleared or differs from the stored symbol;
                // stored "MSFT" with value "msft" compares equal after ToUpper, so streaming
                // continues.
                if (string.IsNullOrWhiteSpace(value) || _symbolList[0] != value.ToUpper())
                {
                    this.ClearError("DisplaySymbol");

                    // Stop streaming
                    StopStreaming();
                }

                // If symbol equals empty string, clear quote
                if (string.IsNullOrWhiteSpace(value))
                {
                    // A blank value is applied only if it differs from the current entry, so the
                    // previous symbol is recorded once.
                    if (_symbolList[0] != value)
                    {
                        this.PreviousSymbol = _symbolList[0];

                        this.ChangeSymbol(value);

                        if (this.ToolLayoutProperties.IsLinked)
                        {
                            this.GlobalContext.Symbol = value;
                        }

                        RaisePropertyChanged("DisplaySymbol");
                    }
                }
                else if (string.IsNullOrWhiteSpace(_symbolList[0]) ||
                        !_symbolList[0].Equals(value, StringComparison.OrdinalIgnoreCase)) // Sometimes symbol is received in UPPER CASE from QOS
                {               
                    // Save previous symbol
                    this.PreviousSymbol = _symbolList[0];

                    this.ChangeSymbol(value);

                    if (this.ToolLayoutProperties.IsLinked)
                    {
                        this.GlobalContext.Symbol = value;
                    }


                    // No ClearError is needed here because every value reaching this branch also
                    // failed the earlier comparison, which already cleared the error.
                    if (!IsCurrency(value) && IsInvalidSymbol(value))
                    {
                        this.SetError("DisplaySymbol", UnknownSymbolError);
                    }
                    else
                    {
                        this.UpdateSymbolList();
                    }

                    RequestQuote();

                    RaisePropertyChanged("DisplaySymbol");
                }
            }
        }

        public ICommand ExportToCSVCommand { get; private set; }

        public ICommand ExportToExcelCommand { get; private set; }

        /// <summary>
        /// This command and the next three pass through to the selected advanced chart and are null
        /// while there is no chart model.
        /// </summary>
        public ICommand ChangeChartStyleCommand
        {
            get { return ChartModel != null ? ChartModel.SelectedAdvancedChartViewModel.ChangeChartStyleCommand : null; }
        }

        public ICommand RestoreSettingsCommand
        {
            get { return ChartModel != null ? ChartModel.SelectedAdvancedChartViewModel.RestoreSettingsCommand : null; }
        }

        public ICommand RestoreTechnicalAnalysisCommand
        {
            get { return ChartModel != null ? ChartModel.SelectedAdvancedChartViewModel.RestoreTechnicalAnalysisCommand : null; }
        }

        public ICommand ChangePriceAxisCommand
        {
            get { return ChartModel != null ? ChartModel.SelectedAdvancedChartViewModel.ChangePriceAxisCommand : null; }
        }
        
        public ICommand SaveAsImageCommand { get; private set; }
        
        public ICommand ShowPreviousCloseCommand { get; private set; }

        public ICommand ShowPriceVolumeCommand { get; private set; }

        public ICommand ShowTabsCommand { get; private set; }

        public ICommand ShowVolumeCommand { get; private set; }

        public ICommand ShowExtendedHoursCommand { get; private set; }

        #endregion

        #region AWCI Interface Methods

        /// <summary>
        /// Clearing the chart, reapplying the saved view and raising ChartModel makes bindings
        /// refresh before the base class activates the pane.
        /// </summary>
        public override void ActivatePane()
        {
            this.ChartModel.Clear();
            this.SeedTicket();
            RaisePropertyChanged("ChartModel");

            base.ActivatePane();
        }

        /// <summary>
        /// The base layout state is saved first, and then the chart's current view is added to the
        /// tool context.
        /// </summary>
        public override void SavingToolInLayout()
        {
            base.SavingToolInLayout();

            if (this.ChartModel != null && this.ChartModel.CurrentView != null)
            {
                this.ToolLayoutProperties.ToolContext["CurrentView"] = this.ChartModel.CurrentView.Serialize();
            }
        }

        /// <summary>
        /// The chart is cleared on every deactivation, but the export, subscriptions and commands
        /// are released only when the instance is not reusable.
        /// </summary>
        public override void Deactivate()
        {
            // We clear in all cases when deactivated in chart.
            if (this.ChartModel != null)
            {
                this.ChartModel.Clear();
            }

            base.Deactivate();

            if (!this.IsReuseable)
            {
                // The export is released with the same Lazy it was obtained from; nulling
                // ChartModel afterwards skips SeedTicket because it checks for null.
                ClassFactory.Container.ReleaseExport<ITabChartViewModel>(_chartViewModel);
                this.ChartModel = null;
                _chartViewModel = null;

                if (_userActionSubscription != null)
                {
                    _userActionSubscription.Dispose();
                    _userActionSubscription = null;
                }

                if (_chartChangedSubscription != null)
                {
                    _chartChangedSubscription.Dispose();
                    _chartChangedSubscription = null;
                }

                this.ExportToExcelCommand = null;
                this.ShowPreviousCloseCommand = null;
                this.ShowPriceVolumeCommand = null;
                this.ShowTabsCommand = null;
                this.ShowVolumeCommand = null;
                this.ShowExtendedHoursCommand = null;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The base context symbol is set before base.RequestQuote and RequestData, so the chart
        /// context matches DisplaySymbol whether the tool is linked or not.
        /// </summary>
        public override void RequestQuote()
        {
            // We need to update Symbol here so that we could reccolect the view no matter it is linked or unlinked
            // Because it is changing between linked and unlinked at the run time, the ticket uses QuoteModel
            // But Chart uses QuoteModel.ContextViewModel.BaseContext, so we need to update it here.
            this.ContextViewModel.BaseContext.Symbol = this.DisplaySymbol;

            base.RequestQuote();

            if (ChartModel != null)
            {
                ChartModel.RequestData(DisplaySymbol);
            }
        }

        #endregion

        #region Private Methods
                
        /// <summary>
        /// Seed Ticket
        /// </summary>
        private void SeedTicket()
        {
            // Only the first local context entry is consulted, and a full serialized view takes
            // priority over a named preference; with no chart or an empty context nothing is
            // applied.
            if (ChartModel != null && this.LocalContext != null && this.LocalContext.Count > 0)
            {
                if (this.LocalContext[0].ContainsKey("CurrentView"))
                {
                    this.ChartModel.CurrentView = ChartPreferenceExtensions.Deserialize(this.LocalContext[0]["CurrentView"] as string);
                }
                else if (this.LocalContext[0].ContainsKey("CurrentViewName"))
                {
                    this.ChartModel.ApplyPreference(this.LocalContext[0]["CurrentViewName"] as string);
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// For CSV the filter becomes "Comma separated values files (*.csv)|*.csv|All files
        /// (*.*)|*.*", and the one-based FilterIndex of 1 preselects the CSV entry; any other file
        /// type gets a "txt" extension and only the all-files filter.
        /// </summary>
        private void Export(ExportFileType fileType)
        {
            string defaultExt = "txt";
            string filter = "All files (*.*)|*.*";

            switch (fileType)
            {
                case ExportFileType.CSV:
                    defaultExt = "csv";
                    filter = "Comma separated values files (*.csv)|*.csv" + "|" + filter;
                    break;

                case ExportFileType.XLS:
                    defaultExt = "xls";
                    filter = "Microsoft Excel Document (*.xls)|*.xls" + "|" + filter;
                    break;
            }

            global::Microsoft.Win32.SaveFileDialog newSaveFileDialog = new global::Microsoft.Win32.SaveFileDialog()
            {
                DefaultExt = defaultExt,
                Filter = filter,
                FilterIndex = 1
            };

            try
            {
                // ShowDialog returns a nullable bool, and only an explicit true writes a file, so
                // cancelling writes nothing.
                if (newSaveFileDialog.ShowDialog() == true)
                {

                    // The stream is disposed once the chart has written to it, and any exception
                    // from the dialog, file or export is logged and swallowed.
                    using (Stream exportStream = newSaveFileDialog.OpenFile())
                    {
                        ChartModel.Export(exportStream, fileType);
                    }
                }
            }
            catch (Exception exp)
            {
                _logger.Error("Error exporting the chart", exp);
            }
        }

        #endregion

        /// <summary>
        /// The method is exported as an Action&lt;string&gt; under the "ApplyTheme" contract, so
        /// composition can supply it as a theme delegate.
        /// </summary>
        [Export("ApplyTheme", typeof(Action<string>))]
        public void ApplyTheme(string theme)
        {
        }
    }
}
