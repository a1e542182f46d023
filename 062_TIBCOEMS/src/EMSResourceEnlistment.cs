/*
 * Joins an EMS XA resource to System.Transactions transactions and carries its branch through the
 * transaction manager's callbacks. enlistDurable gives each transaction one xid, shared through a
 * process-wide table keyed by the transaction's local identifier, starts the branch and enlists
 * this object durably under a resource-manager GUID. Prepare, Commit, Rollback and
 * SinglePhaseCommit then end, prepare, commit or roll back that xid under the session lock,
 * release the session's enlistment and drop the table entry. RecoverAndReenlist asks the resource
 * for pending xids and re-enlists each DTC-format branch through its own instance. enlistDurable
 * must run before the callbacks, which use the xid it sets.
 */
using System;
using System.Collections;
using System.Text;
using System.Transactions;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace TIBCO.EMS
{
    /// <summary>
    /// Enlistment class to manage EMS connection enlistment in various System.Transactions(Distributed Transactions)
    /// </summary>
    internal class EMSResourceEnlistment : ISinglePhaseNotification, IEnlistmentNotification
    {
        
        #region Private Data Items
        
        // format id of the xids created for DTC transactions
        private const int DTC_XID_FORMAT_ID = 84736688;

        // transaction state set while a DTC outcome is in progress
        private const int TRANSACTION_INPROGRESS = 3;

        /// <summary>
        /// Resource-manager identity given to EnlistDurable, Reenlist and RecoveryComplete. It is
        /// an MD5 hash of server name plus client ID, so the same server, client ID and default
        /// encoding give the same GUID in a later process, letting Reenlist match branches enlisted
        /// earlier.
        /// </summary>
        private Guid rmGuid;

        /// <summary>
        /// Static and synchronized, so every enlistment in the process shares it; a second
        /// enlistDurable for the same transaction finds the first xid here instead of creating
        /// another.
        /// </summary>
        private static Hashtable txnXIDMap;
        /// <summary>
        /// Kept so the outcome callbacks can remove this transaction's entry from txnXIDMap.
        /// </summary>
        private string m_msdtcTxnIdentifier;

        #endregion

        static EMSResourceEnlistment() 
        {
            txnXIDMap = Hashtable.Synchronized(new Hashtable());
        }

        //
        // Utility function to convert recovery info data to string.
        //
        private string _RecoveryInfoToString(byte[] recoveryInfo)
        {
            // Each byte becomes one char of the same numeric value with no decoding, so bytes 0x41
            // 0x42 give "{ AB }".
            char[] info = new char[recoveryInfo.Length];
            for(int i=0; i < recoveryInfo.Length; i++)
                info[i] = (char)recoveryInfo[i];
            StringBuilder sb = new StringBuilder("{ ");
            sb.Append(new String(info));
            sb.Append(" }");
            return sb.ToString();
        }

        #region Private Constructor

        private EMSDTCResource m_dtcRes = null;
        private EMSDTCSession  m_dtcSess = null;
        private Transaction m_txn;
        /// <summary>
        /// Branch id used by every callback; set by enlistDurable, or by RecoverAndReenlist before
        /// Reenlist for recovered branches.
        /// </summary>
        private EMSXid xid=null;
        /// <summary>
        /// True on recovered branches, which were never started in this process, so Rollback must
        /// not end them.
        /// </summary>
        private bool inReenlistment = false;
        /// <summary>
        /// Set once Prepare has ended the branch so a later Rollback does not end it a second time;
        /// reset by each start.
        /// </summary>
        private bool branchEnded = false;
        
        /// <summary>
        /// Only computes the resource-manager GUID; xid stays null until enlistDurable or
        /// RecoverAndReenlist sets it.
        /// </summary>
        internal EMSResourceEnlistment(EMSDTCResource  dtcRes, EMSDTCSession dtcSess)
        {
            MD5    md5 = null;
            byte[] cHash = null;

            m_dtcRes = dtcRes;
            m_dtcSess = dtcSess;


            // Any failure here, including getting the connection, is rethrown as an EMSException
            // carrying just the original message.
            try
            {
                EMSDTCConnection conn = (EMSDTCConnection)dtcSess.getConnection();
                String serverName = conn.getServerName();
                String clientID   = conn.getClientID();

                String hashKey = serverName + clientID;

                // Create an instance of MD5 and get the hash value
                // for the hashKey string.

                md5= MD5.Create() ;
                // MD5 yields 16 bytes, exactly the length the Guid byte-array constructor
                // requires.
                cHash = md5.ComputeHash(Encoding.Default.GetBytes(hashKey));
    
                // Convert the byte array to a Guid and return it.
                rmGuid = new Guid(cHash);
                           
            }
            catch(Exception e)
            {
                throw new EMSException("EMSResourceEnlistment failure: " + e.Message);
            }
        }

        #endregion


        #region Private Methods
        //
        //Called when Connection factory when created and registers for recovery and enlistment for dtc transactions
        internal void RecoverAndReenlist()
        {
            bool gotRecoveredDTCTransaction = false;
            int numOfRecXids=0;
            EMSXid[] recoveredXids = null;

            lock (m_dtcSess._sessionLock)
            {
                try
                {
                    // Start and end scan flags together request the whole list of pending xids in
                    // one call.
                    recoveredXids =  m_dtcRes.recover(Tibemsx.TMSTARTRSCAN | Tibemsx.TMENDRSCAN | Tibemsx.TMNOFLAGS);
                }
                catch (Exception e)
                {
                    throw new EMSException("EMSResourceEnlistment failure: failed during recover: " + e.Message);
                }
            }

            // A null result counts as zero xids, so the loop body never runs.
            if(recoveredXids != null)
                numOfRecXids = recoveredXids.Length;
                
            try
            {
                inReenlistment = true;
                
                for(int count=0; count < numOfRecXids; count++)
                {
                    // Xids with any other format id are skipped.
                    if (recoveredXids[count].getFormatId() == DTC_XID_FORMAT_ID)
                    {
                        // This branch qualifier is handed to Reenlist as the recovery information.
                        byte[] branchQualifierFromDtc = recoveredXids[count].getBranchQualifier();
                                
                        if(!(branchQualifierFromDtc == null))
                        {
                            if(m_dtcSess._connection._traceTarget != 0)
                            {
                                Trace.Write(m_dtcSess._connection._traceTarget,
                                            "Recovered txn: xid={0}",
                                            new Object[1] {recoveredXids[count].ToString()});
                            }
                            // Each recovered branch gets its own enlistment with its xid set before
                            // Reenlist, because TransactionManager may call back Commit or Rollback
                            // during or after that call, and those use this field.
                            EMSResourceEnlistment recovered = new EMSResourceEnlistment(m_dtcRes, m_dtcSess);
                            recovered.xid = recoveredXids[count];
                            recovered.inReenlistment = true;
                            try 
                            {
                                // Failures of Reenlist are only traced; the loop goes on to the
                                // next xid.
                                TransactionManager.Reenlist(rmGuid, 
                                                         branchQualifierFromDtc,
                                                         recovered);
                            }
                            catch(TransactionException e)
                            {
                                if(m_dtcSess._connection._traceTarget != 0)
                                {
                                    Trace.Write(m_dtcSess._connection._traceTarget,
                                                "Reenlistment exception for xid={0} and TransactionException = {1}",
                                                new Object[2] {recoveredXids[count].ToString(),e.Message});
                                }
                            }
                            catch(ArgumentException e)
                            {
                                if(m_dtcSess._connection._traceTarget != 0)
                                {
                                    Trace.Write(m_dtcSess._connection._traceTarget,
                                                "Reenlistment exception for xid={0} and ArgumentException = {1}",
                                                new Object[2] {recoveredXids[count].ToString(),e.Message});
                                }
                            }
                            // Set even when Reenlist threw, so RecoveryComplete is still called
                            // once at least one DTC-format branch was seen.
                            gotRecoveredDTCTransaction = true;
                        }
                    }
                }
                // Cleared on this instance before RecoveryComplete; recovered branches keep their
                // own flag set. On an exception it stays true.
                inReenlistment = false;
                if(gotRecoveredDTCTransaction)
                    TransactionManager.RecoveryComplete(rmGuid);
            }
            catch(Exception e)
            {
                throw new EMSException("EMSResourceEnlistment failure:  failed during reenlist/enlist: " + e.Message);
            }
        }
       
        
        internal void enlistDurable(Transaction txn)
        {
            // The xid's global part is the text of a fresh GUID, 36 characters, so every new
            // transaction gets a distinct xid.
            Guid localId = Guid.NewGuid();
            int  flags   = Tibemsx.TMNOFLAGS;
            byte[]   buffer = Encoding.Default.GetBytes(localId.ToString()); 

            m_txn = txn;
            // Cloned so the identifier survives for removal from txnXIDMap after the outcome.
            m_msdtcTxnIdentifier = (String)txn.TransactionInformation.LocalIdentifier.Clone();
            
            if(txnXIDMap.ContainsKey(txn.TransactionInformation.LocalIdentifier))
            {
                xid = (EMSXid)txnXIDMap[txn.TransactionInformation.LocalIdentifier];
            }
            else
            {
                // create the Xid for this transaction
                xid = new EMSXid(DTC_XID_FORMAT_ID, buffer, buffer.Length, null, 0);
                txnXIDMap.Add(txn.TransactionInformation.LocalIdentifier, xid);
            }
            // call xa_start() to associate xid with this transaction branch.
            lock (m_dtcSess._sessionLock)
            {
                try
                {
                    // Associates the xid with this session's work; it is done under the session
                    // lock so no other session operation interleaves.
                    m_dtcRes.start(xid, flags);
                    branchEnded = false;
                }
                catch(Exception e)
                {
                    throw new EMSException("EMSResourceEnlistment failure:  xa start failed during enlistment: " + e.Message);
                }
            }

            //enlist in the DTC transaction as IEnlistmentNotification.
            //Call EMSResourceEnlistment.Commit() fn when dtc calls commit
            //Call EMSResourceEnlistment.Prepare() fn when dtc calls prepare

            try
            {
                // From here on the transaction manager calls Prepare and Commit or Rollback, or
                // SinglePhaseCommit, on this instance.
                txn.EnlistDurable(rmGuid, this,EnlistmentOptions.None);
            }
            catch(Exception e)
            {
                // If enlisting fails the started branch is ended with TMFAIL before the error is
                // rethrown, so it is not left active.
                m_dtcRes.end(xid, Tibemsx.TMFAIL);
                throw new EMSException("EMSResourceEnlistment failure:  failed during enlist: " + e.Message);
            }
        }

        #endregion

        #region IEnlistment implementation

        void IEnlistmentNotification.Commit(Enlistment enlistment)
        {
            bool gotAnException = false;
            lock (m_dtcSess._sessionLock)
            {
                try
                {
                    // The second argument is false here, after Prepare, and true in
                    // SinglePhaseCommit, where no prepare ran.
                    m_dtcRes.commit(xid, false);
                }
                catch (Exception e)
                {
                    gotAnException= true;

                    Trace.Write(m_dtcSess._connection._traceTarget,
                                "Commit failed for xid={0} and Exception = {1}",
                                new Object[2]{xid.ToString(), e.Message});
                }
                finally
                {
                    // Runs whether or not commit threw, so the session is always released from
                    // this enlistment.
                    m_dtcRes.dtcSession.clearEnlistment();
                            
                    // end session regardless off completion status
                    // of commit/rollback above.
                    if(!gotAnException)
                    {
                        // Done is withheld when commit threw.
                        enlistment.Done();
                    }

                    // Entry removed so a later transaction with the same identifier would not
                    // reuse this xid.
                    if(m_msdtcTxnIdentifier != null && txnXIDMap.ContainsKey(m_msdtcTxnIdentifier))
                        txnXIDMap.Remove(m_msdtcTxnIdentifier);

                }
            }
        }

        void IEnlistmentNotification.InDoubt(Enlistment enlistment)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        void IEnlistmentNotification.Prepare(PreparingEnlistment preparingEnlistment)
        {
            byte[] recoveryinfo; 
            lock (m_dtcSess._sessionLock)
            {
                // txn is ready to prepare, set txn state to inprogress
                // so any further ops on this session are rejected.
                m_dtcSess.setTxnState(TRANSACTION_INPROGRESS);
                try
                {
                    // The branch is ended with TMSUCCESS before prepare, and branchEnded is set at
                    // once so Rollback after a failed prepare skips its own end.
                    m_dtcRes.end(xid, Tibemsx.TMSUCCESS);
                    branchEnded = true;
                    // The manager's recovery information is stored with the prepared branch on the
                    // server, with its length.
                    recoveryinfo = preparingEnlistment.RecoveryInformation();
                    m_dtcRes.prepare(xid, recoveryinfo, recoveryinfo.Length);
                    // Votes prepared only after the server prepare returned without error.
                    preparingEnlistment.Prepared();
                  
                }
                catch(Exception e)
                {
                    // Any failure in end, recovery information or prepare votes rollback with that
                    // exception, then releases the session and drops the map entry.
                    preparingEnlistment.ForceRollback(e);
                   
                    m_dtcRes.dtcSession.clearEnlistment();
                    
                    if(txnXIDMap.ContainsKey(m_msdtcTxnIdentifier))
                        txnXIDMap.Remove(m_msdtcTxnIdentifier);
                }
            }
        }

        void IEnlistmentNotification.Rollback(Enlistment enlistment)
        {

            bool gotAnException = false;
            lock (m_dtcSess._sessionLock)
            {

                // Set before rolling back so further operations on the session are rejected.
                m_dtcSess.setTxnState(TRANSACTION_INPROGRESS);
                               
                try
                {
                    // Recovered branches were never started in this process, and a branch already
                    // ended for prepare is not active, so there is nothing to end.
                    if(!inReenlistment && !branchEnded)
                        m_dtcRes.end(xid, Tibemsx.TMFAIL);
                    // Runs for every branch, recovered or not, and whether or not end was called.
                    m_dtcRes.rollback(xid);
                }
                catch (Exception e)
                {
                    gotAnException= true;
                    Trace.Write(m_dtcSess._connection._traceTarget,
                                "Rollback failed for xid={0} and Exception = {1}",
                                new Object[2]{xid.ToString(), e.Message});
                }
                finally
                {
                    
                    m_dtcRes.dtcSession.clearEnlistment();
                    
                    // end session regardless off completion status
                    // of commit/rollback above.
                    if(!gotAnException)
                    {
                        enlistment.Done();
                    }

                    if(m_msdtcTxnIdentifier != null && txnXIDMap.ContainsKey(m_msdtcTxnIdentifier))
                        txnXIDMap.Remove(m_msdtcTxnIdentifier);
                }
            }
        }

        #endregion

        #region ISinglePhaseNotification implementation

        public void SinglePhaseCommit(SinglePhaseEnlistment singlePhaseEnlistment)
        {
            bool gotAnException = false;
            // Kept so Aborted can report the cause after the finally block releases the session.
            System.Exception anException = null;
            lock (m_dtcSess._sessionLock)
            {
                // txn is ready to commit, set txn state to inprogress
                // so any further ops on this session are rejected.
                m_dtcSess.setTxnState(TRANSACTION_INPROGRESS);

                try
                {
                    // One-phase path: the branch is ended and committed directly, with no prepare
                    // step.
                    m_dtcRes.end(xid, Tibemsx.TMSUCCESS);
                    m_dtcRes.commit(xid, true);
                }
                catch(Exception e)
                {
                    gotAnException= true;
                    anException = e;
                }
                finally
                {
                    m_dtcRes.dtcSession.clearEnlistment();
                    
                    // The manager always gets an outcome: Done on success, Aborted with the caught
                    // exception otherwise.
                    if(!gotAnException)
                        singlePhaseEnlistment.Done();
                    else
                        singlePhaseEnlistment.Aborted(anException);

                    // Removed in both cases, so the transaction's xid is not reused.
                    if(txnXIDMap.ContainsKey(m_msdtcTxnIdentifier))
                        txnXIDMap.Remove(m_msdtcTxnIdentifier);
                }
            }        
        }

        #endregion
    }
}
