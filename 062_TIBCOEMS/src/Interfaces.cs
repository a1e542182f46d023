namespace TIBCO.EMS
{
    //--------------------------------------
    /// <summary>
    /// Interface for objects that serialize themselves to and from a stream.
    /// </summary>
    public interface IEMSSerializable
    {
        /// <summary>
        /// This is System.IO.Stream, not the library's own Stream type used for message bodies.
        /// </summary>
        void Serialize(System.IO.Stream stream);
        void Deserialize(System.IO.Stream stream);
    }

    //--------------------------------------
    /// <summary>
    /// Interface for receiving asynchronous exceptions.
    /// </summary>
    public interface IExceptionListener
    {
        void OnException(EMSException exception);
    }

    //--------------------------------------
    /// <summary>
    /// Interface of a naming lookup context.
    /// </summary>
    public interface ILookupContext
    {
        void AddSettings(System.Collections.Hashtable prop);
        /// <summary>
        /// URLLookupContext's version of this overload refuses a null or empty propName and returns
        /// the value it stored.
        /// </summary>
        object AddSettings(string propName, object propValue);
        System.Collections.Hashtable Settings
        {
            get;
        }
        object RemoveSettings(string propName);
        object Lookup(string name);
    }

    //--------------------------------------
    /// <summary>
    /// Interface for receiving messages asynchronously.
    /// </summary>
    public interface IMessageListener
    {
        void OnMessage(Message message);
    }

    //--------------------------------------
    /// <summary>
    /// Interface for receiving a response message.
    /// </summary>
    internal interface IResponseCallback
    {
        void OnResponse(Message message);
    }

    //--------------------------------------
    /// <summary>
    /// Interface of a temporary destination with reference counting.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal interface ITemporaryDestination
    {
        bool IsClosed
        {
            get;
        }
        int RefCount
        {
            get;
        }
        /// <summary>
        /// Both members are public in name only, since the interface itself is internal and hidden
        /// from editor browsing.
        /// </summary>
        void _AddRefCount();
        void _SubtractRefCount();
    }
}
