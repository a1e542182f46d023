/*
 * Checks a typed authorization code and, if it passes, sends the log files through an injected
 * service. ExecuteSendCommand runs the checks in order: DecodeCode strips and reorders the code
 * and takes out a two-digit checksum, Decode turns base-30 chunks into decimal digit strings,
 * CalcSum compares a digit sum with the checksum, and the decoded day must not end before the
 * session time. Any failed step shows a warning and returns. A full pass reaches SendFiles, whose
 * callback reports the outcome and sets DialogResult to true on success.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text;
using System.Windows.Input;
using Dratefen.ActiveTrader.WPF.ATP.Modules.Misc.Properties;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.Abstractions;
using MvvmFoundation.Wpf;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices.Serializer;
using System.IO;
using System.Collections.Generic;

namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Misc.ViewModel
{
    /// <summary>
    /// NonShared makes MEF build a new view model for every import, so each dialog starts with an
    /// empty AuthCode and a null DialogResult.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class SendLogFilesViewModel : ObservableObject
    {
        /// <summary>
        /// The constructor only stores the config and creates the commands, because MEF fills the
        /// Lazy property imports below after construction.
        /// </summary>
        [ImportingConstructor]
        public SendLogFilesViewModel(IConfigLog configLog)
        {
            _configlog = configLog;
            SendCommand = new RelayCommand(ExecuteSendCommand);
            CancelCommand = new RelayCommand(ExecuteCancelCommand);
        }

        private const string LOG_FILE_NAME = "Atp.log";

        private bool _isAgreed;
        private string _authCode;
        private bool? _dialogResult;
        private bool _animateWaitIndicator;

        private IConfigLog _configlog;

        /// <summary>
        /// Lazy imports are created on first Value access, so the service, logger and session data
        /// are resolved only when a send or an error happens.
        /// </summary>
        [Import]
        public Lazy<ISendLogFileService> SendFileService { get; set; }

        [Import]
        public Lazy<ILog> Logger { get; set; }

        [Import]
        public Lazy<SessionModel> SessionData { get; set; }

        public ICommand SendCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public bool IsAgreed
        {
            get { return _isAgreed; }
            set
            {
                _isAgreed = value;
                RaisePropertyChanged("IsAgreed");
            }
        }
        public string AuthCode
        {
            get { return _authCode; }
            set
            {
                _authCode = value;
                RaisePropertyChanged("AuthCode");
            }
        }
        public bool? DialogResult
        {
            get
            {
                return _dialogResult;
            }

            set
            {
                _dialogResult = value;
                RaisePropertyChanged("DialogResult");
            }
        }

        public bool AnimateWaitIndicator
        {
            get { return _animateWaitIndicator; }
            set
            {
                // Raises PropertyChanged only on a real change, unlike the other setters, which
                // notify on every assignment.
                if (value != _animateWaitIndicator)
                {
                    _animateWaitIndicator = value;
                    RaisePropertyChanged("AnimateWaitIndicator");
                }
            }
        }

        private void ExecuteSendCommand()
        {
            int checksum = 0;

            if (string.IsNullOrEmpty(AuthCode))
            {
                var authCodeIsEmpty = new ATMessageWindow(Resources.Application_Title,
                    Resources.Empty_AuthCode, Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls.MessageButtonType.OK,
                    Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls.MessageIconType.Warning);

                authCodeIsEmpty.ShowDialog();
                return;
            }

            // DecodeCode fills checksum through ref and returns the reordered, uppercased body, or
            // an empty string if it throws.
            string dateStr = DecodeCode(AuthCode, ref checksum);
            // At least eight characters are needed: the first five hold the checksum part and the
            // rest must hold the encoded date.
            if (string.IsNullOrEmpty(dateStr) || dateStr.Length < 8)
            {
                var authCodeIsInvalid = new ATMessageWindow(Resources.Application_Title,
                    Resources.InValid_AuthCode, Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls.MessageButtonType.OK,
                    Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls.MessageIconType.Warning);

                authCodeIsInvalid.ShowDialog();
                return;
            }

            // The first five characters are read as one base-30 number. Its decimal digits must
            // add up to the checksum: if Decode returns "4012", the sum is 7, so the checksum must
            // be 07.
            string digit3 = Decode(dateStr.Substring(0, 5));

            if (CalcSum(digit3) != checksum)
            {
                var authCodeIsInvalid = new ATMessageWindow(Resources.Application_Title,
                    Resources.InValid_AuthCode, Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls.MessageButtonType.OK,
                    Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls.MessageIconType.Warning);

                authCodeIsInvalid.ShowDialog();
                return;
            }

            // Get date
            string digit1 = Decode(dateStr.Substring(5, dateStr.Length - 5));
            // The rest of the code must decode to six decimal digits. A five-digit result gets
            // back the leading zero that int.ToString drops, so 10203 becomes "010203".
            if (digit1.Length == 5) digit1 = "0" + digit1;
            if (string.IsNullOrEmpty(digit1) || digit1.Length < 6)
            {
                var authCodeIsInvalid = new ATMessageWindow(Resources.Application_Title,
                    Resources.InValid_AuthCode, Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls.MessageButtonType.OK,
                    Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls.MessageIconType.Warning);

                authCodeIsInvalid.ShowDialog();
                return;
            }

            // The two inserts turn "010203" into "01/02/03"; DateTime.TryParse reads it with the
            // current culture, which decides the order of the parts.
            digit1 = digit1.Insert(2, "/");
            digit1 = digit1.Insert(5, "/");

            DateTime dateTime;

            if (!DateTime.TryParse(digit1, out dateTime))
            {
                var authCodeIsInvalid = new ATMessageWindow(Resources.Application_Title,
                    Resources.InValid_AuthCode, Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls.MessageButtonType.OK,
                    Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls.MessageIconType.Warning);

                authCodeIsInvalid.ShowDialog();
                return;
            }

            // The code stays valid to the last second of the decoded day, because the time is set
            // to 23:59:59 before the comparison.
            TimeSpan ts = new TimeSpan(23, 59, 59);
            dateTime = dateTime.Date + ts;

            // A code whose day ends before SessionData's DratefenTime is rejected; the same day or
            // a later one passes.
            if (dateTime < SessionData.Value.DratefenTime)
            {
                var authCodeIsInvalid = new ATMessageWindow(Resources.Application_Title,
                    Resources.InValid_AuthCode, Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls.MessageButtonType.OK,
                    Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls.MessageIconType.Warning);

                authCodeIsInvalid.ShowDialog();
                return;
            }

            SendFiles(digit3);
        }

        /// <summary>
        /// Adds each character as one decimal digit, so "4012" gives 7; it expects Decode's output.
        /// </summary>
        private int CalcSum(string code)
        {
            int result = 0;
            for (int i = 0; i <= code.Length - 1; ++i)
            {
                result += Convert.ToInt16(code[i].ToString());
            }
            return result;
        }

        private void ExecuteCancelCommand()
        {
            DialogResult = false;
        }

        /// <summary>
        /// Removes all spaces and drops the first character. It then cuts off the last two
        /// characters as the decimal checksum and moves the first two remaining characters to the
        /// end: "XABCDEFG12" gives checksum 12 and returns "CDEFGAB".
        /// </summary>
        private string DecodeCode(string encode, ref int checksum)
        {
            var stringBuilder = new StringBuilder(encode);

            try
            {
                stringBuilder.Replace(" ", "");

                stringBuilder.Remove(0, 1);

                // A code too short for these steps, or one whose last two characters aren't
                // numeric, throws here or below and lands in the catch.
                checksum = Convert.ToInt16(stringBuilder.ToString().Substring(stringBuilder.Length - 2, 2));
                stringBuilder.Remove(stringBuilder.Length - 2, 2);

                // Swap two 2 character on the left side with two on the right side
                var str = stringBuilder.ToString(0, 2);
                stringBuilder.Remove(0, 2);
                stringBuilder.Insert(stringBuilder.Length, str);

                return stringBuilder.ToString().ToUpper();
            }
            catch (Exception e)
            {
                // The error is logged and turned into an empty string, which the caller's length
                // check reports as an invalid code.
                Logger.Value.Error(MethodBase.GetCurrentMethod(), "SendLogFile error: ", e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads the string as a base-30 number, most significant character first. Digits keep
        /// their value; any other character counts as its char code minus 55, so 'A' is 10 and 'T'
        /// is 29. "1A" gives 1*30+10 = 40, returned as "40".
        /// </summary>
        private string Decode(string encode)
        {
            int result = 0;

            for (int i = 0; i <= encode.Length - 1; ++i)
            {
                int digit = 0;
                if (!Char.IsDigit(encode[i]))
                {
                    digit = Convert.ToInt16(encode[i]) - 55;
                }
                else
                {
                    digit = Convert.ToInt16(encode[i].ToString());
                }

                result = result * 30 + digit;
            }

            return result.ToString();
        }

        /// <summary>
        /// Lists the current log and its archived copy, each only if it exists, as a
        /// semicolon-terminated string. It sends that list with the typed AuthCode, and the wait
        /// indicator stays on until the service callback runs.
        /// </summary>
        private void SendFiles(string vantiveCode)
        {
            AnimateWaitIndicator = true;
            StringBuilder builder = new StringBuilder();
            string path = _configlog.Location;
            if (System.IO.File.Exists(path))
            {
                builder.Append(path);
                builder.Append(";");
            }
            // The folder is everything up to the last backslash. With no backslash, LastIndexOf
            // returns -1, the folder is empty and the archive name becomes a relative path.
            string logFolder = path.Substring(0, path.LastIndexOf("\\") + 1);
            string archivedLogPath = string.Format("{0}Atp.0.log", logFolder);
            if (System.IO.File.Exists(archivedLogPath))
            {
                builder.Append(archivedLogPath);
                builder.Append(";");
            }
            // If neither file exists, the request is still sent with an empty FilePath.
            var request = new Request<SendFilesRequest, ResponseWrapper<bool>>(
               new SendFilesRequest
               {
                   FilePath = builder.ToString(),
                   AuthCode = AuthCode,
               },
               result =>
               {
                   AnimateWaitIndicator = false;
                   if (result.Result.Response)
                   {
                       Logger.Value.Info(MethodBase.GetCurrentMethod(), "Success");
                       var successResult = new ATMessageWindow(Resources.Application_Title, Resources.Success_Message,
                           Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls.MessageButtonType.OK,
                           Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls.MessageIconType.Information);
                       successResult.ShowDialog();
                       // DialogResult is set only after the success message is closed; on failure
                       // it stays unchanged.
                       DialogResult = true;
                   }
                   else
                   {
                       Logger.Value.Info(MethodBase.GetCurrentMethod(), "Failure");
                       var failureResult = new ATMessageWindow(Resources.Application_Title, Resources.Failure_Message,
                           Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls.MessageButtonType.OK,
                           Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls.MessageIconType.Information);
                       failureResult.ShowDialog();
                   }
               });

            request.Invoke(SendFileService.Value);
        }
    }
}
