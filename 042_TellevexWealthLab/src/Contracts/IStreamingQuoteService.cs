using System;
using Tellevex.WealthLab.Models;

namespace Tellevex.WealthLab.Contracts
{
    /// <summary>
    /// Streams price ticks of one symbol to a callback until stopped.
    /// </summary>
    public interface IStreamingQuoteService
    {
        void StartStreaming(StreamingRequest streamingRequest, Action<Tick> callback);

        void StopStreaming(StreamingRequest streamingRequest);
    }
}
