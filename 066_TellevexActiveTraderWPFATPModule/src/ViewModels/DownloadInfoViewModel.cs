/*
 * View model for the upgrade prompt dialog, where the user either downloads now or picks a
 * reminder interval. ActivatePane reads Version and IsOptional from the first LocalContext entry,
 * and the IsOptional setter fills in the tip, heading and button texts. Changing SelectedOption
 * recomputes the tip, taking it from the reminder table when IsDownload is false. OK maps the
 * choice to a RemindMeOption and writes it, plus the current time, to the registry only for a
 * deferred optional upgrade. It then sets DialogResult, which the view watches in order to close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Reflection;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.WPF.ATP.Commons.Utilities;
using Tellevex.ActiveTrader.WPF.ATP.Modules.Upgrade.Enum;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.PAL;
using Tellevex.Kali.CommonUI.PAL;
using Tellevex.Kali.CommonUI.Services;
using IConfiguration = Tellevex.Kali.Common.Abstractions.IConfiguration;

namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Upgrade.ViewModels
{
    /// <summary>
    /// Each MEF import gets its own instance, so dialog state is never shared between prompts.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DownloadInfoViewModel : ObservableObject, IViewModel, IActivate
    {
        #region Fields/Const

        /// <summary>
        /// These labels are shown to the user through Remind and also serve as the case keys in
        /// GetTipText and ExecuteYesCommand, so editing one label changes both what is displayed
        /// and how the choice is mapped.
        /// </summary>
        private const string NextStartup = "At Next Start Up";
        private const string NextStartupTip = "You will receive the update notification pop-up and be presented these same options the next time you start up ATP.";
        private const string InDay = "In One Day";
        private const string InDayTip = "You will receive the update notification pop-up and be presented these same options in 24 hours.";
        private const string InWeek = "In One Week";
        private const string InWeekTip = "You will receive the update notification pop-up and be presented these same options one week from today.";
        private const string InMonth = "In One Month";
        private const string InMonthTip = "You will receive the update notification pop-up and be presented these same options one month from today.";
        private const string Never = "Never";
        private const string NeverTip = "";
        private const string Downloads = "Download";
        private const string DownloadTip = "Click OK to start the download process. This will not affect your current activity as ATP will download in the background.";
        private const string DownloadRequiredTip = "Click OK to start the download process. This is a required download. Hitting Cancel will shutdown ATP";
        private const string RequiredText = "An upgrade to the newest version of Active Trader Pro is required";
        private const string OptionalText = "An upgrade to the newest version of Active Trader Pro is available";
        /// <summary>
        /// Configuration dictionary key read by ExecuteWhatsNewCommand, whose "url" entry is the
        /// page that gets opened.
        /// </summary>
        private const string WhatsNewURL = "WhatsNewURL";
        private const string OptionalDownloadContent = "Install Now";
        private const string RequiredDownloadContent = "Download Now";

        private string _version;
        private string _versionText;
        private List<string> _remind;
        /// <summary>
        /// Starts on the download tip, matching the IsDownload default of true.
        /// </summary>
        private string _tiptext = DownloadTip;
        ILog _logger;
        private bool _isOptional;
        /// <summary>
        /// Starts on the first Remind entry. Because the SelectedOption setter ignores an unchanged
        /// value, choosing At Next Start Up first does not recompute the tip.
        /// </summary>
        private string _selectedOption = NextStartup;
        /// <summary>
        /// True by default, so pressing OK without switching modes means download now.
        /// </summary>
        private bool _isDownload = true;

        #endregion

        #region Properties

        /// <summary>
        /// Resolved lazily, which means configuration is first touched only when the What's New
        /// command runs.
        /// </summary>
        [Import]
        public Lazy<IConfiguration> Configuration { get; set; }

        /// <summary>
        /// Setting Version also fills _versionText from the format string with the version
        /// inserted. It writes the field directly rather than going through VersionText, so the
        /// only notification raised is for Version.
        /// </summary>
        public string Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
                _versionText = String.Format("Recent Enchancements in {0}", value);
                RaisePropertyChanged("Version");
            }
        }
        public List<string> Remind
        {
            get
            {
                return _remind;
            }
            set
            {
                _remind = value;
                RaisePropertyChanged("Remind");
            }
        }

        public bool IsDownload
        {
            get
            {
                return _isDownload;
            }
            set
            {
                _isDownload = value;
                RaisePropertyChanged(Downloads);
            }
        }
        public string TipText
        {
            get
            {
                return _tiptext;
            }
            set
            {
                _tiptext = value;
                RaisePropertyChanged("TipText");
            }
        }

        public string SelectedOption
        {
            get
            {
                return _selectedOption;
            }
            set
            {
                // Only a changed value does anything. In reminder mode the tip is looked up from
                // the selected label; in download mode the tip and heading are reset according to
                // IsOptional.
                if (value != _selectedOption)
                {
                    _selectedOption = value;
                    if (!IsDownload)
                    {
                        TipText = GetTipText();
                    }
                    else
                    {
                        // An optional upgrade gets the background-download wording, and a required
                        // one gets the wording that says Cancel shuts the application down.
                        if (IsOptional)
                        {
                            TipText = DownloadTip;
                            UpgradeText = OptionalText;
                        }
                        else
                        {
                            TipText = DownloadRequiredTip;
                            UpgradeText = RequiredText;
                        }
                    }
                    RaisePropertyChanged("SelectedOption");
                };
            }
        }


        public string VersionText
        {
            get
            {
                return _versionText;
            }
            set
            {
                _versionText = value;
                RaisePropertyChanged("VersionText");
            }
        }

        public bool IsOptional
        {
            get
            {
                return _isOptional;
            }
            set
            {
                // Every set rewrites TipText, UpgradeText and DownloadText, even when the value is
                // unchanged. True gives the optional tip, heading and Install Now; false gives the
                // required tip, heading and Download Now.
                _isOptional = value;
                if (value)
                {
                    TipText = DownloadTip;
                    UpgradeText = OptionalText;
                    DownloadText = OptionalDownloadContent;
                }
                else
                {
                    TipText = DownloadRequiredTip;
                    UpgradeText = RequiredText;
                    DownloadText = RequiredDownloadContent;
                }
                RaisePropertyChanged("IsOptional");
            }
        }

        public string UpgradeText { get; set; }

        public string DownloadText { get; set; }

        public ICommand WhatsNewCommand { get; set; }

        public ICommand OkCommand { get; set; }

        public ICommand CancelCommand { get; set; }

        /// <summary>
        /// Stays null until OK or Cancel is pressed.
        /// </summary>
        private bool? dialogResult;

        /// <summary>
        /// Gets/Sets the property that determines the value returned when the user clicks the OK button.
        /// </summary>
        public bool? DialogResult
        {
            get
            {
                return dialogResult;
            }
            // Each set raises a DialogResult change, and DownloadInfoView copies that value onto
            // its window.
            set
            {
                dialogResult = value;
                RaisePropertyChanged("DialogResult");
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// MEF supplies the logger. The Remind list is filled in a fixed order, from At Next Start
        /// Up to Never, and it has no Download entry.
        /// </summary>
        [ImportingConstructor]
        public DownloadInfoViewModel(ILog logger)
        {
            OkCommand = new RelayCommand(ExecuteYesCommand);
            CancelCommand = new RelayCommand(ExecuteNoCommand);
            WhatsNewCommand = new RelayCommand(ExecuteWhatsNewCommand);
            this._logger = logger;
            _remind = new List<string>();
            _remind.Add(NextStartup);
            _remind.Add(InDay);
            _remind.Add(InWeek);
            _remind.Add(InMonth);
            _remind.Add(Never);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Maps the selected reminder label to its explanatory tip. Never maps to an empty tip.
        /// </summary>
        private string GetTipText()
        {
            string tipText = string.Empty;
            switch (SelectedOption)
            {
                case NextStartup:
                    tipText = NextStartupTip;
                    break;
                case InDay:
                    tipText = InDayTip;
                    break;
                case InWeek:
                    tipText = InWeekTip;
                    break;
                case InMonth:
                    tipText = InMonthTip;
                    break;
                case Never:
                    tipText = NeverTip;
                    break;
                default:
                    if (IsOptional)
                    {
                        tipText = DownloadRequiredTip;
                    }
                    else
                    {
                        tipText = DownloadTip;
                    }
                    break;
            }
            return tipText;
        }

        /// <summary>
        /// Example: IsDownload false, SelectedOption In One Week and IsOptional true store
        /// IN_ONE_WEEK (2) under RemindMe and the current time under RemindMeStoredDate, then close
        /// with DialogResult false.
        /// </summary>
        private void ExecuteYesCommand()
        {
            // Starts as DOWNLOAD_NOW, so a SelectedOption that matches none of the labels is
            // treated as a download in the check below.
            RemindMeOption remindme = RemindMeOption.DOWNLOAD_NOW;
            if (IsDownload)
            {
                remindme = RemindMeOption.DOWNLOAD_NOW;
            }
            else
            {
                switch (SelectedOption)
                {
                    case NextStartup:
                        remindme = RemindMeOption.AT_NEXT_START_UP;
                        break;
                    case InDay:
                        remindme = RemindMeOption.IN_ONE_DAY;
                        break;
                    case InWeek:
                        remindme = RemindMeOption.IN_ONE_WEEK;
                        break;
                    case InMonth:
                        remindme = RemindMeOption.IN_ONE_MONTH;
                        break;
                    case Never:
                        remindme = RemindMeOption.NEVER;
                        break;

                }
            }
            // A required upgrade never stores a reminder, and neither does a download-now choice.
            // Only a deferred optional upgrade reaches the registry.
            if (IsOptional && remindme != RemindMeOption.DOWNLOAD_NOW)
            {

                SetRemindMeOption(remindme);
                // The option is written before the date it was stored, and the two writes succeed
                // or fail independently.
                SetLastStoredDate(DateTime.Now);
            }
            // True is returned only in download mode. A deferred reminder closes the dialog with
            // false, just as Cancel does.
            if (IsDownload)
            {
                DialogResult = true;
            }
            else
            {
                DialogResult = false;
            }
        }
        /// <summary>
        /// Closes the dialog without writing anything to the registry.
        /// </summary>
        private void ExecuteNoCommand()
        {
            DialogResult = false;
        }
        /// <summary>
        /// Opens the "url" value from the WhatsNewURL configuration dictionary with Process.Start.
        /// If that key is absent, nothing happens.
        /// </summary>
        private void ExecuteWhatsNewCommand()
        {
            string url = string.Empty;
            var configDict = Configuration.Value.GetDictionary(WhatsNewURL);
            if (configDict.TryGetValue<string>("url", out url))
            {
                System.Diagnostics.Process.Start(url);
            }
        }
        /// <summary>
        /// Stores the enum's integer value as text under the registry value RemindMe, for example
        /// IN_ONE_MONTH is stored as "3". A failed write is not logged here.
        /// </summary>
        private void SetRemindMeOption(RemindMeOption remindMe)
        {
            ModifyRegistry modifyRegistry = new ModifyRegistry(_logger);
            int optionValue = (int)remindMe;
            bool success = modifyRegistry.Write("RemindMe", optionValue.ToString());
            if (success)
            {
                _logger.Debug(MethodInfo.GetCurrentMethod(), "RemindMe" + "->" + optionValue.ToString());
            }
        }
        #endregion


        #region IViewModel Members


        /// <summary>
        /// Uses DateTime.ToString(), so the stored text follows the current culture's date and time
        /// format.
        /// </summary>
        public void SetLastStoredDate(DateTime lastStoredDate)
        {
            ModifyRegistry modifyRegistry = new ModifyRegistry(_logger);
            bool success = modifyRegistry.Write("RemindMeStoredDate", lastStoredDate.ToString());
            if (success)
            {
                _logger.Debug(MethodInfo.GetCurrentMethod(), "RemindMeStoredDate" + "->" + lastStoredDate.ToString());
            }
        }

        public ToolProperties ToolLayoutProperties { get; set; }

        public List<Context> LocalContext { get; set; }

        public bool IsBusy { get; set; }

        /// <summary>
        /// Always empty for this dialog.
        /// </summary>
        public string ToolsInUseName
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Always None, so no view action is requested.
        /// </summary>
        public ViewAction NeedViewAction
        {
            get { return ViewAction.None; }
        }

        #endregion

        #region IActivate Members

        /// <summary>
        /// Only the first context entry is read, and both keys are optional. A missing IsOptional
        /// leaves it false without running its setter, so TipText keeps the download tip and
        /// UpgradeText stays null. An IsOptional value that is not a bool makes the unboxing cast
        /// throw.
        /// </summary>
        public void ActivatePane()
        {
            if (LocalContext != null && LocalContext.Count > 0)
            {
                if (LocalContext[0].ContainsKey("Version"))
                {
                    Version = LocalContext[0]["Version"].ToString();
                }
                if (LocalContext[0].ContainsKey("IsOptional"))
                {
                    IsOptional = (bool)LocalContext[0]["IsOptional"];
                }

            }
        }

        public void Deactivate()
        {

        }

        /// <summary>
        /// Deactivation is never blocked.
        /// </summary>
        public bool CanDeactivate()
        {
            return true;
        }

        public bool IsReuseable
        {
            get;
            set;
        }

        #endregion

        #region IDockableView Members

        public void SavingToolInLayout()
        {

        }

        #endregion

    }
}
