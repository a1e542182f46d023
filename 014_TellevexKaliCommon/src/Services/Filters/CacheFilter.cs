/*
 * Answers service calls whose parameters implement ICacheable from an ICache, and stores the
 * service's data after the call. Initialize must run first. It resolves the cache through
 * ClassFactory, using the cacheTypeName property as the contract name, such as the name
 * SimpleCache is exported under.
 */
using System;
using Tellevex.Kali.Common.Abstractions;
using System.ComponentModel.Composition;
using Tellevex.Kali.Common.Util;

namespace Tellevex.Kali.Common.Services.Filters
{
    [Export("Tellevex.Kali.Common.Services.Filters.CacheFilter", typeof(IFilter<RequestFilterChainContext>))]
    public class CacheFilter: IFilter<RequestFilterChainContext>, IInitialize
    {

        #region IInitialize Members

        private ICache Cache { get; set; }
        
        [Import]
        public ILog Logger{ get; set; }

        // cache type name
        public bool Initialize(Abstractions.ConfigurationDictionary properties)
        {
            string cacheTypeName;

            // A missing cacheTypeName is logged and thrown, so Initialize never returns normally
            // with Cache unset.
            if (properties.TryGetValue("cacheTypeName", out cacheTypeName))
	        {
                Cache = ClassFactory.CreateInstance<ICache>(cacheTypeName);
	        }
            else
            {
                ArgumentException exception = new ArgumentException("No cacheType specified for CacheFilter");
                Logger.Error("CacheFilter", exception);
                throw exception;
            }
            return true;
        }

        #endregion

        #region IFilter<ServiceInvocationContext> Members

        public bool Process(ref RequestFilterChainContext context)
        {
            if (context.Params == null)
            {
                return true;
            }

            // Matched by full interface name, case-sensitively. Parameters that lack the interface
            // pass through untouched.
            Type cacheableInterface = context.Params.GetType().GetInterface("Tellevex.Kali.Common.Abstractions.ICacheable", false);

            if(cacheableInterface == null)
            {
                return true;
            }

            string key =  cacheableInterface.GetProperty("CacheKey").GetValue(context.Params, null).ToString();
            if(context.BeforeService)
            {
                object cached = Cache.GetData<object>(key);
                if(cached != null)
                {
                    context.Data = cached;
                    // A cache hit fills context.Data and returns false. Every other path returns
                    // true.
                    return false;
                }
            }
            else
            {
                // Null data is never stored, so a later call with the same key still reaches the
                // service.
                if(context.Data != null)
                {
                    Cache.Add(key, context.Data);
                }
            }

            return true;
        }

        #endregion
    }
}
