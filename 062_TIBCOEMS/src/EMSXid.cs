/*
 * Holds an XA transaction identifier made of a format id, a global transaction id and a branch
 * qualifier. Each id is kept in its own buffer with a separate used length. Every constructor
 * funnels into create, which caps both ids at 64 bytes, or into createEx for a decoded id when
 * length checks are waived. The getters hand out trimmed copies, which isSame and CheckEquals
 * compare byte by byte, and ToString renders the used bytes for tracing. Recovery data rides
 * alongside and plays no part in equality.
 */
using System;
using System.Text;
using EMSTrace = TIBCO.EMS.Trace;

namespace TIBCO.EMS
{
    internal class EMSXid 
    {
        /// <summary>
        /// Format id marking an empty xid; ToString prints a fixed marker for it instead of the
        /// bytes.
        /// </summary>
        internal const int NULLXID = -1;

        internal const int MAXGTRIDSIZE = 64;
        internal const int MAXBQUALSIZE = 64;

        private int _formatId;
        private byte[] _branchQual;
        /// <summary>
        /// Count of meaningful bytes in _branchQual; the buffer may be longer and its unused tail
        /// stays zero.
        /// </summary>
        private int _branchQualLength;

        private byte[] _globalTxId;
        private int _globalTxIdLength;

        int _recoveryDataSize = 0;
        byte[] _recoveryData = null;

        internal EMSXid()
        {
            // Produces a null xid whose two ids are both empty.
            create(NULLXID, null, 0, null, 0);
        }

        internal EMSXid(int formatid, byte[] gtrid, int gtridlen, byte[] bqual, int bquallen)
        {
            create(formatid, gtrid, gtridlen, bqual, bquallen);
        }

        internal EMSXid(int formatid, string gtrid, string bqual)
        {
            // Ids are stored as their UTF-8 bytes, so a string that encodes to more than 64 bytes
            // keeps only its first 64 bytes once create caps it.
            byte[] g = System.Text.Encoding.UTF8.GetBytes(gtrid);
            int glen = g.Length;
            byte[] b = System.Text.Encoding.UTF8.GetBytes(bqual);
            int blen = b.Length;

            create(formatid, g, glen, b, blen);
        }

        internal EMSXid(EMSXid xid)
        {
            // The getters return copies trimmed to the used length, so this instance shares no
            // buffers with the source.
            byte[] gtrid = xid.getGlobalTransactionId();
            int gtrlen = gtrid.Length;

            byte[] bqual = xid.getBranchQualifier();
            int bquallen = bqual.Length;

            create(xid.getFormatId(), gtrid, gtrlen, bqual, bquallen);
        }

        internal EMSXid(byte[] xid, bool ignoreLenChecks)
        {
            // Expects three integers (format id, then gtrid length, then bqual length), followed
            // by the gtrid bytes and then the bqual bytes.
            Stream stream = new Stream(xid);
            try
            {
                int formatId = stream.ReadInt();
                int gtrid_length = stream.ReadInt();
                int bqual_length = stream.ReadInt();

                byte[] g = new byte[gtrid_length];
                stream.Read(g, 0, gtrid_length);

                byte[] b = new byte[bqual_length];
                stream.Read(b, 0, bqual_length);

                if (ignoreLenChecks)
                    createEx(formatId, g, gtrid_length, b, bqual_length);
                else
                    create(formatId, g, gtrid_length, b, bqual_length);
            }
            catch (Exception)
            {
                // Any failure while reading or building leaves a null xid with empty ids instead
                // of throwing.
                create(NULLXID, null, 0, null, 0);
                return;
            }
        }

        /// <summary>
        /// Unlike create, this applies no 64-byte cap to the branch qualifier and sizes its buffer
        /// to exactly bquallen; the gtrid buffer stays at 64 bytes.
        /// </summary>
        void createEx(int formatid, byte[] gtrid, int gtridlen, byte[] bqual, int bquallen)
        {
            _globalTxId = new byte[MAXGTRIDSIZE];
            _branchQual = new byte[bquallen];
            _formatId = formatid;

            // byte array for gtrid is already initialized.
            if (gtrid != null)
                Array.Copy(gtrid, 0, _globalTxId, 0, gtridlen);

            _globalTxIdLength = gtridlen;

            if (bqual != null)
                Array.Copy(bqual, 0, _branchQual, 0, bquallen);

            _branchQualLength = bquallen;
        }

        void create(int formatid, byte[] gtrid, int gtridlen, byte[] bqual, int bquallen)
        {
            _globalTxId = new byte[MAXGTRIDSIZE];
            _branchQual = new byte[MAXBQUALSIZE];
            _formatId = formatid;

            // gtrid size cannot be greater than the specified size
            if (gtridlen > MAXGTRIDSIZE)
            {
                gtridlen = MAXGTRIDSIZE;
            }

            // byte array for gtrid is already initialized.
            if (gtrid != null)
                Array.Copy(gtrid, 0, _globalTxId, 0, gtridlen);

            _globalTxIdLength = gtridlen;

            // bqual size cannot be greater than the specified size
            if (bquallen > MAXBQUALSIZE)
            {
                bquallen = MAXBQUALSIZE;
            }

            if (bqual != null)
            {
                // byte array for the branch qualifier is already initialized.
                Array.Copy(bqual, 0, _branchQual, 0, bquallen);
            }

            _branchQualLength = bquallen;
        }


        /// <summary>
        /// Copies out only the first _branchQualLength bytes, so a null xid yields an empty array
        /// rather than null.
        /// </summary>
        internal byte[] getBranchQualifier()
        {
            byte[] n = new byte[this._branchQualLength];

            Array.Copy(_branchQual, 0, n, 0, this._branchQualLength);

            return n;
        }

        internal int getFormatId()
        {
            return this._formatId;
        }

        internal byte[] getGlobalTransactionId()
        {
            byte[] n = new byte[this._globalTxIdLength];

            Array.Copy(_globalTxId, 0, n, 0, this._globalTxIdLength);

            return n;
        }

        internal static bool CheckEquals(byte[] array1, byte[] array2)
        {
            // Two nulls count as equal; one null, a length mismatch or the first differing byte
            // gives false.
            bool equal = false;

            if (array1 == null && array2 == null)
                equal = true;
            else if (array1 != null && array2 != null)
            {
                if (array1.Length == array2.Length)
                {
                    int count = array1.Length;
                    equal = true;
                    for (int i = 0; i < count; i++)
                    {
                        if (!array1[i].Equals(array2[i]))
                        {
                            equal = false;
                            break;
                        }
                    }
                }
            }

            return equal;
        }

        internal static bool isSame(EMSXid xid1, EMSXid xid2)
        {
            if (xid1 != null && xid2 != null)
            {
                byte[] gtrid1 = xid1.getGlobalTransactionId();
                byte[] bqual1 = xid1.getBranchQualifier();

                byte[] gtrid2 = xid2.getGlobalTransactionId();
                byte[] bqual2 = xid2.getBranchQualifier();

                // Format id and both lengths are checked before any byte comparison; if either xid
                // is null the result is false, even when both are.
                if (xid1.getFormatId() != xid2.getFormatId() ||
                    gtrid1.Length != gtrid2.Length ||
                    bqual1.Length != bqual2.Length
                    || !CheckEquals(bqual1, bqual2)
                    || !CheckEquals(gtrid1, gtrid2))
                    return false;

                return true;
            }

            return false;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(256);

            if (_formatId == NULLXID)
                return "NULLXID";

            sb.Append("{formatID=" + _formatId + " gtrid_length=" + _globalTxIdLength);
            sb.Append(" bqual_length=" + _branchQualLength + " data=");
            int i;
            for (i = 0; i < this._globalTxIdLength; i++)
            {
                // Printable ASCII from space to tilde is written as is, except '%', which is the
                // escape. Any other byte becomes '%' plus its decimal value, so byte 10 shows as
                // %10 and '%' itself as %37. Gtrid and bqual bytes run together with no separator.
                if (_globalTxId[i] >= ' ' && _globalTxId[i] <= '~' && _globalTxId[i] != '%')
                    sb.Append((char)_globalTxId[i]);
                else sb.Append("%" + _globalTxId[i].ToString());
            }
            for (i = 0; i < this._branchQualLength; i++)
            {
                if (_branchQual[i] >= ' ' && _branchQual[i] <= '~' && _branchQual[i] != '%')
                    sb.Append((char)_branchQual[i]);
                else sb.Append("%" + _branchQual[i].ToString());
            }
            sb.Append("}");
            return new string(sb.ToString().ToCharArray());
        }

        internal void setRecoveryData(byte[] recoveryData, int recoveryDataSize)
        {
            // A size of zero or less leaves any earlier recovery data in place; otherwise the
            // first recoveryDataSize bytes are copied in.
            if (recoveryDataSize > 0)
            {
                _recoveryDataSize = recoveryDataSize;
                _recoveryData = new byte[recoveryDataSize];
                Array.Copy(recoveryData, 0, _recoveryData, 0, recoveryDataSize);
            }
        }

        internal byte[] getRecoveryData()
        {
            // Returns the held array itself, or null if no positive size was ever set.
            return _recoveryData;
        }

        internal int getRecoveryDataSize()
        {
            return _recoveryDataSize;
        }
    }
}
