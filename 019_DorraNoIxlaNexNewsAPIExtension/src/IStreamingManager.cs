/*
 * Creates and looks up streaming objects by UID within a number of slots and reports the allowed
 * and used slot counts. It raises StreamingObjectChanged with the object and whether it was
 * created, deleted or had a property change.
 */
using System;
using System.Collections.Generic;

namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    public interface IStreamingManager
    {
        IStreaming CreateStreamingObject();

        IStreaming CreateStreamingObject(string uid);

        IStreaming StreamingObject(string uid);

        bool IsUIDInUse(string uid);

        bool IsUIDAllow(string uid);

        bool IsSlotAvailable
        {
            get;
        }

        bool IsAllSlotCleared
        {
            get;
        }

        uint SlotAllowed
        {
            get;
        }

        uint SlotInUse
        {
            get;
        }

        System.Collections.Generic.List<IStreaming> StreamingObjects
        {
            get;
        }

        event System.EventHandler<StreamingObjectChangedEventArgs> StreamingObjectChanged;
    }
}
