/*
 * Drives the in-app upgrade flow. Initialize loads the package-availability flags, the reminder
 * settings and the content base from the registry and the configuration. The version list, parsed
 * from the global upgrade preference, then gives the newest package URL. StartBITSTransfer queues
 * a BITS download of that URL into an install folder beside the log location, and the BITS event
 * handlers complete or cancel the job. On success the registry flags switch from web to disk, and
 * DownloadCompletedEvent reports the outcome. StartInstallation later launches the downloaded
 * setup and clears the upgrade registry keys, while IsShowDialogInfo decides from the stored
 * reminder choice and date whether the download prompt is due.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.WPF.ATP.Commons.Utilities;
using Tellevex.ActiveTrader.WPF.ATP.Modules.Upgrade.BusinessObjects;
using Tellevex.ActiveTrader.WPF.ATP.Modules.Upgrade.Enum;
using Tellevex.Kali.Common.Abstractions;

using StringComparison = System.StringComparison;

namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Upgrade.Services
{
    /// <summary>
    /// Exported as a shared part, so one container-wide instance holds the cached folder, URL and
    /// version collection for every importer.
    /// </summary>
    [Export(typeof(IUpgradeService))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    public class UpgradeService : IUpgradeService
    {        
        private IGlobalPreferences _globalPreference;
        /// <summary>
        /// Cached with its trailing backslash once computed; the folder is created on first read.
        /// </summary>
        private string _installationfolder;
        private string _setupfile;
        /// <summary>
        /// Cached download URL; an empty result is not cached, so the lookup is retried until a URL
        /// is found.
        /// </summary>
        private string _url;        
        private BITSHelper _bitsHelper;        
        /// <summary>
        /// Parsed once from the upgrade preference and then reused; stays null while that
        /// preference is blank.
        /// </summary>
        private UpgradeVersionCollection _versionCollection;
        private ILog _logger;
        private IConfigLog _configLog;
              
        /// <summary>
        /// Raised from the background worker's completion handler, with true only when the download
        /// work finished without error or cancellation.
        /// </summary>
        public event Action<bool> DownloadCompletedEvent;
       
        [ImportingConstructor]
        public UpgradeService(ILog logger, BITSHelper bitsHelper, IGlobalPreferences globalPreferences, IConfigLog configLog)
        {
            _bitsHelper = bitsHelper;
            _globalPreference = globalPreferences;
            // Subscribing here means status events from jobs created by StartBITSTransfer are
            // handled by this instance.
            _bitsHelper.JobStatus += BITSHelper_JobStatus;
            _bitsHelper.JobProgressStatus += BITSHelper_JobProgressStatus;
            _bitsHelper.JobStatusError += BITSHelper_JobStatusError;
            _bitsHelper.JobStatusInterfaceError += BITSHelper_JobStatusInterfaceError;
            _logger = logger;
            _configLog = configLog;
        }

        /// <summary>
        /// Resolved lazily, so the configuration is only touched when Initialize reads the content
        /// URL.
        /// </summary>
        [Import]
        public Lazy<IConfiguration> Configuration { get; set; }

        private string InstallationFolder
        {
            get
            {
                if (string.IsNullOrEmpty(_installationfolder))
                {
                    string logLocation = _configLog.Location;
                    // Takes everything up to and including the last backslash of the log location;
                    // for example C:\Logs\atp.log gives C:\Logs\ATPInstall. With no backslash,
                    // LastIndexOf returns -1, the prefix is empty and the result is a relative
                    // ATPInstall folder.
                    string path = string.Format("{0}ATPInstall", logLocation.Substring(0, logLocation.LastIndexOf("\\") + 1));
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    // The trailing backslash lets callers append SetupFile directly.
                    _installationfolder = string.Format(@"{0}\", path);
                }
                return _installationfolder;
            }
        }

        public string Url
        {
            get            
            {
                if (string.IsNullOrEmpty(_url))
                {
                    _url = GetDownloadURL();
                }
                return _url;
            }
        }

        private string SetupFile
        {
            get
            {
                // Derived from the last segment of Url, so a URL ending in /pkg/setup.msi gives
                // setup.msi; when Url is empty, the previously stored value, initially null, is
                // returned.
                if (!string.IsNullOrEmpty(Url))
                {
                    _setupfile = Path.GetFileName(Url);
                }
                return _setupfile;
            }
        }

        public string AtpContent { get; set; }

        public bool IsWebPackageAvailable { get; set; }

        public bool IsLocalPackageAvailable { get; set; }

        public bool IsPromptToDownload { get; set; }

        public bool IsShowDialogInfo
        {
            get
            {
                // Recomputed on every read, so it reflects the current RemindMe and StoredDate
                // values and the current clock.
                return ShowDownloadInfo();
            }            
        }

        /// <summary>
        /// Raw registry text of a RemindMeOption number, parsed by GetRemindMeOption.
        /// </summary>
        public string RemindMe { get; set; }

        /// <summary>
        /// Raw registry text of the time the reminder was stored, parsed by ShowDownloadInfo.
        /// </summary>
        public string StoredDate { get; set; }        

        /// <summary>
        /// Handler for the file download progress.
        /// </summary>
        void BITSHelper_JobProgressStatus(SharpBits.Base.BitsJob job)
        {            
            // Logs only; the job is not changed on progress.
            string msg = string.Format("{0}{1}{2}{3}{4}{5}", "Job name - ", job.DisplayName, " Total bytes : ", job.Progress.BytesTotal, " Total downloaded : ", job.Progress.BytesTransferred);
            _logger.Debug(MethodBase.GetCurrentMethod(), msg);
        }


        /// <summary>
        /// Handler for the job status
        /// </summary>
        void BITSHelper_JobStatus(SharpBits.Base.NotificationEventArgs jobevent)
        {
            string msg = string.Format("{0}{1}{2}{3}{4}{5}", "Job name - ", jobevent.Job.DisplayName, " Job ID - ", jobevent.Job.JobId, " Status - ", jobevent.Job.State);
            _logger.Debug(MethodBase.GetCurrentMethod(), msg);
            // BITS does not make the downloaded file available at its destination until the job is
            // completed, so completing on Transferred is what puts the setup file into
            // InstallationFolder for StartInstallation.
            if (jobevent.Job.State == SharpBits.Base.JobState.Transferred)
            {
                jobevent.Job.Complete();
            }
        }

        /// <summary>
        /// Handler for the job status error
        /// </summary>
        void BITSHelper_JobStatusError(SharpBits.Base.ErrorNotificationEventArgs jobevent)
        {            
            string msg = string.Format("{0}{1}{2}{3}{4}{5}", "Job name - ", jobevent.Job.DisplayName, " Job ID - ", jobevent.Job.JobId, " Status - ", jobevent.Job.State);
            _logger.Info(MethodBase.GetCurrentMethod(), msg);
            // Both transient and permanent errors cancel the job, so a transient failure is not
            // left for BITS to retry and the job ends.
            if ((jobevent.Job.State == SharpBits.Base.JobState.TransientError) || (jobevent.Job.State == SharpBits.Base.JobState.Error))
            {                
                jobevent.Job.Cancel();
            }
        }

        /// <summary>
        /// Handler for job status error
        /// </summary>
        void BITSHelper_JobStatusInterfaceError(SharpBits.Base.BitsInterfaceNotificationEventArgs jobevent)
        {            
            string msg = string.Format("{0}{1}{2}{3}{4}{5}", "Job name - ", jobevent.Job.DisplayName, " Job ID - ", jobevent.Job.JobId, " Status - ", jobevent.Job.State);
            _logger.Info(MethodBase.GetCurrentMethod(), msg);
            // Same rule as the error handler above.
            if ((jobevent.Job.State == SharpBits.Base.JobState.TransientError) || (jobevent.Job.State == SharpBits.Base.JobState.Error))
            {
                jobevent.Job.Cancel();
            }
        }

        /// <summary>
        /// Records that the package has moved from web to disk: the web flag becomes FALSE and the
        /// disk flag TRUE.
        /// </summary>
        private void SetLocalPackageAvailable()
        {            
            ModifyRegistry modifyRegistry = new ModifyRegistry(_logger);            
            string availableOnWeb = modifyRegistry.Read("NEW_PACKAGE_AVAILABLE_ON_WEB");
            string availableOnDisk = modifyRegistry.Read("NEW_PACKAGE_AVAILABLE_ON_DISK");
            // Only a missing value or exact-case TRUE is rewritten; other text, such as lowercase
            // true, is left as it is and the property is not touched.
            if(availableOnWeb == null || availableOnWeb == "TRUE")
            {
                // The property only changes when the registry write reports success, which keeps
                // it in step with the stored flag.
                if(modifyRegistry.Write("NEW_PACKAGE_AVAILABLE_ON_WEB", "FALSE"))
                {
                    IsWebPackageAvailable = false;
                    _logger.Debug(MethodBase.GetCurrentMethod(), string.Format("{0}->{1}", "NEW_PACKAGE_AVAILABLE_ON_WEB", "FALSE"));
                }
            }
            if(availableOnDisk == null || availableOnDisk == "FALSE")
            {
                if(modifyRegistry.Write("NEW_PACKAGE_AVAILABLE_ON_DISK", "TRUE"))
                {
                    IsLocalPackageAvailable = true;
                    _logger.Debug(MethodBase.GetCurrentMethod(), string.Format("{0}->{1}", "NEW_PACKAGE_AVAILABLE_ON_DISK", "TRUE"));
                }
            }            
        }

        private RemindMeOption GetRemindMeOption()
        {            
            // Defaults to DOWNLOAD_NOW when no reminder was stored.
            RemindMeOption option = RemindMeOption.DOWNLOAD_NOW;
            if(!string.IsNullOrEmpty(RemindMe))
            {
                // RemindMe must be an integer string, since int.Parse throws otherwise. The number
                // is cast without a range check, so a value outside the listed options falls
                // through ShowDownloadInfo's switch and yields false.
                option = (RemindMeOption)int.Parse(RemindMe);
                _logger.Debug(MethodBase.GetCurrentMethod(), RemindMe);
            }
            return option;
        }

        private bool ShowDownloadInfo()
        {
            bool showpopup = false;            
            RemindMeOption option = GetRemindMeOption();
            DateTime storedTime;
            // Zero by default; it is only read by the timed options, which the else branch
            // replaces with DOWNLOAD_NOW.
            TimeSpan span = new TimeSpan();
            if(!string.IsNullOrWhiteSpace(StoredDate) && DateTime.TryParse(StoredDate, out storedTime))
            {
                span = DateTime.Now.Subtract(storedTime);
                _logger.Debug(MethodBase.GetCurrentMethod(), string.Format("Span -> {0}", span.ToString()));
            }
            else
            {                
                _logger.Debug(MethodBase.GetCurrentMethod(), "Failed to parse StoredDate to DATETIME format. StoredDate is null/whitespace/Invalid Format");
                // A missing or unparseable date forces the prompt, whatever option was stored.
                option = RemindMeOption.DOWNLOAD_NOW;
            }
            switch (option)
            {
                case RemindMeOption.DOWNLOAD_NOW:
                case RemindMeOption.AT_NEXT_START_UP:
                    showpopup = true;
                    break;
                case RemindMeOption.IN_ONE_DAY:
                    // Counts whole days elapsed; a reminder stored 3 days 20 hours ago gives Days
                    // 3, which is enough for IN_ONE_DAY but not for IN_ONE_WEEK.
                    if(span.Days >=1)
                    {
                        showpopup = true;
                    }                    
                    break;
                case RemindMeOption.IN_ONE_WEEK:
                    if (span.Days >= 7)
                    {
                        showpopup = true;
                    }                    
                    break;
                case RemindMeOption.IN_ONE_MONTH:
                    // A month is taken as 30 whole days.
                    if (span.Days >= 30)
                    {
                        showpopup = true;
                    }                    
                    break;
            }
            _logger.Debug(MethodBase.GetCurrentMethod(), string.Format("Can I show ->{0}", showpopup.ToString()));
            return showpopup;
        }

        private string GetDownloadURL()
        {
            string url = string.Empty;            
            // Uses the first Current-type entry; UpgradeVersionCollection is only built once the
            // upgrade preference is non-blank.
            UpgradeVersion newversion = this.UpgradeVersionCollection.GetNewUpgradeVersion();
            if (newversion != null && !string.IsNullOrEmpty(newversion.Url))
            {
                // Substitutes the configured content base into the placeholder, so Initialize
                // should run before Url is first read; while AtpContent is still null,
                // string.Replace removes the placeholder, and the result is then cached by Url.
                url = newversion.Url.Replace("@ATP_CONTENT_URL@", this.AtpContent);
                _logger.Debug(MethodBase.GetCurrentMethod(), string.Format("->{0}", url));
            }
            return url;                        
        }

        private void ClearRegistry()
        {
            ModifyRegistry modifyRegistry = new ModifyRegistry(_logger);
            modifyRegistry.DeleteKey("NEW_PACKAGE_AVAILABLE_ON_DISK");
            modifyRegistry.DeleteKey("NEW_PACKAGE_AVAILABLE_ON_WEB");
            // The stored date is only deleted together with an existing RemindMe key.
            if (modifyRegistry.Read("RemindMe") != null)
            {
                modifyRegistry.DeleteKey("RemindMe");
                modifyRegistry.DeleteKey("RemindMeStoredDate");
            }
        }

        /// <summary>
        /// Loads state from the registry and the configuration; Url, IsShowDialogInfo and the
        /// availability flags depend on it having run.
        /// </summary>
        public void Initialize()
        {
            ModifyRegistry modifyRegistry = new ModifyRegistry(_logger);
            ConfigurationDictionary dictionary = Configuration.Value.GetDictionary("ATP_CONTENT_URL");
            string availableOnWeb = modifyRegistry.Read("NEW_PACKAGE_AVAILABLE_ON_WEB");
            string availableOnDisk = modifyRegistry.Read("NEW_PACKAGE_AVAILABLE_ON_DISK");
            string atpcontent = string.Empty;
            // A missing web flag counts as a package available on the web, and a missing disk flag
            // counts as not yet downloaded; values that are present are compared to TRUE ignoring
            // case.
            if(availableOnWeb == null)
            {
                IsWebPackageAvailable = true;
            }
            else
            {
                IsWebPackageAvailable = string.Equals(availableOnWeb, "TRUE", StringComparison.OrdinalIgnoreCase);
            }
            if(availableOnDisk == null)
            {
                IsLocalPackageAvailable = false;
            }
            else
            {
                IsLocalPackageAvailable = string.Equals(availableOnDisk, "TRUE", StringComparison.OrdinalIgnoreCase);
            }            
            RemindMe = modifyRegistry.Read("RemindMe");
            StoredDate = modifyRegistry.Read("RemindMeStoredDate");
            // AtpContent keeps its previous value when the dictionary has no url entry.
            if(dictionary.TryGetValue("url", out atpcontent))
            {
                this.AtpContent = atpcontent;
            }            
        }

        public UpgradeVersionCollection UpgradeVersionCollection
        {
            get
            {                
                string info = _globalPreference.UpgradeInfo;
                // Parsed only once; while UpgradeInfo is blank the getter returns null and tries
                // again on the next read.
                if(_versionCollection == null && (!string.IsNullOrWhiteSpace(info)))
                {                   
                    XDocument document;
                    // A DTD in the preference XML makes the load fail, and no resolver is used for
                    // external references.
                    XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    using (XmlReader reader = XmlReader.Create(new StringReader(info), settings))
                    {
                        document = XDocument.Load(reader);
                    }
                    var elements = document.Elements();
                    // Every version element below the root, at any depth, becomes one entry in
                    // document order, and a missing attribute becomes an empty string.
                    var versionList =from ver in elements.Descendants("version")
                                     select new UpgradeVersion
                                     {
                                         Major = ver.Attribute("major") != null ? ver.Attribute("major").Value : "",
                                         Minor = ver.Attribute("minor") != null ? ver.Attribute("minor").Value : "",
                                         Snap = ver.Attribute("snap") != null ? ver.Attribute("snap").Value : "",
                                         Action = ver.Attribute("action") != null ? ver.Attribute("action").Value : string.Empty,
                                         Url = ver.Attribute("url") != null ? ver.Attribute("url").Value : string.Empty
                                     };

                    List<UpgradeVersion> lstVersion = versionList.ToList();
                    _versionCollection = new UpgradeVersionCollection(lstVersion);
                }                
                return _versionCollection;                
            }
        }        

        /// <summary>
        /// This method starts the BITS Tranfer for File download
        /// </summary>
        public bool StartBITSTransfer(bool backGroundThread)
        {
            bool transferred = false;            
            // With false, nothing is started and false is returned.
            if (backGroundThread)
            {
                System.ComponentModel.BackgroundWorker backgroundWorker = new System.ComponentModel.BackgroundWorker();
                backgroundWorker.DoWork += (s, e) =>
                {
                    _logger.Debug(MethodBase.GetCurrentMethod(), "Background thread Started"); 
                    // Runs on a worker thread; the target path is InstallationFolder plus
                    // SetupFile, both derived from Url.
                    _bitsHelper.CreateJob("ActiveTraderPro", Url, InstallationFolder + SetupFile);
                };
                backgroundWorker.RunWorkerCompleted += (s, e) =>
                {
                    if (e.Cancelled)
                    {                        
                        _logger.Info(MethodBase.GetCurrentMethod(), "Job Cancelled");
                    }
                    else if (e.Error != null)
                    {
                        string msg = "Error while performing background operation - " + e.Error;                        
                        _logger.Info(MethodBase.GetCurrentMethod(), msg);
                    }
                    else
                    {                        
                        _logger.Debug(MethodBase.GetCurrentMethod(), "Background thread completed"); 
                        // Reached only when DoWork returned without throwing; the registry flags
                        // are switched before subscribers are told.
                        SetLocalPackageAvailable();
                        transferred = true;
                    }
                    // Raised for every outcome, carrying false on cancellation or error.
                    if(DownloadCompletedEvent != null)
                    {
                        DownloadCompletedEvent(transferred);
                    }
                };
                backgroundWorker.RunWorkerAsync();
            }
            // The worker runs asynchronously, so callers get the outcome through
            // DownloadCompletedEvent rather than through this return value.
            return transferred;
        }

        /// <summary>
        /// This method start the installation and shut down the application
        /// </summary>
        public bool StartInstallation()
        {            
            string installableFile = string.Format("{0}{1}", InstallationFolder, SetupFile);
            bool started = false;
            // Checks up to three times and sleeps 3 seconds before each check, so the calling
            // thread blocks for between 3 and 9 seconds.
            for (int i = 0; i < 3; i++)
            {
                Thread.Sleep(3000);
                if (File.Exists(installableFile))//Added the file check in regular interval to make sure whether the file also been downloaded.
                {
                    Process installer = new Process();
                    installer.EnableRaisingEvents = false;
                    installer.StartInfo.FileName = installableFile;
                    installer.StartInfo.CreateNoWindow = false;
                    installer.StartInfo.Arguments = "/passive";
                    _logger.Debug(MethodBase.GetCurrentMethod(), string.Format("Intallation Source ->{0}", installableFile));
                    started = installer.Start();
                    _logger.Debug(MethodBase.GetCurrentMethod(), string.Format("Installation Started ->{0}", started.ToString()));                    
                    // The upgrade registry keys are cleared once the process start is attempted,
                    // and also on the no-file path below.
                    ClearRegistry();
                    return started;
                }
            }
            _logger.Debug(MethodBase.GetCurrentMethod(), "Installation failed  -> No file found");
            ClearRegistry();
            return started;
        }        
    }
}
