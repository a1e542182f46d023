using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices.Serializer;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Posts the log files of a SendFilesRequest to SendLogFilesEndpoint, one call per file, each
    /// carrying the authorization code, the file's name and its content (base64). The files go
    /// one after the other; the request completes true when all of them were accepted, false at
    /// the first that was not (or when there is no file to send).
    /// </summary>
    [Export(typeof(ISendLogFileService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SendLogFileService : BaseHttpService, ISendLogFileService
    {
        private const string SendLogFilesEndpoint = "SendLogFilesEndpoint";

        [ImportingConstructor]
        public SendLogFileService([Import] IConfiguration configuration, [Import] ILog logger)
            : base(configuration, logger)
        {
        }

        public void Execute(Request<SendFilesRequest, ResponseWrapper<bool>> request)
        {
            List<string> files = (request.RequestParams.FilePath ?? string.Empty)
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            SendNext(request, files, 0);
        }

        private void SendNext(Request<SendFilesRequest, ResponseWrapper<bool>> request, List<string> files, int index)
        {
            if (files.Count == 0 || index == files.Count)
            {
                Complete(request, files.Count > 0);
                return;
            }

            Dictionary<string, object> values;
            try
            {
                // The log file is open for writing by the logger, so it is read with sharing.
                byte[] content;
                using (FileStream stream = new FileStream(files[index], FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (MemoryStream memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    content = memory.ToArray();
                }
                values = new Dictionary<string, object>
                {
                    { "AUTHCODE", Uri.EscapeDataString(request.RequestParams.AuthCode ?? string.Empty) },
                    { "FILENAME", Uri.EscapeDataString(Path.GetFileName(files[index])) },
                    { "FILEDATA", Uri.EscapeDataString(Convert.ToBase64String(content)) }
                };
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), "Unable to read " + files[index], ex);
                Complete(request, false);
                return;
            }

            Request<SendFilesRequest, ResponseWrapper<bool>> call = new Request<SendFilesRequest, ResponseWrapper<bool>>(request.RequestParams);
            Update(_endpoints[SendLogFilesEndpoint], call, values,
                context => SendNext(request, files, index + 1),
                context =>
                {
                    _logger.Error(MethodBase.GetCurrentMethod(), "Sending " + files[index] + " failed");
                    Complete(request, false);
                });
        }

        private static void Complete(Request<SendFilesRequest, ResponseWrapper<bool>> request, bool sent)
        {
            request.InvokeComplete(new ResponseWrapper<bool>(null)
            {
                Status = sent ? ResponseStatusCode.OK : ResponseStatusCode.FAIL,
                Response = sent
            });
        }
    }
}
