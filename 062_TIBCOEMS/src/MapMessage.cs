/*
 * A message whose body is a table of named values, stored in a Hashtable. Typed setters validate
 * and add fields, and typed getters convert through the base class As* helpers. The body is
 * serialized by WriteBody as name/value pairs, optionally compressed, and rebuilt by ReadBody.
 * Every accessor first calls _Check, which lifts a lazily built body and creates the table, so the
 * table never has to be null-checked afterwards. _readState is set once a body is read and makes
 * the setters throw until ClearBody resets it.
 */
using System;
using System.Collections;

namespace TIBCO.EMS
{
	[Serializable()]
	/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.MapMessage.xml" path='Class/Docs/*' />
	/// 
	public class MapMessage : Message, System.ICloneable
	{
		/// <summary>
		/// Exposes the raw table without calling _Check, so it can be null when the body has not
		/// been lifted yet.
		/// </summary>
		internal System.Collections.Hashtable _Fields
		{
			get
			{
				return _fields;
			}
		}
		/// <summary>
		/// Lifts a lazy body first, so the answer reflects the real contents. A null or empty table
		/// counts as no body.
		/// </summary>
		internal sealed override bool _HasBody()
		{
			// Lift the body if the message is lazily constructed
			if (!_bodyLifted)
			{
				_LiftBody();
			}
			// Check if the fields are initialized and not empty
			if (_fields == null || _fields.Count == 0)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Writes each field as a name string followed by the value, either straight into stream or
		/// into a temporary buffer that is then compressed. Returns true only when the compressed
		/// write succeeded. When compression fails the buffer is written uncompressed, and the
		/// uncompressed path also returns false, so the result says whether the body ended up
		/// compressed.
		/// </summary>
		internal sealed override bool WriteBody(Stream stream, bool compress)
		{
			// Lift the body if the message is lazily constructed
			if (!_bodyLifted)
			{
				_LiftBody();
			}
			// Check if the fields are initialized and not empty
			if (_fields == null || _fields.Count == 0)
			{
				return false;
			}
			System.Collections.IDictionaryEnumerator myEnum = _fields.GetEnumerator();
			Stream wstream = stream;
			if (compress)
			{
				// Compression works on the complete body, so the fields are first collected in a
				// separate growing buffer.
				wstream = new Stream(128);
			}

			while (myEnum.MoveNext())
			{
				wstream.WriteString((string)myEnum.Key, false);
				wstream.WriteObject(myEnum.Value, 255, true);
			}

			// Finished successfully
			if (compress)
			{
				if (stream.WriteCompressed(wstream.Buffer, 0, wstream.Position))
				{
					return true;
				}
				else
				{
					stream.Write(wstream.Buffer, 0, wstream.Position);
				}
			}
			return false;
		}
		/// <summary>
		/// Expects an int byte count followed by the pairs. Any previous fields are discarded, so
		/// the table holds only what was read.
		/// </summary>
		internal sealed override void ReadBody(Stream stream, bool compressed)
		{
			int fields_size = stream.ReadInt();
			int base_position = stream.Position;
			// Initialize the fields
			if (_fields == null)
			{
				_fields = new System.Collections.Hashtable();
			}
			else
			{
				_fields.Clear();
			}
			if (fields_size > 0)
			{
				string name;
				object value;
				if (!compressed)
				{
					// Reads pairs until the declared size is consumed. For example, with
					// fields_size 20 at base_position 100, reading stops once Position reaches
					// 120, and anything other than exactly 120 is reported as a corrupted body.
					while (stream.Position < (base_position + fields_size))
					{
						name = stream.ReadString(false);
						value = stream.ReadObject();
						try
						{
							// A null name makes Add throw ArgumentNullException and the field is
							// dropped. A repeated name makes Add throw ArgumentException and the
							// later value replaces the earlier one.
							_fields.Add(name, value);
						}
						catch (ArgumentNullException)
						{
							// Ignore the field if its name is null
						}
						catch (ArgumentException)
						{
							//
							// Replace the filed with new one to avoid
							// field already exists
							//
							_fields.Remove(name);
							_fields.Add(name, value);
						}
					}

					if (stream.Position != (base_position + fields_size))
					{
						throw new EMSException("Corrupted MapMessage body");
					}
				}
				else
				{
					// The compressed form is decoded into its own buffer, and the pairs run to
					// that buffer's end. A null result leaves the table empty.
					byte[] cbytes = stream.ReadCompressed();

					if (cbytes != null)
					{
						Stream cstream = new Stream(cbytes, 0, cbytes.Length);
						while (cstream.Position < cstream.Buflen)
						{
							name = cstream.ReadString(false);
							value = cstream.ReadObject();
							try
							{
								_fields.Add(name, value);
							}
							catch (ArgumentNullException)
							{
								// Ignore the field if its name is null
							}
							catch (ArgumentException)
							{
								//
								// Replace the filed with new one to avoid
								// field already exists
								//
								_fields.Remove(name);
								_fields.Add(name, value);
							}
						}
						if (cstream.Position != cstream.Buflen)
						{
							throw new EMSException("Corrupted MapMessage body");
						}
					}
				}
			}
			// Body is now available
			_readState = true;
		}
		private const long serialVersionUID = 5718548447690166261L;

		// Message body
		private System.Collections.Hashtable _fields = null;
		// Extension Mode flag
		private bool _extmode = false;

		/// <summary>
		/// Starts writable. Only ReadBody sets _readState.
		/// </summary>
		internal MapMessage() : base(5)
		{
			_readState = false;
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.MapMessage.MapMessage.xml" path='Constructor/Docs[@for="MapMessage"]/Descriptions/*' />
		public MapMessage(Session session)
			: base(session, 5)
		{
			_readState = false;
		}

		/// <summary>
		/// Builds the message from serialized bytes through the base class _Read.
		/// </summary>
		internal MapMessage(byte[] bytes, int readMode)
			: base(5)
		{
			_Read(bytes, readMode);
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.MapMessage.Clone__System.Object.xml" path='Clone/Docs[@for="MapMessage.Clone() : System.Object"]/Description/*' />
		public override object Clone()
		{
			// The base clone copies the header side, and this method then copies the fields. Byte
			// arrays get a fresh copy so edits to one message's arrays don't show in the other.
			// All other values are shared by reference.
			MapMessage msg = (MapMessage)base.Clone();
			if (msg == null)
			{
				return msg;
			}
			msg.Type = 5;

			// Clone the body
			if (this._fields != null)
			{
				System.Collections.IDictionaryEnumerator myEnum = _fields.GetEnumerator();
				while (myEnum.MoveNext())
				{
					object fieldvalue;
					object fieldkey = myEnum.Key;
					object value = myEnum.Value;
					fieldvalue = value;
					byte[] fieldValueBytes = null;
					if ((fieldValueBytes = value as byte[]) != null)
					{
						byte[] bytesCopy = new byte[fieldValueBytes.Length];
						if (fieldValueBytes.Length > 0)
						Array.Copy(fieldValueBytes, 0, bytesCopy, 0, fieldValueBytes.Length);
						fieldvalue = bytesCopy;
					}
					try
					{
						msg._Fields.Add(fieldkey, fieldvalue);
					}
					catch (ArgumentException)
					{
						// Replaces a key the clone's table already holds, so a value from this
						// message wins.
						msg._Fields.Remove(fieldkey);
						msg._Fields.Add(fieldkey, fieldvalue);
					}
				}
			}
			return msg;
		}

		/// <summary>
		/// Called before every body access. It lifts a lazy body, then makes sure the table exists
		/// so callers can use _fields directly.
		/// </summary>
		private void _Check()
		{
			// Lift the body if the message is lazily constructed
			if (!_bodyLifted)
			{
				_LiftBody();
			}
			// Create fields if they don't exist
			if (_fields == null)
			{
				_fields = new System.Collections.Hashtable();
			}
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.MapMessage.GetBoolean__System.String.xml" path='Method[@name="GetBoolean"]/Description/*' />
		public bool GetBoolean(String name)
		{
			_Check();
			// A missing name yields null from the Hashtable, and the As* helper decides how null
			// and the stored type convert. The same holds for each typed getter below.
			return AsBoolean(_fields[name], name);
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.MapMessage.GetByte__System.String.xml" path='Method[@name="GetByte"]/Description/*' />
		public byte GetByte(String name)
		{
			_Check();
			return AsByte(_fields[name], name);
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.MapMessage.GetShort__System.String.xml" path='Method[@name="GetShort"]/Description/*' />
		public short GetShort(String name)
		{
			_Check();
			return AsShort(_fields[name], name);
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.MapMessage.GetChar__System.String.xml" path='Method[@name="GetChar"]/Description/*' />
		public char GetChar(String name)
		{
			_Check();
			return AsChar(_fields[name], name);
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.MapMessage.GetInt__System.String.xml" path='Method[@name="GetInt"]/Description/*' />
		public int GetInt(String name)
		{
			_Check();
			return AsInt(_fields[name], name);
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.MapMessage.GetLong__System.String.xml" path='Method[@name="GetLong"]/Description/*' />
		public long GetLong(String name)
		{
			_Check();
			return AsLong(_fields[name], name);
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.MapMessage.GetFloat__System.String.xml" path='Method[@name="GetFloat"]/Description/*' />
		public float GetFloat(String name)
		{
			_Check();
			return AsFloat(_fields[name], name);
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.MapMessage.GetDouble__System.String.xml" path='Method[@name="GetDouble"]/Description/*' />
		public double GetDouble(String name)
		{
			_Check();
			return AsDouble(_fields[name], name);
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.MapMessage.GetString__System.String.xml" path='Method[@name="GetString"]/Description/*' />
		public String GetString(String name)
		{
			_Check();
			return AsString(_fields[name], name);
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.MapMessage.GetBytes__System.String_2.xml" path='Method[@name="GetBytes"]/Description/*' />
		public byte[] GetBytes(String name)
		{
			_Check();
			return AsBytes(_fields[name], name,true);
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.MapMessage.GetObject__System.String.xml" path='Method[@name="GetObject"]/Description/*' />
		public Object GetObject(String name)
		{
			_Check();
			if (this._fields != null)
			{
				object objectVal = _fields[name];
				if (objectVal != null && objectVal is byte[])
				{
					// Byte arrays are returned through AsBytes, as GetBytes does, rather than as
					// the stored array itself.
					return AsBytes(objectVal, null,true);
				}

				return objectVal;
			}

			return null;
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.MapMessage.FieldCount.xml" path='Property[@name="FieldCount"]/Description/*' />
		public int FieldCount
		{
			get
			{
				// Calling this on a message without fields creates an empty table and returns 0.
				_Check();
				return _fields.Count;
			}
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.MapMessage.MapNames.xml" path='Property[@name="MapNames"]/Description/*' />
		[System.Obsolete
         ("Use the GetMapNames() instead, which returns a collection of names"
         )]
		public IEnumerator MapNames
		{
			get
			{
				_Check();
				// Enumerates the live key collection. Adding fields while enumerating invalidates
				// the enumerator.
				return _fields.Keys.GetEnumerator();
			}
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.MapMessage.GetMapNames__.xml" path='Method[@name="GetMapNames"]/Description/*' />
		public ICollection GetMapNames()
        {
             _Check();
             // Returns the table's live key collection, not a snapshot.
             return _fields.Keys;
        }

		/// <summary>
		/// Shared by all typed setters: rejects a read-only body and a null or empty name.
		/// Hashtable.Add throws ArgumentException for a name already present, so each name can be
		/// set only once until ClearBody.
		/// </summary>
		private void SetField(String name, Object value)
		{
			if (_readState) {
				throw new MessageNotWriteableException(_NB);
			}

			if (name == null || name.Length == 0) {
				throw new ArgumentException(_NN);
			}
			_Check();
			_fields.Add(name, value);
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.MapMessage.SetBoolean__System.String__System.Boolean.xml" path='Method[@name="SetBoolean"]/Description/*' />
		public void SetBoolean(String name, bool value)
		{
			SetField(name, value);
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.MapMessage.SetByte__System.String__System.Byte.xml" path='Method[@name="SetByte"]/Description/*' />
		public void SetByte(String name, byte value)
		{
			SetField(name, value);
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.MapMessage.SetShort__System.String__System.Int16.xml" path='Method[@name="SetShort"]/Description/*' />
		public void SetShort(String name, short value)
		{
			SetField(name, value);
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.MapMessage.SetChar__System.String__System.Char.xml" path='Method[@name="SetChar"]/Description/*' />
		public void SetChar(String name, char value)
		{
			SetField(name, value);
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.MapMessage.SetInt__System.String__System.Int32.xml" path='Method[@name="SetInt"]/Description/*' />
		public void SetInt(String name, int value)
		{
			SetField(name, value);
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.MapMessage.SetLong__System.String__System.Int64.xml" path='Method[@name="SetLong"]/Description/*' />
		public void SetLong(String name, long value)
		{
			SetField(name, value);
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.MapMessage.SetFloat__System.String__System.Single.xml" path='Method[@name="SetFloat"]/Description/*' />
		public void SetFloat(String name, float value)
		{
			SetField(name, value);
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.MapMessage.SetDouble__System.String__System.Double.xml" path='Method[@name="SetDouble"]/Description/*' />
		public void SetDouble(String name, double value)
		{
			SetField(name, value);
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.MapMessage.SetString__System.String__System.String.xml" path='Method[@name="SetString"]/Description/*' />
		public void SetString(String name, String value)
		{
			SetField(name, value);
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.MapMessage.SetBytes__System.String__System.Byte[].xml" path='Method[@name="SetBytes"]/Description/*' />
		public void SetBytes(String name, byte[] value)
		{
			// Creates a copy of the byte array
			SetField(name, _CopyBytes(value));
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.MapMessage.SetBytes__System.String__System.Byte[]__System.Int32__System.Int32.xml" path='Method[@name="SetBytes"]/Description/*' />
		public void SetBytes(String name, byte[] value, int offset, int length)
		{
			if (_readState)
			{
				throw new MessageNotWriteableException(_NB);
			}

			if (name == null || name.Length == 0)
			{
				throw new ArgumentException(_NN);
			}
			_Check();
			if (value == null)
			{
				throw new System.NullReferenceException();
			}
			// Rejects ranges outside the array, e.g. a length 10 array with offset 8 and length 3
			// gives 11 > 10 and throws. The check (offset + length) < 0 catches int overflow of
			// the sum.
			if (offset < 0 || offset > value.Length ||
				length < 0 || (offset + length) > value.Length ||
				(offset + length) < 0)
			{
				throw new IndexOutOfRangeException();
			}

			if (length == 0)
			{
				// A zero length stores an empty array rather than null.
				_fields.Add(name, new byte[0]);
			}
			else
			{
				byte[] b = new byte[length];
				Array.Copy(value, offset, b, 0, length);
				_fields.Add(name, b);
			}
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.MapMessage.SetObject__System.String__System.Object.xml" path='Method[@name="SetObject"]/Description/*' />
		public void SetObject(String name, System.Object value)
		{
			if (_readState)
			{
				throw new MessageNotWriteableException(_NB);
			}

			if (name == null || name.Length == 0)
			{
				throw new ArgumentException(_NN);
			}
			_Check();
			if (value != null)
			{
				// A field type of 255 is accepted only if the message has the JMS_TIBCO_MSG_EXT
				// property and GetExtendedType knows the value. Once the property has been found,
				// _extmode stays true and the lookup is skipped on later calls.
				if (Message.GetFieldType(value) == 255)
				{
					if (_extmode == false)
					{
						_extmode = PropertyExists("JMS_TIBCO_MSG_EXT");
						if (_extmode == false)
						{
							throw new MessageFormatException("Invalid value of class " +value.GetType().FullName);
						}
					}
					int etype = Message.GetExtendedType(value);
					if (etype == 255)
					{
						throw new MessageFormatException("Invalid value of class " + value.GetType().FullName);
					}
				}
				// Byte arrays are copied as in SetBytes. Other values are stored by reference, and
				// a null value is stored as null.
				if (value is byte[])
				{
					_fields.Add(name, _CopyBytes((byte[])value));
					return;
				}
			}
			_fields.Add(name, value);

		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.MapMessage.ItemExists__System.String.xml" path='Method[@name="ItemExists"]/Description/*' />
		public bool ItemExists(System.String name)
		{
			_Check();
			return _fields.ContainsKey(name);
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.MapMessage.ClearBody__.xml" path='Method[@name="ClearBody"]/Description/*' />
		public override void ClearBody()
		{
			// Clears the header side through the base class, then empties the table and makes the
			// body writable again.
			base.ClearBody();
			_Check();
			_fields.Clear();
			_readState = false;
		}

		internal String _FieldsToString()
		{
			String s = "";

			if (this._fields != null)
			{
					try
				{
					// Goes through GetMapNames, which calls _Check, so a lazy body is lifted. An
					// EMSException stops the listing, leaving out that field and every field after
					// it.
					System.Collections.IEnumerator enumNames = this.GetMapNames().GetEnumerator();
					while (enumNames.MoveNext())
					{
						System.String name = (System.String)enumNames.Current;
						System.String typedString = _ToTypedString(_fields[name]);
						s += " " + name + "={" + typedString + "}";
					}
				}
					catch (EMSException)
				{
					/* ignore, just don't append field to description */
				}
			}
			return s;
		}

		/// <include file="web/nf4/TIBCO.EMS_APIReference.Overview.TIBCO_EMS_API.Classes.MapMessage.ToString__.xml" path='Method[@name="ToString"]/Description/*' />
		public override String ToString()
		{
			try
			{
				// A failure to lift the body is reported in the returned text instead of being
				// thrown.
				if (!_bodyLifted)
				{
					_LiftBody();
				}
			}
			catch (EMSException e)
			{
				return "Exception occurred while converting message into string: " + e.Message;
			}

			String s = "MapMessage={" + base.ToString();
			s += " Fields={" + _FieldsToString() + " } }";

			return s;
		}
	}
}
