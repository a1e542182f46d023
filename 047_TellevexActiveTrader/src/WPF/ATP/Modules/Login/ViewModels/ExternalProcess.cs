/*
 * Starts an external program with an argument string; exported as a shared IExternalProcess.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Login.ViewModels
{
    [Export( typeof ( IExternalProcess ) )]
    [PartCreationPolicy( CreationPolicy.Shared )]
    internal class ExternalProcess : IExternalProcess
    {
        private readonly ILog _logger;

        [ImportingConstructor]
        public ExternalProcess( ILog logger )
        {
            _logger = logger;
        }

        public void Launch( String processName, String parameters )
        {
            // Process.Start throws if the program cannot be started, and nothing here catches it,
            // so the caller sees the exception.
            Process.Start( processName, parameters );
        }
    }
}
