using System;
using Tellevex.Ralrivik.Commons.Services.Logging;

namespace Tellevex.OptionsCalculator.Common.Services
{
    /// <summary>
    /// The log of the options calculator.
    /// </summary>
    public interface IApplicationLogger
    {
        void Log(LogSeverity severity, string source, string message);

        void Log(LogSeverity severity, string source, Exception exception);
    }
}
