/*
 * Callback-based contract for fetching chart event data for a symbol: technical and anticipated
 * events, support and resistance levels, and stops, the last two also needing an exchange and a
 * price period. Each call reports through an onCompleted delegate or an error delegate instead of
 * returning a value. InitializeEventTypes signals only completion, while GetEventTypes passes the
 * event types back; an event-types property is exposed as well.
 */
using Tellevex.Ralrivik.Commons.Services.Recognia;
using System;
using System.Collections.Generic;

namespace Tellevex.AdvancedChart.Common.Contracts
{
    public interface IRecogniaDataProvider
    {
        IRecogniaService RecogniaService { get; }

        RecogniaEventTypes RecogniaEventTypes { get; }

        void GetTechnicalEvents(
            string symbol,
            Action<List<RecogniaEvent>> onCompleted,
            Action<RecogniaError> onError);

        void GetAnticipatedEvents(
            string symbol,
            Action<List<RecogniaEvent>> onCompleted,
            Action<RecogniaError> onError);

        void GetSurportResistance(
            string symbol,
            string exchange,
            RecogniaSupportResistancePricePeriod pricePeriod,
            Action<List<RecogniaSupportResistance>> onCompleted,
            Action<RecogniaError> onError);

        void GetStops(
            string symbol,
            string exchange,
            RecogniaStopPricePeriod pricePeriod,
            Action<List<RecogniaStop>> onCompleted,
            Action<RecogniaError> onError);

        void InitializeEventTypes(Action onCompleted, Action<RecogniaError> onError);

        void GetEventTypes(
            Action<RecogniaEventTypes> onCompleted,
            Action<RecogniaError> onError);
    }
}
