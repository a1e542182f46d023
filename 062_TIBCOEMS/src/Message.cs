using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace TIBCO.EMS
{
    /// <summary>
    /// Message is the root of all EMS messages. It carries the header fields, the application
    /// properties and, in the subclasses (BytesMessage, MapMessage, ObjectMessage, StreamMessage,
    /// TextMessage), a body. The same class is also used for the protocol messages that the client
    /// and the server exchange; for those the type is one of the protocol codes in Const, the
    /// properties carry the request fields and there is no body.
    /// <para>
    /// Wire form, as the connection code reads it (Connection._ProcessMessage and
    /// _ProcessDataMessage) and as Session patches it (the response id at offset 9):
    /// </para>
    /// <code>
    ///  0  int    total length, this header included   (Stream.WriteRvHeader)
    ///  4  int    magic 0x9955EEAA
    ///  8  byte   message type
    ///  9  int    response id
    /// 13  fields, each a one-byte id followed by its value:
    ///     65 encoding   varlong length + ASCII name (only when an encoding is set)
    ///     22 header     ushort length + header fields
    ///     23 properties int length + (name, typed value) pairs
    ///     24 body       int length + body, as the subclass's WriteBody writes it
    ///     26 sequence   varlong
    ///     25 consumers  ushort length + consumer ids (server only, skipped here)
    /// </code>
    /// The header starts with destination, delivery mode (byte), priority (byte), expiration
    /// (typed long) and session id (varlong); optional fields follow as id and value: 50 timestamp,
    /// 51 redelivered, 52 reply-to, 54 message id, 61 compressed, 62 producer id, 63 client flags.
    /// </summary>
    [Serializable]
    public class Message : ICloneable
    {
        #region Constants

        /// <summary>Protocol type of a successful reply.</summary>
        internal const int REPLY = Const._RESPONSE_OK_;

        /// <summary>Priority used for ordinary requests to the server.</summary>
        internal const int MEDIUM_PRIORITY = Const._PRIORITY_DEFAULT;

        internal const byte DEST_TYPE_QUEUE = (byte)Const._DEST_QUEUE_;
        internal const byte DEST_TYPE_TOPIC = (byte)Const._DEST_TOPIC_;

        // texts of the exceptions the body and property accessors raise
        internal const string _EOM = "End of message reached";
        internal const string _NR = "Message is in write-only mode";
        internal const string _NW = "Message is in read-only mode";
        internal const string _NB = "Message body is in read-only mode";
        internal const string _NN = "Name is null or empty";
        private const string _NP = "Message properties are in read-only mode";

        /// <summary>
        /// Wire codes of the field types that are accepted only in extension mode (property
        /// JMS_TIBCO_MSG_EXT set): nested map and stream messages and arrays of numbers.
        /// </summary>
        internal enum ExtendedFieldType : byte
        {
            EX_FIELD_TYPE_MAP_MSG = Const._SUBMAP_,
            EX_FIELD_TYPE_SHORT_ARRAY = Const._SHORT_ARRAY_,
            EX_FIELD_TYPE_INT_ARRAY = Const._INT_ARRAY_,
            EX_FIELD_TYPE_LONG_ARRAY = Const._LONG_ARRAY_,
            EX_FIELD_TYPE_FLOAT_ARRAY = Const._FLOAT_ARRAY_,
            EX_FIELD_TYPE_DOUBLE_ARRAY = Const._DOUBLE_ARRAY_,
            EX_FIELD_TYPE_STREAM_MSG = Const._SUBSTREAM_,
            EX_FIELD_TYPE_UNKNOWN = Const._NONE_
        }

        #endregion

        #region Fields

        // Client-side message ids. Every new message object, clones included, gets its own, so a
        // session can tell apart copies of one server message delivered to two of its consumers.
        private static int _cmidSeq = 0;
        private int _cmid = 0;

        internal int _type = 0;
        internal int _responseID = 0;
        internal long _sequenceID = 0;
        internal string _MessageID = null;
        internal Destination _Destination = null;
        private Destination _replyTo = null;
        private MessageDeliveryMode _deliveryMode = MessageDeliveryMode.Persistent;
        internal int _Priority = Const._PRIORITY_DEFAULT;
        internal long _Expiration = 0;
        private long _timestamp = 0;
        internal bool _Redelivered = false;
        private long _sessid = 0;
        private long _prodid = 0;
        internal bool _inXA = false;
        internal string _encoding = null;

        /// <summary>
        /// Link the message came in on: 0 the server, 1 the multicast daemon, -1 a message built
        /// here. It selects the consumer's flow counter.
        /// </summary>
        internal int _linkType = -1;

        [NonSerialized]
        private Session _session = null;
        [NonSerialized]
        private MessageConsumer _consumer = null;

        private Hashtable _properties = null;
        private bool _propertiesReadOnly = false;

        /// <summary>
        /// Body mode. false: write-only, the state of a new message or after ClearBody; true:
        /// read-only, the state of a received message or after Reset.
        /// </summary>
        internal bool _readState = false;

        /// <summary>
        /// A received body stays in the wire buffer until it is first used; _LiftBody then decodes
        /// it through the subclass's ReadBody.
        /// </summary>
        internal bool _bodyLifted = true;
        [NonSerialized]
        private byte[] _bodyBytes = null;
        private int _bodyPos = 0;
        private bool _bodyCompressed = false;
        private object _liftLock = new object();

        // sizes of the last wire form written or read
        private int _totalSize = 0;
        private int _headersSize = 0;
        private int _propsSize = 0;
        private int _bodySize = 0;

        #endregion

        #region Constructors

        /// <summary>
        /// A message of the given type with no session; protocol requests and the subclasses'
        /// internal constructors start here.
        /// </summary>
        internal Message(int type)
        {
            _type = type;
            _cmid = Interlocked.Increment(ref _cmidSeq);
        }

        /// <summary>
        /// A protocol request that expects a reply under the given response id.
        /// </summary>
        internal Message(int type, int responseID, int priority) : this(type)
        {
            _responseID = responseID;
            _Priority = priority;
        }

        /// <summary>
        /// A plain message (no body), as Session.CreateMessage makes it.
        /// </summary>
        public Message(Session session) : this(session, Const._DATA_MSG_)
        {
        }

        /// <summary>
        /// The creating session is not kept: a message belongs to a session only while that
        /// session sends it or after it has received it.
        /// </summary>
        internal Message(Session session, int type) : this(type)
        {
        }

        /// <summary>
        /// A message decoded from its wire form; properties and body are read-only.
        /// </summary>
        internal Message(byte[] bytes, int readMode) : this(0)
        {
            _Read(bytes, readMode);
        }

        #endregion

        #region Internal properties

        internal int Type
        {
            get { return _type; }
            set { _type = value; }
        }

        internal int ResponseID
        {
            get { return _responseID; }
            set { _responseID = value; }
        }

        internal long SequenceID
        {
            get { return _sequenceID; }
            set { _sequenceID = value; }
        }

        internal long SessID
        {
            get { return _sessid; }
            set { _sessid = value; }
        }

        internal long Prodid
        {
            get { return _prodid; }
            set { _prodid = value; }
        }

        internal Session Session
        {
            get { return _session; }
            set { _session = value; }
        }

        internal MessageConsumer Consumer
        {
            get { return _consumer; }
            set { _consumer = value; }
        }

        internal int CmID
        {
            get { return _cmid; }
        }

        internal int TotalSize { get { return _totalSize; } }
        internal int HeadersSize { get { return _headersSize; } }
        internal int PropsSize { get { return _propsSize; } }
        internal int BodySize { get { return _bodySize; } }

        #endregion

        #region Header

        public string MessageID
        {
            get { return _MessageID; }
            set { _MessageID = value; }
        }

        /// <summary>Send time in milliseconds since 1970 (UTC, corrected by the server offset).</summary>
        public long Timestamp
        {
            get { return _timestamp; }
            set { _timestamp = value; }
        }

        /// <summary>Expiry time in milliseconds since 1970; 0 means the message never expires.</summary>
        public long Expiration
        {
            get { return _Expiration; }
            set { _Expiration = value; }
        }

        public Destination Destination
        {
            get { return _Destination; }
            set { _Destination = value; }
        }

        public Destination ReplyTo
        {
            get { return _replyTo; }
            set { _replyTo = value; }
        }

        public MessageDeliveryMode MsgDeliveryMode
        {
            get { return _deliveryMode; }
            set { _deliveryMode = value; }
        }

        public int Priority
        {
            get { return _Priority; }
            set { _Priority = value; }
        }

        #endregion

        #region Properties

        public bool PropertyExists(string name)
        {
            if (name == null || _properties == null)
                return false;
            return _properties.ContainsKey(name);
        }

        private void _SetProperty(string name, object value)
        {
            // A received message keeps its properties read-only until _SetWriteable.
            if (_propertiesReadOnly)
                throw new MessageNotWriteableException(_NP);
            if (name == null || name.Length == 0)
                throw new ArgumentException(_NN);
            if (_properties == null)
                _properties = new Hashtable();
            _properties[name] = value;
        }

        private object _GetProperty(string name)
        {
            if (name == null || _properties == null)
                return null;
            return _properties[name];
        }

        public void SetBooleanProperty(string name, bool value)
        {
            _SetProperty(name, value);
        }

        public void SetByteProperty(string name, byte value)
        {
            _SetProperty(name, value);
        }

        public void SetShortProperty(string name, short value)
        {
            _SetProperty(name, value);
        }

        public void SetIntProperty(string name, int value)
        {
            _SetProperty(name, value);
        }

        public void SetLongProperty(string name, long value)
        {
            _SetProperty(name, value);
        }

        public void SetStringProperty(string name, string value)
        {
            _SetProperty(name, value);
        }

        /// <summary>
        /// Byte array properties are for protocol fields only; the array is copied.
        /// </summary>
        internal void SetBytesProperty(string name, byte[] value)
        {
            _SetProperty(name, _CopyBytes(value));
        }

        /// <summary>
        /// Stores a copy of length bytes of buffer from offset, as the senders use it for the
        /// used part of a Stream.
        /// </summary>
        internal void _SetBytesProperty(string name, byte[] buffer, int offset, int length)
        {
            byte[] value = new byte[length];
            if (length > 0)
                Array.Copy(buffer, offset, value, 0, length);
            _SetProperty(name, value);
        }

        /// <summary>
        /// Returns the stored array itself, or null when the property is missing.
        /// </summary>
        internal byte[] _GetBytesProperty(string name)
        {
            return AsBytes(_GetProperty(name), name, false);
        }

        /// <summary>A missing property reads as false.</summary>
        public bool GetBooleanProperty(string name)
        {
            return AsBoolean(_GetProperty(name), name);
        }

        /// <summary>A missing numeric property raises MessageFormatException.</summary>
        public short GetShortProperty(string name)
        {
            return AsShort(_GetProperty(name), name);
        }

        public int GetIntProperty(string name)
        {
            return AsInt(_GetProperty(name), name);
        }

        public long GetLongProperty(string name)
        {
            return AsLong(_GetProperty(name), name);
        }

        /// <summary>A missing property reads as null.</summary>
        public string GetStringProperty(string name)
        {
            return AsString(_GetProperty(name), name);
        }

        public object GetObjectProperty(string name)
        {
            return _GetProperty(name);
        }

        #endregion

        #region Acknowledge, recover, writeable

        /// <summary>
        /// Acknowledges this message and, in the cumulative modes, every message the session
        /// delivered before it. Ignored in the automatic modes and for a message that no session
        /// has received.
        /// </summary>
        public void Acknowledge()
        {
            Session session = _session;
            if (session == null)
                return;
            session._ConfirmNonAuto(this);
        }

        /// <summary>
        /// Asks the server to redeliver this one message (explicit acknowledge modes only).
        /// </summary>
        internal void Recover()
        {
            Session session = _session;
            if (session == null)
                throw new IllegalStateException("Message has not been received");
            session._RecoverOneMsg(this);
        }

        /// <summary>
        /// Makes the properties of a received message writable again, so that it can be reused as a
        /// request. The body keeps its mode; ClearBody makes it writable.
        /// </summary>
        internal void _SetWriteable()
        {
            _propertiesReadOnly = false;
        }

        #endregion

        #region Body

        internal virtual bool _HasBody()
        {
            return false;
        }

        /// <summary>
        /// Writes the body; returns true when it was written compressed.
        /// </summary>
        internal virtual bool WriteBody(Stream stream, bool compress)
        {
            return false;
        }

        /// <summary>
        /// A plain message has no body of its own; a body frame is stepped over.
        /// </summary>
        internal virtual void ReadBody(Stream stream, bool compressed)
        {
            int len = stream.ReadInt();
            if (len < 0 || stream.Position + len > stream.Buflen)
                throw new EMSException("Corrupted message body");
            stream.Position += len;
            _readState = true;
        }

        /// <summary>
        /// Empties the body and puts it in write-only mode. Header and properties stay.
        /// </summary>
        public virtual void ClearBody()
        {
            lock (_liftLock)
            {
                _bodyBytes = null;
                _bodyLifted = true;
            }
            _readState = false;
        }

        /// <summary>
        /// Decodes a body that was left in the wire buffer.
        /// </summary>
        internal void _LiftBody()
        {
            lock (_liftLock)
            {
                if (_bodyLifted)
                    return;

                Stream stream = new Stream(_bodyBytes);
                stream.Position = _bodyPos;
                if (_encoding != null)
                    stream.SetEncoding(_encoding);
                try
                {
                    ReadBody(stream, _bodyCompressed);
                }
                catch (EMSException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    // End of buffer and bad lengths inside the body are all reported as corruption.
                    EMSException ex = new EMSException("Corrupted message body");
                    ex.LinkedException = e;
                    throw ex;
                }
                _bodyBytes = null;
                _bodyLifted = true;
            }
        }

        #endregion

        #region Wire form

        /// <summary>
        /// Writes the complete wire form at the stream's position. compress asks the body to be
        /// compressed; so does a true JMS_TIBCO_COMPRESS property.
        /// </summary>
        internal void Write(Stream stream, bool compress)
        {
            int start = stream.Position;
            string encoding = (_encoding != null) ? _encoding : Tibemsx._Encoding;
            // A reused stream may still carry the encoding of the previous message.
            stream.SetEncoding(encoding);
            bool doCompress = compress;
            object compressProp = _GetProperty(Tibems.JMS_TIBCO_COMPRESS);
            if (compressProp is bool && (bool)compressProp)
                doCompress = true;

            stream.SkipWrite(8);                 // length and magic, filled in at the end
            stream.WriteByte((byte)_type);
            stream.WriteInt(_responseID);

            // The encoding goes first, so that the reader decodes every later string with it.
            if (encoding != null)
            {
                stream.WriteByte((byte)Const._ENCODING_);
                stream.WriteBytes(Encoding.ASCII.GetBytes(encoding));
            }

            // header: fixed part, then tagged optional fields
            stream.WriteByte((byte)Const._HEADER_);
            int headerLenPos = stream.Position;
            stream.SkipWrite(2);
            stream.WriteDestination(_Destination);
            stream.WriteByte((byte)_deliveryMode);
            stream.WriteByte((byte)_Priority);
            stream.WriteTypedLong(_Expiration);
            stream.WriteVarLong(_sessid);
            if (_timestamp != 0)
            {
                stream.WriteByte((byte)Const._TIMESTAMP_);
                stream.WriteTypedLong(_timestamp);
            }
            if (_Redelivered)
            {
                stream.WriteByte((byte)Const._REDELIVERED_);
                stream.WriteBoolean(true);
            }
            if (_replyTo != null)
            {
                stream.WriteByte((byte)Const._REPLY_);
                stream.WriteDestination(_replyTo);
            }
            if (_MessageID != null)
            {
                stream.WriteByte((byte)Const._MSGID_);
                stream.WriteString(_MessageID, false);
            }
            if (_prodid != 0)
            {
                stream.WriteByte((byte)Const._PRODUCER_ID_);
                stream.WriteVarLong(_prodid);
            }
            if (_inXA)
            {
                stream.WriteByte((byte)Const._CLIENT_MSG_FLAGS_);
                stream.WriteInt(Const._MSGFLAG_IN_XA);
            }
            // The compressed flag is known only after the body; it is reserved here and patched.
            int compressedPos = -1;
            if (doCompress)
            {
                stream.WriteByte((byte)Const._COMPRESSED_);
                compressedPos = stream.Position;
                stream.WriteBoolean(false);
            }
            int headerEnd = stream.Position;
            int headerLen = headerEnd - headerLenPos - 2;
            if (headerLen > 65535)
                throw new EMSException("Message header is too long");
            stream.Position = headerLenPos;
            stream.WriteShort((short)headerLen);
            stream.Position = headerEnd;
            _headersSize = headerEnd - start;

            // properties: name and typed value, the same pairs a control wire holds
            int propsStart = stream.Position;
            if (_properties != null && _properties.Count > 0)
            {
                stream.WriteByte((byte)Const._PROPERTIES_);
                int lenPos = stream.Position;
                stream.SkipWrite(4);
                IDictionaryEnumerator en = _properties.GetEnumerator();
                while (en.MoveNext())
                {
                    stream.WriteString((string)en.Key, false);
                    stream.WriteObject(en.Value, Const._NONE_, true);
                }
                stream.WriteIntAt(lenPos, stream.Position - lenPos - 4);
            }
            _propsSize = stream.Position - propsStart;

            // body
            int bodyStart = stream.Position;
            if (_HasBody())
            {
                stream.WriteByte((byte)Const._BODY_);
                int lenPos = stream.Position;
                stream.SkipWrite(4);
                bool compressed = WriteBody(stream, doCompress);
                stream.WriteIntAt(lenPos, stream.Position - lenPos - 4);
                if (compressed && compressedPos != -1)
                    stream.Buffer[compressedPos] = 1;
            }
            _bodySize = stream.Position - bodyStart;

            if (_sequenceID != 0)
            {
                stream.WriteByte((byte)Const._SEQ_);
                stream.WriteVarLong(_sequenceID);
            }

            _totalSize = stream.Position - start;
            stream.WriteRvHeader(start, _totalSize);
        }

        /// <summary>
        /// Decodes the wire form. readMode Const._MODE_FULL_ decodes the body at once; any other
        /// mode leaves it in the buffer until first use.
        /// </summary>
        internal void _Read(byte[] bytes, int readMode)
        {
            if (bytes == null)
                throw new EMSException("Corrupted message buffer");

            Stream stream = new Stream(bytes);
            int bodyPos = -1;
            try
            {
                int total = stream.ReadRvHeader();
                // The buffer may be longer than the message (a reused send buffer), never shorter.
                if (total < 13 || total > bytes.Length)
                    throw new EndOfStreamException();
                int end = total;
                _type = stream.ReadUnsignedByte();
                _responseID = stream.ReadInt();

                while (stream.Position < end)
                {
                    int field = stream.ReadUnsignedByte();
                    int fieldStart = stream.Position - 1;
                    switch (field)
                    {
                        case Const._ENCODING_:
                        {
                            byte[] name = stream.ReadBytes();
                            _encoding = (name == null) ? null : Encoding.ASCII.GetString(name);
                            stream.SetEncoding(_encoding);
                            break;
                        }
                        case Const._HEADER_:
                        {
                            int len = stream.ReadUnsignedShort();
                            _ReadHeader(stream, stream.Position + len);
                            _headersSize = stream.Position;
                            break;
                        }
                        case Const._PROPERTIES_:
                        {
                            int len = stream.ReadInt();
                            _ReadProperties(stream, stream.Position + len);
                            _propsSize = stream.Position - fieldStart;
                            break;
                        }
                        case Const._BODY_:
                        {
                            bodyPos = stream.Position;
                            int len = stream.ReadInt();
                            if (len < 0 || stream.Position + len > end)
                                throw new EndOfStreamException();
                            stream.Position += len;
                            _bodySize = stream.Position - fieldStart;
                            break;
                        }
                        case Const._SEQ_:
                            _sequenceID = stream.ReadVarLong();
                            break;
                        case Const._DESTIDS_:
                        {
                            // the server's list of receiving consumers; the connection reads it
                            int len = stream.ReadUnsignedShort();
                            if (stream.Position + len > end)
                                throw new EndOfStreamException();
                            stream.Position += len;
                            break;
                        }
                        default:
                        {
                            long len = stream.ReadVarLong();
                            if (len != -1)
                            {
                                if (len < 0 || stream.Position + len > end)
                                    throw new EndOfStreamException();
                                stream.Position += (int)len;
                            }
                            break;
                        }
                    }
                }
                if (stream.Position != end)
                    throw new EndOfStreamException();
                _totalSize = end;
            }
            catch (EMSException)
            {
                throw;
            }
            catch (Exception e)
            {
                EMSException ex = new EMSException("Corrupted message buffer");
                ex.LinkedException = e;
                throw ex;
            }

            _propertiesReadOnly = true;
            _readState = true;
            if (bodyPos == -1)
            {
                _bodyBytes = null;
                _bodyLifted = true;
            }
            else
            {
                _bodyBytes = bytes;
                _bodyPos = bodyPos;
                _bodyLifted = false;
                if (readMode == Const._MODE_FULL_)
                    _LiftBody();
            }
        }

        private void _ReadHeader(Stream stream, int end)
        {
            _Destination = stream.ReadDestination();
            _deliveryMode = (MessageDeliveryMode)stream.ReadUnsignedByte();
            _Priority = stream.ReadUnsignedByte();
            _Expiration = stream.ReadTypedLong();
            _sessid = stream.ReadVarLong();
            while (stream.Position < end)
            {
                int field = stream.ReadUnsignedByte();
                switch (field)
                {
                    case Const._TIMESTAMP_:
                        _timestamp = stream.ReadTypedLong();
                        break;
                    case Const._REDELIVERED_:
                        _Redelivered = stream.ReadBoolean();
                        break;
                    case Const._REPLY_:
                        _replyTo = stream.ReadDestination();
                        break;
                    case Const._MSGID_:
                        _MessageID = stream.ReadString(false);
                        break;
                    case Const._PRODUCER_ID_:
                        _prodid = stream.ReadVarLong();
                        break;
                    case Const._CLIENT_MSG_FLAGS_:
                        _inXA = (stream.ReadInt() & Const._MSGFLAG_IN_XA) != 0;
                        break;
                    case Const._COMPRESSED_:
                        _bodyCompressed = stream.ReadBoolean();
                        break;
                    default:
                        // header fields carry no length, so an unknown one cannot be stepped over
                        throw new EMSException("Corrupted message header");
                }
            }
            if (stream.Position != end)
                throw new EMSException("Corrupted message header");
        }

        private void _ReadProperties(Stream stream, int end)
        {
            if (_properties == null)
                _properties = new Hashtable();
            else
                _properties.Clear();
            while (stream.Position < end)
            {
                string name = stream.ReadString(false);
                object value = stream.ReadObject();
                if (name != null)
                    _properties[name] = value;
            }
            if (stream.Position != end)
                throw new EMSException("Corrupted message properties");
        }

        /// <summary>
        /// Begins a control message written straight into a stream: header, type, response id and
        /// an open properties section. The caller appends (name, typed value) pairs and closes it
        /// with EndControlWire. Returns the start position to pass to EndControlWire.
        /// </summary>
        internal static int StartControlWire(Stream stream, int type, int responseID)
        {
            int start = stream.Position;
            stream.SkipWrite(8);
            stream.WriteByte((byte)type);
            stream.WriteInt(responseID);
            stream.WriteByte((byte)Const._PROPERTIES_);
            stream.SkipWrite(4);
            return start;
        }

        /// <summary>
        /// Fills in the properties length and the total length of a control message. It may be
        /// called again after more pairs have been appended to the last property.
        /// </summary>
        internal static void EndControlWire(Stream stream, int start)
        {
            int end = stream.Position;
            stream.WriteIntAt(start + 14, end - (start + 18));
            stream.WriteRvHeader(start, end - start);
        }

        internal static Message CreateFromBytes(byte[] bytes)
        {
            return _CreateFromBytes(bytes, Const._MODE_FULL_);
        }

        internal static Message CreateFromBytes(byte[] bytes, int readMode)
        {
            return _CreateFromBytes(bytes, readMode);
        }

        /// <summary>
        /// Builds the message class that the type byte names: the five body types, or a plain
        /// Message for every other type.
        /// </summary>
        internal static Message _CreateFromBytes(byte[] bytes, int readMode)
        {
            if (bytes == null || bytes.Length < 13)
                throw new EMSException("Corrupted message buffer");

            switch (bytes[8])
            {
                case Const._BYTES_MSG_:
                    return new BytesMessage(bytes, readMode);
                case Const._STREAM_MSG_:
                    return new StreamMessage(bytes, readMode);
                case Const._TEXT_MSG_:
                    return new TextMessage(bytes, readMode);
                case Const._OBJECT_MSG_:
                    return new ObjectMessage(bytes, readMode);
                case Const._MAP_MSG_:
                    return new MapMessage(bytes, readMode);
                default:
                    return new Message(bytes, readMode);
            }
        }

        #endregion

        #region Field types and conversions

        /// <summary>
        /// Wire type code of a standard field value; 255 (Const._NONE_) for any other class.
        /// </summary>
        internal static int GetFieldType(object value)
        {
            if (value == null) return Const._NULL_;
            if (value is bool) return Const._BOOL_;
            if (value is byte) return Const._BYTE_;
            if (value is char) return Const._CHAR_;
            if (value is short) return Const._SHORT_;
            if (value is int) return Const._INT_;
            if (value is long) return Const._LONG_;
            if (value is float) return Const._FLOAT_;
            if (value is double) return Const._DOUBLE_;
            if (value is string) return Const._UTF8_;
            if (value is byte[]) return Const._BYTES_;
            return Const._NONE_;
        }

        /// <summary>
        /// Wire type code of an extension-mode value; EX_FIELD_TYPE_UNKNOWN for any other class.
        /// </summary>
        internal static int GetExtendedType(object value)
        {
            if (value is MapMessage) return (int)ExtendedFieldType.EX_FIELD_TYPE_MAP_MSG;
            if (value is StreamMessage) return (int)ExtendedFieldType.EX_FIELD_TYPE_STREAM_MSG;
            if (value is short[]) return (int)ExtendedFieldType.EX_FIELD_TYPE_SHORT_ARRAY;
            if (value is int[]) return (int)ExtendedFieldType.EX_FIELD_TYPE_INT_ARRAY;
            if (value is long[]) return (int)ExtendedFieldType.EX_FIELD_TYPE_LONG_ARRAY;
            if (value is float[]) return (int)ExtendedFieldType.EX_FIELD_TYPE_FLOAT_ARRAY;
            if (value is double[]) return (int)ExtendedFieldType.EX_FIELD_TYPE_DOUBLE_ARRAY;
            return (int)ExtendedFieldType.EX_FIELD_TYPE_UNKNOWN;
        }

        private static MessageFormatException _ConversionError(object value, string target, string name)
        {
            string from = (value == null) ? "null" : value.GetType().Name;
            return new MessageFormatException("Illegal conversion from " + from + " to " + target +
                                              (name != null ? " for '" + name + "'" : ""));
        }

        private static object _Parse(string s, string target, string name)
        {
            // Strings convert to numbers the way the invariant culture parses them.
            try
            {
                switch (target)
                {
                    case "byte": return byte.Parse(s, CultureInfo.InvariantCulture);
                    case "short": return short.Parse(s, CultureInfo.InvariantCulture);
                    case "int": return int.Parse(s, CultureInfo.InvariantCulture);
                    case "long": return long.Parse(s, CultureInfo.InvariantCulture);
                    case "float": return float.Parse(s, CultureInfo.InvariantCulture);
                    default: return double.Parse(s, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception e)
            {
                MessageFormatException ex = _ConversionError(s, target, name);
                ex.LinkedException = e;
                throw ex;
            }
        }

        // The conversions follow the JMS table: a value reads as its own type or a wider one of the
        // same kind, and strings parse; null reads as false, as null for string and bytes, and
        // fails for the other types.

        internal static bool AsBoolean(object value, string name)
        {
            if (value == null) return false;
            if (value is bool) return (bool)value;
            if (value is string) return String.Compare((string)value, "true", true) == 0;
            throw _ConversionError(value, "boolean", name);
        }

        internal static byte AsByte(object value, string name)
        {
            if (value is byte) return (byte)value;
            if (value is string) return (byte)_Parse((string)value, "byte", name);
            throw _ConversionError(value, "byte", name);
        }

        internal static short AsShort(object value, string name)
        {
            if (value is short) return (short)value;
            if (value is byte) return (byte)value;
            if (value is string) return (short)_Parse((string)value, "short", name);
            throw _ConversionError(value, "short", name);
        }

        internal static char AsChar(object value, string name)
        {
            if (value is char) return (char)value;
            throw _ConversionError(value, "char", name);
        }

        internal static int AsInt(object value, string name)
        {
            if (value is int) return (int)value;
            if (value is short) return (short)value;
            if (value is byte) return (byte)value;
            if (value is string) return (int)_Parse((string)value, "int", name);
            throw _ConversionError(value, "int", name);
        }

        internal static long AsLong(object value, string name)
        {
            if (value is long) return (long)value;
            if (value is int) return (int)value;
            if (value is short) return (short)value;
            if (value is byte) return (byte)value;
            if (value is string) return (long)_Parse((string)value, "long", name);
            throw _ConversionError(value, "long", name);
        }

        internal static float AsFloat(object value, string name)
        {
            if (value is float) return (float)value;
            if (value is string) return (float)_Parse((string)value, "float", name);
            throw _ConversionError(value, "float", name);
        }

        internal static double AsDouble(object value, string name)
        {
            if (value is double) return (double)value;
            if (value is float) return (float)value;
            if (value is string) return (double)_Parse((string)value, "double", name);
            throw _ConversionError(value, "double", name);
        }

        internal static string AsString(object value, string name)
        {
            if (value == null) return null;
            if (value is string) return (string)value;
            if (value is byte[] || value is Message || value is Array)
                throw _ConversionError(value, "string", name);
            if (value is bool) return ((bool)value) ? "true" : "false";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// With copy the caller gets its own array, so it cannot change the stored value.
        /// </summary>
        internal static byte[] AsBytes(object value, string name, bool copy)
        {
            if (value == null) return null;
            byte[] bytes = value as byte[];
            if (bytes == null)
                throw _ConversionError(value, "byte[]", name);
            return copy ? _CopyBytes(bytes) : bytes;
        }

        internal static byte[] _CopyBytes(byte[] value)
        {
            if (value == null)
                return null;
            byte[] copy = new byte[value.Length];
            if (value.Length > 0)
                Array.Copy(value, 0, copy, 0, value.Length);
            return copy;
        }

        /// <summary>
        /// "Type:value" text of a field or property value, as ToString prints it.
        /// </summary>
        internal static string _ToTypedString(object value)
        {
            if (value == null) return "null";
            if (value is string) return "String:" + value;
            if (value is bool) return "Boolean:" + (((bool)value) ? "true" : "false");
            if (value is byte) return "Byte:" + value;
            if (value is char) return "Char:" + value;
            if (value is short) return "Short:" + value;
            if (value is int) return "Integer:" + value;
            if (value is long) return "Long:" + value;
            if (value is float) return "Float:" + ((float)value).ToString(CultureInfo.InvariantCulture);
            if (value is double) return "Double:" + ((double)value).ToString(CultureInfo.InvariantCulture);
            if (value is byte[]) return "Bytes:[" + ((byte[])value).Length + " bytes]";
            if (value is MapMessage) return "MapMessage:{" + ((MapMessage)value)._FieldsToString() + " }";
            if (value is StreamMessage) return "StreamMessage:{" + ((StreamMessage)value)._FieldsToString() + " }";
            if (value is Array) return value.GetType().GetElementType().Name + "[]:[" + ((Array)value).Length + " elements]";
            return value.GetType().Name + ":" + value;
        }

        #endregion

        #region Clone and ToString

        /// <summary>
        /// Copies header and properties into a new, empty message of the same class; the subclasses
        /// then copy their bodies into it.
        /// </summary>
        public virtual object Clone()
        {
            if (!_bodyLifted)
                _LiftBody();

            Message msg;
            if (this is BytesMessage) msg = new BytesMessage();
            else if (this is MapMessage) msg = new MapMessage();
            else if (this is StreamMessage) msg = new StreamMessage();
            else if (this is TextMessage) msg = new TextMessage();
            else if (this is ObjectMessage) msg = new ObjectMessage();
            else msg = new Message(_type);
            // The empty body gives each subclass its own, unshared body holder to fill.
            msg.ClearBody();

            msg._type = _type;
            msg._responseID = _responseID;
            msg._sequenceID = _sequenceID;
            msg._MessageID = _MessageID;
            msg._Destination = _Destination;
            msg._replyTo = _replyTo;
            msg._deliveryMode = _deliveryMode;
            msg._Priority = _Priority;
            msg._Expiration = _Expiration;
            msg._timestamp = _timestamp;
            msg._Redelivered = _Redelivered;
            msg._sessid = _sessid;
            msg._prodid = _prodid;
            msg._inXA = _inXA;
            msg._encoding = _encoding;
            msg._linkType = _linkType;
            msg._session = _session;
            msg._consumer = _consumer;
            if (_properties != null)
            {
                msg._properties = new Hashtable(_properties.Count);
                IDictionaryEnumerator en = _properties.GetEnumerator();
                while (en.MoveNext())
                {
                    object value = en.Value;
                    if (value is byte[])
                        value = _CopyBytes((byte[])value);
                    msg._properties[en.Key] = value;
                }
            }
            msg._propertiesReadOnly = _propertiesReadOnly;
            // A received BytesMessage without a body has no stream, and BytesMessage.Clone copies
            // only a stream that exists; Reset, called while the copy is still in write mode,
            // turns its empty write stream into an empty readable one, so the copy too reports end
            // of message.
            if (_readState && msg is BytesMessage)
                ((BytesMessage)msg).Reset();
            msg._readState = _readState;
            return msg;
        }

        internal string _HeaderToString()
        {
            string s = "Header={";
            s += " JMSMessageID={" + (_MessageID != null ? _MessageID : "null") + "}";
            s += " JMSDestination={" + (_Destination != null ? _Destination.ToString() : "null") + "}";
            s += " JMSReplyTo={" + (_replyTo != null ? _replyTo.ToString() : "null") + "}";
            s += " JMSDeliveryMode={" + _deliveryMode + "}";
            s += " JMSRedelivered={" + (_Redelivered ? "true" : "false") + "}";
            s += " JMSTimestamp={" + _timestamp + "}";
            s += " JMSExpiration={" + _Expiration + "}";
            s += " JMSPriority={" + _Priority + "} }";
            return s;
        }

        internal string _PropertiesToString()
        {
            string s = "Properties={";
            if (_properties != null)
            {
                IDictionaryEnumerator en = _properties.GetEnumerator();
                while (en.MoveNext())
                    s += " " + en.Key + "={" + _ToTypedString(en.Value) + "}";
            }
            return s + " }";
        }

        /// <summary>
        /// Header and properties; the subclasses wrap this text with their name and body.
        /// </summary>
        public override string ToString()
        {
            string s = _HeaderToString() + " " + _PropertiesToString();
            if (GetType() == typeof(Message))
                return "Message={" + s + " }";
            return s;
        }

        /// <summary>
        /// brief: only the protocol fields, as the link's debug output prints them.
        /// </summary>
        internal string ToString(bool brief)
        {
            if (!brief)
                return ToString();
            return "Message={type=" + _type + " rid=" + _responseID + " seqid=" + _sequenceID +
                   " msgid=" + (_MessageID != null ? _MessageID : "{not set}") + " }";
        }

        #endregion
    }
}
