/*
 * Carries a serializable .NET object as the message body, kept as BinaryFormatter bytes in _bytes.
 * Setting the object serializes it at once, and reading it deserializes a new instance from those
 * bytes each time. The wire methods write and read the bytes, optionally compressed, and check the
 * declared body length. Received messages are read-only until ClearBody resets the read state.
 */
using System;
using System.IO;

namespace TIBCO.EMS
{
    /// <summary>
    /// This object message is used to send a Message with data in the body-type of ObjectMessage.<br></br>
    /// <br></br>
    /// Further details, see the class in the EMS JMS java API:<br></br>
    /// javax.jms.ObjectMessage
    /// </summary>
    [Serializable]
    public class ObjectMessage : Message, ICloneable
    {
        private const long serialVersionUID = -4631903241458732988L;

        /// <summary>
        /// Gives Clone direct access to the serialized bytes of another instance.
        /// </summary>
        internal byte[] _Bytes
        {
            get
            {
                return _bytes;
            }
            set
            {
                _bytes = value;
            }
        }

        /// <summary>
        /// The body is lifted on demand first; a null or zero-length byte array counts as no body.
        /// </summary>
        internal sealed override bool _HasBody()
        {
            if (!_bodyLifted)
            {
                _LiftBody();
            }
            if (_bytes == null)
            {
                return false;
            }
            return (_bytes.Length > 0);
        }

        /// <summary>
        /// Returns true only when the compressed write succeeded, and false when raw bytes were
        /// written, including when compression was requested but WriteCompressed declined.
        /// </summary>
        internal sealed override bool WriteBody(Stream stream, bool compress)
        {
            if (!_bodyLifted)
            {
                _LiftBody();
            }
            if ((compress) && (_bytes != null) && (_bytes.Length > 0))
            {
                // Compression is tried only for a non-empty body, and the raw bytes are written
                // only when it is declined or not requested.
                if (stream.WriteCompressed(_bytes))
                    return true;
            }
            stream.WriteBytes(_bytes);

            return false;
        }

        /// <summary>
        /// Reads an int length, then the raw or compressed bytes, and checks that exactly that many
        /// bytes were consumed. Example: a length of 120 read when the position is 10 must leave
        /// the stream at 130, or the body is reported as corrupted.
        /// </summary>
        internal sealed override void ReadBody(Stream stream, bool compressed)
        {
            // The length prefix is read before the position is recorded, so the check below covers
            // only the body bytes after it.
            int msgActualSize = stream.ReadInt();
            long endMessageBodyPos = stream.Position;

            _bytes = null;

            if (!compressed)
            {
                _bytes = stream.ReadBytes();
            }
            else
            {
                _bytes = stream.ReadCompressed();
            }

            _readState = true;

            // _bytes and _readState are already set when this check fails, but the exception stops
            // the caller from using the message.
            if (stream.Position != (endMessageBodyPos + msgActualSize))
            {
                throw new EMSException("Corrupted ObjectMessage body");
            }
        }

        private byte[] _bytes = null;

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        internal ObjectMessage()
            : base(4)
        {
            // A message created locally starts writable, so TheObject can be set.
            _readState = false;
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ObjectMessage(Session session)
            : base(session, 4)
        {
            _readState = false;
        }

        /// <summary>
        /// Constructor with initial object.
        /// </summary>
        public ObjectMessage(Session session, object obj)
            : base(session, 4)
        {
            _SetObject(obj);
            _readState = false;
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        internal ObjectMessage(byte[] bytes, int readMode)
            : base(4)
        {
            // Messages built from received bytes are read-only until ClearBody.
            _Read(bytes, readMode);
            _readState = true;
        }

        /// <summary>
        /// Make a copy of this message.
        /// </summary>
        public override object Clone()
        {
            // The base clone is followed by a deep copy of the byte array, so changing one
            // message's body never affects the other.
            ObjectMessage clone = (ObjectMessage)base.Clone();
            if (clone == null)
            {
                return clone;
            }

            // A null body stays null in the clone, and an empty array is copied as a new empty
            // array.
            if (_bytes != null)
            {
                clone._Bytes = new byte[_bytes.Length];
                if (_bytes.Length > 0)
                {
                    Array.Copy(_bytes, 0, clone._Bytes, 0, _bytes.Length);
                }
            }

            return clone;
        }

        /// <summary>
        /// The object contained in this message.
        /// </summary>
        /// <exception cref="MessageFormatException"/>
        public object TheObject
        {
            get { return _GetObject(); }
            set { _SetObject(value); }
        }

        /// <summary>
        /// Clears out the message body.
        /// </summary>
        /// <exception cref="JMSException"/>
        public override void ClearBody()
        {
            // Clears the bytes and makes the message writable again.
            base.ClearBody();
            _readState = false;
            _bytes = null;
        }

        /// <summary>
        /// ToString
        /// </summary>
        public override string ToString()
        {
            // A failure to lift the body is returned as text rather than thrown.
            try
            {
                if (!_bodyLifted)
                {
                    _LiftBody();
                }
            }
            catch (EMSException e)
            {
                return "Exception occurred while converting message into string: " + e.Message;
            }
            String retString = "ObjectMessage={" + base.ToString();

            // The object is shown as "?" when deserialization fails for any reason.
            String objStr = "?";
            try
            {
                object retObj = _GetObject();
                objStr = "" + retObj;
            }
            catch (Exception)
            {
                objStr = "?";
            }

            retString = retString + " Object={" + objStr + "} }";
            return retString;
        }

        private string GetClassName(object obj)
        {
            string className = obj.GetType().FullName;
            string assemblyName = obj.GetType().Assembly.FullName;
            if (assemblyName.IndexOf(',') != -1)
                assemblyName = assemblyName.Substring(0, assemblyName.IndexOf(','));
            return className + "," + assemblyName;
        }

        private void _SetObject(Object val)
        {
            // Read-only (received) messages refuse a new object until ClearBody is called.
            if (_readState)
            {
                throw new MessageNotWriteableException(_NW);
            }

            // Types not marked serializable are refused before serialization is attempted.
            if (!val.GetType().IsSerializable)
            {
                throw new MessageFormatException(
                    "object of class " + val.GetType().FullName +
                    " is not serializable");
            }

            // The object is serialized at once, so later changes to it are not carried in the
            // message.
            try {
                MemoryStream os = new MemoryStream();
                System.Runtime.Serialization.Formatters.Binary.
                    BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                formatter.Serialize(os, val);
                _bytes = os.ToArray();
                os.Close();
            }
            catch (System.Runtime.Serialization.SerializationException se)
            {
                MessageFormatException msgException = new MessageFormatException(
                    "Object of class " + val.GetType().FullName + " is not serializable");
                msgException.LinkedException = se;
                throw msgException;
            }
            catch (System.IO.IOException ioe)
            {
                MessageFormatException msgException = new MessageFormatException(
                    "Serialization failed: IO Stream operation");
                msgException.LinkedException = ioe;
                throw msgException;
            }
        }

        /// <summary>
        /// Returns null when there is no body; otherwise each call deserializes a new object from
        /// the stored bytes, so changing the returned object does not change the message.
        /// </summary>
        private object _GetObject()
        {
            if (!_bodyLifted)
            {
                _LiftBody();
            }

            // No body and a null object set earlier both end up here.
            if (_bytes == null)
            {
                return null;
            }

            MemoryStream mstream = null;
            try {
                mstream = new MemoryStream(_bytes);
                
                System.Runtime.Serialization.Formatters.Binary.
                    BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                // Serialization and IO failures are both reported as MessageFormatException, with
                // the cause kept as LinkedException.
                object returnObject = formatter.Deserialize(mstream);
                mstream.Close();
                return returnObject;
            }
            catch (System.Runtime.Serialization.SerializationException se)
            {
                if (mstream != null)
                    mstream.Close();
                MessageFormatException msgException = new MessageFormatException("Deserialization failed");
                msgException.LinkedException = se;
                throw msgException;
            }
            catch (System.IO.IOException ioe)
            {
                if (mstream != null)
                    mstream.Close();
                MessageFormatException msgException = new MessageFormatException("Deserialization failed");
                msgException.LinkedException = ioe;
                throw msgException;
            }
        }
    }
}
