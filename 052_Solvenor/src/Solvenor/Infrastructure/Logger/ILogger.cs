/*
 * Defines logging calls that take a MethodBase naming the caller, such as the
 * MethodBase.GetCurrentMethod() the preference classes pass, with a message or exception at a
 * TraceMask level. The trace mask is set and read as an int.
 */
using System;
using System.Reflection;

using Solvenor.Commons.Enums;

namespace Solvenor.Infrastructure.Logger
{
    public interface ILogger
    {
        int SetTraceMask(TraceMask level);

        int GetTraceMask();

        void Debug(MethodBase info, string message);

        void Info(MethodBase info, string message);

        void Warn(MethodBase info, string message);

        void Error(MethodBase info, string message);

        void Error(MethodBase info, Exception exception);

        void Fatal(MethodBase info, string message);

        void Fatal(MethodBase info, Exception exception);

        void Log(TraceMask level,MethodBase info, string message);
    }
}
