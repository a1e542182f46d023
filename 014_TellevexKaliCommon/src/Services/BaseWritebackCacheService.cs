using System;
using System.Linq;
using System.Threading;
using Tellevex.Kali.Common.Abstractions;
using System.ComponentModel.Composition;

namespace Tellevex.Kali.Common.Services
{
    /// <summary>
    /// A cache that batches up saves to reduce server load and provides a background thread to persist unsaved caches.
    /// Any class that uses this must CALL Shutdown() to stop the worker thread.
    /// </summary>
    public abstract class BaseWritebackCacheService : BaseHttpService, ICache, IDisposable
    {
        protected Thread _workerThread;
        protected EventWaitHandle _writeWaitHandle = new AutoResetEvent(false);
        protected EventWaitHandle _waitHandle = new AutoResetEvent(false);

        protected bool _shutdown;

        protected DateTime _lastEditTime;

        public BaseWritebackCacheService(IConfiguration configuration, ILog logger) 
            : base (configuration, logger)
        {
            // The thread is created but not started here; a derived class starts it. Shutdown
            // joins it, so it must have been started before Dispose or Shutdown is called.
            _workerThread = new Thread(new ThreadStart(BackgroundWritebackDelegate));
            _shutdown = false;
        }

        protected abstract void BackgroundWritebackDelegate();
        protected abstract void SynchronousWriteback();

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue 
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        private bool disposed = false;

        /// <summary>
        /// Shutdown runs before the wait handles are disposed, because the worker may still be
        /// waiting on them until Join returns.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    Shutdown();
                    _writeWaitHandle.Dispose();
                    _waitHandle.Dispose();
                }
            }
            disposed = true;
        }

        #endregion


        #region ICache Members

        public virtual void Flush()
        {
            SynchronousWriteback();
        }

        public void Shutdown()
        {
            // The flag is set before the handle is signalled, so a worker woken by Set sees the
            // shutdown request rather than another write request.
            _shutdown = true;
            _writeWaitHandle.Set();
            _workerThread.Join();
        }

        #endregion

        #region ICache Members


        /// <summary>
        /// This base class never caches reads: GetData always returns null and Add keeps nothing.
        /// </summary>
        public T GetData<T>(string key) where T : class
        {
            return null;
        }

        public void Add<T>(string key, T item)
        {
            //nothing to do here.
        }

        #endregion
    }
}
