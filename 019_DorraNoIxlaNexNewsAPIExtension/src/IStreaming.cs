/*
 * Describes one streaming subscription identified by UID: wire include or exclude list, backfill,
 * display and suppression options, metadata level, interest level and filter string. SubmitAsync,
 * DeleteAsync and UpdateAsync each run asynchronously and report through StreamingReady,
 * DeleteCompleted and UpdateCompleted. The event args for all three carry the UID and the caller's
 * token. IStreamingManager creates and tracks these objects.
 */
using System;
namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    public interface IStreaming : System.IDisposable
    {
        void IncludeWires(string wireCodes);

        void ExcludeWires(string wireCodes);

        bool Include
        {
            get;
        }

        string Wires
        {
            get;
        }

        bool BackFillEnabled
        {
            get;
            set;
        }

        bool ShowAll
        {
            get;
            set;
        }

        bool HLineTagOnly
        {
            get;
            set;
        }

        bool SuppressHLineOnly
        {
            get;
            set;
        }

        bool SuppressTempStories
        {
            get;
            set;
        }

        MetaDataType MetaDataType
        {
            get;
            set;
        }

        uint IntersetLevel
        {
            get;
            set;
        }

        string FilterString
        {
            get;
            set;
        }

        string UID
        {
            get;
            set;
        }

        bool SubmitAsync(object userToken);

        event System.EventHandler<StreamingEventArgs> StreamingReady;

        bool DeleteAsync(object userToken);

        event System.EventHandler<DeleteCompletedEventArgs> DeleteCompleted;

        bool UpdateAsync(object userToken);

        event System.EventHandler<UpdateCompletedEventArgs> UpdateCompleted;

        object Tag
        {
            get;
            set;
        }

    }
}
