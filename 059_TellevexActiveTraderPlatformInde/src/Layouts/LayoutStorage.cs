/*
 * Stores layout lists in ILayoutPreferences.Layouts and sends a save request to the preference
 * service after each write. As a preference migration, it rewrites QuoteView tool settings in the
 * stored layouts when the product version is below 3.0. MigratePreferences reads the layouts
 * through LoadLayouts and writes them back directly, without a save request.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Windows;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.CommonUI.Services;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Layouts
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ILayoutStorage))]
    [Export(typeof(IPreferenceMigration))]
    public class LayoutStorage : ILayoutStorage, IPreferenceMigration
    {
        private readonly ILog _logger;
        private readonly Lazy<IPreferenceService> _preferenceService;
        private readonly ILayoutPreferences _layoutPreferences;

        [ImportingConstructor]
        public LayoutStorage(Lazy<IPreferenceService> preferenceService, ILayoutPreferences layoutPreferences, ILog logger)
        {
            _preferenceService = preferenceService;
            _layoutPreferences = layoutPreferences;
			_logger = logger;
        }

        public bool LoadLayouts(string location, out List<LayoutProperties> layouts)
        {
            bool loaded = false;
            // The out list is always non-null, and it is empty when preferences are missing or
            // copying throws. Only a completed copy returns true.
            layouts = new List<LayoutProperties>();

            try
            {
                if (_layoutPreferences != null && _layoutPreferences.Layouts != null)
                {
                    _layoutPreferences.Layouts.CopyTo(layouts);
                    loaded = true;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
            }

            return loaded;

        }

        public bool SaveLayouts(string location, List<LayoutProperties> layouts)
        {
            bool saved = false;
            // LayoutContents is built outside the try, so an exception from its constructor
            // reaches the caller instead of being logged.
            var dataToSave = new LayoutContents(layouts);
            try
            {
                if (dataToSave != null)
                {
                    _layoutPreferences.Layouts = dataToSave;
                    // Request save
                    var req = new Tellevex.Kali.Common.Abstractions.Request<object, ResponseWrapper<bool>>();
                    // The preference service is created lazily here, on the first save.
                    req.Invoke(_preferenceService.Value);
                    saved = true;
                }
            }
            catch (Exception e)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), "Unable to save layouts", e);
            }

            return saved;
        }

        #region Implementation of IPreferenceMigration

	    public bool MigratePreferences(Version activeTraderVersion, Version productVersion)
	    {
		    var setDirty = false;
		    var atpRequired = new Version(3, 0);
		    // A null product version, or one of 3.0 or above, skips migration and returns false.
		    if (productVersion != null && productVersion < atpRequired)
		    {
			    var layouts = new List<LayoutProperties>();
			    if (LoadLayouts(string.Empty, out layouts))
			    {
				    foreach (var layout in layouts)
				    {
						// Migration to remove collapsible view.
					    var quotes = layout.Contents.Where(a => a.ContractName == "QuoteView");
					    if (!quotes.Any())
						    continue;
					    foreach (var quote in quotes)
					    {
						    quote.CanCollapse = false;
						    if (quote.IsCollapsed)
						    {
							    quote.IsCollapsed = false;
							    quote.ToolSize = new Size(quote.ToolSize.Width, quote.CollapsedHeight);
						    }
							else
						    {
								// Perform an explicit migration
							    quote.ToolSize = new Size(quote.ToolSize.Width, 579);
						    }

						    setDirty = true;
					    }



				    }

				    // Layouts are written back only when at least one QuoteView changed, and the
				    // same flag is returned.
				    if (setDirty)
				    {
					    _layoutPreferences.Layouts = new LayoutContents(layouts);
				    }
			    }
		    }

		    return setDirty;
	    }
	    #endregion
    }

}
