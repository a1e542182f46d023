using System;
using System.IO;

namespace TIBCO.EMS
{
    /// <summary>BytesMessage represents a message that contains a stream of bytes.
    /// The message body of a BytesMessage object consist of an octet stream.

    /// <p>BytesMessage inherits the attributes and methods of a Message interface
    /// and has its own methods to create message streams. Please see
    /// the TIBCO Enterprise Message Service™
    /// User's Guide for a complete list and explanation of Message attributes.

    /// </summary>
    /// <seealso cref="TIBCO.EMS.Message">
    /// </seealso>
    [Serializable]
    public class BytesMessage:Message, System.ICloneable
    {
  
        /// <summary>Gets the number of bytes of the message body. </summary>
        /// <returns> long that contains the number of bytes of the message body. </returns>
        /// <exception cref="MessageNotReadableException">   if the message body is write-only </exception>
        public long BodyLength
        {
            // The length is only defined in read mode, that is after Reset or after the message is
            // received; a write-mode message throws here.
            get
            {
                if (!_readState)
                    throw new MessageNotReadableException(Message._NR);
            
                // The body must be lifted before _stream is used. Every accessor in this class
                // repeats this check before touching _stream, and new accessors need the same
                // order.
                if (!_bodyLifted)
                    _LiftBody();
            
                // In read mode Buflen is the whole body, however far the read cursor has moved. A
                // null stream means no body and reports 0.
                return (_stream == null) ? 0 : _stream.Buflen;
            }
            
        }

        private const long serialVersionUID = -8522940922962349119L;
        /// <summary>
        /// Null means the message has no body at all, which differs from an empty body. It is
        /// written as length -1, and reads treat it as end of message.
        /// </summary>
        private Stream _stream = null;

        /// <summary>base constructor </summary>
        /// <exception cref="EMSException">   if an internal system error occurs</exception>
        internal BytesMessage() : base(1)
        {
            // Write mode starts with a 128-byte buffer, and Position counts the bytes written so
            // far.
            _stream = new Stream(128);
            _readState = false; // write
        }

        //--------------------------------------

        /// <summary>Session constructor, initialize with a session object. </summary>
        /// <exception cref="EMSException">   if an internal system error occurs</exception>
        public BytesMessage(Session session):base(session, 1)
        {
            
            // Same initial state as the internal constructor: an empty body, a 128-byte buffer and
            // write mode.
            _stream = new Stream(128);
            _readState = false; // write
        }

        //--------------------------------------

        /// <summary>Constructor that initialize the bytes message with a byte array of data. Server calls this constructor
        /// when it reads message from wire. User should not call this constructor. </summary>
        /// <param name="bytes">the data to be read from
        /// </param>
        /// <param name="readMode">the mode the bytes message body to be in
        /// </param>
        /// <exception cref="EMSException">   if an internal system error occurs
        /// </exception>
        internal BytesMessage(byte[] bytes, int readMode) : base(1)
        {
            // _Read sets up the body and mode from the given bytes; nothing else is initialised
            // here.
            _Read(bytes, readMode);
        }


        //--------------------------------------
        // Internal Methods - _HasBody, WriteBody, ReadBody
        // For internal serialization/deserialization of message
        //--------------------------------------

        sealed override internal bool _HasBody()
        {
            if (!_bodyLifted)
                _LiftBody();
            
            if (_stream == null)
                return false;
            bool hasBody;
            int bodyLen;
            // In write mode the body is what has been written so far (Position). In read mode it
            // is Buflen. Either way, zero bytes counts as no body.
            if (!_readState)
                bodyLen = _stream.Position;
            else
                bodyLen = _stream.Buflen;
            hasBody = bodyLen > 0;
            
            return hasBody;
        }
        
        // WriteBody returns - true if the body was written compressed;
        // false if it was written uncompressed
        sealed override internal bool WriteBody(Stream stream, bool compress)
        {
            if (!_bodyLifted)
                _LiftBody();
            int bodyLen = 0;
            
            // A null body is encoded as length -1 so that ReadBody can restore a null _stream
            // rather than an empty one.
            if (_stream == null) {
                stream.WriteVarLong(- 1);
                return false;
            }
            
            // Same length rule as _HasBody: Position while writing, Buflen once readable.
            if (!_readState)
                bodyLen = _stream.Position;
            else
                bodyLen = _stream.Buflen;
             // Compression is only tried for a non-empty body. If WriteCompressed returns false,
             // the body falls through and is written uncompressed. False is then returned, so the
             // caller knows which form was written and can pass the matching compressed flag to
             // ReadBody.
             if (compress && (bodyLen > 0)) {
                 if (stream.WriteCompressed(_stream.Buffer, 0, bodyLen)) return true;
             }
             
             stream.WriteBytes(_stream.Buffer, 0, bodyLen);
            
             return false;
         }
         
       
         

        /// <summary>
        /// Reads the frame for this body: an int byte count, then either a var-long length plus raw
        /// bytes or a compressed block. Leaves the message in read mode at position 0.
        /// </summary>
        sealed override internal void ReadBody(Stream stream, bool compressed)
        {
            int bodyLen = stream.ReadInt();
            // The frame length is measured from here, just after the int.
            int msgOffsetAfterLen = stream.Position;
            if (!compressed) {
                long len = stream.ReadVarLong();
                // These are the bytes still inside the frame after the var-long itself. Example:
                // frame length 10 with a one-byte var-long leaves 9, so a declared length of 9 is
                // accepted and 10 is rejected as corrupt.
                long framedLeft = (long) bodyLen - (stream.Position - msgOffsetAfterLen);
                long streamLeft = (long) stream.Buflen - stream.Position;
                // -1 is the only negative length allowed, and it means a null body. The length
                // must also fit both the frame and what is left in the input, so the allocation
                // below never exceeds the bytes actually present.
                if (len < - 1 || len > framedLeft || len > streamLeft)
                {
                    throw new EMSException("Corrupted BytesMessage body");
                }
                if (len == - 1) {
                    _stream = null;
                }
                else {
                    _stream = new Stream((System.Int32) len);
                }
                // A zero length leaves an empty stream and reads nothing.
                if (len > 0)stream.ReadFully(_stream.Buffer, 0, (int) (len));
            }
            else {
                byte[] body = stream.ReadCompressed();
                // A null result from ReadCompressed becomes a null body, the same as length -1 in
                // the uncompressed form.
                if (body == null) {
                    _stream = null;
                }
                else {
                    _stream = new Stream(body, 0, body.Length);
                }
            }

            // Received bodies are read-only, and the cursor starts at the beginning.
            _readState = true;
            if (_stream != null)
                _stream.Position = 0;
            
            // The frame must be consumed exactly. Leftover or overrun bytes against the declared
            // frame length are treated as corruption.
            if (stream.Position != (msgOffsetAfterLen + bodyLen))
            {
                throw new EMSException("Corrupted BytesMessage body");
            }
        }
        

        /// <summary>
        /// Used after a message listener threw. It puts the body back in read mode at position 0 so
        /// it can be read again from the start. Any exception from Reset is discarded.
        /// </summary>
        internal void ResetMessageAfterOnMessageException()
        {
            try {
                Reset();
            }
            catch (System.Exception) {
            }
        }
        
        /// <summary>clone the current message </summary>
        public override System.Object Clone()
        {

            // The copy gets its own Stream from _stream.Clone(), so the two messages do not share
            // one Stream object.
            BytesMessage clone = (BytesMessage) base.Clone();

            // If base.Clone yields null, nothing further is copied.
            if (clone == null)
                return clone;

            if (_stream != null)
                clone._stream = (Stream) _stream.Clone();

            return clone;
        }

        //--------------------------------------

        /// <summary>Reads a boolean value from the bytes message stream.
        /// Returns the boolean value that has been read from the bytes message
        /// stream.
        /// </summary>
        /// <returns> boolean value read from the bytes message stream
        /// </returns>
        /// <exception cref="MessageNotReadableException">	if message in write-only mode.
        /// </exception>
        /// <exception cref="MessageEOFException">		if end of message stream
        /// </exception>	
        /// <exception cref="EMSException">	if an internal system error occurs
        /// </exception>
        public bool ReadBoolean()
        {
            // Every read method checks the mode first, so a write-mode message throws before the
            // body is lifted.
            if (!_readState)
                throw new MessageNotReadableException(Message._NR);

            if (!_bodyLifted) _LiftBody();
            try {
                // A null body and reading past the end both surface as MessageEOFException.
                // EndOfStreamException from the stream is translated, not propagated.
                if (_stream != null)
                {
                    return _stream.ReadBoolean();
                }
            }
            catch (EndOfStreamException) {
            }

            throw new MessageEOFException(Message._EOM);
        }

        //--------------------------------------
        /// <summary>Reads a signed 8-bit value from the bytes message stream.
        /// 
        /// <P>This method is mapped to readByte() in JMS.
        /// 
        /// </summary>
        /// <returns> the next byte from the bytes message stream as a signed
        /// 8-bit byte
        /// </returns>
        /// <exception cref="MessageNotReadableException">if message in write-only mode.
        /// </exception>
        /// <exception cref="MessageEOFException">	     if end of message stream
        /// </exception>	
        /// <exception cref="EMSException">	     if an internal system error occurs
        /// </exception>
        public sbyte ReadByte()
        {
            if (!_readState)
                throw new MessageNotReadableException(Message._NR);

            if (!_bodyLifted) _LiftBody();
            try {
                if (_stream != null)
                {
                    // The stream's byte is reinterpreted as signed, so 0xFF is returned as -1.
                    return (sbyte) (_stream.ReadByte());
                }
            }
            catch (EndOfStreamException) {
            }

            throw new MessageEOFException(Message._EOM);
        }
        
        //--------------------------------------
        /// <summary>Reads an unsigned 8-bit value from the bytes message stream.
        /// 
        /// <P>If parameter t is what is read from the server, then this function
        /// returns the value (t &amp; 0xff)
        /// 
        /// </summary>
        /// <returns> a sign extended integer which was formed from an
        /// unsigned byte read from the bytes message stream </returns>
        /// <exception cref="MessageNotReadableException">if message in write-only mode.
        /// </exception>
        /// <exception cref="MessageEOFException">    if end of message stream
        /// </exception>	
        /// <exception cref="EMSException">     if an internal system error occurs
        /// </exception>
        public byte ReadUnsignedByte()
        {
            if (!_readState)
                throw new MessageNotReadableException(Message._NR);

            if (!_bodyLifted) _LiftBody();
            try {
                if (_stream != null)
                {
                    // No sign change here: 0xFF is returned as 255.
                    return _stream.ReadUnsignedByte();
                }
            }
            catch (EndOfStreamException) {
            }

            throw new MessageEOFException(Message._EOM);
        }

        //--------------------------------------
        /// <summary>Reads a 16-bit signed value from the bytes message stream.
        /// 
        /// </summary>
        /// <returns> the next two bytes from the bytes message stream as a signed
        /// 16-bit short </returns>
        /// <exception cref="MessageNotReadableException">if message in write-only mode.
        /// </exception>
        /// <exception cref="MessageEOFException">	     if end of message stream
        /// </exception>	
        /// <exception cref="EMSException">	     if an internal system error occurs
        /// </exception>	
        public short ReadShort()
        {
            if (!_readState)
                throw new MessageNotReadableException(Message._NR);

            if (!_bodyLifted) _LiftBody();
            try {
                if (_stream != null)
                {
                    return _stream.ReadShort();
                }
            }
            catch (EndOfStreamException) {
            }

            throw new MessageEOFException(Message._EOM);
        }

        //--------------------------------------
        /// <summary>Reads a 16-bit unsigned value from the bytes message stream.
        /// <P>If msb, lsb are what is read from the server, then this function
        /// returns the value ((msb &lt;&lt; 8) | (lsb &amp; 0xff))
        /// 
        /// </summary>
        /// <returns> a sign extended integer that was formed from an unsigned
        /// 16-bit value read from the message stream </returns>
        /// <exception cref="MessageNotReadableException">if message in write-only mode.
        /// </exception>
        /// <exception cref="MessageEOFException">	     if end of message stream
        /// </exception>	
        /// <exception cref="EMSException">     if an internal system error occurs
        /// </exception>
        public ushort ReadUnsignedShort()
        {

            if (!_readState)
                throw new MessageNotReadableException(Message._NR);

            if (!_bodyLifted) _LiftBody();
            try {
                if (_stream != null)
                {
                    // The two bytes are read as a signed short and reinterpreted: -1 (0xFFFF)
                    // becomes 65535 and -32768 becomes 32768.
                    short signedValue = _stream.ReadShort();
                    return (ushort) (signedValue & 0xffff);
                }
            }
            catch (EndOfStreamException) {
            }

            throw new MessageEOFException(Message._EOM);
        }

        //--------------------------------------
        /// <summary>Reads a Unicode character value from the bytes message stream </summary>
        /// <returns> the next two bytes from the bytes message stream as a Unicode char </returns>
        /// <exception cref="MessageNotReadableException">if message in write-only mode.
        /// </exception>
        /// <exception cref="MessageEOFException">	     if end of message stream
        /// </exception>	
        /// <exception cref="EMSException">	     if an internal system error occurs
        /// </exception>	
        public char ReadChar()
        {

            if (!_readState)
                throw new MessageNotReadableException(Message._NR);

            if (!_bodyLifted) _LiftBody();
            try {
                if (_stream != null)
                {
                    return _stream.ReadChar();
                }
            }
            catch (EndOfStreamException) {
            }

            throw new MessageEOFException(Message._EOM);
        }

        //--------------------------------------
        /// <summary>Reads a signed 32-bit integer value from the bytes message
        /// stream.
        /// 
        /// </summary>
        /// <returns> the next four bytes from the bytes message stream,
        /// interpreted as an int
        /// </returns>
        /// <exception cref="MessageNotReadableException">if message in write-only mode.
        /// </exception>
        /// <exception cref="MessageEOFException">	     if end of message stream
        /// </exception>	
        /// <exception cref="EMSException">	     if an internal system error occurs
        /// </exception>
        public int ReadInt()
        {

            if (!_readState)
                throw new MessageNotReadableException(Message._NR);

            if (!_bodyLifted) _LiftBody();
            try {
                if (_stream != null)
                {
                    return _stream.ReadInt();
                }
            }
            catch (EndOfStreamException) {
            }

            throw new MessageEOFException(Message._EOM);
        }

        //--------------------------------------
        /// <summary>Reads a signed 64-bit integer value from the bytes message stream.
        /// 
        /// </summary>
        /// <returns> the next eight bytes from the bytes message stream, as
        /// a long
        /// </returns>
        /// <exception cref="MessageNotReadableException">if message in write-only mode.
        /// </exception>
        /// <exception cref="MessageEOFException">	     if end of message stream
        /// </exception>	
        /// <exception cref="EMSException">	     if an internal system error occurs
        /// </exception>	
        public long ReadLong()
        {

            if (!_readState)
                throw new MessageNotReadableException(Message._NR);

            if (!_bodyLifted) _LiftBody();
            try {
                if (_stream != null)
                {
                    return _stream.ReadLong();
                }
            }
            catch (EndOfStreamException) {
            }

            throw new MessageEOFException(Message._EOM);
        }

        //--------------------------------------
        /// <summary>Reads a float from the bytes message stream.
        /// 
        /// </summary>
        /// <returns> the next four bytes from the bytes message stream,
        /// interpreted as a float
        /// </returns>
        /// <exception cref="MessageNotReadableException">if message in write-only mode.
        /// </exception>
        /// <exception cref="MessageEOFException">	     if end of message stream
        /// </exception>	
        /// <exception cref="EMSException">	     if an internal system error occurs
        /// </exception>	
        public float ReadFloat()
        {

            if (!_readState)
                throw new MessageNotReadableException(Message._NR);

            if (!_bodyLifted) _LiftBody();
            try {
                if (_stream != null)
                {
                    return _stream.ReadFloat();
                }
            }
            catch (EndOfStreamException) {
            }

            throw new MessageEOFException(Message._EOM);
        }

        //--------------------------------------
        /// <summary>Reads a double from the bytes message stream.
        /// 
        /// </summary>
        /// <returns> the next eight bytes from the bytes message stream,
        /// interpreted as a double
        /// </returns>
        /// <exception cref="MessageNotReadableException">if message in write-only mode.
        /// </exception>
        /// <exception cref="MessageEOFException">	     if end of message stream
        /// </exception>	
        /// <exception cref="EMSException">	     if an internal system error occurs
        /// </exception>	
        public double ReadDouble()
        {

            if (!_readState)
                throw new MessageNotReadableException(Message._NR);

            if (!_bodyLifted) _LiftBody();
            try {
                if (_stream != null)
                {
                    return _stream.ReadDouble();
                }
            }
            catch (EndOfStreamException) {
            }

            throw new MessageEOFException(Message._EOM);
        }

        //--------------------------------------
        /// <summary>Reads a <CODE>String</CODE> from the bytes message stream.
        /// 
        /// </summary>
        /// <returns> a Unicode string from the bytes message stream
        /// </returns>
        /// <exception cref="MessageNotReadableException">	if message in write-only mode.
        /// </exception>
        /// <exception cref="MessageEOFException">		if end of message stream
        /// </exception>	
        /// <exception cref="MessageFormatException">	if message encoding is invalid
        /// </exception>	
        /// <exception cref="EMSException">		if an internal system error occurs
        /// </exception>	
        public string ReadUTF()
        {
            if (!_readState)
                throw new MessageNotReadableException(Message._NR);

            if (!_bodyLifted) _LiftBody();
            // A null body is reported as end of message before any decoding is attempted.
            if (_stream == null) {
                throw new MessageEOFException(Message._EOM);
            }
            
            try {
                return _stream.ReadUTF();
            }
            catch (EndOfStreamException) {
                // Running out of bytes mid-string is reported the same way as a missing body.
                throw new MessageEOFException(Message._EOM);
            }
            catch (System.Exception) {
                // Any other decoding failure is also reported as MessageEOFException, with the
                // text "Invalid UTF data".
                throw new MessageEOFException("Invalid UTF data");
            }
        }

        //--------------------------------------
        /// <summary>Reads a byte array from the bytes message stream.
        /// If length of value is greater than number of remaining bytes to be read, then the number of
        /// remaining bytes are returned.
        /// Unlike the Java version of this function, this method does not block until
        /// length bytes become available or an exception is thrown. 
        /// 
        /// </summary>
        /// <returns> the number of bytes read in.
        /// </returns>
        /// <exception cref="MessageNotReadableException">	if message in write-only mode
        /// </exception>
        /// <exception cref="EMSException">	if an internal system error occurs
        /// </exception>	
        public int ReadBytes(byte[] value)
        {
            // A null array is rejected before the mode check, so it throws even on a write-mode
            // message.
            if (value == null)
            {
                throw new System.NullReferenceException();
            }
            if (!_readState)
                throw new MessageNotReadableException(Message._NR);

            // Reads at most value.Length bytes. The result follows _ReadBytes: the count copied,
            // or -1 when nothing is left.
            return _ReadBytes(value, value.Length);
        }

        //--------------------------------------
        /// <summary>Reads a portion of the bytes message stream.
        /// Unlike the Java version of this function, this method does not block until
        /// length bytes become available or an exception is thrown. 
        /// 
        /// </summary>
        /// <param name="length">the number of bytes to read.  This value must be less
        /// than or equal to the length of value.
        /// 
        /// </param>
        /// <returns> the number of bytes read in.  The number of bytes read is the
        /// same as or fewer than length.
        /// </returns>
        /// <exception cref="MessageNotReadableException">	if message in write-only mode
        /// </exception>
        /// <exception cref="EMSException">	if an internal system error occurs
        /// </exception>	
        public int ReadBytes(byte[] value, int length)
        {

            if (value == null)
            {
                throw new System.NullReferenceException();
            }
            // length must lie in 0..value.Length. The bytes always land starting at index 0 of
            // value.
            if (length < 0 || length > value.Length)
            {
                throw new System.IndexOutOfRangeException();
            }
            if (!_readState)
                throw new MessageNotReadableException(Message._NR);
            
            return _ReadBytes(value, length);
        }

        /// <summary>method to read bytes </summary>
        private int _ReadBytes(byte[] v, int maxlen)
        {
            // Shared by both ReadBytes overloads, whose callers have already checked the mode.
            if (!_bodyLifted)
                _LiftBody();

            // A zero-length request returns 0 even when there is no body or nothing is left,
            // because it is tested before those cases.
            if (maxlen == 0)
            {
                return 0;
            }
            // -1 signals end of body, both for a null body and for an exhausted one.
            if (_stream == null)
            {
                return - 1;
            }
            bool endOfBody;
            
            int bytesLeft = _stream.Buflen - _stream.Position;
            
            endOfBody = bytesLeft <= 0;
           
            if (endOfBody)
            {
                return - 1;
            }
            // Copies the smaller of what is left and what was asked. Example: with 5 bytes left
            // and maxlen 8 it copies 5 and returns 5; the next call returns -1.
            int readLen = bytesLeft >= maxlen ? maxlen : bytesLeft;
            // Bytes land at index 0 of v, and the stream cursor then advances by the count copied.
            Array.Copy((Array) _stream.Buffer, _stream.Position, (Array) v, 0, readLen);
            _stream.Position += readLen;
            return readLen;
         
        }



        //--------------------------------------
        /// <summary>Writes a boolean value to the bytes message stream.
        /// The value written is written as a single byte.
        /// </summary>
        /// <param name="value">the boolean value to be written. 	
        /// </param>
        /// <exception cref="MessageNotWriteableException">if message in read-only mode.
        /// </exception>
        /// <exception cref="EMSException">	if an internal system error occurs
        /// </exception>	
        public void WriteBoolean(bool value)
        {
            // Write methods only check for read mode. They rely on _stream being non-null while
            // writable, which both constructors shown and ClearBody set up.
            if (_readState)
                throw new MessageNotWriteableException(Message._NW);

            _stream.WriteBoolean(value);
        }

        //--------------------------------------
        /// <summary>Writes a byte value to the bytes message stream.</summary>
        /// <param name="value">the byte value to be written.
        /// </param>
        /// <exception cref="MessageNotWriteableException">if message in read-only mode.
        /// </exception>
        /// <exception cref="EMSException">	if an internal system error occurs
        /// </exception>	
        public void WriteByte(byte value)
        {
            if (_readState)
                throw new MessageNotWriteableException(Message._NW);

            _stream.WriteByte(value);
        }
        
        //--------------------------------------
        /// <summary>Writes a <code>short</code> value (16-bit integer per Java)
        /// to the bytes message stream.
        /// 
        /// </summary>
        /// <param name="value">The short value to be written. 	
        /// </param>
        /// <exception cref="MessageNotWriteableException">if message in read-only mode.
        /// </exception>
        /// <exception cref="EMSException">	if an internal system error occurs
        /// </exception>	
        public void WriteShort(short value)
        {
            if (_readState)
                throw new MessageNotWriteableException(Message._NW);

            _stream.WriteShort(value);
        }

        //--------------------------------------
        /// <summary>Writes a char value (16-bit integer per Java) to the bytes
        /// message stream.
        /// 
        /// </summary>
        /// <param name="value">the char to be written.
        /// </param>
        /// <exception cref="MessageNotWriteableException">if message in read-only mode.
        /// </exception>
        /// <exception cref="EMSException">	if an internal system error occurs
        /// </exception>	
        public void WriteChar(char value)
        {
            if (_readState)
                throw new MessageNotWriteableException(Message._NW);

            _stream.WriteChar(value);
        }

        //--------------------------------------
        /// <summary>Writes an <code>int</code> value (32-bit integer per Java)
        /// to the bytes message stream.
        /// 
        /// </summary>
        /// <param name="value">the int value to be written.
        /// </param>
        /// <exception cref="MessageNotWriteableException">if message in read-only mode.
        /// </exception>
        /// <exception cref="EMSException">	if an internal system error occurs
        /// </exception>	
        public void WriteInt(int value)
        {
            if (_readState)
                throw new MessageNotWriteableException(Message._NW);

            _stream.WriteInt(value);
        }
        //--------------------------------------
        /// <summary>Writes a <code>long</code> value (64-bit integer per Java)
        /// to the bytes message stream.
        /// 
        /// </summary>
        /// <param name="value">the long value to be written. 	
        /// </param>
        /// <exception cref="MessageNotWriteableException">if message in read-only mode.
        /// </exception>
        /// <exception cref="EMSException">	if an internal system error occurs
        /// </exception>	
        public void WriteLong(long value)
        {
            if (_readState)
                throw new MessageNotWriteableException(Message._NW);

            _stream.WriteLong(value);
        }
        
        //--------------------------------------
        /// <summary>Writes a <code>float</code> value to the bytes message stream. </summary>
        /// <param name="value">The float value to be written. 	
        /// </param>
        /// <exception cref="MessageNotWriteableException">if message in read-only mode.
        /// </exception>
        /// <exception cref="EMSException">	if an internal system error occurs
        /// </exception>	
        public void WriteFloat(float value)
        {
            if (_readState)
                throw new MessageNotWriteableException(Message._NW);

            _stream.WriteFloat(value);
        }

        //--------------------------------------
        /// <summary>Writes a <code>double</code> value to the bytes message stream. </summary>
        /// <param name="value">The double value to be written. 	
        /// </param>
        /// <exception cref="MessageNotWriteableException">if message in read-only mode.
        /// </exception>
        /// <exception cref="EMSException">	if an internal system error occurs
        /// </exception>	
        public void WriteDouble(double value)
        {
            if (_readState)
                throw new MessageNotWriteableException(Message._NW);

            _stream.WriteDouble(value);
        }

        //--------------------------------------
        /// <summary>Writes a string to the bytes message stream using UTF-8 encoding
        /// in a machine-independent manner.
        /// 
        /// </summary>
        /// <param name="value">the string value to be written.
        /// </param>
        /// <exception cref="MessageNotWriteableException">   if message in read-only mode.
        /// </exception>
        /// <exception cref="MessageFormatException">	if the string is too long
        /// </exception>	
        public void WriteUTF(string value)
        {
            // Null is rejected before the mode check.
            if (value == null) {
                throw new System.NullReferenceException();
            }
            if (_readState)
                throw new MessageNotWriteableException(Message._NW);

            // Any failure from the stream, not only excess length, is reported as
            // MessageFormatException "String is too long".
            try {
                _stream.WriteUTF(value);
            }
            catch (System.Exception) {
                throw new MessageFormatException("String is too long");
            }
        }

        //--------------------------------------
        /// <summary>Writes a byte array to the bytes message stream.
        /// </summary>
        /// <param name="value">the byte array to be written.
        /// </param>
        /// <exception cref="MessageNotWriteableException">if message in read-only mode.
        /// </exception>
        /// <exception cref="EMSException">	if an internal system error occurs
        /// </exception>	
        public void WriteBytes(byte[] value)
        {
            // Null is rejected before the mode check.
            if (value == null) {
                throw new System.NullReferenceException();
            }
            if (_readState)
                throw new MessageNotWriteableException(Message._NW);

            _stream.Write(value);
        }

        //--------------------------------------
        /// <summary>Writes a portion of a byte array to the bytes message stream. </summary>
        /// <param name="value">the byte array value to be written. 	
        /// </param>
        /// <param name="offset">the initial offset within the byte array.
        /// </param>
        /// <param name="length">the number of bytes to use.
        /// </param>
        /// <exception cref="MessageNotWriteableException">   if message in read-only mode.
        /// </exception>
        /// <exception cref="EMSException">	if an internal system error occurs
        /// </exception>	
        public void WriteBytes(byte[] value, int offset, int length)
        {
            if (value == null) {
                throw new System.NullReferenceException();
            }
            if (_readState)
                throw new MessageNotWriteableException(Message._NW);

            // (offset + length) < 0 catches int overflow. For example, offset 10 with length
            // int.MaxValue wraps negative and would otherwise pass the upper-bound test.
            if (offset < 0 || offset > value.Length || length < 0 || (offset + length) > value.Length || (offset + length) < 0) {
                throw new System.IndexOutOfRangeException();
            }
            // A zero length is accepted and writes nothing.
            if (length > 0) {
                _stream.Write(value, offset, length);
            }
        }

        //--------------------------------------
        /// <summary>Writes an object to the bytes message stream.
        /// 
        /// 
        /// Note that this method only works for the objectified primitive
        /// object types (Integer, Double, Long ...), String's and byte arrays.
        /// </summary>
        /// <param name="value">the object to be written.
        /// </param>
        /// <exception cref="MessageNotWriteableException">if message in read-only mode.
        /// </exception>
        /// <exception cref="EMSException">if the object is invalid, 
        ///							or if an internal system error occurs
        /// </exception>
        public void WriteObject(System.Object value)
        {
            if (value == null) {
                throw new System.NullReferenceException();
            }
            if (_readState)
                throw new MessageNotWriteableException(Message._NW);

            // The value is encoded according to the type code GetFieldType returns for it.
            int ty = GetFieldType(value);
            _stream.WriteObject(value, ty, false);
        }
        
        //--------------------------------------
        /// <summary>Puts the message body in read-only mode and repositions the stream
        /// to the beginning.
        ///  
        /// </summary>
        /// <exception cref="EMSException">   if internal error.</exception>
        public void Reset()
        {
            // In write mode the readable length becomes the bytes written. After writing 6 bytes
            // into the 128-byte buffer, Buflen becomes 6, so reads stop there rather than at
            // capacity. Calling Reset again in read mode only rewinds.
            if (!_bodyLifted)
                _LiftBody();

            // if in write mode, capture the current buffer length.
            if (!_readState && (_stream != null))
                _stream.Buflen = _stream.Position;

            _readState = true;
            if (_stream != null)
                _stream.Position = 0;
        }

        //--------------------------------------
        /// <summary>clear the message body </summary>
        public override void ClearBody()
        {
            base.ClearBody();

            // A received message may have a null body, so a fresh 128-byte stream is created for
            // the writes that follow.
            if (_stream == null)
                _stream = new Stream(128);

            _readState = false; // write mode so no need to clear the buffer

            // Old bytes are not erased. In write mode the length comes from Position, so anything
            // past it is ignored and later overwritten.
            _stream.Position = 0;
            
            // Buflen is set to full capacity while writing, and Reset later trims it to Position.
            _stream.Buflen = _stream.Buffer.Length;
        }


        /// <summary> return printable string of the message </summary>
        public override System.String ToString()
        {
            try {
                if (!_bodyLifted)
                    _LiftBody();
            }
            catch (EMSException e) {
                // A failure to lift the body is returned as text rather than thrown from ToString.
                return "Exception occurred while converting message into string: " + e.Message;
            }
            System.String description = "BytesMessage={" + base.ToString();

            int bodyLen = 0;
            // Same length rule as the body writer: the full Buflen in read mode, the bytes written
            // so far in write mode.
            if (_stream != null)
                bodyLen = _readState ? _stream.Buflen : _stream.Position;

            description = description + " Bytes={" + bodyLen + " bytes} }";

            return description;
        }
    }
}
