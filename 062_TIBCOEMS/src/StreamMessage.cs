/*
 * Holds a stream message body as an ordered list of boxed values that is written in sequence and
 * then read back in the same order. Writers append to _elements while the message is in write
 * mode. Reset, ReadBody or the byte-array constructor switch it to read mode, where typed readers
 * convert the element at _position and then advance. A received body is unpacked lazily through
 * _LiftBody, which _Check, _HasBody, WriteBody and the string methods call before touching the
 * list. ReadBytes can span several calls on one byte[] field, and while it does, every other read
 * is refused.
 */
using System;
using System.IO;
using System.Collections;

namespace TIBCO.EMS
{
	/// <summary>
	/// This is the client interface for sending stream messages containing primitive types.
	/// It supports types bool, byte, short, char, int, long, float, double, string and byte[]
	/// in a sequential and strongly typed manner.
	/// </summary>
        [Serializable]
	public class StreamMessage : Message, System.ICloneable
	{
                private const long serialVersionUID = 7017371183043433845L;
		private const int _READ  = 0;
		private const int _WRITE = 1;
                /// <summary>
                /// Message for the MessageFormatException raised when a typed read or ReadObject is
                /// tried while a ReadBytes sequence over a byte[] field is still open.
                /// </summary>
                private const string _RBP = "readBytes in progress";

                /// <summary>
                /// Internal accessor so Clone can fill another instance's element list.
                /// </summary>
                internal System.Collections.ArrayList _Elements
                {
                        get { return _elements; }
                        set { _elements = value; }
                }

                /// <summary>
                /// Ordered field values; null until ReadBody, ClearBody or _Check creates it, and
                /// when created in this class it is a synchronized ArrayList wrapper.
                /// </summary>
                private ArrayList _elements = null;
		/// <summary>
		/// Index of the next field to read; because it is NonSerialized, it holds its default of
		/// zero after deserialization.
		/// </summary>
		[NonSerialized]
                private int _position   = 0;
                /// <summary>
                /// Holds the byte[] field being consumed across several ReadBytes calls, with
                /// _bytePos as the next offset into it; a non-null value means a chunked read is in
                /// progress.
                /// </summary>
                [NonSerialized]
                private byte[] _byteValue = null;
                [NonSerialized]
                private int    _bytePos   = 0;
		/// <summary>
		/// Caches the result of the JMS_TIBCO_MSG_EXT property check in WriteObject; once true, the
		/// property is not looked up again.
		/// </summary>
		private bool _extmode = false;


                /// <summary>
                /// Lifts the body first so that a message whose body is not yet unpacked still
                /// reports its fields; a null or empty list gives false.
                /// </summary>
                internal sealed override bool _HasBody()
                {
                        if (!_bodyLifted)
                        {
                                _LiftBody();
                        }
                        if (_elements == null)
                        {
                                return false;
                        }
                        return _elements.Count > 0;
                }


                /// <summary>
                /// Writes each element with WriteObject, directly to stream when not compressing,
                /// otherwise into a separate staging Stream. With compression, WriteCompressed is
                /// tried on the staged bytes and true is returned only if it succeeds; otherwise
                /// the staged bytes are written as they are and false is returned. A null or empty
                /// body writes nothing and returns false.
                /// </summary>
                internal sealed override bool WriteBody(Stream stream, bool compress)
                {
                        if (!_bodyLifted)
                        {
                                _LiftBody();
                        }
                        if (_elements == null)
                        {
                                return false;
                        }
                        if (_elements.Count == 0)
                        {
                                return false;
                        }
                        Stream extream = stream;
                        if (compress)
                        {
                             extream = new Stream(128);
                        }
                        foreach (object o in _elements)
                        {
                                extream.WriteObject(o, 0xFF, true);
                        }
                        if (compress)
                        {
                             if (stream.WriteCompressed(extream.Buffer, 0, extream.Position))
                             {
                                  return true;
                             }
                             else
                             {
                                  // Compression fallback: the staged bytes go out unchanged, and
                                  // the method returns false as it does for an uncompressed body.
                                  stream.Write(extream.Buffer, 0, extream.Position);
                             }
                        }
                        return false;
               }

                /// <summary>
                /// Reads a length prefix, then decodes objects until the stream reaches the end of
                /// the body. The list is reused or created and always emptied first, so old fields
                /// never survive. A length of zero or less leaves an empty list. The message ends
                /// in read mode at the first field.
                /// </summary>
                internal sealed override void ReadBody(Stream stream, bool compressed)
                {
                        int bodylen = stream.ReadInt();
                        // endpos is the position just after the length prefix, where the body
                        // starts.
                        int endpos = stream.Position;
                       	if (_elements == null)
                        {
                                _elements = ArrayList.Synchronized(new ArrayList());
                        }
                        else
                        {
                                _elements.Clear();
                        }
                        if (bodylen > 0)
                        {
                                if (!compressed)
                                {
                                     while (stream.Position < (endpos + bodylen)) _elements.Add(stream.ReadObject());

                                     // Example: with a bodylen of 20 and endpos 100, objects are
                                     // read until the position reaches 120; landing at, say, 122
                                     // means the last object crossed the body boundary, so the
                                     // body is rejected.
                                     if (stream.Position != (endpos + bodylen))
                                     {
                                          throw new EMSException("Corrupted StreamMessage body");
                                     }
                                }
                                else
                                {
                                     // For a compressed body, the objects are decoded from a
                                     // separate Stream over the bytes ReadCompressed returns; a
                                     // null result leaves the list empty.
                                     byte[] extream = stream.ReadCompressed();
                                     if (extream != null)
                                     {
                                          Stream zstream = new Stream(extream, 0, extream.Length);
                                          while (zstream.Position < zstream.Buflen)
                                          {
                                               _elements.Add(zstream.ReadObject());
                                          }
                                          if (zstream.Position != zstream.Buflen)
                                          {
                                               throw new EMSException("Corrupted MapMessage body");
                                          }
                                     }
                                }
                        }
                        _readState = true;
                        _position = 0;
                }

		/// <summary>
		/// Class default constructor
		/// </summary>
		internal StreamMessage()
			: base((byte)Const._STREAM_MSG_)
		{
			// A new message starts in write mode with no chunked byte read pending.
			_position = 0;
			_readState = false;
			_byteValue = null;
			_bytePos = 0;
		}

                /// <summary>
                /// The constructor for the StreamMessage object from inside of a session.
                /// </summary>
                /// <param name="session"> the session object, required for calling on Acknowledge() method.</param>
                public StreamMessage (Session session) : base (session, (byte)Const._STREAM_MSG_)
                {
                        _position = 0;
                        _readState = false;
                        _byteValue = null;
                        _bytePos = 0;
                }

                /// <summary>
                /// This method makes the message body read only and repositions the stream of
                /// bytes to the beginning.
                /// </summary>
		public void Reset()
		{
			// _Check lifts any pending body before the switch to read mode, so its fields are
			// visible to the reads that follow; an unfinished ReadBytes sequence is dropped.
			_Check();
			_readState = true;
			_position = 0;
			_byteValue = null;
			_bytePos = 0;
		}

		/// <summary>
		/// Flushes the current message body and position the read pointer to the beginning.
		/// It does not affect the message header and properities.
		/// </summary>
		public override void ClearBody()
		{
			// After the base body is cleared, the list always exists and is empty, and the message
			// is back in write mode.
			base.ClearBody();
			if (_elements == null)
			{
				_elements = ArrayList.Synchronized(new ArrayList());
			}
			_elements.Clear();
			_readState = false;
			_position = 0;
			_byteValue = null;
			_bytePos = 0;
		}

                /// <summary>
                /// For internal use only
                /// </summary>
                /// <param name="bytes">bytes array needed to contruct the body.</param>
                /// <param name="readMode">Specified the reading mode, can be one of following:
                ///        Message.ReadMode.UserMode, or
                ///        Message.ReadMode.AdminMode, or
                ///        Message.ReadMode.ProviderMode, or
                ///        Message.ReadMode.SessionMode </param>
                internal StreamMessage (byte[] bytes, int readMode) : base ((byte)Const._STREAM_MSG_)
                {
                        // A message built from raw bytes starts in read mode at the first field.
                        _Read (bytes, readMode);
                        _readState = true;
                        _position = 0;
                }

                // ------------------------------------------------------------------------
                // Implementation of System.ICloneable
                // ------------------------------------------------------------------------
                public override object Clone()
                {
                       // base.Clone supplies the new instance; a null result is returned as it is.
                       // byte[] elements are duplicated into fresh arrays, so the clone's byte
                       // fields do not share storage with the original's, while every other
                       // element is added by reference.
                       StreamMessage l = (StreamMessage)base.Clone();

                       if (l == null)
                       {
                           return l;
                       }

                       if (_elements != null)
                       {
                              if (l._Elements == null)
                              {
                                  l._Elements = ArrayList.Synchronized(new ArrayList());
                              }

                              foreach (object o in _elements)
                              {
                                object no = o;
                                if (  (no as byte[]) != null)
                                {
                                  byte[] nbuf = new byte[((byte[])no).Length];
                                  // A zero-length array skips Array.Copy but still becomes a fresh
                                  // empty array.
                                  if (((byte[])no).Length > 0) Array.Copy((byte[])no, 0, nbuf, 0, ((byte[])no).Length);
                                   no = (object)nbuf;
                                }
                                l._Elements.Add(no);
                              }
                        }

                        return l;
                }

                /// <summary>
                /// Every read and write passes through here: it unpacks a pending body through
                /// _LiftBody and makes sure _elements is non-null, so callers can index the list
                /// right after.
                /// </summary>
                private void _Check()
                {
                        if (!_bodyLifted)
                        {
                                _LiftBody();
                        }
                        if (_elements == null)
                        {
                                _elements = ArrayList.Synchronized(new ArrayList());
                        }
                }

                /// <returns> the number of fields in the message body. </returns>
                public int FieldCount
                {
                        // Counts all fields, including those already read; it does not depend on
                        // _position.
                        get { _Check(); return _elements.Count; }
                }

		/// <summary>
		/// Each typed reader checks in this order: read mode, no ReadBytes in progress, then a
		/// field left at _position. The As conversion runs before _position advances, so a
		/// conversion that throws leaves the reader on the same field.
		/// </summary>
		public bool ReadBoolean (
		)
		{
			if (!_readState)
				throw new MessageNotReadableException(_NR);
                        if (_byteValue != null)
                                throw new MessageFormatException(_RBP);

			_Check();
			if (_position >= _elements.Count)
				throw new MessageEOFException(_EOM);
			bool value = AsBoolean(_elements[_position], null);
			++_position;
			return value;
		}

		public byte ReadByte (
		)
		{
			if (!_readState)
				throw new MessageNotReadableException(_NR);
                        if (_byteValue != null)
                                throw new MessageFormatException(_RBP);

			_Check();
			if (_position >= _elements.Count)
				throw new MessageEOFException(_EOM);
			byte value = AsByte(_elements[_position], null);
			++_position;
			return value;
		}

		public short ReadShort (
		)
		{
			if (!_readState)
				throw new MessageNotReadableException(_NR);
                        if (_byteValue != null)
                                throw new MessageFormatException(_RBP);

			_Check();
			if (_position >= _elements.Count)
				throw new MessageEOFException(_EOM);
			short value = AsShort(_elements[_position], null);
			++_position;
			return value;
		}

		public char ReadChar (
		)
		{
			if (!_readState)
				throw new MessageNotReadableException(_NR);
                        if (_byteValue != null)
                                throw new MessageFormatException (_RBP);

			_Check();
			if (_position >= _elements.Count)
				throw new MessageEOFException (_EOM);
			char value = AsChar(_elements[_position], null);
			++_position;
			return value;
		}

		public int ReadInt (
		)
		{
			if (!_readState)
				throw new MessageNotReadableException(_NR);
                        if (_byteValue != null)
                                throw new MessageFormatException(_RBP);

			_Check();
			if (_position >= _elements.Count)
				throw new MessageEOFException(_EOM);
			int value = AsInt(_elements[_position], null);
			++_position;
			return value;
		}

		public long ReadLong (
		)
		{
			if (!_readState)
				throw new MessageNotReadableException(_NR);
                        if (_byteValue != null)
                                throw new MessageFormatException(_RBP);

			_Check();
			if (_position >= _elements.Count)
				throw new MessageEOFException(_EOM);
			long value = AsLong(_elements[_position], null);
			++_position;
			return value;
		}

		public float ReadFloat (
		)
		{
			if (!_readState)
				throw new MessageNotReadableException(_NR);
                        if (_byteValue != null)
                                throw new MessageFormatException(_RBP);

			_Check();
			if (_position >= _elements.Count)
				throw new MessageEOFException(_EOM);
			float value = AsFloat(_elements[_position], null);
			++_position;
			return value;
		}

		public double ReadDouble (
		)
		{
			if (!_readState)
				throw new MessageNotReadableException(_NR);
                        if (_byteValue != null)
                                throw new MessageFormatException(_RBP);

			_Check();
			if (_position >= _elements.Count)
				throw new MessageEOFException(_EOM);
			double value = AsDouble(_elements[_position], null);
			++_position;
			return value;
		}

		public string ReadString (
		)
		{
			if (!_readState)
				throw new MessageNotReadableException(_NR);
			if (_byteValue != null)
				throw new MessageFormatException(_RBP);

			_Check();
			if (_position >= _elements.Count)
				throw new MessageEOFException(_EOM);
			string value = AsString(_elements[_position], null);
			++_position;
			return value;
		}

		/// <summary>
		/// Copies a byte[] field into value in chunks of up to value.Length bytes, keeping the
		/// field in _byteValue between calls. A null field returns -1 and an empty field returns 0,
		/// and both move to the next field. Example: a 10-byte field read with a 4-byte buffer
		/// returns 4, 4, then 2, and that short copy ends the field. With a 5-byte buffer it
		/// returns 5 and 5, then -1 on the third call because no bytes remain.
		/// </summary>
		public int ReadBytes (
		byte[] value
		)
		{
			if (!_readState)
				throw new MessageNotReadableException(_NR);

			_Check();
			if (_position >= _elements.Count)
				throw new MessageEOFException(_EOM);
			// The null check follows the EOF check, so past the last field EOF is raised even for
			// a null buffer.
			if (value == null)
				throw new System.NullReferenceException("null parameter");
			if (_byteValue == null)
			{
				_byteValue = AsBytes(_elements[_position], null, false);
				_bytePos = 0;
			}
			if (_byteValue == null)
			{
				++_position;
				return -1;
			}
			else
			{
				if (_byteValue.Length == 0)
				{
					_byteValue = null;
					++_position;
					return 0;
				}
				int limit = value.Length;
				int rem = _byteValue.Length - _bytePos;
				if (rem <= 0)
				{
					_byteValue = null;
					++_position;
					return -1;
				}
				int len = limit <= rem ? limit : rem;
				System.Array.Copy((System.Array)_byteValue, _bytePos, (System.Array)value, 0, len);
				_bytePos += len;
				// A copy shorter than the buffer means the field is used up, so the reader moves
				// on; a full buffer keeps the field open for the next call.
				if (len < limit)
				{
					_byteValue = null;
					++_position;
				}
				return len;
			}
		}

		/// <summary>
		/// Returns the stored element as it is, except that byte[] elements are passed through
		/// AsBytes with true before being returned.
		/// </summary>
		public object ReadObject (
		)
		{
			if (!_readState)
				throw new MessageNotReadableException(_NR);
			if (_byteValue != null)
				throw new MessageFormatException(_RBP);

			_Check();
			if (_position >= _elements.Count)
				throw new MessageEOFException(_EOM);
			object ret = _elements[_position];
			++_position;
			if (ret != null && ret is byte[])
			{
				return AsBytes(ret, null, true);
			}
			return ret;
		}

		/// <summary>
		/// Shared append path for the typed writers: writes are rejected in read mode, then the
		/// value is added at the end of the list with no type check.
		/// </summary>
		private void WriteToMessage(object value)
		{
			if (_readState)
				throw new MessageNotWriteableException(_NW);

			_Check();
			_elements.Add(value);
		}

		public void WriteBoolean (
		bool value
		)
		{
			WriteToMessage ((object)value);
		}

		public void WriteByte (
		byte value
		)
		{
			WriteToMessage((object)value);
		}

		public void WriteShort (
		short value
		)
		{
			WriteToMessage((object)value);
		}

		public void WriteChar (
		char value
		)
		{
			WriteToMessage((object)value);
		}

		public void WriteInt (
		int value
		)
		{
			WriteToMessage((object)value);
		}

		public void WriteLong (
		long value
		)
		{
			WriteToMessage((object)value);
		}

		public void WriteFloat (
		float value
		)
		{
			WriteToMessage((object)value);
		}

		public void WriteDouble (
		double value
		)
		{
			WriteToMessage((object)value);
		}

		public void WriteString (
		string value
		)
		{
			WriteToMessage((object)value);
		}

		public void WriteBytes (
		byte[] value
		)
		{
			WriteToMessage(_CopyBytes(value));
		}

		/// <summary>
		/// Only the slice from offset of the given length is copied into a new array. The offset +
		/// length &lt; 0 test catches int overflow: offset 5 with length int.MaxValue wraps to a
		/// negative sum and is rejected. A zero length stores an empty array, not null.
		/// </summary>
		public void WriteBytes (
		byte[] value,
		int offset,
		int length
		)
		{
			if (_readState)
				throw new MessageNotWriteableException(_NW);

			_Check();
			if (value == null)
				throw new System.NullReferenceException();
			if (offset < 0
			|| offset > value.Length
			|| length < 0
			|| offset + length > value.Length
			|| offset + length < 0)
				throw new System.IndexOutOfRangeException();

			if (length == 0)
			{
				_elements.Add((object)new byte[0]);
			}
			else
			{
				byte[] bytesCopy = new byte[length];
				System.Array.Copy((System.Array)value, offset, (System.Array)bytesCopy, 0, length);
				_elements.Add((object)bytesCopy);
			}
		}

		/// <summary>
		/// Null is stored as it is. A value whose type GetFieldType reports as unknown is accepted
		/// only when the message has the JMS_TIBCO_MSG_EXT property and GetExtendedType recognises
		/// the type; otherwise a MessageFormatException names the class. byte[] values are stored
		/// through _CopyBytes.
		/// </summary>
		public void WriteObject (
		object value
		)
		{
			if (_readState)
				throw new MessageNotWriteableException(_NW);

			_Check();
                        if (value != null && Message.GetFieldType(value) == (byte)Message.ExtendedFieldType.EX_FIELD_TYPE_UNKNOWN)
                        {
                          if (!_extmode)
                          {
                            // Once the property is found, _extmode stays true, so later calls skip
                            // the lookup.
                            _extmode = PropertyExists("JMS_TIBCO_MSG_EXT");
                            if (!_extmode)
                              throw new MessageFormatException("Invalid value of class " + value.GetType().FullName);
                          }

                          int extype = Message.GetExtendedType(value);
                          if (extype == (byte)Message.ExtendedFieldType.EX_FIELD_TYPE_UNKNOWN)
                            throw new MessageFormatException("Invalid value of class " + value.GetType().FullName);
                        }

                        byte[] buf = value as byte[];
			if (buf != null)
			{
				_elements.Add((object)_CopyBytes(buf));
			}
			else
			{
				_elements.Add(value);
			}
		}

		/// <summary>
		/// Puts the message back in read mode at the first field and discards any exception Reset
		/// raises, so this call never throws.
		/// </summary>
		internal void ResetMessageAfterOnMessageException()
		{
                                try
                                {
                                        Reset();
                                }
                                catch (System.Exception)
                                {
                                }
		}

		/// <summary>
		/// If lifting the body fails, an error string is returned instead of an exception.
		/// Otherwise each field appears as {typed text} from _ToTypedString inside a Fields section
		/// after the base message text.
		/// </summary>
		public override string ToString ()
		{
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

                        String s = "StreamMessage={" + base.ToString();
                        s += " Fields={";
                        if (_elements != null)
                        {
                                foreach (object o in _elements)
                                {
                                        s += " {" + _ToTypedString(o) + "}";
                                }
                        }
                        s += " } }";
			return s;
		}

                /// <summary>
                /// Uses the same field rendering as ToString without the header text, and returns
                /// an empty string when there are no fields.
                /// </summary>
                internal string _FieldsToString()
                {
                        try
                        {
                                if (!_bodyLifted) _LiftBody();
                        }
                        catch (EMSException e)
                        {
                                return "JMSException occurred while converting message into string: " + e.Message;
                        }
                        if (  _elements == null || _elements.Count == 0) return "";
                        String s = "";
                        foreach (object o in _elements)
                                s += " {" + _ToTypedString(o) + "}";
                        return s;
                }
	}
}
