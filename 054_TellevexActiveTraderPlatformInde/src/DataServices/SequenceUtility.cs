using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.Configuration;
using System.Threading;
using Tellevex.Kali.Common.Util;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Numbers the symbols in the order they are first asked for, so a batch of quotes can tell
    /// which of its symbols came first and last.
    /// </summary>
    public interface ISequenceUtility
    {
        int GetSeqNum(string symbol);
    }

    [Export(typeof(ISequenceUtility))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SequenceUtility : ISequenceUtility
    {
        private readonly ConcurrentDictionary<string, int> _numbers = new ConcurrentDictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private int _last;

        /// <summary>The symbol's number; a symbol not seen before gets the next one.</summary>
        public int GetSeqNum(string symbol)
        {
            return _numbers.GetOrAdd(symbol ?? string.Empty, s => Interlocked.Increment(ref _last));
        }
    }

    /// <summary>
    /// The one instance of a part the program's container holds (ClassFactory).
    /// </summary>
    public static class ObjectFactory<T>
    {
        public static T Instance
        {
            get { return ClassFactory.CreateInstance<T>(); }
        }
    }

    /// <summary>
    /// Settings the option quotes read from the program's appSettings.
    /// </summary>
    public class ConfigurationSettings
    {
        private static readonly ConfigurationSettings _current = new ConfigurationSettings();

        public static ConfigurationSettings Current
        {
            get { return _current; }
        }

        /// <summary>The ledger code (appSettings "QuoteLEC") given to quotes at the ends of a batch; empty when unset.</summary>
        public string QuoteLEC
        {
            get { return ConfigurationManager.AppSettings["QuoteLEC"] ?? string.Empty; }
        }
    }
}
