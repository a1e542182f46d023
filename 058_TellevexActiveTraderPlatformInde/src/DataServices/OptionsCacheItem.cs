/*
 * Collects an option chain and its option roots for one request, with a state, a completion
 * callback and an interlocked reference count that starts at 1 for the creator. GetOptionRoot
 * hands out the root object for a symbol. It creates and stores that object on first use, so later
 * calls for the same root share it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public class OptionsCacheItem
    {
        int _refCount;

        public OptionsCacheItem()
        {
            AddRef();
            OptionChain = new List<BusinessObjects.OptionLeg>();
            OptionRoots = new Dictionary<string,BusinessObjects.OptionRoot>();
            State = CacheItemState.Inflight;
            OptionType = BusinessObjects.OptionTypes.RootOption;
        }

        public List<BusinessObjects.OptionLeg> OptionChain { get; set; }

        public Dictionary<string, BusinessObjects.OptionRoot> OptionRoots { get; set; }

        public Action<string> ResponseCompleteCallback { get; set; }

        public CacheItemState State { get; set; }

        public BusinessObjects.OptionTypes OptionType { get; set; }

        public int RefCount
        {
            get { return _refCount; }
        }

        public void AddRef()
        {
            Interlocked.Increment(ref _refCount);
        }

        public void RemoveRef()
        {
            Interlocked.Decrement(ref _refCount);
        }

        /// <summary>
        /// Keys roots by the part of the symbol before the first '.', so "ABC.X" and "ABC" both map
        /// to the root stored under "ABC". A null rootSymbol throws at the Contains call.
        /// </summary>
        public BusinessObjects.OptionRoot GetOptionRoot(string rootSymbol)
        {
            BusinessObjects.OptionRoot optionRoot = null;

            if (rootSymbol.Contains("."))
            {
                rootSymbol = rootSymbol.Substring(0, rootSymbol.IndexOf('.'));
            }

            if (!OptionRoots.TryGetValue(rootSymbol, out optionRoot))
            {
                optionRoot = new BusinessObjects.OptionRoot();
                OptionRoots.Add(rootSymbol, optionRoot);
            }

            return optionRoot;
        }
    }
}
