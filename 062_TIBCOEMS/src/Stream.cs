using System;
using System.IO;
using System.Text;
using System.IO.Compression;


namespace TIBCO.EMS {

    /// <summary>
    /// The buffer's whole state is the byte array plus two indexes. buflen is the end of readable
    /// data while reading and the capacity while writing. curpos is the next byte to read or write.
    /// </summary>
    [Serializable]
    internal class Stream : ICloneable {

        /// <summary>
        /// Kept as an identifier for serialized instances. Changing it can break reading previously
        /// serialized streams.
        /// </summary>
        private const long serialVersionUID = -8253400451981113126L;

        /// <summary>
        /// ENC_NONE skips the byte-per-character fast paths in WriteString and ReadString, so every
        /// string goes through the .NET encoding.
        /// </summary>
        private const int ENC_NONE = -1;
        /// <summary>
        /// ENC_UTF8 is the default. In this mode the fast path is taken only while every character
        /// is 1..127, and the first other character falls back to the .NET encoder.
        /// </summary>
        private const int ENC_UTF8 = 8;

        /// <summary>
        /// These type tags are written as a single byte ahead of typed values. Reader and writer
        /// must agree on them, so their values must not change.
        /// </summary>
        private const int OBJ_TYPE_NULL = 0;
        private const int OBJ_TYPE_BOOL = 1;
        private const int OBJ_TYPE_BYTE = 2;
        private const int OBJ_TYPE_CHAR = 3;
        private const int OBJ_TYPE_SHORT = 4;
        private const int OBJ_TYPE_INT = 5;
        private const int OBJ_TYPE_LONG = 6;
        private const int OBJ_TYPE_FLOAT = 7;
        private const int OBJ_TYPE_DOUBLE = 8;
        private const int OBJ_TYPE_UTF8 = 9;
        private const int OBJ_TYPE_BYTES = 10;
        private const int OBJ_TYPE_MSG_MAP = 11;
        private const int OBJ_TYPE_SHORT_ARRAY = 12;
        private const int OBJ_TYPE_INT_ARRAY = 13;
        private const int OBJ_TYPE_LONG_ARRAY = 14;
        private const int OBJ_TYPE_FLOAT_ARRAY = 15;
        private const int OBJ_TYPE_DOUBLE_ARRAY = 16;
        private const int OBJ_TYPE_VARLONG = 17;
        private const int OBJ_TYPE_MSG_STREAM = 18;
        /// <summary>
        /// OBJ_TYPE_GENERIC and OBJ_TYPE_UNDEFINED share the value 255. WriteObject relies on this:
        /// the result of GetFieldType is compared against the same number to decide whether to try
        /// GetExtendedType.
        /// </summary>
        private const int OBJ_TYPE_GENERIC = 255;
        private const int OBJ_TYPE_UNDEFINED = 255;

        /// <summary>
        /// This magic word fills the second 4 bytes of the 8-byte header. ReadRvHeader rejects any
        /// buffer whose header does not carry it.
        /// </summary>
        private const uint RVMSG_MAGIC = 0x9955EEAA;

        internal byte[] buffer = null;

        internal int buflen = 0;

        internal int curpos = 0; // current position

        /// <summary>
        /// A null encoding means UTF-8 wherever a string falls back to the .NET encoder.
        /// </summary>
        private System.Text.Encoding _encoding = null;
        private int _tibemsEncoding = ENC_UTF8;
        /// <summary>
        /// The mark is not serialized, so a deserialized stream starts with a mark of 0.
        /// </summary>
        [NonSerialized] // Don't need to send it over the wire
        private int _mark = 0;

        /// <summary>
        /// A null name selects "utf-8". Both the numeric code and the .NET Encoding must resolve,
        /// or the call fails. On failure _encoding keeps its old value, but _tibemsEncoding may
        /// already have changed.
        /// </summary>
        internal void SetEncoding(String value)
        {
            String szEncoding = value;
            if (szEncoding == null) szEncoding = "utf-8";
            try
            {
                _tibemsEncoding = EMSEncoding.GetTibemsEncoding(szEncoding);
                Encoding newEncoding = Encoding.GetEncoding(szEncoding);
                _encoding = newEncoding;
            }
            catch (Exception)
            {
                // Any lookup failure, including one from GetTibemsEncoding, is reported as an
                // unsupported encoding.
                throw new EMSException("Encoding of " + szEncoding + " is not supported");
            }
        }

        public byte[] Buffer{
            get
            {
                return buffer;
            }

            set
            {
                buffer = value;
            }
        }

        public int Buflen{
            get
            {
                return buflen;
            }

            set
            {
                buflen = value;
            }
        }

        public int Position {
            get
            {
                return curpos;
            }
            set {
                curpos= value;
            }
        }
        /// <summary>
        /// Create message stream with default buffer
        /// </summary>
        public Stream(){
            // The default capacity is 256 bytes, and the buffer grows on demand through Ensure.
            buffer = new byte[256];
            buflen=buffer.Length;
        }

        /// <summary>
        /// Create message stream with buffer of specified length
        /// </summary>
        /// <param name="len"> length </param>
        public Stream (int len){
            buffer = new byte[len];
            buflen = buffer.Length;
        }

        /// <summary>
        /// Create message stream with specified buffer
        /// </summary>
        /// <param name="srcBytes">source buffer</param>
        public Stream(byte[] srcBytes){
            // The caller's array is used directly, not copied, so later writes through this stream
            // change that array.
            buffer = srcBytes;
            buflen = srcBytes.Length;
        }

        /// <summary>
        /// Create message stream with specified buffer and start position and length to read
        /// </summary>
        /// <param name="srcBytes"> source </param>
        /// <param name="startPosition"> position to start read </param>
        /// <param name="length"> number of bytes to read </param>
        public Stream(byte[] srcBytes, int startPosition, int length){
            // buflen is set to an end index, not to a count. Reading stops at startPosition +
            // length. For example, start 10 and length 5 give curpos 10 and buflen 15.
            buffer = srcBytes;
            curpos = startPosition;
            buflen = startPosition+length;
        }

        /// <summary>
        /// Duplicate message stream
        /// </summary>
        /// <returns> duplicated message stream</returns>
        public virtual System.Object Clone(){
            // The new stream gets its own array of the same capacity, so writing to the clone
            // leaves this stream untouched. Encoding settings and the mark are not carried over.
            Stream strm = new Stream(buffer.Length);
            if(buffer.Length>0) {
                System.Array.Copy(buffer, 0, strm.Buffer, 0, buffer.Length);
            }
            strm.Buflen=buflen;
            strm.Position=curpos;
            return strm;
        }
        public virtual void Flush() {
        }

        public virtual void Close() {
        }

       /// <summary>
       /// Check remaining capacity of the stream
       /// </summary>
       /// <returns>  capacity of the stream </returns>
        public virtual int Available() {
            // The result is the number of unread bytes while reading, or the remaining capacity
            // while writing.
            return buflen - curpos;
        }

        /// <summary>
        /// Skip number of bytes
        /// </summary>
        /// <param name="n"> number of bytes </param>
        /// <returns> number of bytes read </returns>
        public virtual int Skip(int n) {

            // A negative count moves nothing and reports 0.
            if(n<0){
                return 0;
            }

            int avail = buflen - curpos;

            // A skip past the end is clamped. curpos stops at buflen and the return value is the
            // number of bytes actually skipped.
            if(avail <= n) {
                curpos = buflen;
                return avail;
            }
            else {
                curpos+=n;
                return n;
            }
        }

        /// <summary>
        /// Skip number of bytes
        /// </summary>
        /// <param name="lengthSize"> number of bytes </param>
        /// <returns> int bytes read </returns>
        public virtual int SkipLength(int lengthSize) {
            // Reads a 2- or 4-byte big-endian length prefix, then skips that many bytes. The skip
            // is clamped to what remains, like Skip.
            int skip;
            if (lengthSize == 2) {
                skip = ReadUnsignedShort();
            }
            else if (lengthSize == 4) {
                skip = ReadInt();
            }
            else {
                throw new System.ArgumentException("Invalid length " + lengthSize + " in skipLength");
            }
            // A 4-byte length with the top bit set reads as negative and is treated as truncated
            // data.
            if (skip < 0) throw new System.IO.EndOfStreamException();

            int avail = buflen - curpos;
            if (avail <= skip) {// skipping the rest of the string
                curpos = buflen;
                return avail;
            }
            else {
                curpos += skip;
                return skip;
            }
        }

        /// <summary>
        /// This leaves n bytes unwritten, to be filled in later by WriteIntAt. WriteSubmsg uses it
        /// to reserve a length slot.
        /// </summary>
        public virtual void SkipWrite(int n) {
            if (curpos + n > buflen) {
                Ensure(n); // minimally ensure the space
            }
            curpos += n;
        }

        public virtual bool MarkSupported() {
            return true;
        }

        /// <summary>
        /// The argument is the position Reset will return to, not a read limit as in java.io.
        /// Callers pass Position to mark the current spot.
        /// </summary>
        public virtual void Mark(int n) {
            _mark = n;
        }

        public void Reset() {
            curpos = _mark;
        }

        /// <summary>
        /// Getting message stream ready for reading
        /// </summary>
        public virtual void StartReading() {
            // This turns a written stream into a readable one. The data written so far becomes the
            // readable range. It must be called exactly once after writing, or buflen no longer
            // matches the data.
            buflen=curpos;
            curpos=0;
            _mark = 0;
        }

        /// <summary>
        /// Getting message stream ready for writing
        /// </summary>
        public virtual void StartWriting() {
            // Writing restarts at 0 over the whole current array. Earlier bytes are overwritten,
            // not cleared.
            buflen=buffer.Length;
            curpos=0;
            _mark = 0;
        }

        /// <summary>
        /// Ensure there is space in the stream
        /// </summary>
        /// <param name="len">  expected length of empty space </param>
        private void Ensure(int len) {
            // Nothing happens when the request already fits. This lets callers call Ensure
            // unconditionally.
            if((curpos+len)<=buflen) return;
            int newbuflen;

            if(len>100000) {
                newbuflen = curpos+len + 2048;
            } else {
                newbuflen = (curpos+len)*2;
            }

            byte[] newbuffer = new byte[newbuflen];
            System.Array.Copy(buffer,0,newbuffer,0,curpos);
            buffer=newbuffer;
            buflen = newbuflen;
        }

        /// <summary>
        /// Writes one byte
        /// </summary>
        /// <param name="val">   to write</param>
         public void Write(int val) {
             // The int is truncated to its low 8 bits. For example, 0x1FF is written as 0xFF.
             if(curpos>=buflen) Ensure(1);
             buffer[curpos++] = (byte) val;
         }

         /// <summary>
         /// Write bytes to the buffer
         /// </summary>
         /// <param name="val">      to write </param>
         /// <param name="writepos">  position </param>
         /// <param name="writelen">    number of bytes to write </param>
        public void Write(byte[] val, int writepos, int writelen) {
            int len=val.Length;
            // validate the length
            if (writepos < 0 || writepos>len || writelen<0 || 
                (writepos + writelen > len) || (writepos + writelen)<0) {
                throw new System.IndexOutOfRangeException();
            }
            if(writelen == 0) return;
            Ensure(writelen);
            System.Array.Copy(val, writepos,buffer, curpos, writelen);
            curpos+=writelen;
        }

        public void Write(byte[] val) {
            Write(val, 0, (int)val.Length);
        }

        /// <summary>
        /// Writes byte array to the stream
        /// </summary>
        /// <param name="val"> byte array</param>
        /// <exception cref="System.IO.IOException">  if Io exception occurs</exception>
        public void WriteBytes(byte[] val) {
            // A null array is written as the varlong -1, the single byte 0xF0. ReadBytes turns
            // this back into null, and an empty array is written as length 0.
            if(null==val){
                WriteVarLong(-1L); 
                return;
            }

            WriteVarLong(val.Length); 

            if((int)val.Length> 0) {
                Write(val, 0, (int)val.Length);
            }
        }

        /// <summary>
        /// Each character is written as its low byte only, with no length prefix and no terminator.
        /// </summary>
        public void WriteBytes(System.String s) {
            char[] c = s.ToCharArray();
            int len = c.Length;
            Ensure(len);
            for(int i=0;i<len;i++) {
                WriteByte((byte)c[i]);
            }
        }

        /// <summary>
        /// Writes byte array to the stream
        /// </summary>
        /// <param name="val"> byte array</param>
        /// <exception cref="System.IO.IOException">  if Io exception occurs</exception>
       public void WriteBytes(byte[] val, int offset, int length) {
            // The offset and length are not checked here but by Write, after the length prefix has
            // already been written.
            if(null==val){
                WriteVarLong(-1L); 
                return;
            }

            WriteVarLong(length); 

            if(length> 0) {
                Write(val, offset, length);
            }
        }

        /// <summary>
        /// Writes Boolean value to the message
        /// </summary>
        /// <param name="val">  </param>
        public void WriteBoolean(bool val) {
            if(curpos>=buflen) Ensure(1);
            buffer[curpos++] = (byte)(val ? 1 : 0);  // true 1, false 0
        }

        /// <summary>
        /// Writes byte value to the message
        /// </summary>
        /// <param name="val">  </param>
        public void WriteByte(byte val) {
            if(curpos>=buflen) Ensure(1);
            buffer[curpos++] = (byte)val;
        }
       
        /// <summary>
        /// Writes short value to the message
        /// </summary>
        /// <param name="val">  </param>
        public void WriteShort(short val) {
            if(curpos+2>buflen) Ensure(2);
            // All multi-byte integers are written big-endian, high byte first. For example, the
            // short 0x1234 becomes 12 34.
            buffer[curpos++] = (byte)(val >> 8);
            buffer[curpos++] = (byte)val;
        }

        /// <summary>
        /// Writes char value to the message
        /// </summary>
        /// <param name="val">  </param>
        public void WriteChar(char val) {
            if(curpos+2>buflen) Ensure(2);
            buffer[curpos++] = (byte)(val >> 8);
            buffer[curpos++] = (byte)val;
        }
        
        /// <summary>
        /// Writes integer value to the message
        /// </summary>
        /// <param name="val">  integer value</param>
        public void WriteInt(int val) {
            if(curpos+4>buflen) Ensure(4);
            buffer[curpos++] = (byte)(val >> 24);
            buffer[curpos++] = (byte)(val >> 16);
            buffer[curpos++] = (byte)(val >>  8);
            buffer[curpos++] = (byte)val;
        }

        /// <summary>
        /// Patches a big-endian int at an earlier position without moving curpos. The position must
        /// lie inside the current buffer, because nothing grows here.
        /// </summary>
        public void WriteIntAt(int position, int val) {
            if(position+4>buflen) {
                throw new System.ArgumentException("bad position in writeIntAt");
            }
            uint uval = (uint)val;
            // The loop writes from the last byte backwards. For i = 1 the low byte goes to
            // position+3, and each shift brings the next-higher byte down.
            for(int i=1;i<=4;++i, uval >>= 8) {
                buffer[position+4-i] = (byte) uval;
            }
        }

        /// <summary>
        /// Writes long integer value to the message
        /// </summary>
        /// <param name="val"> value </param>
        public void WriteLong(long val) {
            if(curpos+8>buflen) Ensure(8);
            // The high 32 bits go first, so the whole 8 bytes are big-endian. For example,
            // 0x0102030405060708 becomes 01 02 03 04 05 06 07 08.
            int t = (int)(val >> 32);  // high part
            int v2 = (int) (val);      // low part;
            buffer[curpos] = (byte)(t >> 24);   
            buffer[curpos+1]  = (byte)(t >> 16);
            buffer[curpos+2]  = (byte)(t >>  8);
            buffer[curpos+3] = (byte)t;
            buffer[curpos+4] = (byte)(v2 >> 24);   
            buffer[curpos+5]  = (byte)(v2 >> 16);
            buffer[curpos+6]  = (byte)(v2 >>  8);
            buffer[curpos+7] = (byte)v2;
            curpos+=8;
        }
        
        /// <summary>
        /// Writes float value to the message
        /// </summary>
        /// <param name="val"> value </param>
        public void WriteFloat(float val) {
            if(curpos+4>buflen) Ensure(4);
            // BitConverter gives host byte order. HostToNet brings it to network order, so floats
            // and doubles travel big-endian like the integers.
            Write(Utilities.HostToNet(BitConverter.GetBytes(val), false));
        }
        
        /// <summary>
        /// Writes double value to the message
        /// </summary>
        /// <param name="val"> value</param>
        public void WriteDouble(double val) {
            if(curpos+8>buflen) Ensure(8);
            Write(Utilities.HostToNet(BitConverter.GetBytes(val), false));
        }

        /// <summary>
        /// Writes UTF string to the message
        /// </summary>
        /// <param name="str"> string to write </param>
         public void WriteUTF(String str) {
            int savepos=curpos;
            int utflen = 0;

            if(curpos+2>buflen) {
                // The guard reserves room only when even the 2-byte prefix does not fit.
                // WriteUTFString makes its own worst-case reservation of 3 bytes per character.
                Ensure(2 + str.Length * 3); // just ensure maximum length, needed to write upfront (3 bytes for each character
            }

            // The length is unknown until the characters are encoded. Two bytes are reserved here
            // and filled in afterwards at savepos.
            curpos+=2; // reserve the spot for the length
            try {
                utflen = WriteUTFString(str);
            } catch (System.Exception e) {
                // On failure curpos is rewound, so no partial string is left counted as written.
                curpos=savepos;
                throw e;
            }
            buffer[savepos]   = (byte)((utflen >> 8) & 0xFF);
            buffer[savepos+1] = (byte)((utflen >> 0) & 0xFF);
        }

        /// <summary>
        /// Encodes into the buffer at curpos and returns the number of bytes produced. The result
        /// must fit in the 2-byte prefix, so anything over 65535 bytes is rejected and curpos
        /// rewound.
        /// </summary>
        private int WriteUTFString(String str) {
            int i = 0;
            int c;
            int len=str.Length;
            int stringStart = curpos;

            if(curpos+(3*len)>buflen) {
                Ensure(len*3); // ensure maximum required length - 3*len
            }

            char[] characters = str. ToCharArray();

            while(i<len) {
                c = (int)characters[i++];
                // Only 1..0x7F takes a single byte. Character 0 falls to the two-byte branch and
                // becomes C0 80, so an encoded string never contains a zero byte.
                if((c >= 0x0001) && (c <= 0x007F)) {
                    buffer[curpos++]  =(byte)c;
                }
                else if (c > 0x07FF) {
                    buffer[curpos++] = (byte)(0xE0 | ((c >> 12) & 0x0F));
                    buffer[curpos++] = (byte)(0x80 | ((c >>  6) & 0x3F));
                    buffer[curpos++] = (byte)(0x80 | ((c >>  0) & 0x3F));
                } else { // only less than or equal to 0x07FF
                    // Units 0x80..0x7FF, plus character 0, take two bytes. For example, U+00E9
                    // becomes C3 A9.
                    buffer[curpos++] = (byte)(0xC0 | ((c >>  6) & 0x1F));
                    buffer[curpos++] = (byte)(0x80 | ((c >>  0) & 0x3F));
                }
            }
            int encodingLen = (curpos-stringStart);
            if(encodingLen > 65535) {
                    curpos=stringStart;
                    throw new EMSException("String is too long");
            }

            return encodingLen;
        }

		/// <summary>
        /// Writes string to the message with its length and a terminating 0 byte.
        /// </summary>
        /// <param name="str"> the string to write </param>
        /// <returns> the number of bytes written </returns>
        public int WriteString(String str)
        {
            return WriteString(str, false);
        }

        /// <summary>
        /// Null is rejected rather than written. Only ReadString can return null, and only for a -1
        /// length.
        /// </summary>
        public int WriteString(String str, bool subject)
        {
            if (str == null) {
                throw new EMSException("null parameter");
            }

            return WriteString(str, 0, str.Length, subject);
        }
		
        /// <summary>
        /// Writes the string as ASCII, falling back to UTF-8 for other characters
        /// </summary>
		private int WriteStringOld(String str, int offset, int length, bool subject) {
            int utflen = length;
            int curposStart = curpos;
            bool needUTF8 = false;

            char[] characters = str.ToCharArray(offset, length);

            // Length = [ subject ] utflen + 1
            // This is needed to support pipelining, i.e. read or write length at once
            if (subject == false) {
                // The length counts characters plus the terminator. It is correct only while the
                // string stays ASCII. Otherwise the whole string is rewritten below with the real
                // byte count.
                WriteVarLong(utflen + 1);
            } else { // to fit one-byte with 8 bits length
                // A subject token stores the length plus 2, so its reader can subtract 1 and get
                // the same terminator-inclusive count as a varlong string.
                WriteByte((byte)(utflen + 2));
            }
            // Ensure space
            if (curpos + utflen + 2 > buflen) {
                    Ensure(utflen + 2);
            }
            // Process ASCII characters
            for (int i = 0; i < (int)utflen; i++) {
				int c = (int) characters[i];
                // Character 0 would collide with the terminator, and values above 127 need more
                // than one byte. Either one abandons the ASCII pass.
                if (c == 0 || c > 127) {
                    needUTF8 = true;
                    break;
                }
                buffer[curpos++] = (byte)c;
            }

            // Process the rest of the chars
            if (!needUTF8) {
                buffer[curpos++] = (byte) 0; // NULL terminated

                return curpos - curposStart;
            }

            byte[] bytes = null;
			try {
                bytes = System.Text.Encoding.UTF8.GetBytes(str);
			} catch (System.Exception) {
                curpos = curposStart;
                throw new EMSException("Error occurred encoding the message");
            }
            
            // reset curpos
            curpos = curposStart;

            WriteVarLong(bytes.Length + 1);
            
            Write(bytes);

            WriteByte((byte) 0); // terminating NULL

            return curpos - curposStart;
        }

        /// <summary>
        /// Writes the string using the configured .NET encoding
        /// </summary>
		public  int WriteStringPureNET(String str, int offset, int length, bool subject)
		{
            int utflen =  length;
            int curposStart = curpos;

            Encoding localEncoding = _encoding;
            String ss = str.Substring(offset, length);
			byte[] bytes = null;
			try
			{
                // Looked up by name on each call when no encoding was set with SetEncoding.
                if (localEncoding == null) localEncoding = Encoding.GetEncoding("utf-8");
				bytes = localEncoding.GetBytes(ss);
			}  catch (System.NotSupportedException) {
				curpos = curposStart;
				throw new MessageFormatException("Invalid encoding '" + (localEncoding == null ? "utf-8" : localEncoding.WebName) + "'");
			}
			
			// reset curpos
			curpos = curposStart;
			
			if (subject == false) {
			    WriteVarLong(bytes.Length + 1);
			} else {
			    if (bytes.Length > 127) {
				    throw new InvalidDestinationException("destination name too long");
			    }
			    WriteByte((byte)(bytes.Length + 2));
			}
			
			Write(bytes); 

			WriteByte((byte) 0); // terminating NULL
			
			return curpos - curposStart;
		}
		
        /// <summary>
        /// This method writes strings in two passes. First it tries a byte-per-character pass
        /// selected by _tibemsEncoding. If that pass meets a character it cannot take as a single
        /// byte, it rewinds and writes the string again through the .NET encoding. In every case
        /// the output is a length, then the bytes, then a terminating zero byte.
        /// </summary>
        public int WriteString(String str, int offset, int length, bool subject)
        {
            int utflen =  length;
            int curposStart = curpos;
            bool needUTF8 = false;

            // Throws ArgumentOutOfRangeException before anything is written if offset and length
            // lie outside the string.
            String ss = str.Substring(offset, length);

            if(_tibemsEncoding != ENC_NONE) {
                // Process characters    
                char[] characters = ss.ToCharArray();

                // The length is written from the character count before any character is checked.
                // This is valid only because each pass here emits one byte per character, and the
                // UTF-8 fallback rewinds and rewrites the prefix.
                if (subject == false) {
                    WriteVarLong(utflen + 1);
                } else { // to fit one-byte with 8 bits length
                    // A subject token is limited to 127 characters so that length + 2 fits in one
                    // byte.
                    if (utflen > 127) throw new InvalidDestinationException("destination token longer than 127");
                    WriteByte((byte)(utflen + 2));
                }

                // Ensure space
                if (curpos + utflen + 2 > buflen) Ensure(utflen + 2);

                // Process output in optimal order
                int i;
                // For a single-byte code page, every character is mapped to exactly one byte and
                // none falls back. The loop cannot break out.
                if (_tibemsEncoding != ENC_UTF8) {
                    for (i = 0; i < (int)utflen; i++) {
                        char c = characters[i];
                        buffer[curpos++] = EMSEncoding.CharToByte(c, _tibemsEncoding);
                    }
                } else {
                    for (i = 0; i < (int) utflen; i++) {
                        char c = characters[i];
                        // Character 0 would look like the terminator when read, so it is sent
                        // through the fallback like any non-ASCII character.
                        if(c != 0 && c <= 127) {
                            buffer[curpos++] = (byte) c;
                        } else {
                            needUTF8 = true;
                            break;
                        }
                    }
                }

                // Process the rest of the chars
                if (needUTF8 == false) {
                    buffer[curpos++] = (byte) 0; // NULL terminated

                    return curpos - curposStart;
                }
            }

            // The fallback writes the string again using the bytes of the configured .NET
            // encoding.
            Encoding localEncoding = _encoding;
            byte[] bytes = null;
			try
			{
                if (localEncoding == null) localEncoding = Encoding.GetEncoding("utf-8");
				bytes = localEncoding.GetBytes(ss);
			}  catch (System.NotSupportedException) {
				curpos = curposStart;
				throw new MessageFormatException("Invalid encoding '" + (localEncoding == null ? "utf-8" : localEncoding.WebName) + "'");
			}
			
			// reset curpos
			curpos = curposStart;
			
			if (subject == false) {
			    WriteVarLong(bytes.Length + 1);
			} else {
			    // The check is on encoded bytes, not characters, because multi-byte characters can
			    // exceed 127 bytes even when the character count passed above.
			    if (bytes.Length > 127) {
				    throw new InvalidDestinationException("destination name too long");
			    }
			    WriteByte((byte)(bytes.Length + 2));
			}
			
			Write(bytes); 

			WriteByte((byte) 0); // terminating NULL
			
			return curpos - curposStart;
        }

        /// <summary>
        /// Read one byte from the message
        /// </summary>
        /// <returns> -1 if end of the message bytes sream reached </returns>
       public int Read() {
            // Returns -1 at the end instead of throwing, as System.IO streams do. The typed
            // readers below throw EndOfStreamException instead.
            if(curpos>=buflen) return -1;
            return buffer[curpos++] & 0xFF;
       }

       /// <summary>
        /// Read number of bytes from the message
        /// </summary>
        /// <param name="b">  target array to read into</param>
        /// <param name="off"> the position to start</param>
        /// <param name="len"> number of bytes </param>
        /// <returns> number of bytes read</returns>
        public int Read(byte[] b, int off, int len) {

             // validate the buffer
             if(null == b) {
                throw new NullReferenceException();
             } 
             // validate the length
             if(off<0 || off>b.Length || len<0 || (off+len > b.Length) || (off+len) <0) {
                throw new System.IndexOutOfRangeException();
             }
			


            // if there are no more bytes in the buffer, return -1,
            // indicating end-of-buffer was reached

            if(curpos>=buflen) {
                return -1;
            }
            else {
                // The copy is clamped to the bytes left, so the return value can be smaller than
                // len.
                if(curpos+len>buflen) {
                    // adjust number of bytes to copy to not to exceed
                    // bounds of the buffer
                    len = buflen-curpos;
                }

                // if there are no bytes to copy, retrun 0

                if(len<=0) {
                    return 0;
                }
                else {
                    System.Array.Copy(buffer,curpos,b,off,len);
                    curpos+=len;
                    return len;
                }
            }
        }

        /// <summary>
        /// Reading number of bytes from the message
        /// </summary>
        /// <param name="ba"> the target array </param>
        private void ReadFully(byte[] ba) {
            // An empty target is a no-op. A target longer than the remaining data throws without
            // moving curpos.
            int avail=ba.Length;
            if(avail<=0) return;
            if((curpos+avail)>buflen) {
                throw new System.IO.EndOfStreamException();
            }
            System.Array.Copy(buffer,curpos,ba,0,avail);
            curpos+=avail;
        }

        
        /// <summary>
        /// Reading number of bytes from the message
        /// </summary>
        /// <param name="ba"> the target array </param>
        /// <param name="readcurpos"> position </param>
        /// <param name="readlen"> number of bytes to read</param>
        public void ReadFully(byte[] ba, int readcurpos, int readlen) {
            if(readlen<=0) return;
            if((curpos+readlen)>buflen) {
                throw new System.IO.EndOfStreamException();
            }
            System.Array.Copy(buffer,curpos,ba,readcurpos,readlen);
            curpos+=readlen;
        }

        /// <summary>
        /// Read byte bytes array from the message
        /// </summary>
        /// <returns> byte array</returns>
        public byte[] ReadBytes() {
            // On any length error curpos is restored to before the varlong, so the caller can
            // report or retry from a known point.
            int startpos = curpos;
            long len = ReadVarLong();
            // -1, the byte 0xF0, means a null array. A length of 0 gives a new empty array, so
            // null and empty stay distinct.
            if (len == -1) return null; // null byte array

            if (len == 0) return new byte[0]; // empty byte array

            // The varlong can carry up to 64 bits. Anything outside the int range cannot be a real
            // length.
            if (len > Int32.MaxValue || len < Int32.MinValue) {
                curpos = startpos;
                throw new System.IO.EndOfStreamException("length too long in ReadBytes()");
            }

            int length = (int)len;
            if (curpos + length > buflen) {
                curpos = startpos;
                throw new System.IO.EndOfStreamException();
            }
            byte[] bytes = new byte[length];
            System.Array.Copy(buffer, curpos, bytes, 0, length);
            curpos += length;
            return bytes;
        }

        /// <summary>
        /// Skip byte bytes array from the message
        /// </summary>
        public void SkipBytes() {
            // Takes the same steps as ReadBytes and applies the same checks, but only advances
            // curpos.
            int startpos = curpos;
            long len = ReadVarLong();

            if (len == -1) return; // null byte array

            if (len == 0) return; // empty byte array
            if (len > Int32.MaxValue || len < Int32.MinValue) {
                curpos = startpos;
                throw new System.IO.EndOfStreamException("length too long in ReadBytes()");
            }

            int length = (int)len;
            if (curpos + length > buflen) {
                curpos = startpos;
                throw new System.IO.EndOfStreamException();
            }
            curpos += length;
        }

        /// <summary>
        /// Reads unsigned byte from the message
        /// </summary>
        /// <returns> value read</returns>
        public byte ReadUnsignedByte() {
            if(curpos>=buflen) {
                throw new System.IO.EndOfStreamException();
            }
            // The mask is redundant for a byte, and the value is already 0..255.
            return (byte)(buffer[curpos++] & 0xFF);
        }


        /// <summary>
        /// Reads Boolean value from the message
        /// </summary>
        /// <returns> value read</returns>
        public bool ReadBoolean() {
            if(curpos>=buflen) {
                throw new System.IO.EndOfStreamException();
            }
            // Any nonzero byte reads as true, not just 1.
            return (buffer[curpos++]==0 ? false : true);
        }


        /// <summary>
        /// Reads byte value from the message
        /// </summary>
        /// <returns> value read</returns>
        public byte ReadByte() {
            if(curpos>=buflen) {
                throw new System.IO.EndOfStreamException();
            }
            return (byte)(buffer[curpos++]);
        }

        /// <summary>
        /// Reads char value from the message
        /// </summary>
        /// <returns> value read</returns>
        public char ReadChar() {
            if(curpos+2>buflen) {
                throw new System.IO.EndOfStreamException();
            }
            int savepos=curpos;
            // C# evaluates operands left to right, so the first curpos++ reads the high byte.
            return (char)((buffer[curpos++] << 8) + (buffer[curpos++] & 0xFF));
        }

        /// <summary>
        /// Reads short value from the message
        /// </summary>
        /// <returns> value read</returns>
        public short ReadShort() {
            if(curpos+2>buflen) {
                throw new System.IO.EndOfStreamException();
            }
            int savepos=curpos;
            // The sum is computed as an int and cast, so bytes FF FE read as -2.
            return (short)((buffer[curpos++] << 8) + (buffer[curpos++] & 0xFF));
        }

        /// <summary>
        /// Reads unsigned short value from the message
        /// </summary>
        /// <returns> value read</returns>
        public ushort ReadUnsignedShort() {
            short val = ReadShort();
            // This reinterprets the same two bytes as 0..65535. For example, FF FE becomes 65534.
            return (ushort)(val & 0xFFFF);
        }

        /// <summary>
        /// Reads int value from the message
        /// </summary>
        /// <returns> value read</returns>
        public int ReadInt() {
            if(curpos+4>buflen) {
                throw new System.IO.EndOfStreamException();
            }
            // The first byte is shifted into the sign bit, so 80 00 00 00 reads as int.MinValue.
            // The masks keep the lower bytes from adding sign bits.
            return ((buffer[curpos++]<<24)+
                    ((buffer[curpos++]<<16) & 0x00FF0000) +
                    ((buffer[curpos++]<<8)  & 0x0000FF00) +
                    ((buffer[curpos++])& 0x000000FF));
        }

        /// <summary>
        /// Reads long value from the message
        /// </summary>
        /// <returns> value read</returns>
        public long ReadLong() {
            if(curpos+8>buflen) {
                throw new System.IO.EndOfStreamException();
            }
            // The low half is masked to 32 bits so that a negative low int does not borrow from
            // the high half. For example, 00 00 00 01 FF FF FF FF reads as 0x1FFFFFFFF.
            return (long)(((long)ReadInt() << 32)
                          + (ReadInt() & 0xFFFFFFFFL));                         
        }

        /// <summary>
        /// Reads float value from the message
        /// </summary>
        /// <returns> value read</returns>
        public float ReadFloat() {
            if(curpos+4>buflen) {
                throw new System.IO.EndOfStreamException();
            }
            int savepos=curpos;
            // curpos moves first. The conversion works from the saved position on a reordered
            // copy.
            curpos+=4;
            return BitConverter.ToSingle(Utilities.NetToHost(buffer, savepos, 4),0);
        }

         /// <summary>
        /// Reads double value from the message
        /// </summary>
        /// <returns> value read</returns>
        public double ReadDouble() {
            if(curpos+8>buflen) {
                throw new System.IO.EndOfStreamException();
            }
            int savepos=curpos;
            curpos+=8;
            return BitConverter.ToDouble(Utilities.NetToHost(buffer, savepos,8),0);
        }

       
        /// <summary>
        /// Reads UTF string value from the message
        /// </summary>
        /// <returns> string value read </returns>
        public String ReadUTF() {
            int savepos=curpos;
            try {
                int utflen=ReadUnsignedShort();
                return ReadUTFString(utflen);
            } catch(MessageFormatException te) {
                curpos=savepos;
                throw te;
            } catch(System.IO.EndOfStreamException e) {
                curpos=savepos;
                throw e;
            }
        }

        /// <summary>
        /// Decodes exactly utflen bytes. Sequences of 4 bytes or more, and stray continuation
        /// bytes, are rejected. The character array never needs to be larger than utflen, because
        /// each character takes at least one byte.
        /// </summary>
        private String ReadUTFString(int utflen) {
            if(curpos+utflen>buflen) {
                throw new System.IO.EndOfStreamException();
            }
            int savepos=curpos;
            int c, char2, char3;
            int chararr_count = 0;
            int endPos = curpos + utflen;
            char[] chararr = new char[utflen==0 ? 16 : utflen]; // decoded characters

            while (curpos < endPos) {
                c = (int)buffer[curpos++] & 0xff;
                // The top four bits select the sequence length: 0..7 for one byte, 12..13 for two,
                // 14 for three. 8..11 are continuation bytes and 15 starts a 4-byte form, and both
                // are rejected.
                int tag = c >> 4;
                if (tag <= 7) { // 0xxxxxxx
                    chararr[chararr_count++]=(char)c;
                }
                else if (tag == 12 || tag == 13) { //110xxxxx 10xxxxxx
                    // A sequence that would run past this string's byte count is rejected even
                    // when the buffer holds more bytes.
                    if (curpos + 1 > endPos) {
                        curpos = savepos;
                        throw new MessageFormatException("failed to read UTF string");
                    }
                    char2 = (int) buffer[curpos++];
                    if ((char2 & 0xC0) != 0x80) {
                        curpos = savepos;
                        throw new MessageFormatException("failed to read UTF string");
                    }
                    chararr[chararr_count++]=(char)(((c & 0x1F) << 6) |
                                                    (char2 & 0x3F));
                }
                else if (tag == 14) { // 1110xxxx 10xxxxxx 10xxxxxx
                    if (curpos + 2 > endPos) {
                        curpos = savepos;
                        throw new MessageFormatException("failed to read UTF string");
                    }
                    char2 = (int) buffer[curpos++];
                    char3 = (int) buffer[curpos++];
                    if (((char2 & 0xC0) != 0x80) || ((char3 & 0xC0) != 0x80)) {
                        curpos = savepos;
                        throw new MessageFormatException("failed to read UTF string");
                    }
                    chararr[chararr_count++]=(char)(((c & 0x0F) << 12) |
                                                    ((char2 & 0x3F) << 6) |
                                                    ((char3 & 0x3F) << 0));
                } else {
                    curpos = savepos;
                    throw new MessageFormatException("failed to read UTF string");
                }
            }

        
            // After the checks above the loop always ends exactly at endPos. This guards against a
            // sequence running over the end.
            if (curpos != endPos) {
                curpos = savepos;
                throw new MessageFormatException("failed to read UTF string");
            }

            return new String(chararr, 0, chararr_count);

        }

      /// <summary>
        /// Reads the string using the configured .NET encoding
        /// </summary>
		public String ReadStringPureNET(bool subject)
		{
			int savepos = curpos;
			
            int len;
			long utflenStr;
			
			if (subject == true) {
				utflenStr = ReadUnsignedByte();
			} else {
				// The varlong is cast to int before the -1 check, so a huge length wraps around
				// instead of being rejected here.
				utflenStr = (int)ReadVarLong();
			    if (utflenStr == -1) return null;
			}
			len = (int) utflenStr;
			// A subject byte holds count + 2, while a varlong holds count + 1. Subtracting 1 makes
			// both mean content plus terminator.
			if (subject == true) len--; // make length just as if terminating '\0' is included
			
			
			// -- process the case of an empty string
			if (len == 1) {
				ReadByte();
				return "";
			}
			
			if (curpos + len > buflen) throw new System.IO.EndOfStreamException();
			int contentStart = curpos;

			Encoding localEncoding = _encoding;
			// curpos skips the content and terminator before decoding, and is restored only if
			// decoding fails.
			curpos += len;
			String result = null;
			try
			{
				if (localEncoding == null)
				{
					localEncoding = Encoding.GetEncoding("utf-8");
				}

                // len - 1 leaves out the terminating zero byte.
                result = localEncoding.GetString(buffer, contentStart, len - 1);
			}
			catch (System.Exception) { /* null result is reported */ }
			
			if (result == null)
			{
				curpos = savepos; // reset that position back since we can no longer decode the message
				throw new MessageFormatException("Error occurred decoding the message or encoding '" + (localEncoding == null ? "utf-8" : localEncoding.WebName) + "' not supported");
			}
			
			return result;
		}

        /// <summary>
        /// Reads the string as ASCII, falling back to UTF-8 for other characters
        /// </summary>
        /// <param name="subject"></param>
        /// <returns></returns>
        public String ReadStringOld(bool subject) {
            int c;
            int savepos = curpos;
            int utflen;

            bool needUTF8 = false;

            long tempLong;
            if (subject == true) {
                tempLong = ReadUnsignedByte();
            } else {
                tempLong = (int) ReadVarLong();
                if(tempLong == -1) {
                    return null;
                }
            }
            utflen = (int) tempLong;
            
            if(subject == true) utflen--; // make length just as if terminating '\0' is included

            if( utflen == 1 ) {
                ReadByte();
                return ""; // that was easy...
            }

            // Unlike ReadString, a short buffer also restores curpos to before the length prefix.
            if(curpos+utflen>buflen) {
                curpos=savepos;
                throw new System.IO.EndOfStreamException();
            }

            int contentStart = curpos;

            // The content has at most utflen - 1 characters, so utflen characters is always
            // enough. For utflen 0, 16 is used.
            char[] chararr = new char[utflen==0 ? 16 : utflen]; // this is where the data is

            for(int i=0; i<(int)(utflen-1); i++) {
                c = (int)buffer[curpos++] & 0xff;
                if ((c == 0) || (c > 127)) {
                    needUTF8 = true;
                    break;
                }
                chararr[i] = (char) c;
            }
            // -- fall back to the UTF-8 decoder --
            try
            {
                // we are done
                if (needUTF8 == false) {
                    // This step skips the terminating zero byte.
                    curpos++;
                    return new String(chararr, 0, utflen - 1);
                }

                // After a partial ASCII pass, curpos is moved past the content and terminator
                // before the whole content is decoded again as UTF-8.
                curpos = contentStart + utflen; // go forward anyway
                return System.Text.Encoding.UTF8.GetString(buffer, contentStart, utflen - 1);
            } catch (System.Exception) {
                curpos = savepos;
                throw new EMSException("Error occurred decoding the message");
            }
        }


        public String ReadString() {
            return ReadString(false);
        }

        /// <summary>
        /// Reads a string written by WriteString
        /// </summary>
        /// <param name="subject"></param>
        /// <returns></returns>
        public String ReadString(bool subject) {
            int c;
            int savepos = curpos;
            int utflen;

            bool needUTF8 = false;

            long tempLong;
            if (subject == true) {
                tempLong = ReadUnsignedByte();
            } else {
                // The cast to int happens before the -1 test, so a very large varlong wraps
                // instead of being reported.
                tempLong = (int) ReadVarLong();
                if(tempLong == -1) {
                    return null;
                }
            }
            utflen = (int) tempLong;

            if(subject == true) utflen--; // make length just as if terminating '\0' is included

            // A length of 1 is the terminator alone, so the result is an empty string and the zero
            // byte is consumed.
            if( utflen == 1 ) {
                ReadByte();
                return ""; // that was easy...
            }

            // On a short buffer curpos is left after the length prefix, unlike ReadUTF and
            // ReadStringOld.
            if(curpos+utflen>buflen) throw new System.IO.EndOfStreamException();
            int contentStart = curpos;


            if (_tibemsEncoding != ENC_NONE) {
                // -- first try the reserved encoding
                char[] chararr = new char[utflen == 0 ? 16 : utflen]; // this is where the data is
                if (_tibemsEncoding != ENC_UTF8)
                {
                    // -- map each byte through the configured single-byte encoding
                    for (int i = 0; i < utflen - 1; i++)
                    {
                        // Each byte maps through the single-byte table for the configured
                        // encoding, so this pass never falls back.
                        c = buffer[curpos++] & 0xff;
                        chararr[i] = EMSEncoding.ByteToChar((byte)c, _tibemsEncoding);
                    }
                }
                else // -- try the case that the string is plain ASCII
                {
                    for (int i = 0; i < utflen - 1; i++)
                    {
                        c = buffer[curpos++] & 0xff;
                        // This mirrors the writer. A zero byte or a byte above 127 means the
                        // writer used the fallback encoding, so the whole content is decoded again
                        // below.
                        if (c == 0 || c > 127)
                        {
                            needUTF8 = true;
                            break;
                        }
                        chararr[i] = (char)c;
                    }
                }

                // -- the string was decoded so everything is ok
                if (needUTF8 == false) {
                    curpos++;
                    return new String(chararr, 0, utflen - 1);
                }
            }

            // -- fall back to the .NET decoder --
            Encoding localEncoding = _encoding;
            // curpos is set past the content and terminator whether or not the fast pass read part
            // of it.
            curpos = contentStart + utflen; // go forward anyway
            String result = null;
            try
            {
                if (localEncoding == null)
                {
                    localEncoding = Encoding.GetEncoding("utf-8");
                }

                // utflen - 1 leaves out the terminating zero byte.
                result = localEncoding.GetString(buffer, contentStart, utflen - 1);
			}
			catch (System.Exception) { /* null result is reported */ }
			
			if (result == null) {
				curpos = savepos;
				throw new MessageFormatException("Error occurred decoding the message or encoding '" + (localEncoding == null ? "utf-8" : localEncoding.WebName) + "' not supported");
            }

            return result;
        }
        

        /// <summary>
        /// Reads a variable length encoded long value
        /// </summary>
        /// <returns> value read</returns>
        public long ReadVarLong() {
			if (curpos >= buflen)
			    throw new System.IO.EndOfStreamException();
				
            byte b = buffer[curpos];

            // 0xF0 must be tested before the tag branch. It also has bits 111 set, and there it
            // would read as a zero-length tag giving 0.
            if (b == 240) { // 0xF0, x11110000 for value -1
                ++curpos;
                return -1;
            } else if ((b & 0x80) == 0) { // one byte data, starts with 0 for 0x00 to 0x7F values
                ++curpos;
                return b;
            } else if ((b & 0x40) == 0) { // two bytes data, starts with 10 from 0x80 all the way to 0x3FFF values (0x80 80 to 0xBF FF)
                if (curpos + 2 > buflen)
                    throw new System.IO.EndOfStreamException();
					
               // The 2 bytes are read big-endian and the 10 prefix is masked off. For example, 81
               // 2C gives 0x012C = 300.
               short sval = BitConverter.ToInt16(Utilities.NetToHost(buffer, curpos, 2), 0);
               curpos += 2;
               return sval & 0x3FFF;
            } else if ((b & 0x20) == 0) { // four bytes data, starts with 110 from 0xC0 80 80 80 to 0xDF FF FF FF
                if (curpos + 4 > buflen)
                    throw new System.IO.EndOfStreamException();

                // The 4 bytes are read big-endian and the 110 prefix is masked off. For example,
                // C0 00 40 00 gives 0x4000.
                int ival = BitConverter.ToInt32(Utilities.NetToHost(buffer, curpos, 4), 0);
                curpos += 4;
                return ival & 0x1FFFFFFF;
            } else { // tag byte with the length in the low 4 bits
                // The low 4 bits give the count of value bytes that follow, 0..15. Counts above 8
                // shift the high bytes out of the 64-bit result.
                int length = b & 0x0F;
                curpos++;
                if(curpos+length>buflen) {
                    throw new System.IO.EndOfStreamException();
                }

                ulong val = 0;
                for(int i=0; i<length; i++) {
                    val <<= 8;
                    val |= (ulong)(buffer[curpos++] & 0xFF);
                }
                return (long)val;
            }
        }

        /// <summary>
        /// Writes long value in variable length encoding
        /// </summary>
        /// <param name="val"> value to write</param>
        public void WriteVarLong(ulong val) {
            // The value is reinterpreted as signed. Anything at 2^63 or above becomes negative and
            // is rejected, except 0xFFFFFFFFFFFFFFFF, which is written as -1.
            WriteVarLong((long)val);
        }

        /// <summary>
        /// Writes long value in variable length encoding
        /// </summary>
        /// <param name="val"> value to write</param>
        public void WriteVarLong(long val) { 
            // note: a varlong is assumed to be non-negative except the special value -1.

            if(val == -1) {
                if(curpos>=buflen) Ensure(1);
                buffer[curpos++]=(byte)0xF0; // 0xF0 - 1111 0000
                return;
            }
            // -1 is the only negative value with an encoding. It stands for null lengths.
            if(val <0) {
                throw new System.ArgumentException("Can not pack negative long value");
            }
            if (val <= 0x7F) { // 1 byte, less than 128
                if(curpos>=buflen) Ensure(1);
                buffer[curpos++]=(byte)val;
            } else if (val <= 0x3FFF) { // 2 byte, less than 16,384
                if(curpos+2>buflen) {
                    Ensure(2);
                }
                // Setting bit 15 creates the 10 prefix. Values up to 0x3FFF never reach bits 14
                // and 15, so the prefix cannot be overwritten.
                val |= 0x8000; // also account first bit of 10 is set (10xxxxxx)
                WriteShort((short)val);
            } else if (val <= 0x1FFFFFFF) { // 4 byte, less than 536,870,912
                if(curpos+4>buflen) {
                    Ensure(4);
                }
                // Setting the top two bits creates the 110 prefix. Values up to 0x1FFFFFFF leave
                // bit 29 clear, so the prefix reads back as 110.
                val |= (uint) 0xC0000000; // also account first bits of 110 are set (110xxxxx)
                WriteInt((int)val);
            } else { // up to 8 bytes after a 1110xxxx tag byte
                if(curpos+9 > buflen) {
                    Ensure(9);
                }
                // The scan starts at the top byte and counts how many low bytes are significant.
                // For example, 0x20000000 stops at byte 4, so length is 4.
                ulong mask = (ulong) 0xFF << 56; // 0xFF00000000000000
                int length = 8;
                // determine the length required to store
                for (int i=0; i<8; i++) {
                    if ((val & (long) mask) != 0) break;
                    length--;
                    mask >>= 8; // 0x00FF000000000000UL --> 0x0000FF0000000000UL
                }                
                byte tag = (byte)((length & 0x0F) | 0xE0); // 0xE0 - 1110 0000 to write 111 bits (bits 5-7), note length field (bits 1-4) is out of scope
                buffer[curpos++] = tag;
                // curpos moves past the value first, and the bytes are then filled in backwards
                // from the low byte. This makes them big-endian.
                curpos += length;
                ulong val2=(ulong)val;
                for(int i=1; i<=length; ++i, val2>>= 8) {
                    buffer[curpos-i] = (byte) val2;
                }
            }
        }

        /// <summary>
        /// This returns the number of bytes WriteVarLong would produce, and must follow the same
        /// ranges. For example, 300 gives 2 and 0x20000000 gives 5.
        /// </summary>
        public int GetVarLongLength(long val) {
            if(val == -1) {
                return 1;
            }
            if(val <0) {
                throw new System.ArgumentException("Can not pack negative long val");
            }
            if (val <= 0x7F) { // 1 byte, less than 128
                return 1;
            } else if (val <= 0x3FFF) { // 2 byte, less than 16,384
                return 2;
            } else if (val <= 0x1FFFFFFF) { // 4 byte, less than 536,870,912
                return 4;
            } else { // 8 byte
                ulong mask = (ulong) 0xFF << 56; // 0xFF00000000000000
                int length = 8;
                // determine the length required to store
                for (int i=0; i<8; i++) {
                    if ((val & (long) mask) != 0) break;
                    length--;
                    mask >>= 8; // 0x00FF000000000000UL --> 0x0000FF0000000000UL
                }                
                return length+1; // account for the first entry byte
            }
        }


        private void WriteArray(System.Array array, int type) {
            switch(type) {
            case OBJ_TYPE_SHORT_ARRAY:
                WriteVarLong(array.Length * 2);
                foreach (short aVal in array) {
                    WriteShort(aVal);
                }
                break;
            case OBJ_TYPE_INT_ARRAY:
                WriteVarLong(array.Length * 4);
                foreach (int aVal in array) {
                    WriteInt(aVal);
                }
                break;
            case OBJ_TYPE_LONG_ARRAY:
                WriteVarLong(array.Length * 8);
                foreach (long aVal in array) {
                    WriteLong(aVal);
                }
                break;
            case OBJ_TYPE_FLOAT_ARRAY:
                WriteVarLong(array.Length*4);
                foreach (float aVal in array) {
                    WriteFloat(aVal);
                }
                break;
            case OBJ_TYPE_DOUBLE_ARRAY:
                WriteVarLong(array.Length*8);
                foreach (double aVal in array) {
                    WriteDouble(aVal);
                }
                break;
            default:
                throw new EMSException("Invalid array type");
            }
        }

        /// <summary>
        /// Reads the array form written by WriteArray. The declared byte length is checked against
        /// the bytes left before anything is allocated. Any remainder below one element is not
        /// consumed here.
        /// </summary>
        private System.Array ReadArray(int type) {
            System.Array array;
			
            long lenLong = ReadVarLong();
            // now cast to int
            if (lenLong > Int32.MaxValue || lenLong < Int32.MinValue) {
                throw new EMSException("Invalid array encoding or array is too long");
            }

            int len = (int) lenLong;
            // Limiting the length to the bytes left bounds the allocation by the input size.
            if (len < 0 || len > buflen - curpos) {
                throw new System.IO.EndOfStreamException();
            }
            switch(type) {
            case OBJ_TYPE_SHORT_ARRAY:
                array= new short[len/2];
                for(int i=0; i<array.Length; ++i) {
                    array.SetValue(ReadShort(),i);
                }
                return array;
            case OBJ_TYPE_INT_ARRAY:
                array= new int[len/4];
                for(int i=0; i<array.Length; ++i) {
                    array.SetValue(ReadInt(), i);
                }
                return array;
            case OBJ_TYPE_LONG_ARRAY:
                array= new long[len/8];
                for(int i=0; i<array.Length; ++i) {
                    array.SetValue(ReadLong(), i);
                }
                return array;
            case OBJ_TYPE_FLOAT_ARRAY:
                array= new float[len/4];
                for(int i=0; i<array.Length; ++i) {
                    array.SetValue(ReadFloat(),i);
                }
                return array;
            case OBJ_TYPE_DOUBLE_ARRAY:
                array= new double[len/8];
                for(int i=0; i<array.Length; ++i) {
                    array.SetValue(ReadDouble(),i);
                }
                return array;
            default:
                throw new EMSException("Invalid array type in the message body");
            }
        }

        /// <summary>
        /// The nested message is read straight from this stream at curpos. The 4-byte length prefix
        /// written by WriteSubmsg is neither read nor checked here.
        /// </summary>
        private System.Object ReadSubmsg(int type) {
            Message msg = null;
            switch(type) {
            case OBJ_TYPE_MSG_MAP:
                msg=new MapMessage();
                break;
            case OBJ_TYPE_MSG_STREAM:
                msg=new StreamMessage();
                break;
            default:
                throw new EMSException("invalid submessage type");
            }
            msg.ReadBody(this, false);
            return msg;
        }

        /// <summary>
        /// Reserves a 4-byte length slot, writes the body, then patches the slot with the body
        /// size, not counting the slot. For example, a 20-byte body gives 00 00 00 14 followed by
        /// the body.
        /// </summary>
        private void WriteSubmsg(Message msg) {
            int startpos = curpos;
            // SkipWrite may grow the buffer, but topos is taken after it, so the positions stay
            // valid.
            SkipWrite(4);
            int topos = curpos;
            msg.WriteBody(this, false);
            WriteIntAt(startpos,(int) (curpos-topos));
        }

        /// <summary>
        /// The tag byte gives the width. 2 means 1 byte, 4 means 2 bytes, 5 means 4 bytes and 6
        /// means 8 bytes. These tags reuse the OBJ_TYPE_BYTE, SHORT, INT and LONG codes. For
        /// example, 300 is written as 04 01 2C.
        /// </summary>
        public virtual void WriteTypedLong(long val) {
            if(val <0) {
                throw new EMSException("Negative typed numeric");
            }
            if (val <= 255) {
                WriteByte(2);
                WriteByte((byte)val);
            } else if (val <= 65535) {
                WriteByte(4);
                WriteShort((short)val);
            } else if (val <= 0xFFFFFFFF) {
                WriteByte(5);
                WriteInt((int)val);
            } else {
                WriteByte(6);
                WriteLong(val);
            }
        }

        /// <summary>
        /// Each width is read back unsigned, so 0xFFFF written as a short returns 65535. Any tag
        /// other than 2, 4 or 5 is read as an 8-byte long.
        /// </summary>
        public long ReadTypedLong() {
            int tag = ReadUnsignedByte();
            if(tag==2) return ReadUnsignedByte();
            if(tag==4) return ReadUnsignedShort();
            if(tag==5) return (ReadInt() & 0xFFFFFFFFL);
            return (ReadLong());
        }

        /// <summary>
        /// With writeType set, one type byte goes before the value, and ReadObject expects exactly
        /// that. OBJ_TYPE_GENERIC asks Message to choose the type from the value's runtime class.
        /// </summary>
        public virtual void WriteObject(Object val, int valueType, bool writeType) {
            if(valueType == OBJ_TYPE_GENERIC) {
                valueType = Message.GetFieldType((Object)val);
                if(valueType==OBJ_TYPE_UNDEFINED) {
                    valueType = Message.GetExtendedType((Object)val);
                }
            }
            if(writeType) {
                if(curpos>=buflen) Ensure(1);
                buffer[curpos++] = (byte)valueType;
            }
            switch(valueType) {
            case OBJ_TYPE_NULL:
                break;
            case OBJ_TYPE_BYTE:
                WriteByte((byte)val);
                break;
            case OBJ_TYPE_BOOL:
                WriteBoolean((bool)val);
                break;
            case OBJ_TYPE_CHAR:
                WriteChar((char)val);
                break;
            case OBJ_TYPE_SHORT:
                WriteShort((short)val);
                break;
            case OBJ_TYPE_INT:
                WriteInt((int)val);
                break;
            case OBJ_TYPE_LONG:
                WriteLong((long)val);
                break;
            case OBJ_TYPE_FLOAT:
                WriteFloat((float)val);
                break;
            case OBJ_TYPE_DOUBLE:
                WriteDouble((double)val);
                break;
            case OBJ_TYPE_BYTES:
                WriteBytes((byte[])val);
                break;
            case OBJ_TYPE_UTF8:
                WriteString((String)val);
                break;
            case OBJ_TYPE_MSG_MAP:
                WriteSubmsg((Message)val);
                break;
            case OBJ_TYPE_MSG_STREAM:
                WriteSubmsg((Message)val);
                break;
            case OBJ_TYPE_SHORT_ARRAY:
            case OBJ_TYPE_INT_ARRAY:
            case OBJ_TYPE_LONG_ARRAY:
            case OBJ_TYPE_FLOAT_ARRAY:
            case OBJ_TYPE_DOUBLE_ARRAY:
                WriteArray((System.Array)val, valueType);
                break;
            // val may be null here, and then GetType throws before this message is built.
            default: 
                throw new EMSException("Invalid value of class " + val.GetType());
            }
        }

        /// <summary>
        /// The value is read in the form that matches its leading type byte. Bytes and strings can
        /// come back null. OBJ_TYPE_VARLONG is only read here, and WriteObject has no case for it.
        /// </summary>
        public virtual Object ReadObject() {
            byte type = ReadUnsignedByte();
            switch(type) {
            case OBJ_TYPE_NULL:
                return (Object)null;
            case OBJ_TYPE_BYTE:
                return ReadByte();
            case OBJ_TYPE_BOOL:
                return ReadBoolean();
            case OBJ_TYPE_CHAR:
                return ReadChar();
            case OBJ_TYPE_SHORT:
                return ReadShort();
            case OBJ_TYPE_INT:
                return ReadInt();
            case OBJ_TYPE_LONG:
                return ReadLong();
            case OBJ_TYPE_FLOAT:
                return ReadFloat();
            case OBJ_TYPE_DOUBLE:
                return ReadDouble();
            case OBJ_TYPE_BYTES:
                return ReadBytes();
            case OBJ_TYPE_UTF8:
                return ReadString(false);
            case OBJ_TYPE_MSG_MAP:
                return ReadSubmsg(OBJ_TYPE_MSG_MAP);
            case OBJ_TYPE_MSG_STREAM:
                return ReadSubmsg(OBJ_TYPE_MSG_STREAM);
            case OBJ_TYPE_SHORT_ARRAY:
            case OBJ_TYPE_INT_ARRAY:
            case OBJ_TYPE_LONG_ARRAY:
            case OBJ_TYPE_FLOAT_ARRAY:
            case OBJ_TYPE_DOUBLE_ARRAY:
                return ReadArray(type);
            case OBJ_TYPE_VARLONG:
                return ReadVarLong();
			
            default: 
                throw new EMSException("Corrupted message buffer", "Unrecognized object type in the message body");
            }
        }

        /// <summary>
        /// Advances past one typed value without keeping it. Strings, nested messages and arrays
        /// are fully decoded to find where they end. Fixed-size values are skipped by their width.
        /// </summary>
        public virtual void SkipObject() {
            byte type = ReadUnsignedByte();
            switch(type) {
            case OBJ_TYPE_NULL:
                break;
            case OBJ_TYPE_BYTE:
                Skip(1);
                break;
            case OBJ_TYPE_BOOL:
                Skip(1);
                break;
            case OBJ_TYPE_CHAR:
                Skip(2);
                break;
            case OBJ_TYPE_SHORT:
                Skip(2);
                break;
            case OBJ_TYPE_INT:
                Skip(4);
                break;
            case OBJ_TYPE_LONG:
                Skip(8);
                break;
            case OBJ_TYPE_FLOAT:
                Skip(4);
                break;
            case OBJ_TYPE_DOUBLE:
                Skip(8);
                break;
            case OBJ_TYPE_BYTES:
                SkipBytes();
                break;
            case OBJ_TYPE_UTF8:
                ReadString(false);
                break;
            case OBJ_TYPE_MSG_MAP:
                ReadSubmsg(type);
                break;
            case OBJ_TYPE_MSG_STREAM:
                ReadSubmsg(type);
                break;
            case OBJ_TYPE_SHORT_ARRAY:
            case OBJ_TYPE_INT_ARRAY:
            case OBJ_TYPE_LONG_ARRAY:
            case OBJ_TYPE_FLOAT_ARRAY:
            case OBJ_TYPE_DOUBLE_ARRAY:
                ReadArray(type);
                break;
            case OBJ_TYPE_VARLONG:
                ReadVarLong();
                break;
            default: 
                throw new EMSException("Corrupted message buffer", "Unrecognized object type in the message body");
            }
        }


        /// <summary>
        /// Writes the header at the start of the buffer, recording everything written so far,
        /// including the header bytes.
        /// </summary>
        public int WriteRvHeader() {
            return WriteRvHeader(0, curpos);
        }

        /// <summary>
        /// The 8 header bytes go to position..position+7: first the length as a big-endian int,
        /// then the magic. ReadRvHeader reads them in the same order. curpos does not move.
        /// </summary>
        public int WriteRvHeader(int position, int length) {
            // header data
            ulong val = (uint) length;
            val <<=32;
            val |= RVMSG_MAGIC;

            // Ensure works from curpos, not from position. Growth happens only when curpos + 8
            // exceeds the buffer.
            if(position+8>buflen) {
                Ensure(8); // header is always 8 bytes 
            }
            position+=8;
            // The loop writes backwards from position+7, low byte first. The magic fills the last
            // 4 bytes and the length the first 4.
            for(int i=1; i<=8; ++i, val >>= 8) {
                buffer[position-i] = (byte) val;
            }
            return length;
        }

        public int ReadRvHeader() {
            int len = ReadInt();
            int magic = ReadInt();
            if (magic != unchecked((int)RVMSG_MAGIC)) {
                throw new EMSException("Corrupted message buffer", "Invalid message header");
            }
            return len;
        }

        /// <summary>
        /// This only advances past the 8 bytes, without checking the magic.
        /// </summary>
        public int SkipRvHeader() {
            return Skip(8);
        }
        
        /// <summary>
        /// One kind byte comes first: 0 for null, 1 for a queue, 2 for a topic. The subject follows
        /// only when the destination is not null. ReadDestination uses the same codes.
        /// </summary>
        public void WriteDestination(Destination destination) {
            if(null==destination) {
                WriteByte((byte)0);// null destination
            } else if (destination is Topic)  {
                WriteByte(2); // topic
                WriteRvSubject(destination.Address);
            } else if (destination is Queue) {
                WriteByte(1); // queue
                WriteRvSubject(destination.Address);
            } else {
                throw new EMSException("Can not serialize: invalid destination object");
            }
        }

        public Destination ReadDestination() {
            switch(ReadUnsignedByte()) {
            case 0: // null destination
                return (Destination)null;
            case 2: // topic
                return new Topic(ReadRvSubject());
            case 1: // queue
                return new Queue(ReadRvSubject());
            default: 
                throw new EMSException("Corrupted message buffer",
        "Unrecognized destination type in the message body");
            }
        }

        /// <summary>
        /// Layout: a 2-byte total length that counts itself, then a token count byte, then each
        /// dot-separated token as a subject string. For example, "a.b" becomes 00 09 02 03 61 00 03
        /// 62 00. A null subject is the two bytes 00 00.
        /// </summary>
        public void WriteRvSubject(String subject) {
            if(!(curpos+6<buflen)) {
                Ensure(6); // minimum required bytes to write into the buffer, not exacly 6 but enough for the rest of the code
            }
            if(null == subject) {
                WriteShort(0);
            } else {

                uint len;
                int dotindex;

                int StartPos=0;
                int tokenCount=0;
                int strlen = subject.Length;
                int lengthPos = curpos;
                int countPos = curpos+2;

                // Three bytes are reserved for the total length and token count, which are known
                // only after the tokens are written. Ensure above has already made sure those 3
                // bytes exist.
                curpos+=3;
                while(StartPos>=0 && StartPos < strlen) {
                    tokenCount++;
                    dotindex=subject.IndexOf('.',StartPos);
                    if(dotindex>=0) {
                        // Consecutive dots give an empty token, written as 02 00, which reads back
                        // as "". A trailing dot stops the loop, so no empty last token is written.
                        WriteString(subject,StartPos, dotindex-StartPos, true);
                        StartPos = dotindex+1;
                    } else {
                        WriteString(subject, StartPos,strlen-StartPos,true);
                        break;
                    }
                }
                // The count is stored in one byte, so more than 255 tokens would wrap.
                buffer[countPos]=(byte) tokenCount;
                len = (uint) (curpos-lengthPos);
                // The whole encoded subject, prefix included, must fit in 255 bytes even though
                // the length field has two bytes. The check comes after the tokens are written, so
                // curpos is already past them when it throws.
                if(len > 255) throw new InvalidDestinationException("destination name too long");
                buffer[lengthPos]   = (byte) ((len >> 8));
                buffer[lengthPos+1]  = (byte) len;



            }
        }

        /// <summary>
        /// A total length of 0 means a null subject. Otherwise the total length is used only to
        /// size the builder. The tokens are read by count and joined with dots.
        /// </summary>
        public String ReadRvSubject() {
            int len = ReadUnsignedShort();
            if(len==0) {
                return null;
            }
            int tokenCount = (int) ReadUnsignedByte();
            String token;
            StringBuilder subject = new StringBuilder(len);
            
            for(int i=0;i<tokenCount; i++) {
                token = ReadString(true);
                if(subject.Length > 0) {
                    subject.Append(".");
                }
                subject.Append(token);
            }
            return subject.ToString();
        }


        // -----------------------------------------------------
        public bool WriteCompressed(byte[] bytes) {
            if(bytes == null) {
                return WriteCompressed(null, 0, 0);
            } else {
                return WriteCompressed(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// The data is compressed only when that saves space. The result is written as a varlong of
        /// the original length, followed by WriteBytes of a zlib stream: a 2-byte header, the
        /// deflate data, and a 4-byte big-endian Adler-32. The method returns false and writes
        /// nothing when the input is empty or compression saves less than 2 bytes.
        /// </summary>
        public bool WriteCompressed(byte[] bytes, int offset, int length) {
            if(0 > offset || length < 0) throw new System.ArgumentException();

            int compressedLength=0;
            byte [] compressedBytes = null;
            int origLength=length;
            int startIndex = curpos;
            if(length > 0) {
                MemoryStream memoryStream = new MemoryStream();
                // need to add ZLIB headers for zlib compatibility
                Utilities.writeZLIBHeaders(memoryStream);
                // The DeflateStream is left open, so memoryStream stays usable for the checksum
                // after the deflate data.
                DeflateStream zipStream = new DeflateStream(memoryStream, CompressionMode.Compress, true);

                // now write the compressed data
                zipStream.Write(bytes, offset, length);
                // The deflate data is complete only once the DeflateStream is closed, so the
                // checksum must be appended after this.
                zipStream.Close();
                // since adler data needs to be svaed after zip stream is close
                long adler = 0;
                // The first call sets the Adler-32 starting value, and the second folds in the
                // input bytes.
                adler = Utilities.computeAdler32CheckSum(adler, null,0,0);
                adler = Utilities.computeAdler32CheckSum(adler,bytes,offset, length);
                byte[] adlerBytes = null;
                adlerBytes = Utilities.HostToNet(BitConverter.GetBytes((int)adler), false);
                // write adler data
                memoryStream.Write(adlerBytes, 0, adlerBytes.Length);
                length = origLength;
                compressedBytes = memoryStream.ToArray();
                compressedLength = compressedBytes.Length;
            }
            // For example, 100 input bytes that compress to 99 or more are left uncompressed.
            if(length == 0 || compressedLength <= 0 || compressedLength >= (length - 1)) {
                curpos = startIndex;
                return false;
            } else{
                WriteVarLong(length);
                WriteBytes(compressedBytes,0, compressedLength); // sets curpos
                return true;
            }
        }

        /// <summary>
        /// Deflate reads may return fewer bytes than asked for. This loops until length bytes
        /// arrive or the stream ends, and returns how many were read.
        /// </summary>
        private static int ReadBytesFromDeflateStream(System.IO.Stream stream, byte[] buffer, long length) {
            int readLength = 0;
            int currentReadLength = 0;
            long orgLength = length;
            while (true) {
                int val = stream.Read(buffer, readLength, (int)length);
                if (val == 0) {
                    break;
                } else {
                    readLength+=val;
                    currentReadLength += val;

                    if (currentReadLength == orgLength) {
                        break;
                    } else {
                        length -= val;
                    }
                }
            }
            return currentReadLength;
        }

        /// <summary>
        /// This reads the WriteCompressed layout. A first varlong of -1 means null. A first varlong
        /// of 0 means a plain ReadBytes array follows. Any other value is the original size,
        /// followed by a length-prefixed zlib block.
        /// </summary>
        public byte [] ReadCompressed() {
            // read length first
            long len = 0;
            len = ReadVarLong();
            if(len == -1) {
                return null;
            } else if (len == 0) {
                return ReadBytes();
            }

            byte [] originalBytes=null;
            try 
            {
                long lenLong = ReadVarLong();
                if (lenLong == -1) return null; // null string
                if(lenLong == 0) return new byte[0]; // empty string
                if (lenLong > Int32.MaxValue || lenLong < Int32.MinValue) throw new System.IO.EndOfStreamException("length too long in Stream.ReadCompressed()");

                int length = (int)lenLong;
                if (curpos + length > buflen) throw new System.IO.EndOfStreamException();

                if (len < 0 || len > Int32.MaxValue) throw new System.IO.EndOfStreamException("Corrupt message");
                // The 2-byte zlib header is stepped over, because DeflateStream accepts only raw
                // deflate data.
                int curposBeg= curpos + 2; // account for the two first bytes in ZLIB
                // The 4-byte Adler-32 trailer is excluded from the deflate input and is not
                // checked here.
                int curposEnd=curpos+(int)lenLong-4; // account for the checksum (4 bytes) on the end
                
                
                // create memory stream from the passed buffer
                MemoryStream memoryStream = new MemoryStream(buffer, curposBeg, curposEnd-curposBeg);
                memoryStream.Position = 0;
                
                DeflateStream zipStream = null;
                // attach decompression library
                zipStream = new DeflateStream(memoryStream, CompressionMode.Decompress);

                // decompress in chunks so that the output grows with the data actually present
                MemoryStream outputStream = new MemoryStream();
                // The output grows in chunks of at most 8192 bytes instead of being allocated up
                // front from the declared size.
                byte[] chunk = new byte[(int)Math.Min(len, 8192L)];
                long remaining = len;
                while (remaining > 0) {
                    int val = zipStream.Read(chunk, 0, (int)Math.Min((long)chunk.Length, remaining));
                    if (val == 0) break;
                    outputStream.Write(chunk, 0, val);
                    remaining -= val;
                }
                zipStream.Close();
                originalBytes = outputStream.ToArray();
                // curpos moves past the whole compressed block, header and trailer included.
                curpos+=length;

                // The decompressed size must equal the declared original size. Short or excess
                // output is reported as corrupt.
                if(originalBytes.Length != len) {
                    throw new System.IO.EndOfStreamException("Corrupt message");
                }
            }
            catch(MessageFormatException e) {
                throw new System.IO.EndOfStreamException("Corrupt message: " + e.Message);
            }

            return originalBytes;
        }

        // -----------------------------------------------------



    }
}
