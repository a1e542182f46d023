using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Sequence;
using Tellevex.Kali.Common.Services;
using Tellevex.Kali.Common.Util;
using Tellevex.ActiveTrader.WPF.ATP.Modules.Login.Sequence;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Shell
{
    /// <summary>
    /// Decides what follows the start-up sequence and a close request of the shell. The sequence
    /// result either shows the shell or ends the program; a close request runs the shutdown items
    /// and releases the container, unless an item declines. What showing and ending mean is handed
    /// in by the application, so this class holds no UI type.
    /// </summary>
    public class SequenceRunner
    {
        private readonly Action _showShell;
        private readonly Action _shutDown;
        private readonly List<IInitializeDataService> _dataServices = new List<IInitializeDataService>();
        /// <summary>1 from a close that its shutdown items accepted until the logout has answered.</summary>
        private int _closing;
        /// <summary>Set once the program exits, so the shell's close that follows asks nothing of the disposed container.</summary>
        private bool _exited;

        public SequenceRunner(Action showShell, Action shutDown)
        {
            _showShell = showShell;
            _shutDown = shutDown;
            MessagingService<ApplicationStateSubject>.Instance.Subscribe(subject =>
            {
                if (subject == ApplicationStateSubject.ShutdownCompleted && Interlocked.Exchange(ref _closing, 0) == 1)
                {
                    Exit();
                }
            });
        }

        /// <summary>
        /// Runs the start-up sequence (login, then the upgrade check). Its items do their UI work
        /// through UISync and wait for it, so this is called off the UI thread. A false result
        /// (login cancelled or failed, a required upgrade being installed) ends the program.
        /// Otherwise the data services start, each with the settings section named after its
        /// class, the shell is shown and the end of the start-up sequence is published.
        /// </summary>
        public void Start()
        {
            if (!ClassFactory.CreateInstance<IStartupSequence>().Invoke())
            {
                _shutDown();
                return;
            }

            IConfiguration configuration = ClassFactory.CreateInstance<IConfiguration>();
            foreach (IInitializeDataService service in ClassFactory.Container.GetExportedValues<IInitializeDataService>())
            {
                service.Initialize(configuration.GetDictionary(service.GetType().Name));
                _dataServices.Add(service);
            }
            _showShell();
            MessagingService<ApplicationStateSubject>.Instance.NotifyObservers(ApplicationStateSubject.StartSequenceEnd);

            // The session of this login is the one in force: from now on the keep-alive follows
            // the user's activity. When the session expires, the login shows again.
            MessagingService<ApplicationStateSubject>.Instance.NotifyObservers(ApplicationStateSubject.concurrentSessionDetectedMsg);
            MessagingService<ApplicationStateSubject>.Instance.Subscribe(subject =>
            {
                if (subject == ApplicationStateSubject.LoginRequired)
                {
                    new Thread(Relogin) { IsBackground = true, Name = "Relogin" }.Start();
                }
            });
        }

        /// <summary>
        /// The session has expired (sessionExpiryMsg, Redisplay_Login_Dialog): the login item
        /// shows its re-login form over the shell. After a login the keep-alive is told that the
        /// session is initialized again; a cancelled login ends the program as closing the shell
        /// does (see Exit). The shell's own close then lets it go.
        /// </summary>
        private void Relogin()
        {
            ClassFactory.CreateInstance<SessionModel>().IsLoginWindowExpired = true;
            IStartupSequenceItem login = ClassFactory.Container.GetExportedValues<IStartupSequenceItem>().OfType<LoginSequenceItem>().Single();
            if (login.Invoke())
            {
                MessagingService<ApplicationStateSubject>.Instance.NotifyObservers(ApplicationStateSubject.sessionInitializationCompleteMsg);
            }
            else
            {
                Exit();
            }
        }

        /// <summary>
        /// Handles a close request of the shell. The layout, which is no exported shutdown item,
        /// confirms first (it offers to save the layout and closes its windows); then the shutdown
        /// sequence confirms and invokes its items. Returns false, leaving everything running,
        /// when one of them declines; otherwise true lets the shell close. The login item sends
        /// the logout and publishes ShutdownCompleted once it has answered; only then does the
        /// program exit (see Exit), so that the logout still finds the container.
        /// </summary>
        public bool Close(IShutdownSequenceItem layout)
        {
            if (_exited)
            {
                return true;
            }
            if (layout != null && !layout.Confirm())
            {
                return false;
            }
            _closing = 1;
            if (!ClassFactory.CreateInstance<IShutdownSequence>().Invoke())
            {
                _closing = 0;
                return false;
            }
            if (layout != null)
            {
                layout.Invoke();
            }
            return true;
        }

        /// <summary>
        /// The data services stop, the application's exit is published, the container is
        /// disposed and the program ends.
        /// </summary>
        private void Exit()
        {
            _exited = true;
            foreach (IInitializeDataService service in _dataServices)
            {
                service.FinalizeService();
            }
            MessagingService<ApplicationStateSubject>.Instance.NotifyObservers(ApplicationStateSubject.ApplicationExit);
            ClassFactory.Dispose();
            _shutDown();
        }
    }
}
