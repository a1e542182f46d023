/*
 * Tracks XA transaction branches for one session and turns each XA verb (start, end, prepare,
 * commit, rollback, recover) into a message to the server over the connection's link. The
 * public-style methods check the local transactions table and txactive flag, then call the
 * matching ...Tx helper, which builds the message, packs the xid with setXid and either sends it
 * one way (start, end) or waits for a reply (prepare, commit, rollback, recover). A reply of type
 * 10 counts as success, and any other reply is mapped by buildXAException. Rollback replies also
 * go to RollbackCB, which uses the shared rbxid field to tell the session which delivered messages
 * to drop. The expected order per xid is start, end, then prepare/commit or rollback.
 */
using System;
using System.IO;
using System.Collections;
using System.Runtime.InteropServices;

namespace TIBCO.EMS
{
	/// <summary>
	/// XAResource
	/// </summary>
	internal class XAResource
	{
		/// <summary>
		/// TMENDRSCAN
		/// </summary>
		internal const int TMENDRSCAN        = (0x00800000);   /* end a recovery scan (closing a cursor). */
		/// <summary>
		/// TMFAIL
		/// </summary>
		internal const int TMFAIL            = (0x20000000);   /* disassociate the resource and mark the transaction rollback only. */
		/// <summary>
		/// TMJOIN
		/// </summary>
		internal const int TMJOIN            = (0x00200000);   /* caller is joining existing transaction */
		/// <summary>
		/// TMNOFLAGS
		/// </summary>
		internal const int TMNOFLAGS         = (0x00000000);   /* no resource manager features selected */
		/// <summary>
		/// TMONEPHASE
		/// </summary>
		internal const int TMONEPHASE        = (0x40000000);   /* caller is using one-phase commit optimization */
		/// <summary>
		/// TMRESUME
		/// </summary>
		internal const int TMRESUME          = (0x08000000);   /* caller is resuming association with suspended transaction */
		/// <summary>
		/// TMSTARTRSCAN
		/// </summary>
		internal const int TMSTARTRSCAN      = (0x01000000);   /* start a recovery scan (opening a cursor). */
		/// <summary>
		/// TMSUCCESS
		/// </summary>
		internal const int TMSUCCESS         = (0x04000000);   /* disassociate the resource and commit the transaction */
		/// <summary>
		/// TMSUSPEND
		/// </summary>
		internal const int TMSUSPEND         = (0x02000000);   /* caller is suspending, not ending, association */
		 
		internal const int XA_OK = (0);   /* Normal execution */

		/* XA transaction states */
		internal const int XA_RDONLY = (3);   /* The transaction branch has been read-only and has been committed. */
		
		/// <summary>
		/// Zero is both the default and the value sent as "xatmout" when SetTransactionTimeout has
		/// never been called.
		/// </summary>
		private const int _DEFAULT_TRANSACTION_TIMEOUT = 0;
        private const int _TMONEPHASE = (0x40000000); 
        
        /// <summary>
        /// Values stored in the transactions table. A missing key is read as -1 by the callers,
        /// which means the resource has no branch open for that xid.
        /// </summary>
        private const int _TX_ACTIVE = 0;
        private const int _TX_SUSPENDED = 2;
        
        /// <summary>
        /// Maps a 4-bit value (0-15) to its uppercase hex digit for the %XX escapes made by
        /// _EMSXidToString.
        /// </summary>
        private static readonly char[] _hex = { '0', '1', '2', '3', '4', '5', '6', '7',
                                              '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'}; 
        
        /// <summary>
        /// Letters, digits and the listed punctuation pass through as-is. '%' is rejected first so
        /// that a literal percent sign is itself escaped and can't be mistaken for the start of an
        /// escape.
        /// </summary>
        private static bool _isPrintable(char c)
        {
            if (c == '%') return false;
            if (c >= 'a' && c <= 'z') return true;
            if (c >= 'A' && c <= 'Z') return true;
            if (c >= '0' && c <= '9') return true;

            switch(c)
            { 
                case '_':
                case ':':
                case '.':
                case ',':
                case '<':
                case '>':
                case '/':
                case '-':
                case '+':
                case '*':
                case '&':
                case '@':
                case '$':
                case '#':
                case '(':
                case ')':
                case '[':
                case ']':
                    return true;
            }
            return false;
        
        }
        
        /// <summary>
        /// Builds a readable form of an xid for trace output: the format id, both lengths, then the
        /// global id bytes followed by the branch qualifier bytes. Printable bytes are shown as
        /// characters and the rest as %XX; for example, byte 0x41 prints as "A", a space (0x20) as
        /// "%20", and '%' as "%25".
        /// </summary>
        internal static string _EMSXidToString(EMSXid xid)
        {
            if (xid == null)
                return "null";

            byte[] branch_qualifier = xid.getBranchQualifier();
            byte[] global_transaction_id = xid.getGlobalTransactionId();
            
            // A null id array is treated as length 0, so its loop is skipped and nothing is
            // appended for it.
            int len_bq = branch_qualifier == null ? 0 : branch_qualifier.Length;
            int len_gt = global_transaction_id == null ? 0 : global_transaction_id.Length;

            System.Text.StringBuilder retval = new System.Text.StringBuilder();
            
            retval.Append("{formatID=" 
                 + xid.getFormatId() 
                 + " gtrid_length=" + len_gt 
                 + " bqual_length=" + len_bq
                 + " data=");

            int i;
            char c;
            for (i=0; i<len_gt; i++)
            {
                // Masking with 0xff keeps the unsigned byte value 0-255, so the char and the two
                // nibbles below are never negative.
                c = (char)(global_transaction_id[i] & 0xff);
                if (_isPrintable(c))
                     retval.Append(c);            
                else 
                {
                     // The high nibble is the value shifted right by 4; the low nibble is the
                     // value masked with 0x0f. For 0x1F these give indexes 1 and 15, which print
                     // as "%1F".
                     int byt = c;
                     byt >>= 4;
                     byt &= 0x0f;
                     int ls = c;
                     ls &= 0x0f;

                     retval.Append('%');
                     retval.Append(_hex[byt]);
                     retval.Append(_hex[ls]);
                }
            }
            // The branch qualifier is appended straight after the global id with no separator; the
            // two lengths in the header are what tell them apart.
            for (i=0; i < len_bq; i++)
            {
                c = (char)(branch_qualifier[i] & 0xff);
                if (_isPrintable(c))
                    retval.Append(c);
                else
                {
                     int byt = c;
                     byt >>= 4;
                     byt &= 0x0f;
                     int ls = c;
                     ls &= 0x0f;
                    
                     retval.Append('%');
                     retval.Append(_hex[byt]);
                     retval.Append(_hex[ls]);
                }
            }
            
            retval.Append('}');

            return retval.ToString();
        }

        /// <summary>
        /// Read by GetTransactionTimeout and copied into every start message by startTx.
        /// </summary>
        private int timeout = _DEFAULT_TRANSACTION_TIMEOUT;

        /// <summary>
        /// Maps each xid to _TX_ACTIVE or _TX_SUSPENDED. start adds or updates an entry, end either
        /// marks it suspended or removes it, and a successful rollback removes it.
        /// </summary>
        internal System.Collections.Hashtable transactions = new System.Collections.Hashtable();
        /// <summary>
        /// True between a successful start and the next end. start refuses to run while it is set,
        /// so only one branch can be active on this resource at a time.
        /// </summary>
        internal bool txactive = false;

        // remembers xid to rollback (for callbacks)
        internal EMSXid rbxid = null;

        /// <summary>
        /// The owning session. Its connection supplies the link, trace target and request timeout,
        /// and its _sessionLock guards the start and end messages.
        /// </summary>
        internal Session _session;

        internal static int commitCount = 0;
        
        internal XAResource(Session session)
        {
            _session = session;
        }

        // set the transaction timeout (if any mechanism available to do so)
        internal bool SetTransactionTimeout(int seconds)
        {
            // Negative values are rejected with XAER_INVAL in the message. Zero is accepted and
            // stored like any other value.
            if (seconds < 0)
                throw new EMSException("Invalid transaction timeout: " + "xa error code = " + XAException.XAER_INVAL);

            timeout = seconds;
            return true;
        }


        // get the transaction timeout value
        internal int GetTransactionTimeout()
        {
            return timeout;
        }

        /// <summary>
        /// Two resources count as the same resource manager when their sessions share one
        /// Connection object, compared by reference.
        /// </summary>
        internal bool isSameRM(XAResource xares)
        {
            XAResource rm = xares;
            Session sess = rm._session;
            Connection conn = sess._connection;
            return conn == _session._connection;
        }

        /// <summary>
        /// Static, so calls that have the fail mark set are counted across every XAResource in the
        /// process, not per instance.
        /// </summary>
        private static int failmark_fail_count = 0;

        // can be used to induce client fail any time we want
        internal void _ems_clientfail(bool failmarkSet)
        {
            // When the mark is set and Tibemsx.failCount is 0 or less, the process exits at once.
            // When failCount is N > 0, it exits on the Nth marked call; for example, with N = 3
            // the first two marked calls return and the third ends the process.
            if (failmarkSet)
            {
                if (Tibemsx.failCount > 0)
                {
                    failmark_fail_count++;
                    if (failmark_fail_count == Tibemsx.failCount)
                        System.Environment.Exit(-1);
                }
                else
                {
                    System.Environment.Exit(-1);
                }
            }
        }
        // START of XAResource impl

        /// <summary>
        /// start
        /// </summary>
        internal void start(EMSXid xid, int flags)
        {
            if (_session._connection._traceTarget != 0) 
                Trace.Write(_session._connection._traceTarget, 
                            "xa start conn={0,1:d} sess={1,1:d} xid={2} flags={3,1:d}",
			                _session._connection._connid, _session._sessid, 
                            xid.ToString() + " (" + _EMSXidToString(xid) + ")", flags);

            // if already working on a transaction
            if(txactive) 
                throw new EMSException("Invalid call to xa_start(): "
			                           + "xa error code = " + XAException.XAER_PROTO);

            // -1 means the xid is not in the table; otherwise it holds _TX_ACTIVE or
            // _TX_SUSPENDED.
            int flag = -1;
            if (transactions.ContainsKey(xid))
                flag = (int)transactions[xid];
                    
            // Flags must match one of these values exactly, so combined bits such as
            // TMJOIN|TMRESUME fall to the default case and are rejected as XAER_INVAL.
            switch (flags) 
            {
                // A fresh start needs an xid this resource does not know yet; a known xid gives
                // XAER_DUPID.
                case XAResource.TMNOFLAGS:
                    if (flag != -1)
                        throw new EMSException("Invalid flags in xa_start(): "
				                               + "xa error code = " + XAException.XAER_DUPID);
                    break;

                // Resume needs a known xid that is in the suspended state. An unknown xid gives
                // XAER_NOTA, and an active one gives XAER_PROTO.
                case XAResource.TMRESUME:
                    if (flag == -1) 
                    {
                        throw new EMSException("No Transaction in xa_start(): "
				                               + "xa error code = " + XAException.XAER_NOTA);
                    }
                    
                    if (flag != _TX_SUSPENDED) 
                    {
                        throw new EMSException("Protocol Error in xa_start(): "
				                               + "xa error code = " + XAException.XAER_PROTO);
                    }
                    break;

                // Join is accepted without checking the table.
                case XAResource.TMJOIN:
                    break;

                default:
                    throw new EMSException("Invalid state in xa_start(): "
				                           + "xa error code = " + XAException.XAER_INVAL);
            }

            // The server message and the session's switch into XA mode happen under the session
            // lock. If either throws, the error is wrapped as XAER_RMERR, and the table and
            // txactive stay as they were.
            lock(_session._sessionLock) 
            {
                try 
                {
                    startTx(xid, flags, _session._sessid);
                    _session._startXATransaction(xid);
                } 
                catch(Exception xae) 
                {
                    EMSException e = new EMSException("start failed: xa error code = " 
                                                      + XAException.XAER_RMERR);
                    e.LinkedException = xae;
                    throw e;
                }
            }

            // Reached only after both calls succeed. The entry becomes active whether the start
            // was new, resumed or joined.
            transactions[xid] = _TX_ACTIVE;
            txactive = true;
            _ems_clientfail(Tibemsx.failAfterXAStart);
        }

        /// <summary>
        /// end
        /// </summary>
        internal void end(EMSXid xid, int flags)
        {
            // A test hook that can end the process before any end work is done.
            _ems_clientfail(Tibemsx.failBeforeXAEnd);
                
            if (_session._connection._traceTarget != 0) 
                Trace.Write(_session._connection._traceTarget, 
                            "xa end conn={0,1:d} sess={1,1:d} xid={2} flags={3,1:d}",
			                _session._connection._connid, _session._sessid, 
                            xid.ToString() + " (" + _EMSXidToString(xid) + ")", flags);

            // The active flag is cleared and the session leaves XA mode before the xid is checked,
            // so both happen even when the xid turns out to be unknown.
            txactive = false;
            _session._endXATransaction();

            int flag = -1;
                
            if (transactions.ContainsKey(xid))
                flag = (int)transactions[xid];
                    
            // An xid never started on this resource gives XAER_NOTA.
            if (flag == -1) 
            {
                throw new EMSException("NO Transaction in xa_end(): "
                                       + "xa error code = " + XAException.XAER_NOTA);
            }
                
            lock(_session._sessionLock) 
            {
                try 
                {
                    endTx(xid, flags);
                } 
                catch(Exception xae) 
                {
                    EMSException e = new EMSException("xa end failed: xa error code = " 
                                                      + XAException.XAER_RMERR);
                    e.LinkedException = xae;
                    throw e;
                }
            }
            
            // After TMSUSPEND the entry stays so that a later start with TMRESUME can find it. Any
            // other flag removes it, and that removal is what lets prepare accept the xid.
            if (flags == TMSUSPEND) 
                transactions[xid] = _TX_SUSPENDED;
            else
                transactions.Remove(xid);
        }

        /// <summary>
        /// prepare
        /// </summary>
        internal int prepare(EMSXid xid)
        {
            if (_session._connection._traceTarget != 0) 
                Trace.Write(_session._connection._traceTarget, 
                            "xa prepare conn={0,1:d} xid={1}",
			                _session._connection._connid, 
                            xid.ToString() + " (" + _EMSXidToString(xid) + ")");

            int vote = XA_OK; // hopefully 
            int flag = -1;

            if (transactions.ContainsKey(xid))
                flag = (int)transactions[xid];
                    
            // The xid must not be in the table, which means it must already have been ended. A
            // branch that is still active or suspended gives XAER_PROTO.
            if (flag != -1) 
            {
                throw new EMSException("Protocol error in xa_prepare(): "
				                       + "xa error code = " + XAException.XAER_PROTO);
            }
                
            // Any failure from prepareTx reaches the caller as XAER_RMERR, with the original
            // exception linked.
            try 
            {
                vote = prepareTx(xid);
            } 
            catch(EMSException exc) 
            {       
                if (exc.getErrorNumber() == XAException.XAER_NOTA) 
                {
                    try 
                    {
                        rollback(xid);
                    } 
                    catch(EMSException) 
                    {
                        // just go head and mask it
                    }
                }
                
                EMSException e = new EMSException("prepare failed: xa error code = " + XAException.XAER_RMERR);
                e.LinkedException = exc;
                throw e;
            } 
            catch(Exception xae)            
            {   
                EMSException e = new EMSException("RM failed in xa_prepare(): " + "xa error code = " 
                                                  + XAException.XAER_RMERR);
                e.LinkedException = xae;
                throw e;
            }

            return vote;
        }

        /// <summary>
        /// commit
        /// </summary>
        internal void commit(EMSXid xid, bool onePhase)
        {
            _ems_clientfail(Tibemsx.failBeforeXACommit);

            if (_session._connection._traceTarget != 0) 
                Trace.Write(_session._connection._traceTarget, 
                            "xa commit conn={0,1:d} xid={1} onephase={2}",
			                _session._connection._connid, 
                            xid.ToString() + " (" + _EMSXidToString(xid) + ")",
                            onePhase ? "true" : "false");
            // commitTx must succeed before the session's delivered-message state for the xid is
            // cleared. If the commit throws, that state is kept.
            try 
            {
                // remote call
                try 
                {
                    commitTx(xid, onePhase);
                } 
                catch(EMSException exc) 
                {
                    if (onePhase == true && exc.getErrorNumber() == XAException.XAER_NOTA) 
                    {
                        // try to rollback also - so maybe session will unwind correctly
                        try 
                        {
                            rollback(xid);
                        } 
                        catch(EMSException) 
                        {
                            // just mask it
                        }
                    }
                    EMSException e = new EMSException("Commit failed: xa error code = " 
                                                      + XAException.XAER_RMERR);
                    e.LinkedException = exc;
                    throw e;
                }

                // The returned list is not used here; the call is made for its effect on the
                // session.
                System.Collections.ArrayList consumersClear = _session._ClearDeliveredForXid(xid);    
            } 
            catch(Exception xae) 
            {
                EMSException e = new EMSException("RM failed in commit: xa error code = " 
                                                  + XAException.XAER_RMFAIL);
                e.LinkedException = xae;
                throw e;
            }
        }

        /// <summary>
        /// rollback
        /// </summary>
        internal void rollback(EMSXid xid)
        {

            _ems_clientfail(Tibemsx.failBeforeXARollback);

            if (_session._connection._traceTarget != 0) 
                Trace.Write(_session._connection._traceTarget, 
                            "xa rollback conn={0,1:d} xid={1}",
			                _session._connection._connid, 
                            xid.ToString() + " (" + _EMSXidToString(xid) + ")");            
            // The test hook and trace run first; the actual work is in _rollback.
            _rollback(xid);
        }

        private void _rollback(EMSXid xid)
        {
            try
            {
                // The consumers that hold deliveries under this xid. When there are none, the
                // rollback is sent with no_flush and no consumer data.
                Hashtable consumerIds = _session._GetConsumersForXid(xid);
                
                // remember xid to rollback later in the app thread, via callback below 
                rbxid = xid;

                // rbxid must be set before the request goes out, because RollbackCB reads it when
                // the reply comes back.
                rollbackTx(xid, new RollbackCB(this, consumerIds), consumerIds.Count == 0);
            }
            catch (Exception xae) 
            {
                throw new EMSException("RM ERROR:" + xae.Message);
            }

            // Reached only when rollbackTx did not throw, so a failed rollback leaves the xid in
            // the table.
            transactions.Remove(xid);
        }

        /// <summary>
        /// Handles the reply to a rollback request. It keeps the consumer ids captured when the
        /// rollback began, so the session can be told which consumers to clean up.
        /// </summary>
        internal class RollbackCB : IResponseCallback
        {
            internal Session GetSession()
            {
                return Enclosing_Instance._session;
            }

            private void InitBlock(XAResource enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            internal XAResource Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            private XAResource enclosingInstance;
            internal Hashtable _consumerIds;

            internal RollbackCB(XAResource enclosingInstance, Hashtable _consumerIds)
            {
                InitBlock(enclosingInstance);
                this._consumerIds = _consumerIds;
            }
            
            /// <summary>
            /// A null reply does nothing. Type 10 counts as success, as does type 11 when its "err"
            /// property equals TRANSACTION_RETRY. On success the session drops the xid's delivered
            /// messages and rbxid is cleared; otherwise both are left unchanged.
            /// </summary>
            public void OnResponse(Message reply)
            {
                if (reply == null)
                    return;
                
                bool succeeded = false;
                
                if (reply._type == 10)
                    succeeded = true;   
                else if (reply._type == 11)
                {
                    int err = -1;
                    try
                    {
                        // If the property can't be read, the exception is swallowed and the reply
                        // counts as a failure.
                        err = reply.GetIntProperty("err");                        
                        if (err == (int)Status.TRANSACTION_RETRY)
                            succeeded = true;
                    }
                    catch (Exception)
                    {
                    }
                }
                 if (succeeded == true)    
                 {
                    // remove the messages from consumers unack_queue whendelivered
                    
                    System.Collections.ArrayList consumersClear = Enclosing_Instance._session._OnXARollbackReply(Enclosing_Instance.rbxid, _consumerIds);
                    Enclosing_Instance.rbxid = null;    // clear xid
                 }
            }
        }

        /// <summary>
        /// recover
        /// </summary>
        internal EMSXid[] recover(int flag)
        {
            // Any failure, including a reply that is not type 10, reaches the caller as
            // XAER_RMFAIL.
            if (_session._connection._traceTarget != 0) 
                Trace.Write(_session._connection._traceTarget, 
                            "xa recover conn={0,1:d} flags={1,1:d}",
			                _session._connection._connid, flag);
                            
            try 
            {
                return recoverTx(flag);
            } 
            catch(Exception xae) 
            {
                EMSException e = new EMSException("RM failed: xa error code = " + XAException.XAER_RMFAIL);
                e.LinkedException = xae;
                throw e;
            }
        }

        /// <summary>
        /// forget
        /// </summary>
        internal void forget(EMSXid xid)
        {
            if (_session._connection._traceTarget != 0) 
                Trace.Write(_session._connection._traceTarget, 
                            "xa forget conn={0,1:d} xid={1}",
			                _session._connection._connid, 
                            xid.ToString() + " (" + _EMSXidToString(xid) + ")");            

            throw new EMSException("forget failed: not implemented " + XAException.XAER_INVAL);
        }
        
        // END of XAResource impl
        private void _clearTransactions()
        {
            transactions.Clear();
        }
        
        internal void startTx(EMSXid xid, int flags, long sessid)
        {
            // A one-way send with no reply awaited. It carries the session id, the start flags,
            // the packed xid and the current timeout.
            Message m = new Message(81);            
            m.SetLongProperty("sessid", sessid);
            m.SetIntProperty("xaflgs", flags);
            setXid(m, xid);
            m.SetIntProperty("xatmout", timeout);

            try
            {
                _session._connection._link.Send(m, Link.ResendMode._ResendReconnectException);
            }
            catch (Exception JMSe) 
            {
                EMSException tibe = new EMSException("RM failed: xa error code = " + XAException.XAER_RMFAIL);
                tibe.LinkedException = JMSe;
                throw tibe;
            }
        }

        /// <summary>
        /// Packs the xid as three ints (format id, global id length, branch qualifier length), then
        /// the global id bytes and then the qualifier bytes. Only the used part of the buffer, up
        /// to curpos, is stored as the "xid0" property.
        /// </summary>
        internal static void setXid(Message msg, EMSXid xid)
        {
            Stream xidBuf = new Stream();
            int formatId = xid.getFormatId();
            byte[] gtId = xid.getGlobalTransactionId();
            byte[] bqId = xid.getBranchQualifier();
            int len = bqId.Length;

            xidBuf.WriteInt(formatId);
            xidBuf.WriteInt(gtId.Length);
            xidBuf.WriteInt(len);
            xidBuf.Write(gtId);
            xidBuf.Write(bqId);

            // For now, we only use the zero index xid as mandated by the
            // spec - in the future try to look ahead and see a next xid
            // is also sent 
            msg._SetBytesProperty("xid0", xidBuf.buffer, 0, xidBuf.curpos);
            
        }

        internal void commitTx(EMSXid xid, bool onePhase)
        {
            // A request-style message. The Tibemsx.ResponseID it carries lets SendRequest wait for
            // the matching reply.
            Message m = new Message(84, Tibemsx.ResponseID, 9);

            // The TMONEPHASE flag is set only for one-phase commits; for a two-phase commit no
            // "xaflgs" property is sent.
            if (onePhase) 
                m.SetIntProperty("xaflgs", XAResource.TMONEPHASE);

            setXid(m, xid);

            // must be synchronous
            try
            {
                Message reply = _session._connection._link.SendRequest(m, m._responseID, 
                                                           _session._connection._requestTimeout, 
                                                           null, false);
                if (reply == null || reply._type != 10)
                    throw buildXAException(reply);
            }
            catch (Exception JMSe) 
            {
                throw new EMSException("RM FAILED: " + JMSe.Message);
            }
        }
        
        /// <summary>
        /// Turns a failed reply into an EMSException that carries an XA error code. A null reply
        /// maps to XAER_RMFAIL. Otherwise the reply's "err" Status is mapped: INVALID_ARG to
        /// XAER_INVAL, INVALID_PROTOCOL to XAER_PROTO, NOT_FOUND to XAER_NOTA, ALREADY_EXISTS to
        /// XAER_DUPID, TRANSACTION_RETRY to XA_RETRY, and anything else to XAER_RMERR.
        /// </summary>
        internal static EMSException buildXAException(Message response)        
        {
            if (response == null)
                return new EMSException("RM Failed: xa error code = " + XAException.XAER_RMFAIL);
            
            int err = -1;
            err = response.GetIntProperty("err");

			switch((Status)err)
			{
				case Status.INVALID_ARG:
					return new EMSException("Invalid Arg: xa error code = " + XAException.XAER_INVAL, XAException.XAER_INVAL);
				case Status.INVALID_PROTOCOL:
					return new EMSException("Invalid protocol: xa error code = " + XAException.XAER_PROTO, XAException.XAER_PROTO);
				case Status.NOT_FOUND:
					return new EMSException("Transaction not found: xa error code = " + XAException.XAER_NOTA, XAException.XAER_NOTA);
				case Status.ALREADY_EXISTS:
					return new EMSException("Transaction already exists: xa error code = " + XAException.XAER_DUPID, XAException.XAER_DUPID);
                case Status.TRANSACTION_RETRY:
                    return new EMSException("Transation Retry: xa error code: " + XAException.XA_RETRY, XAException.XA_RETRY);
				default:
					return new EMSException("RM ERROR: xa error code = " + XAException.XAER_RMERR, XAException.XAER_RMERR);
			}
        }

        /// <summary>
        /// Passes rollbackCB to SendRequest so the reply also reaches RollbackCB.OnResponse. Any
        /// failure, including a reply that is not type 10, is wrapped as XAER_RMFAIL.
        /// </summary>
        internal void rollbackTx(EMSXid xid, RollbackCB rollbackCB, bool no_flush)
        {
            Message m = new Message(85,
                                    Tibemsx.ResponseID,
                                    9);

            setXid(m, xid);
            
            // no_flush is true exactly when the consumer id table is empty, as decided in
            // _rollback.
            if (no_flush == true)
            {
                // no messages have been delivered to consumers so we
                // don't have to do a flush
                m.SetBooleanProperty("no_flush", true);
            }
            else // send consumers
            {
                Stream s_consumers = new Stream(256);
                Stream s_messages = new Stream(256);
                // The session writes the consumers and their delivered messages for this xid into
                // the two streams. "cons" is attached only when at least one consumer was written,
                // but "ds" is attached every time.
                int n_consumers = _session._WriteXARollbackMessages(xid, rollbackCB._consumerIds, s_consumers, s_messages);
                if (n_consumers > 0)
                    m._SetBytesProperty("cons", s_consumers.buffer, 0, s_consumers.curpos);
                m._SetBytesProperty("ds", s_messages.Buffer, 0, s_messages.Position);
            }


            try
            {
                // receives XA_RETRY, not XA_OK
                Message reply = _session._connection._link.SendRequest(m, m._responseID, 
                                                           _session._connection._requestTimeout, 
                                                           rollbackCB, false);
                if (reply == null || reply._type != 10)
                    throw buildXAException(reply);
            }
            catch (Exception JMSe) 
            {
                EMSException tibe = new EMSException("RM failed: xa error code = " + XAException.XAER_RMFAIL);
                tibe.LinkedException = JMSe;
                throw tibe;
            }
        }
        
        internal EMSXid[] recoverTx(int flag) 
        {
            // Only a call that includes TMSTARTRSCAN goes to the server. For example,
            // TMSTARTRSCAN|TMENDRSCAN (0x01800000) has the bit set and sends a request, while
            // TMNOFLAGS or TMENDRSCAN alone returns an empty array, since the whole list is
            // returned on the first call.
            if ((flag & XAResource.TMSTARTRSCAN) == 0) 
            {
                // not the first call so far - so return an empty list
                return new EMSXid[0];
            }
            
            // flags indicate starts scan
            Message m = new Message(80, Tibemsx.ResponseID, 
                                    9);
            Message reply;
            
            try
            {
                reply = _session._connection._link.SendRequest(m, m._responseID, 
                                                           _session._connection._requestTimeout, 
                                                           null, false);
                if (reply == null || reply._type != 10)
                    throw buildXAException(reply);
            }
            catch (Exception e) 
            {
                throw new EMSException("RM failed: " + e.Message + " xa error code = " + XAException.XAER_RMFAIL);
            }
            
            // A successful reply with no "xid0" property gives an empty array.
            EMSXid[] xids = getXids(reply);                        
            return xids;
        }

        /// <summary>
        /// Rebuilds one EMSXid from each "xidN" property, from 0 to count-1. A parsed xid whose
        /// format id is -1 aborts the whole result with XAER_RMERR.
        /// </summary>
        private EMSXid[] getXids(Message msg)
        {
            int count = 0;
            
            // handle sanity
            count = getXidCount(msg);
            
            byte[] buf;
            
            EMSXid[] xids = new EMSXid[count];
            for (int i=0; i<count; i++) 
            {
                buf = msg._GetBytesProperty("xid" + i);                
                xids[i] = new EMSXid(buf, true);
                
                if (xids[i].getFormatId() == -1) 
                {
                    throw new EMSException("RM error: xa error code = " + XAException.XAER_RMERR);
                }
            }
            return xids;
        }

        /// <summary>
        /// Counts consecutive properties "xid0", "xid1", and so on, stopping at the first missing
        /// index. A gap therefore hides any later entries: if "xid0" and "xid2" exist but "xid1"
        /// does not, the count is 1.
        /// </summary>
        private int getXidCount(Message msg) 
        {
                
            int count = 0;
            while (true)
            {
                byte[] xidBuf = msg._GetBytesProperty("xid" + count);            
                if (xidBuf == null) 
                {
                    break;
                }
                count++;
            }
            
            return count;
        }        

        /// <summary>
        /// A one-way end message with the session id, flags and packed xid.
        /// </summary>
        internal void endTx(EMSXid xid, int flags)
        {
            Stream seqms = new Stream(256);
                
            Message m = new Message(82);
            m.SetLongProperty("sessid", _session._sessid);
            m.SetIntProperty("xaflgs", flags);
            setXid(m, xid);

            // The session writes its delivered sequence data for the xid into seqms. The boolean
            // is true for every flag except TMSUSPEND, and in that same case the stream is
            // attached as "seqs"; a suspend sends none.
            _session._setXidAndWriteDelivered(seqms, xid, (flags != XAResource.TMSUSPEND));

            // there is no ack message needed for END - the full protocol requires the
            // client to send ack messages, but here we do not since session works async.
            
            if (flags != XAResource.TMSUSPEND) 
                m._SetBytesProperty("seqs", seqms.buffer, 0, seqms.curpos);
            
            try
            {
                _session._connection._link.Send(m, Link.ResendMode._ResendReconnectException);
            }
            catch (Exception JMSe) 
            {
                EMSException tibe = new EMSException("RM failed: xa error code = " + XAException.XAER_RMFAIL);
                tibe.LinkedException = JMSe;
                throw tibe;
            }
        }

        /// <summary>
        /// Waits for the reply. Every failure, including a reply that is not type 10, becomes
        /// XAER_RMFAIL, and every success returns XA_OK.
        /// </summary>
        internal int prepareTx(EMSXid xid) 
        {            
            Message m = new Message(83, Tibemsx.ResponseID, 9);
            setXid(m, xid);
            
            // must be synchronous
            try
            {
                Message reply = _session._connection._link.SendRequest(m, m._responseID, 
                                                           _session._connection._requestTimeout, 
                                                           null, false);
                if (reply == null || reply._type != 10)
                    throw buildXAException(reply);
            }
            catch (Exception JMSe) 
            {
                EMSException tibe = new EMSException("RM failed: xa error code = " + XAException.XAER_RMFAIL);
                tibe.LinkedException = JMSe;
                throw tibe;
            }

            // the response should be XA_OK
            return XA_OK;
        }

    }
}
