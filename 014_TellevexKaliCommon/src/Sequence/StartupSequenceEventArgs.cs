using System;

namespace Tellevex.Kali.Common.Sequence
{
    /// <summary>
    /// Carries the startup step that is about to run.
    /// </summary>
    public class StartupSequenceEventArgs : EventArgs
    {
        public StartupSequenceEventArgs(IStartupSequenceItem item)
        {
            Item = item;
        }

        public IStartupSequenceItem Item { get; private set; }
    }
}
