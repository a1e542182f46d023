using System;
using System.Text;

namespace TIBCO.EMS
{
    //
    // Internal class to manage encodings for use by .NET non-UTF8 client connections.
    //
    internal class EMSEncoding
    {
        /// <summary>
        /// Encoding codes are plain ints; CharToByte and ByteToChar handle only ASCII, Latin-1,
        /// CP1252 and Latin-9, so UTF-8 and UNKNOWN make them throw.
        /// </summary>
        internal const int TIBEMS_ENCODING_UTF_8 = 8;
        internal const int TIBEMS_ENCODING_ASCII = 0;

        internal const int TIBEMS_ENCODING_LATIN_1 = 1;
        internal const int TIBEMS_ENCODING_CP1252 = 2;
        internal const int TIBEMS_ENCODING_LATIN_9 = 9;

        internal const int TIBEMS_ENCODING_UNKNOWN = -1;

        private EMSEncoding()
        {
        }

        /// <summary>
        /// Substitute byte written for any char the target encoding cannot represent; it is one
        /// byte, so output length always equals input length.
        /// </summary>
        const byte _QUEST = (byte)'?';

        /*
         * Convert char to byte for US-ASCII
         */
        private static byte chartobyte_ASCII(char c)
        {
            // Anything above 127 becomes '?' rather than being truncated, e.g. 'é' (0xE9) encodes
            // as 0x3F, never as a Latin-1 byte.
            if(c>127) return _QUEST;
            // ASCII is a subset of ISO-8859-1
            return (byte)c;
        }

        /*
         * Convert byte to char for US-ASCII
         */
        private static char bytetochar_ASCII(byte b)
        {
            if((b & 0x80)!=0) return FFFD;
            return (char)b;
        }

        /*
         * Convert char to byte for ISO-8859-1 (Latin-1)
         */
        private static byte chartobyte_8859_1(char c)
        {
            // Chars above 0xFF have no Latin-1 byte; without this check the cast would keep only
            // the low byte, so U+0152 would become 0x52 ('R').
            if(c>0xFF) return _QUEST;
            return (byte)c;
        }

        /*
         * Convert byte to char for ISO-8859-1
         */
        private static char bytetochar_8859_1(byte b)
        {
            // Every byte value maps straight to the char of the same code, so Latin-1 decoding
            // never fails.
            return (char)(b & 0xFF);
        }

        /*
         * CP1252 = superset of ISO-8859-1 with printable characters in 0x80-0x9F
         */
        private static byte chartobyte_cp1252(char c)
        {
            // ASCII and the 0xA0-0xFF range are shared with Latin-1 and pass through unchanged.
            if (c <= 0x7f)
                return (byte)c;
            if (c >= 0xa0 && c <= 0xff)
                return (byte)c;
            // Chars U+0080-U+009F have no CP1252 byte, because those byte values carry the
            // printable characters in the switch below.
            if (c >= 0x80 && c <= 0x9f)
                return _QUEST;

            // The byte values 0x81, 0x8D, 0x8F, 0x90 and 0x9D never appear in this table, so
            // nothing encodes to them; this table must stay the exact inverse of the one in
            // bytetochar_cp1252.
            switch (c)
            {
                case '\u20ac': return (byte)0x80;
                case '\u201a': return (byte)0x82;
                case '\u0192': return (byte)0x83;
                case '\u201e': return (byte)0x84;
                case '\u2026': return (byte)0x85;
                case '\u2020': return (byte)0x86;
                case '\u2021': return (byte)0x87;
                case '\u02c6': return (byte)0x88;
                case '\u2030': return (byte)0x89;
                case '\u0160': return (byte)0x8A;
                case '\u2039': return (byte)0x8B;
                case '\u0152': return (byte)0x8C;
                case '\u017d': return (byte)0x8E;
                case '\u2018': return (byte)0x91;
                case '\u2019': return (byte)0x92;
                case '\u201c': return (byte)0x93;
                case '\u201d': return (byte)0x94;
                case '\u2022': return (byte)0x95;
                case '\u2013': return (byte)0x96;
                case '\u2014': return (byte)0x97;
                case '\u02dc': return (byte)0x98;
                case '\u2122': return (byte)0x99;
                case '\u0161': return (byte)0x9A;
                case '\u203a': return (byte)0x9B;
                case '\u0153': return (byte)0x9C;
                case '\u017e': return (byte)0x9E;
                case '\u0178': return (byte)0x9F;
            }
            // Any other char above 0xFF is unmappable.
            return _QUEST;
        }

        // Unicode replacement character
        const char FFFD = '\uFFFD';

        private static char bytetochar_cp1252(byte b)
        {
            // Widened to int so ranges and switch cases compare on 0-255.
            int dec = (int)(b & 0xFF);
            // Only 0x80-0x9F differ from Latin-1 and need the table lookup.
            if (dec <= 0x7F || dec >= 0xA0)
                return (char)dec;
            switch (dec)
            {
                case 0x80: return '\u20ac';
                case 0x82: return '\u201a';
                case 0x83: return '\u0192';
                case 0x84: return '\u201e';
                case 0x85: return '\u2026';
                case 0x86: return '\u2020';
                case 0x87: return '\u2021';
                case 0x88: return '\u02c6';
                case 0x89: return '\u2030';
                case 0x8A: return '\u0160';
                case 0x8B: return '\u2039';
                case 0x8C: return '\u0152';
                case 0x8E: return '\u017d';
                case 0x91: return '\u2018';
                case 0x92: return '\u2019';
                case 0x93: return '\u201c';
                case 0x94: return '\u201d';
                case 0x95: return '\u2022';
                case 0x96: return '\u2013';
                case 0x97: return '\u2014';
                case 0x98: return '\u02dc';
                case 0x99: return '\u2122';
                case 0x9A: return '\u0161';
                case 0x9B: return '\u203a';
                case 0x9C: return '\u0153';
                case 0x9E: return '\u017e';
                case 0x9F: return '\u0178';
            }
            // Reached for 0x81, 0x8D, 0x8F, 0x90 and 0x9D, which have no character assigned here.
            return FFFD;
        }

        /*
         * Convert char to byte for latin9 (ISO-8859-15)
         */
        private static byte chartobyte_8859_15(char c)
        {
            // Below 0xA4 Latin-9 and Latin-1 agree, so the char code is the byte.
            if (c < 0xA4)
                return (byte)c;

            // Latin-9 replaces eight Latin-1 positions; the old characters lose their bytes and
            // the new ones take them over, e.g. U+20AC encodes to 0xA4.
            switch(c)
            {
            // Latin-1 characters replaced in latin9
            case '\u00A4':
            case '\u00A6':
            case '\u00A8':
            case '\u00B4':
            case '\u00B8':
            case '\u00BC':
            case '\u00BD':
            case '\u00BE':
                return _QUEST;
            case '\u0152': // OE   Latin Capital Ligature
                return 0xbc;
            case '\u0153': // oe   Latin Ligature OE
                return 0xbd;
            // iso
            case '\u0160': // 166  Latin Capital Letter S (U+0160) with caron
                return 0xa6;      
            case '\u017D': // 180  Latin Capital Letter Z (U+017D) with caron
                return 0xb4;      
            case '\u0161': // 168  Latin Small Letter S (U+0161) with caron
                return 0xa8;  
            case '\u017E': // 184  Latin Small Letter Z (U+017E) with caron
                return 0xb8;      
            case '\u0178': // 190  Latin Capital Letter Y (U+0178) with diaeresis
                return 0xbe;      
            // Euro
            case '\u20AC': // 164 EURO sign (U+20AC)
                return 0xa4;      
            default:
                break;
            }
            // Any remaining char above 0xFF has no Latin-9 byte; the others from 0xA4 to 0xFF keep
            // their Latin-1 value.
            if(c>0xFF) return _QUEST;
            return (byte)c;        
        }

        /*
         * Convert byte to char for latin9 (ISO-8859-15)
         */
        private static char bytetochar_8859_15(byte b)
        {
            // Only the eight reassigned positions differ from Latin-1; every other byte decodes to
            // the char of the same code.
            int chr = b & 0xFF;
            switch(chr)
            {
            case 0xa4: // 164 EURO sign
                return '\u20AC';
            case 0xa6: // 166 Latin Capital Letter S (U+0160) with caron
                return '\u0160';
            case 0xa8: // 168 Latin Small Letter S (U+0161) with caron
                return '\u0161';
            case 0xb4: // 180 Latin Capital Letter Z (U+017D) with caron
                return '\u017D';
            case 0xb8: // 184 Latin Small Letter Z (U+017E) with caron
                return '\u017E';
            case 0xbc: // 188 Latin Capital Ligature
                return '\u0152'; // OE          
            case 0xbd: // 189 Latin Ligature OE
                return '\u0153'; // oe       
            case 0xbe: // 190 Latin Capital Letter Y (U+0178) with diaeresis
                return '\u0178';
            default:
                break;
            }
            return (char)chr;
        }

        //
        // Convert encoding names to IANA-preferred encoding names.  If IANA name is not found,
        // we return the name as is.
        //
        internal static string GetIANAName(string encoding)
        {
            // Matching here is case-sensitive and suffix-based, so "ISO8859-1" also maps, while
            // "utf-8" in lower case falls through unchanged; a null name is returned as null.
            if(encoding != null) {
                // "8859-1" tests come after the exact names and before the "8859-15" tests; a
                // "-15" name does not end in "8859-1", so the order of the two suffix tests does
                // not matter.
                if(encoding.Equals("US-ASCII") || encoding.Equals("ASCII"))
                    return "us-ascii";
                else if(encoding.Equals("Cp1252"))
                    return "Windows-1252";
                else if(encoding.EndsWith("8859-1") || encoding.EndsWith("8859_1"))
                    return "iso-8859-1";
                else if(encoding.EndsWith("8859-15") || encoding.EndsWith("8859_15"))
                    return "iso-8859-15";
                else if(encoding.Equals("UTF8") || encoding.Equals("UTF-8"))
                    return "utf-8";
            }
            // Unrecognized names come back unchanged.
            return encoding;
        }

        //
        // Convert DNET encoding names to appropriate EMS encoding name.
        //
        internal static string FromDNETToEMSName(string encoding)
        {
            // Case-insensitive except the 8859 suffix tests, which accept only the hyphen form,
            // unlike GetIANAName.
            if(encoding != null) {
                if(String.Compare(encoding, "US-ASCII", true) == 0 || String.Compare(encoding, "ASCII", true) == 0)
                    return "US-ASCII";
                else if(String.Compare(encoding, "Windows-1252", true) == 0 || String.Compare(encoding, "x-ansi", true) == 0)
                    return "Cp1252";
                else if(encoding.EndsWith("8859-1"))
                    return "iso-8859-1";
                else if(encoding.EndsWith("8859-15"))
                    return "iso-8859-15";
                else if(String.Compare(encoding, "UTF-8", true) == 0)
                    return "UTF-8";
            }
            return encoding;
        }

        //
        // Convert encoding name to corresponding TIBEMS_ENCODING_* constant.
        //
        internal static int GetTibemsEncoding(string encoding)
        {
            if (encoding != null) {
                // Comparisons ignore case, but the 8859 suffix tests are case-sensitive.
                if(String.Compare(encoding, "US-ASCII", true) == 0 || String.Compare(encoding, "ASCII", true) == 0)
                    return TIBEMS_ENCODING_ASCII;
                else if(String.Compare(encoding, "Cp1252", true) == 0 || String.Compare(encoding, "Windows-1252", true) == 0 || String.Compare(encoding, "x-ansi", true) == 0)
                    return TIBEMS_ENCODING_CP1252;
                else if(encoding.EndsWith("8859-1") || encoding.EndsWith("8859_1"))
                    return TIBEMS_ENCODING_LATIN_1;
                else if(encoding.EndsWith("8859-15") || encoding.EndsWith("8859_15"))
                    return TIBEMS_ENCODING_LATIN_9;
                else if(String.Compare(encoding, "UTF8", true) == 0 || String.Compare(encoding, "UTF-8", true) == 0)
                    return TIBEMS_ENCODING_UTF_8;
                else
                    return TIBEMS_ENCODING_UNKNOWN;
            } else {
                // A null name means the default encoding, UTF-8, not UNKNOWN.
                return TIBEMS_ENCODING_UTF_8; // DNET default is utf-8
            }
        }

        //
        // Convert a character to a byte using specified encoding
        //
        internal static byte CharToByte(char c, int tibemsEncoding)
        {
            // Callers must have mapped UTF-8 and UNKNOWN elsewhere; those values reach the default
            // case and throw.
            switch(tibemsEncoding) {
            case TIBEMS_ENCODING_LATIN_1:
                return chartobyte_8859_1(c);
            case TIBEMS_ENCODING_CP1252:
                return chartobyte_cp1252(c);
            case TIBEMS_ENCODING_LATIN_9:
                return chartobyte_8859_15(c);
            case TIBEMS_ENCODING_ASCII:
                return chartobyte_ASCII(c);
            default:
                // Should never get here, but if we do, throw exception!
                throw new EMSException("Unsupported encoding specified");
            }
        }

        //
        // Convert a byte to a char using specified encoding
        //
        internal static char ByteToChar(byte b, int tibemsEncoding)
        {
            switch(tibemsEncoding) {
            case TIBEMS_ENCODING_LATIN_1:
                return bytetochar_8859_1(b);
            case TIBEMS_ENCODING_CP1252:
                return bytetochar_cp1252(b);
            case TIBEMS_ENCODING_LATIN_9:
                return bytetochar_8859_15(b);
            case TIBEMS_ENCODING_ASCII:
                return bytetochar_ASCII(b);
            default:
                // Should never get here, but if we do, throw exception!
                throw new EMSException("Unsupported encoding specified");
            }
        }

        /// <summary>
        /// Throws for names the .NET runtime does not know; callers may first convert with
        /// GetIANAName.
        /// </summary>
        internal static System.Text.Encoding GetDNETEncoding(string encodingName)
        {
            return System.Text.Encoding.GetEncoding(encodingName);
        }
    }
}
