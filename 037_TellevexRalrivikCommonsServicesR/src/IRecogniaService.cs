/*
 * Declares a callback-based contract for fetching technical-analysis data: events, support and
 * resistance levels, stops, and event types with their descriptions. Every method takes a request
 * object that extends RecogniaRequest, so each call carries its own endpoint and credentials.
 * Results are handed to onCompleted and failures to onError as a RecogniaError, not returned or
 * thrown.
 */
using System;
using System.Collections.Generic;
using Tellevex.Ralrivik.Commons.Recognia.Interfaces.Properties;

namespace Tellevex.Ralrivik.Commons.Services.Recognia
{
    public interface IRecogniaService
    {
        /// <summary>
        /// Technical and anticipated events share the request type and the result type; they differ
        /// only in which events the implementation fetches.
        /// </summary>
        void GetTechnicalEvents(RecogniaEventRequest request, 
                                      Action<List<RecogniaEvent>> onCompleted,
                                      Action<RecogniaError> onError);

        void GetAnticipatedEvents(RecogniaEventRequest request, 
                                         Action<List<RecogniaEvent>> onCompleted,
                                         Action<RecogniaError> onError);

        void GetSurportResistance(RecogniaSupportResistanceRequest request, 
                                         Action<List<RecogniaSupportResistance>> onCompleted,
                                         Action<RecogniaError> onError);

        void GetStops(RecogniaStopsRequest request, 
                             Action<List<RecogniaStop>> onCompleted,
                             Action<RecogniaError> onError);

        void GetEventTypes(RecogniaEventTypeRequest request,
                                Action<RecogniaEventTypes> onCompleted,
                                Action<RecogniaError> onError);

        void GetEventTypeDescription(RecogniaEventTypeDescriptionRequest request,
                                           Action<string> onCompleted,
                                           Action<RecogniaError> onError);

        /// <summary>
        /// Takes the plain base request, since it needs no symbol or event type ID.
        /// </summary>
        void GetEventTypeDescriptions(RecogniaRequest request,
                                          Action<IDictionary<string, string>> onCompleted,
                                          Action<RecogniaError> onError);
       
    }
}
