/*
 * Backs the logging settings dialog. The constructor loads the current trace masks, conflation
 * rates, output switches and log folder from IConfigLog into bindable properties, along with a QA
 * override domain read from the current user's registry. The user edits checkboxes and picks rates
 * from fixed lists, and each rate setter records its choice in a shared dictionary. Apply folds
 * the checked flags into one TraceMasks value, pushes everything back to IConfigLog, writes a
 * changed domain to the registry and broadcasts the rates to observers. Save runs Apply and then
 * persists the masks and rates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.Kali.Common.PAL;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.CommonUI.PAL;
using Tellevex.Kali.Common.Services;
using Microsoft.Win32;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// MEF builds a new instance for each import instead of sharing one, so each dialog starts from
    /// the configuration as it stands at that moment.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class LoggerViewModel : ObservableObject
    {
        #region Constants

        private const string RegQaOverride = "QA-override";
        private const string RegAtpSubKey = @"SOFTWARE\Dratefen Investments\ActiveTraderPro";

        /// <summary>
        /// These keys are also the property names raised by the matching setters, so one string
        /// serves both as the dictionary key and as the change notification.
        /// </summary>
        private const string DepthOfBookConflationRateKey = "DepthOfBookConflationRate";
        private const string TradeConflationRateKey = "TradeConflationRate";
        private const string OptionChainConflationRateKey = "OptionChainConflationRate";
        #endregion 

        #region Private Members

        private bool _disposed;
        private IConfigLog _configLog;
        private List<int> _tradeConflationRates;
        private List<int> _optionChainConflationRates;
        private List<int> _depthOfBookConflationRates;
        private int _depthOfBookConflationRate;
        private int _optionChainConflationRate;
        private int _tradeConflationRate;
        /// <summary>
        /// Holds only the rates that a setter actually changed. A rate never moved from its default
        /// of 0 is absent, so Configure and SaveConflationRates can receive a partial dictionary.
        /// </summary>
        private readonly IDictionary<string, int> _selectedConflationRates;
        private List<LogFlag> _logFlags;
        private string _directoryName;
        private string _domainName;
        private string _origDomainName;
        private bool _isDbWindowEnabled;
        private bool _isFileLogEnabled;
        private ICommand _applyCommand;
        private ICommand _closeCommand;
        private ICommand _saveCommand;
        private ICommand _itemClickedCommand;
        private bool? _dialogResult;

        #endregion

	    #region Properties

        public List<LogFlag> LogFlags
        {
	        get { return _logFlags; }
            set
            {
		        _logFlags = value;
                RaisePropertyChanged("LogFlags");
	        }
        }

        public string DirectoryName
        {
            get { return _directoryName; }
            set
            {
                _directoryName = value;
                RaisePropertyChanged("DirectoryName");
            }
        }

	    public string DomainName
	    {
		    get { return _domainName; }
		    set
		    {
                // The comparison is made after lowercasing, so an edit that only changes case
                // raises no change. The value must not be null because ToLower is called on it.
                // The constructor's first assignment always differs, since _domainName starts as
                // null.
                if (value.ToLower() == _domainName) return;

                _domainName = value.ToLower();

		        RaisePropertyChanged("DomainName");
		    }
	    }

	    public bool IsDbWindowEnabled
	    {
		    get { return _isDbWindowEnabled; }
		    set
		    {
			    _isDbWindowEnabled = value;
			    RaisePropertyChanged("IsDbWindowEnabled");
                // IsEnabled depends on both output switches, so its binding is refreshed here as
                // well.
                RaisePropertyChanged("IsEnabled");
		    }
	    }

	    public bool IsFileLogEnabled
	    {
		    get { return _isFileLogEnabled; }
		    set
		    {
			    _isFileLogEnabled = value;
			    RaisePropertyChanged("IsFileLogEnabled");
                RaisePropertyChanged("IsEnabled");
		    }
	    }

		public int TradeConflationRate
		{
			get { return _tradeConflationRate; }
			set
			{
				// Returning early on an equal value also skips the dictionary write, so a rate of
				// 0 loaded from the configuration is never recorded.
				if (_tradeConflationRate == value)
				{
					return;
				}
				_tradeConflationRate = value;
			    _selectedConflationRates[TradeConflationRateKey] = _tradeConflationRate;
				RaisePropertyChanged(TradeConflationRateKey);
			}
		}

		public int DepthOfBookConflationRate
		{
			get { return _depthOfBookConflationRate; }
			set
			{
				if (_depthOfBookConflationRate == value)
				{
					return;
				}
                _depthOfBookConflationRate = value;
                _selectedConflationRates[DepthOfBookConflationRateKey] = _depthOfBookConflationRate;
                RaisePropertyChanged(DepthOfBookConflationRateKey);
			}
		}

		public int OptionChainConflationRate
		{
			get { return _optionChainConflationRate; }
			set
			{
				if (_optionChainConflationRate == value)
				{
					return;
				}
				_optionChainConflationRate = value;
				_selectedConflationRates[OptionChainConflationRateKey] = _optionChainConflationRate;
				RaisePropertyChanged(OptionChainConflationRateKey);
			}
		}

		/// <summary>
		/// The list is built on first read and then kept. The three lists hold the same 14 values
		/// but are separate instances, so changing one leaves the others alone.
		/// </summary>
		public List<int> TradeConflationRates => _tradeConflationRates ?? (_tradeConflationRates = new List<int>(14)
		{
			0, 100, 200, 300, 400, 600, 800, 1000, 2000, 5000, 10000, 20000, 30000, 60000
		});

		public List<int> DepthOfBookConflationRates => _depthOfBookConflationRates ?? (_depthOfBookConflationRates = new List<int>(14)
		{
			0, 100, 200, 300, 400, 600, 800, 1000, 2000, 5000, 10000, 20000, 30000, 60000
		});

		public List<int> OptionChainConflationRates => _optionChainConflationRates ?? (_optionChainConflationRates = new List<int>(14)
		{
			0, 100, 200, 300, 400, 600, 800, 1000, 2000, 5000, 10000, 20000, 30000, 60000
		});

	    #endregion

        #region Constructors


        [ImportingConstructor]
        public LoggerViewModel(ILog loggerService, IConfigLog configLog)
        {
            Logger = loggerService;
	        _configLog = configLog;

	        LogFlags = new List<LogFlag>();
	        _selectedConflationRates = new Dictionary<string, int>(3);
	        // Only keys present in the configuration are copied; a missing key leaves its rate at
	        // 0.
	        if (_configLog.ConflationRates != null && _configLog.ConflationRates.Any())
	        {
		        if (configLog.ConflationRates.ContainsKey(DepthOfBookConflationRateKey))
					DepthOfBookConflationRate = configLog.ConflationRates[DepthOfBookConflationRateKey];
		        if (configLog.ConflationRates.ContainsKey(TradeConflationRateKey))
					TradeConflationRate = configLog.ConflationRates[TradeConflationRateKey];
		        if (configLog.ConflationRates.ContainsKey(OptionChainConflationRateKey))
					OptionChainConflationRate = configLog.ConflationRates[OptionChainConflationRateKey];
	        }

	        var maskType = typeof (TraceMasks);
	        foreach (var field in maskType.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
	        {
				// One checkbox per mask, in declaration order, under its declared name; the names
				// callers use for a mask declared above get none. Null masks leave every box
				// unchecked.
				var mask = (TraceMasks)field.GetValue(null);
				// An alias shares its value with a name declared earlier, so it is skipped. For
				// example, Debug has the value 2, and DEBUG (2) already has a flag. None is 0 and
				// no earlier name has that value, so it gets its own box.
				if (LogFlags.Any(flag => (TraceMasks)Enum.Parse(maskType, flag.LogType) == mask))
				{
					continue;
				}
				// HasFlag with a zero mask is true, so the None box is checked whenever Masks has
				// a value. A single-bit mask is checked only when its bit is set.
				LogFlags.Add(new LogFlag(field.Name, _configLog.Masks.HasValue && _configLog.Masks.Value.HasFlag(mask)));
			}
            DirectoryName = _configLog.Location;
            IsDbWindowEnabled = _configLog.IsDebugWindowEnabled;
            IsFileLogEnabled = _configLog.IsFileLogEnabled;
	        // Opens the key with read access, creating it if absent. A missing value, or a value
	        // that is not a string, leaves _origDomainName null, which the next line turns into an
	        // empty string.
	        var atpKey = Registry.CurrentUser.CreateSubKey(RegAtpSubKey, RegistryKeyPermissionCheck.ReadSubTree);
	        if (atpKey != null)
	        {
		        _origDomainName = atpKey.GetValue(RegQaOverride) as string;
	        }
		    _origDomainName = _origDomainName == null ? string.Empty : _origDomainName.ToLower();
	        // Both this value and DomainName are lowercased, so the Equals check in Apply sees
	        // only real edits.
	        DomainName = _origDomainName;
        }

        #endregion

        #region ICommands

        public ICommand ApplyCommand
        {
            get
            {
                return _applyCommand ?? (_applyCommand = new RelayCommand<object>(obj => ExecuteApplyCommand()));
            }
        }

	    public ICommand CloseCommand
	    {
		    get { return _closeCommand ?? (_closeCommand = new RelayCommand<object>(obj => DialogResult = true)); }
	    }

	    public ICommand SaveCommand
	    {
		    get { return _saveCommand ?? (_saveCommand = new RelayCommand<object>(obj => ExecuteSaveCommand())); }
	    }

	    public ICommand ItemClickedCommand
        {
            get
            {
                // Raised after each checkbox click so that the view re-reads IsEnabled, which
                // depends on which flags are checked.
                return _itemClickedCommand ??
                       (_itemClickedCommand = new RelayCommand<object>(obj => RaisePropertyChanged("IsEnabled")));
            }
        }

        #endregion

        #region Command Methods

        private void ExecuteApplyCommand()
        {
            // After Dispose, _configLog is null, so the configuration push is skipped but the
            // domain and rate steps below still run.
            if (_configLog != null)
            {
                var traceMasks = GetTraceMasks();
	            _configLog.IsDebugWindowEnabled = IsDbWindowEnabled;
	            _configLog.IsFileLogEnabled = IsFileLogEnabled;
                // DirectoryName is passed as the log file name argument. traceMasks is null when
                // no box is checked.
                _configLog.Configure(DirectoryName, traceMasks, _selectedConflationRates);
                Logger.Debug("Trace log file name changed to : " + DirectoryName);
                Logger.Debug("Trace masks changed to : " + traceMasks);
            }

	        if (!_origDomainName.Equals(DomainName))
	        {
		        var atpKey = Registry.CurrentUser.CreateSubKey(RegAtpSubKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (atpKey != null)
                {
	                atpKey.SetValue(RegQaOverride, DomainName, RegistryValueKind.String);
		        }
		        // Recording the new domain makes a second Apply without further edits skip both
		        // the registry write and the restart prompt.
		        _origDomainName = DomainName;
		        new ATMessageWindow("Active Trader Pro", "You need to restart ATP for the settings to take place.",
                    MessageButtonType.OK, MessageIconType.Information).ShowDialog();
	        }

			// Observers receive all three current rates on every Apply, whether or not any of them
			// changed.
			MessagingService<ConflationRateSubject>.Instance.NotifyObservers(new ConflationRateSubject
			{
                TradeConflationRate = TradeConflationRate,
                DepthOfBookConflationRate = DepthOfBookConflationRate,
                OptionChainConflationRate = OptionChainConflationRate,
			});

	        Logger.Debug("DepthOfBook conflation rate: " + DepthOfBookConflationRate);
			Logger.Debug("Trade conflation rate: " + TradeConflationRate);
		    Logger.Debug("OptionChain conflation rate: " + OptionChainConflationRate);
        }

        private void ExecuteSaveCommand()
        {
            if (_configLog == null) return;
            // Apply runs first so that the live configuration matches what is saved. The masks are
            // then recomputed from the same checkboxes, which gives the same value.
            ExecuteApplyCommand();
            _configLog.SaveTraceMasks(GetTraceMasks());
            _configLog.SaveConflationRates(_selectedConflationRates);
        }

        #endregion 

        #region Public Methods

        public bool IsEnabled
        {
            get
            {
                // For example, with file logging on, the debug window off and DEBUG checked, the
                // result is true. With no box checked, GetTraceMasks returns null and the result
                // is false.
                if (!(IsDbWindowEnabled || IsFileLogEnabled))
                    return false;

                return GetTraceMasks() != null;
            }
            // The assigned value is ignored; assigning only prompts the bindings to re-read the
            // getter.
            set { RaisePropertyChanged("IsEnabled"); }
        }

        private TraceMasks? GetTraceMasks()
        {
            TraceMasks? traceMasks = null;
            foreach (var flag in LogFlags.Where(flag => flag.IsChecked))
            {
                // The first flag seeds the result because a lifted | with null yields null. Names
                // are parsed case-insensitively, so DEBUG and WARN checked give 2 | 8 = 10.
                // Checking only None gives 0 rather than null, which still counts as enabled.
                traceMasks = traceMasks == null ?
                    (TraceMasks?) Enum.Parse(typeof (TraceMasks), flag.LogType, true) :
                    traceMasks | (TraceMasks?) Enum.Parse(typeof (TraceMasks), flag.LogType, true);
            }
            return traceMasks;
        }

        public bool? DialogResult
        {
            get { return _dialogResult; }
            set
            {
                _dialogResult = value;
                RaisePropertyChanged("DialogResult");
            }
        }

        public void Dispose()
        {
            // Repeat calls change nothing more. The commands are only dropped, and their getters
            // build new ones if they are read again.
            if (!_disposed)
            {
                Logger = null;
                _configLog = null;
                _applyCommand = null;
                _closeCommand = null;
                _saveCommand = null;
                _itemClickedCommand = null;
            }
            _disposed = true;
        }

        #endregion

        [Import]
        public ILog Logger { get; set; }
    }
}
