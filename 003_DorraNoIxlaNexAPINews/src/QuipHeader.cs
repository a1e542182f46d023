/*
 * Builds and parses the 25-byte header of the quip protocol. CreateQuipHeaderBuffer writes 21
 * bytes of fields in network byte order, appends the one's-complement sum of those bytes as a
 * checksum, then encrypts bytes 5 to 20 as one AES block under a key derived from the current
 * time. Create reads an incoming 25-byte header, checks its checksum against the first 21 bytes
 * and keeps the flags, command, payload length and channel. The channel travels in the product
 * code field, shifted above a 3-bit product code.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Net;
using System.Globalization;

namespace DorraNo.IxlaNex.API.News
{
    //
   //  Header object for the quip protocol.
   // 
   // 
   internal  sealed class QuipHeader
   {
       // private varaible
       private bool m_MessageBegin;
       /// <summary>
       /// The fields are set once in the constructor, so a parsed header is read-only afterwards.
       /// </summary>
       private bool m_MessageEnd;
       private byte m_Command;
       private uint m_PayloadLength;
       private ushort m_ChannelID;

       #region static cosnt
       
       /// <summary>
       /// Covers the 3 low bits of the product code field that hold ProductCode; CHANNEL_SHIFT
       /// moves the channel above them.
       /// </summary>
       private const ushort PRODUCT_MASK = 0x7;
       private const ushort CHANNEL_SHIFT = 3;
       private const ushort ProductCode = 0x5;
       /// <summary>
       /// A command byte equal to this marks a command error, reported by IsCommandError.
       /// </summary>
       private const byte COMMAND_ERROR = 0xFF;

       // for nic, use this port
       public enum QuipPort : uint
       {
           ADMIN_SERV_UDP_PORT = 6963,
           NEWS_SERV_UDP_PORT = 6973,
       }


       // 
       // Flag for the header
       //
       [Flags]
       private enum HdrFlags : byte
       {
           /// <summary>
           /// Bits of the header flag byte; outgoing headers set STX and ETX, which is 0x18, plus
           /// SPC for special messages, which makes 0x38.
           /// </summary>
           SYNC_FLAG = 0x01,
           ACK_FLAG = 0x02,
           NAK_FLAG = 0x04,
           ETX_FLAG = 0x08,
           STX_FLAG = 0x10,
           SPC_FLAG = 0x20,
       }
       #endregion


       #region properties


       public static int HeaderLength
       { 
           get
           {
               // 4 time + 1 version + 1 flags + 2 account + 4 term id + 2 product code + 1 command
               // + 2 port + 4 payload length is 21 bytes, and the 4-byte checksum brings it to 25.
               return 25;
           }
       }

       public bool IsMessageBegin { get { return m_MessageBegin; } }

       public bool IsMessageEnd { get { return m_MessageEnd; } }

       public bool IsCommandError
       {
           get
           {
               return QuipHeader.COMMAND_ERROR == Command;

           }
       }

       private  byte Command
       {
           get{ return m_Command;}
       }

       public uint PayloadLength { get { return m_PayloadLength; } }

       public ushort ChannelID
       {
           get
           {
               return m_ChannelID;
           }
       }

       #endregion
 
       #region private constructor
       /// <summary>
       /// Reads the fields straight from rawHeader without decrypting them; length is not used here
       /// because Create has already checked it.
       /// </summary>
       private QuipHeader(byte[] rawHeader, int length)
       {

           // get the check sum from the end of header
           uint checkSumvalue = BitConverter.ToUInt32(rawHeader, 21);
           // The stored checksum sits at offset 21 in network order, and BitConverter reads host
           // order, so it is swapped before the comparison.
           checkSumvalue = (uint)IPAddress.NetworkToHostOrder((int)checkSumvalue);

           // validate checksum value
           uint checkSum = CheckSum(rawHeader, 21);
           // The sum is recomputed over bytes 0 to 20, and any mismatch throws before a single
           // field is read.
           if (checkSum != checkSumvalue)
           {
               throw new Exception("QUIP header checksum don't match.");
           }

           //
           // store raw data into memory stream for reading
           //
           MemoryStream stream = new MemoryStream(rawHeader, 0, QuipHeader.HeaderLength, false);

           //
           // wrap a binary reader into the memory stream
           //
           BinaryReader binReader = new BinaryReader(stream);

           //
           // read all the field out into memory, convert them if necessary.
           //
           uint seconds = (uint)IPAddress.NetworkToHostOrder((int)binReader.ReadUInt32());
           // Fields are read in the order CreateQuipHeaderBuffer writes them; values this object
           // does not keep are read only to move the reader forward.
           byte protocalVersion = binReader.ReadByte();
           byte headerFlags = binReader.ReadByte();


           // Multi-byte fields arrive big-endian, and NetworkToHostOrder turns them into host
           // values.
           ushort localAccountOff = (ushort)IPAddress.NetworkToHostOrder((short)binReader.ReadUInt16());

           uint AccountNum = (uint)IPAddress.NetworkToHostOrder((int)binReader.ReadUInt32());


           ushort productCode = (ushort)IPAddress.NetworkToHostOrder((short)binReader.ReadUInt16());

           byte command = binReader.ReadByte();

           ushort port = (ushort)IPAddress.NetworkToHostOrder((short)binReader.ReadUInt16());

           uint payloadLength = (uint)IPAddress.NetworkToHostOrder((int)binReader.ReadUInt32());

           // These last four bytes are the checksum already verified above.
           uint rsvs = (uint)IPAddress.NetworkToHostOrder((int)binReader.ReadUInt32());


           //
           // populate all bit flag out
           //
           m_MessageBegin = ((headerFlags & (byte)HdrFlags.STX_FLAG) == (byte)HdrFlags.STX_FLAG) ? true : false;
           // Each flag is true when its bit is set; a flag byte of 0x18 makes both IsMessageBegin
           // and IsMessageEnd true.
           m_MessageEnd = ((headerFlags & (byte)HdrFlags.ETX_FLAG) == (byte)HdrFlags.ETX_FLAG) ? true : false;
           m_Command = command;

           // Next the product code is shifted right by CHANNEL_SHIFT, dropping the low bits that
           // hold ProductCode; a field of 0x15 gives channel 2.
           m_PayloadLength = payloadLength;

           //
           // parse the channel number
           //
           m_ChannelID = (ushort)(productCode >> CHANNEL_SHIFT);

                      
       }

       #endregion private constructor


       #region public functions
       /// <summary>
       /// Requires a buffer of at least 25 bytes and a stated length of exactly 25: a 30-byte
       /// buffer with length 25 is accepted, while a length of 24 or 26 throws.
       /// </summary>
       public static QuipHeader Create(byte[] rawdata, int length)
       {
           // validate the length

           if ( rawdata.Length < HeaderLength || length != HeaderLength)
           {
               throw new Exception("Data packet incorrect size.");
           }


           return new QuipHeader(rawdata, length);
       }

       /// <summary>
       /// Create the quip protocol header
       /// </summary>
       public static byte[] CreateQuipHeaderBuffer(ushort channelID,
                                                   bool specialFlag,
                                                   uint payloadLength,
                                                   byte command,
                                                   ushort acctNum)
       {
           // Addresses the news port when no port is given.
           return CreateQuipHeaderBuffer(channelID, specialFlag, payloadLength, command, acctNum, QuipHeader.QuipPort.NEWS_SERV_UDP_PORT);
       }

       /// <summary>
       /// Create the quip protocol header
       /// </summary>
       public static byte[] CreateQuipHeaderBuffer(ushort channelID,
                                                   bool specialFlag,
                                                   uint payloadLength,
                                                   byte command,
                                                   ushort acctNumb, QuipPort port)
       {
           // get the current time now
           DateTime now = DateTime.Now;

           // populate the data field
           MemoryStream stream = new MemoryStream(HeaderLength);
           // BinaryWriter writes little-endian, so every multi-byte field is passed through
           // HostToNetworkOrder first. One DateTime drives both the time field and the cipher key,
           // so both describe the same moment.
           BinaryWriter binWriter = new BinaryWriter(stream);

           //
           // convert the time into second since 1970
           //
           binWriter.Write((uint)IPAddress.HostToNetworkOrder((int)GetSecondSince1970(now)));



           //
           // write the protocal version
           //
           binWriter.Write((byte)0x4);



           //
           // write the protocol flag
           //
           if (specialFlag)
           {
               // 0x38 sets SPC, STX and ETX; the 0x18 below sets only STX and ETX.
               binWriter.Write((byte)0x38);
           }
           else
           {
               binWriter.Write((byte)0x18);
           }



           //
           // write the account offset
           //
           binWriter.Write((ushort)IPAddress.HostToNetworkOrder((short)acctNumb));


           //
           // write the term id ( always 0 )
           //
           binWriter.Write((uint)IPAddress.HostToNetworkOrder(0));


           //
           // create the product code field and write it to the buffer
           //
           ushort productCode = (ushort)((channelID << CHANNEL_SHIFT) | ProductCode);
           // The channel sits above the 3-bit product code: channel 2 gives (2 << 3) | 5 = 0x15.
           // The shifted value is cast to ushort, so channel IDs above 8191 lose their high bits.
           binWriter.Write((ushort)IPAddress.HostToNetworkOrder((short)productCode));


           //
           // write the command
           //
           binWriter.Write(command);


           //
           // write the port number
           //
           binWriter.Write((ushort)IPAddress.HostToNetworkOrder((short)((uint)port)));


           //
           // write the payload length
           //
           binWriter.Write((uint)IPAddress.HostToNetworkOrder((int)payloadLength));

           
           //
           // Flush all the write to the memory stream
           //
           binWriter.Flush();


           //
           // caculate the check sum from the first 21 bytes, 4 for time, 1 for protocal version, 1 for flag, 2 for account offset, 4 for term id, 2 for channel, 1 for command, 2 for port, 4 for payload length
           // 
           // write the checksum back to the buffer
           //
           uint checkSum = CheckSum(stream.GetBuffer(), 21);
           // The checksum covers the 21 plaintext field bytes and is written right after them,
           // before any encryption.
           binWriter.Write((uint)IPAddress.HostToNetworkOrder((int)checkSum));

           //
           // flush the io for checksum
           //
           binWriter.Flush();



           //
           // create the cipher key  from the time now
           //
           byte[] key = GenerateCipherKey(now);

           //
           // using AES Rijndael cipher algorithm
           //
           Rijndael alg = Rijndael.Create();
           // GenerateCipherKey returns 16 bytes, so this is AES with a 128-bit key; in ECB mode
           // each 16-byte block is encrypted on its own.
           alg.Key = key;
           alg.Mode = CipherMode.ECB;


           //
           // Retrieve a cryptor to use.  
           //
           ICryptoTransform porter = alg.CreateEncryptor();

           //
           // create the memory stream for the crypto stream
           //
           MemoryStream cryptOut = new MemoryStream(HeaderLength);

           //
           // write the first five bytes to the stream directly
           //
           cryptOut.Write(stream.GetBuffer(), 0, 5);


           //
           // this memory is for secret only, QUIP header encrypte first 16byte out of the original 21 byte header
           //
           CryptoStream cs = new CryptoStream(cryptOut, porter, CryptoStreamMode.Write);
           // Bytes 0 to 4, the time and the version, were copied in the clear. Only bytes 5 to 20,
           // flags through payload length, go through the encryptor as exactly one AES block, and
           // the 4 checksum bytes are then appended unencrypted.
           BinaryWriter sw = new BinaryWriter(cs);

           //
           // copy the bytes to crypt, we only crypt 16 bytes
           //
           sw.Write(stream.GetBuffer(), 5, 16);


           //
           // flush the buffer
           //
           sw.Flush();



           //
           // write the rest of the four byte checksum before the encryption
           //

           cryptOut.Write(stream.GetBuffer(), 21, 4);


           //
           // the header is encrypted
           //
           return cryptOut.GetBuffer();


       }

       #endregion public functions



      /// <summary>
      /// Simple addition of all raw data. 1's (i.e., Invert all bits) compliment of the
       /// sum.
       /// </summary>
       /// <param name="data">The data.</param>
       /// <param name="length">The number of bytes to add.</param>
       /// <returns>The inverted sum.</returns>
       private static uint CheckSum(byte[] data, int length)
       {
           // Sums as uint and then inverts every bit, so bytes summing to 10 give 0xFFFFFFF5; with
           // 21 bytes of at most 255 each, the sum here never exceeds 5355.
           uint sum = 0;
           for (int i = 0; i < length; ++i)
           {
               sum += data[i];
           }
           return ~sum;
       }

       /// <summary>
       /// Read the data from the position and convert it to secodn from 1970
       ///  QUIP, the segments() component is the number of seconds since 1970,
       ///    as expressed in network byte order
       /// </summary>
       /// <param name="now">the current system date</param>
       /// <returns>The number of seconds since 1970.</returns>
       private static uint GetSecondSince1970(DateTime now)
       {
            // Subtracts the start of 1970 from the given local time; the cast to uint drops the
            // fractional seconds.
            double totalSec = ( now - new DateTime(1970, 1, 1) ).TotalSeconds;
           return ((uint)totalSec);
       } // GetSecondSince1970  

       /// <summary>
       /// The Key for the Rinjader is "DDYYYYMMDDYY" , the 6 digits year are only used to calculate the correct key
       /// </summary>
       /// <param name="now">The time the key is built from.</param>
       /// <returns>The key bytes.</returns>
       private static byte[] GenerateCipherKey(DateTime now)
       {
           // The format yields 12 digits (day, four-digit year, month, day, two-digit year) with
           // two asterisks on each side, 16 characters in all; the invariant culture keeps the
           // digits the same on every machine.
           var  encryptionKey = string.Format("**{0}**", now.ToString("ddyyyyMMddyy", CultureInfo.InvariantCulture));

           // Every character is ASCII, so UTF-8 yields exactly 16 bytes, the AES-128 key length.
           byte[] encodedKey = Encoding.UTF8.GetBytes(encryptionKey);

           return encodedKey;
       } // GenerateCipherKey


   }
}
