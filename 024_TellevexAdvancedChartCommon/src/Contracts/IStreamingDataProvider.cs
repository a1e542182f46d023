/*
 * Streams bars for a symbol to a callback, returning an IDisposable subscription handle.
 */
using Tellevex.WealthLab.Models;
using System;

namespace Tellevex.AdvancedChart.Common.Contracts
{
    public interface IStreamingDataProvider
    {
        int ConflationRate { get; set; }

        IDisposable StartStreaming(string symbol, bool isPrimary, Action<string, Bar> callback);
    }
}
