/*
 * Checks the EMS message encoding by sending each message kind through the wire form and reading
 * the decoded copy. Besides values, the tests pin down message state. A decoded message is
 * read-only and a new BytesMessage is write-only. Readers keep a position that ClearBody, Reset
 * and Clone interact with. The tests also cover typed conversions for properties and map fields,
 * nested maps, compression and rejection of damaged frames.
 */
using System;
using System.Collections.Generic;
using TIBCO.EMS;
using Xunit;

namespace ActiveTraderPro.Tests.Ems
{
    // Messages are encoded to the wire form and decoded again the way the client sends and
    // receives them (Tibems.GetAsBytes / Tibems.CreateFromBytes wrap Message.Write and
    // Message._CreateFromBytes).
    public class MessageWireTests
    {
        /// <summary>
        /// Encodes, decodes and asserts the decoded message has exactly type T, so a body type lost
        /// on the wire fails here.
        /// </summary>
        private static T RoundTrip<T>(Message message) where T : Message
        {
            return Assert.IsType<T>(Tibems.CreateFromBytes(Tibems.GetAsBytes(message)));
        }

        [Fact]
        public void TextMessageKeepsHeadersPropertiesAndTextAndArrivesReadOnly()
        {
            // The umlaut and euro sign check that text outside ASCII survives the encoding.
            var sent = new TextMessage(null, "Kurs über 100 €");
            sent.MessageID = "ID:test:1";
            sent.Timestamp = 1368523815123L;
            sent.Expiration = 1368523999000L;
            sent.Priority = 7;
            sent.MsgDeliveryMode = MessageDeliveryMode.NonPersistent;
            sent.Destination = new Queue("Q.ALERT.TEST");
            sent.ReplyTo = new Topic("reply.topic");
            sent.SetBooleanProperty("flag", true);
            sent.SetByteProperty("b", 200);
            sent.SetShortProperty("s", -3);
            sent.SetIntProperty("JMS_FENS_DIS_FLAG", 1);
            sent.SetLongProperty("l", long.MaxValue);
            sent.SetStringProperty("JMS_FENS_ORIGINAL_TMSP", "2013-05-14-09.30.15.123456");

            var got = RoundTrip<TextMessage>(sent);

            Assert.Equal("Kurs über 100 €", got.Text);
            Assert.Equal("ID:test:1", got.MessageID);
            Assert.Equal(1368523815123L, got.Timestamp);
            Assert.Equal(1368523999000L, got.Expiration);
            Assert.Equal(7, got.Priority);
            Assert.Equal(MessageDeliveryMode.NonPersistent, got.MsgDeliveryMode);
            Assert.Equal(new Queue("Q.ALERT.TEST"), got.Destination);
            Assert.Equal(new Topic("reply.topic"), got.ReplyTo);
            Assert.True(got.GetBooleanProperty("flag"));
            // The byte property set to 200 reads back as the int 200.
            Assert.Equal(200, got.GetIntProperty("b"));
            Assert.Equal(-3, got.GetShortProperty("s"));
            Assert.Equal(1, got.GetIntProperty("JMS_FENS_DIS_FLAG"));
            Assert.Equal(long.MaxValue, got.GetLongProperty("l"));
            Assert.Equal("2013-05-14-09.30.15.123456", got.GetStringProperty("JMS_FENS_ORIGINAL_TMSP"));
            // Asking about an absent property returns false rather than throwing.
            Assert.False(got.PropertyExists("missing"));
            Assert.Contains("Kurs über 100 €", got.ToString());

            // Decoded messages arrive read-only: both properties and body refuse writes.
            Assert.Throws<MessageNotWriteableException>(() => got.SetIntProperty("x", 1));
            Assert.Throws<MessageNotWriteableException>(() => got.Text = "changed");
            // ClearBody makes the body writable again, so Text can be set after it.
            got.ClearBody();
            got.Text = "changed";
            Assert.Equal("changed", got.Text);
        }

        [Fact]
        public void PropertyConversionsFollowTheTypeRules()
        {
            // A plain Message with no body tests property conversion on its own.
            var msg = new Message((Session)null);
            msg.SetStringProperty("num", "42");
            msg.SetShortProperty("short", 12);
            msg.SetStringProperty("word", "abc");
            msg.SetIntProperty("int", 70000);

            // The string "42" parses to an int, and a short widens to long and formats as "12".
            Assert.Equal(42, msg.GetIntProperty("num"));
            Assert.Equal(12L, msg.GetLongProperty("short"));
            Assert.Equal("12", msg.GetStringProperty("short"));
            // A missing property reads as false or null for boolean and string, but reading it as
            // an int throws.
            Assert.False(msg.GetBooleanProperty("missing"));
            Assert.Null(msg.GetStringProperty("missing"));
            Assert.Throws<MessageFormatException>(() => msg.GetIntProperty("word"));
            Assert.Throws<MessageFormatException>(() => msg.GetIntProperty("missing"));
            // Reading an int property as a short is refused with MessageFormatException.
            Assert.Throws<MessageFormatException>(() => msg.GetShortProperty("int"));
            // Property names must not be empty.
            Assert.Throws<ArgumentException>(() => msg.SetIntProperty("", 1));
        }

        [Fact]
        public void BytesMessageReadsBackWhatWasWrittenAndEnforcesItsModes()
        {
            var sent = new BytesMessage(null);
            // A new BytesMessage is write-only, so reading throws MessageNotReadableException.
            Assert.Throws<MessageNotReadableException>(() => sent.ReadInt());
            sent.WriteBoolean(true);
            sent.WriteByte(0xFF);
            sent.WriteShort(-2);
            sent.WriteChar('Z');
            sent.WriteInt(int.MinValue);
            sent.WriteLong(0x0102030405060708L);
            sent.WriteFloat(1.5f);
            sent.WriteDouble(-2.25);
            sent.WriteUTF("größe");
            // Writes three bytes starting at index 1, that is 2, 3 and 4.
            sent.WriteBytes(new byte[] { 1, 2, 3, 4, 5 }, 1, 3);

            var got = RoundTrip<BytesMessage>(sent);

            Assert.True(got.ReadBoolean());
            // ReadByte returns a signed byte, so the 0xFF written comes back as -1.
            Assert.Equal((sbyte)-1, got.ReadByte());
            Assert.Equal((short)-2, got.ReadShort());
            Assert.Equal('Z', got.ReadChar());
            Assert.Equal(int.MinValue, got.ReadInt());
            Assert.Equal(0x0102030405060708L, got.ReadLong());
            Assert.Equal(1.5f, got.ReadFloat());
            Assert.Equal(-2.25, got.ReadDouble());
            Assert.Equal("größe", got.ReadUTF());
            var rest = new byte[10];
            // ReadBytes returns how many bytes it copied, here the 3 that remain, even into a
            // larger buffer.
            Assert.Equal(3, got.ReadBytes(rest));
            Assert.Equal(new byte[] { 2, 3, 4 }, new[] { rest[0], rest[1], rest[2] });
            // At the end of the body, ReadBytes returns -1 while ReadByte throws
            // MessageEOFException.
            Assert.Equal(-1, got.ReadBytes(rest));
            Assert.Throws<MessageEOFException>(() => got.ReadByte());
            Assert.Throws<MessageNotWriteableException>(() => got.WriteInt(1));

            // Reset moves the read position back to the start of the body.
            got.Reset();
            Assert.True(got.ReadBoolean());
        }

        [Fact]
        public void MapMessageFieldsSurviveTheWireAndConvert()
        {
            var sent = new MapMessage(null);
            sent.SetInt("count", 5);
            sent.SetString("seven", "7");
            sent.SetDouble("price", 101.25);
            sent.SetBytes("raw", new byte[] { 9, 8, 7 });
            sent.SetObject("none", null);

            var got = RoundTrip<MapMessage>(sent);

            // FieldCount includes the field set to null.
            Assert.Equal(5, got.FieldCount);
            Assert.Equal(5, got.GetInt("count"));
            // Map fields convert like properties: the int 5 reads as "5", and the string "7" reads
            // as the long 7.
            Assert.Equal("5", got.GetString("count"));
            Assert.Equal(7L, got.GetLong("seven"));
            Assert.Equal(101.25, got.GetDouble("price"));
            Assert.Equal(new byte[] { 9, 8, 7 }, got.GetBytes("raw"));
            Assert.True(got.ItemExists("none"));
            Assert.Null(got.GetObject("none"));
            // A double cannot be read as a boolean.
            Assert.Throws<MessageFormatException>(() => got.GetBoolean("price"));
            Assert.Throws<MessageNotWriteableException>(() => got.SetInt("count", 6));
            // SetObject refuses types the map cannot carry; this is checked on the writable
            // original, not the decoded copy.
            Assert.Throws<MessageFormatException>(() => sent.SetObject("bad", new object()));
        }

        [Fact]
        public void NestedMapMessageFieldIsReadBackWithTheFieldsAfterIt()
        {
            // a naming lookup reply carries the looked-up object as a nested map message
            var inner = new MapMessage(null);
            inner.SetString("url", "tcp://host:7222");
            inner.SetInt("port", 7222);
            var sent = new MapMessage(null);
            sent.SetBooleanProperty("JMS_TIBCO_MSG_EXT", true);
            sent.SetObject("obj", inner);
            sent.SetInt("at", 2);

            var got = RoundTrip<MapMessage>(sent);

            var nested = Assert.IsType<MapMessage>(got.GetObject("obj"));
            Assert.Equal("tcp://host:7222", nested.GetString("url"));
            Assert.Equal(7222, nested.GetInt("port"));
            // The field after the nested map must still decode, which needs the nested map's
            // extent to be read exactly.
            Assert.Equal(2, got.GetInt("at"));
        }

        [Fact]
        public void StreamMessageElementsComeBackInOrderAndClonesAreComplete()
        {
            var sent = new StreamMessage(null);
            sent.WriteString("first");
            sent.WriteInt(2);
            sent.WriteBytes(new byte[] { 1, 2, 3, 4, 5, 6, 7 });
            sent.WriteBoolean(false);

            var got = RoundTrip<StreamMessage>(sent);
            // The clone is taken before anything is read from got.
            var copy = (StreamMessage)got.Clone();

            Assert.Equal("first", got.ReadString());
            // The int 2 widens to long when read.
            Assert.Equal(2L, got.ReadLong());
            var chunk = new byte[4];
            // The 4-byte buffer takes the first four of the seven bytes and leaves the field half
            // read.
            Assert.Equal(4, got.ReadBytes(chunk));
            // While a bytes field is partly read, reading another type throws
            // MessageFormatException instead of skipping ahead.
            Assert.Throws<MessageFormatException>(() => got.ReadBoolean());
            // The next ReadBytes returns the remaining 3 bytes, after which the boolean can be
            // read.
            Assert.Equal(3, got.ReadBytes(chunk));
            Assert.False(got.ReadBoolean());
            // Past the last of the four elements, ReadObject throws MessageEOFException.
            Assert.Throws<MessageEOFException>(() => got.ReadObject());

            // The clone holds all four elements and its own read position: it starts at "first"
            // even though got has been read to the end.
            Assert.Equal(4, copy.FieldCount);
            Assert.Equal("first", copy.ReadString());

            // the connection hands clones to all but the last receiving consumer
            var empty = (BytesMessage)RoundTrip<BytesMessage>(new BytesMessage(null)).Clone();
            // A clone of an empty decoded BytesMessage is readable, has length 0 and throws
            // MessageEOFException on the first read.
            Assert.Equal(0, empty.BodyLength);
            Assert.Throws<MessageEOFException>(() => empty.ReadByte());
        }

        [Fact]
        public void ObjectMessageCarriesASerializedObject()
        {
            // The body is a List<string>, which the message carries in serialized form.
            var sent = new ObjectMessage(null, new List<string> { "a", "b" });

            var got = RoundTrip<ObjectMessage>(sent);

            // Decoding yields a new list with the same items, so the comparison is by content.
            Assert.Equal(new List<string> { "a", "b" }, (List<string>)got.TheObject);
            // On a decoded message TheObject is read-only, like every other body.
            Assert.Throws<MessageNotWriteableException>(() => got.TheObject = "x");
        }

        [Fact]
        public void CompressedBodyIsSmallerOnTheWireAndDecodesTheSame()
        {
            // 5000 repeated characters plus "end" compress well, so the packed frame must be under
            // a tenth of the size of the plain one.
            string text = new string('x', 5000) + "end";
            var plain = new TextMessage(null, text);
            var packed = new TextMessage(null, text);
            // Only the JMS_TIBCO_COMPRESS property differs between the two messages.
            packed.SetBooleanProperty(Tibems.JMS_TIBCO_COMPRESS, true);

            byte[] plainBytes = Tibems.GetAsBytes(plain);
            byte[] packedBytes = Tibems.GetAsBytes(packed);

            Assert.True(packedBytes.Length < plainBytes.Length / 10);
            Assert.Equal(text, ((TextMessage)Tibems.CreateFromBytes(packedBytes)).Text);
        }

        [Fact]
        public void CorruptWireFormIsRejected()
        {
            byte[] bytes = Tibems.GetAsBytes(new TextMessage(null, "hello"));

            byte[] badMagic = (byte[])bytes.Clone();
            // Flipping every bit of the byte at offset 5 damages the header, and the decoder must
            // reject it with EMSException.
            badMagic[5] ^= 0xFF;
            Assert.Throws<EMSException>(() => Tibems.CreateFromBytes(badMagic));

            // Cutting the last 3 bytes leaves a frame shorter than its content needs, which also
            // raises EMSException.
            byte[] truncated = new byte[bytes.Length - 3];
            Array.Copy(bytes, truncated, truncated.Length);
            Assert.Throws<EMSException>(() => Tibems.CreateFromBytes(truncated));
        }
    }
}
