/*
 * A ResourceDictionary that loads each source URI once per process and reuses it. The first
 * instance to set a given Source loads it and registers itself in a static cache. Later instances
 * with the same URI merge the cached dictionary instead of loading it again. In the designer the
 * cache is bypassed and the base loading runs every time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    public class SharedResourceDictionary : ResourceDictionary
    {
        /// <summary>
        /// Keyed by the URI exactly as assigned to Source, so two different spellings of the same
        /// resource are cached separately.
        /// </summary>
        public static Dictionary<Uri, ResourceDictionary> SharedDictionaries = new Dictionary<Uri, ResourceDictionary>();
        private static readonly object SharedDictionaryLock = new object();
        /// <summary>
        /// Outside design mode the getter returns this copy, because base.Source stays unset when
        /// the cached dictionary is merged instead of loaded.
        /// </summary>
        private Uri _sourceUri;
        private static bool? _isInDesignMode;

        public new Uri Source
        {
            get
            {
                if (IsInDesignMode)
                {
                    return base.Source;
                }
                else
                {
                    return _sourceUri;
                }
            }
            set
            {
                if (!IsInDesignMode)
                {
                    _sourceUri = new Uri(value.OriginalString, UriKind.RelativeOrAbsolute);

                    // The lock makes the check and the add atomic within this setter, so two
                    // instances setting the same URI concurrently cannot both load it.
                    lock (SharedDictionaryLock)
                    {
                        if (!SharedDictionaries.ContainsKey(value))
                        {
                            // The dictionary is not yet loaded, load it by setting
                            // the source of the base class
                            base.Source = value;

                            // add it to the cache
                            SharedDictionaries.Add(value, this);
                        }
                        else
                        {
                            // The dictionary was already loaded, 
                            // add it to the merged dictionaries instead
                            this.MergedDictionaries.Add(SharedDictionaries[value]);
                        }
                    }
                }
                else
                {
                    base.Source = value;
                }
            }
        }

        public static bool IsInDesignMode
        {
            get
            {
                if (!_isInDesignMode.HasValue)
                {
                    var prop = DesignerProperties.IsInDesignModeProperty;
                    // Read once from the default metadata of IsInDesignModeProperty for
                    // FrameworkElement and kept in a static field for the rest of the process.
                    _isInDesignMode
                        = (bool)DependencyPropertyDescriptor.FromProperty(prop, typeof(FrameworkElement))
                            .Metadata.DefaultValue;
                }
                return _isInDesignMode.Value;
            }
        }
    }
}
