using System;

namespace TIBCO.EMS
{
    /// <summary>TextMessage represents a message whose body is a single string.
    /// <p>The body is written as one string in the message's encoding. A null text and an empty
    /// text are kept apart on the wire.</p>
    /// </summary>
    /// <seealso cref="TIBCO.EMS.Message">
    /// </seealso>
    [Serializable]
    public class TextMessage : Message, ICloneable
    {
        /// <summary>
        /// The body; null means no text has been set.
        /// </summary>
        private string _text = null;

        internal TextMessage() : base(Const._TEXT_MSG_)
        {
            _readState = false;
        }

        public TextMessage(Session session) : base(session, Const._TEXT_MSG_)
        {
            _readState = false;
        }

        public TextMessage(Session session, string text) : base(session, Const._TEXT_MSG_)
        {
            _readState = false;
            _text = text;
        }

        /// <summary>Constructor used when the message is read from the wire.</summary>
        internal TextMessage(byte[] bytes, int readMode) : base(Const._TEXT_MSG_)
        {
            _Read(bytes, readMode);
        }

        /// <summary>
        /// The text of the body. Setting it on a received message raises
        /// MessageNotWriteableException until ClearBody is called.
        /// </summary>
        public string Text
        {
            get
            {
                if (!_bodyLifted)
                    _LiftBody();
                return _text;
            }
            set
            {
                if (_readState)
                    throw new MessageNotWriteableException(_NW);
                _text = value;
            }
        }

        internal sealed override bool _HasBody()
        {
            if (!_bodyLifted)
                _LiftBody();
            return _text != null;
        }

        /// <summary>
        /// The text is written as a length-prefixed string; compressed, the encoded string is
        /// compressed as one block.
        /// </summary>
        internal sealed override bool WriteBody(Stream stream, bool compress)
        {
            if (!_bodyLifted)
                _LiftBody();
            if (_text == null)
                return false;

            if (compress && _text.Length > 0)
            {
                // The string is encoded with the same encoding as the target stream would use.
                Stream scratch = new Stream(_text.Length + 16);
                scratch.SetEncoding(_encoding != null ? _encoding : Tibemsx._Encoding);
                scratch.WriteString(_text, false);
                if (stream.WriteCompressed(scratch.Buffer, 0, scratch.Position))
                    return true;
            }
            stream.WriteString(_text, false);
            return false;
        }

        internal sealed override void ReadBody(Stream stream, bool compressed)
        {
            int bodyLen = stream.ReadInt();
            int start = stream.Position;

            if (!compressed)
            {
                _text = stream.ReadString(false);
            }
            else
            {
                byte[] bytes = stream.ReadCompressed();
                if (bytes == null)
                {
                    _text = null;
                }
                else
                {
                    Stream text = new Stream(bytes, 0, bytes.Length);
                    if (_encoding != null)
                        text.SetEncoding(_encoding);
                    _text = text.ReadString(false);
                }
            }
            _readState = true;

            // The frame must be used up exactly.
            if (stream.Position != start + bodyLen)
                throw new EMSException("Corrupted TextMessage body");
        }

        public override object Clone()
        {
            // Strings are immutable, so the text is shared with the copy.
            TextMessage msg = (TextMessage)base.Clone();
            if (msg == null)
                return msg;
            msg._text = _text;
            return msg;
        }

        /// <summary>Clears the text and makes the body writable.</summary>
        public override void ClearBody()
        {
            base.ClearBody();
            _text = null;
            _readState = false;
        }

        public override string ToString()
        {
            try
            {
                if (!_bodyLifted)
                    _LiftBody();
            }
            catch (EMSException e)
            {
                return "Exception occurred while converting message into string: " + e.Message;
            }
            return "TextMessage={" + base.ToString() + " Text={" + (_text != null ? _text : "null") + "} }";
        }
    }
}
