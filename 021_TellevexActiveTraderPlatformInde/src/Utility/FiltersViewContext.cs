/*
 * Identifies a filters view or item provider by a name; two contexts are equal when their names
 * match.
 */
using System;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    /// <summary>
    /// Creates the unique context for Filters Views
    /// </summary>
    public class FiltersViewContext : IEquatable<FiltersViewContext>
    {
        private readonly string _viewName;

        public FiltersViewContext(string viewName)
        {
            _viewName = viewName;
        }

        public string ViewName
        {
            get { return _viewName; }
        }

        public bool Equals(FiltersViewContext other)
        {
            if (other == null)
            {
                return false;
            }
            // A null or empty name matches nothing. Such a context is not even equal to itself, so
            // it supports no builder or provider.
            if (string.IsNullOrEmpty(other.ViewName))
            {
                return false;
            }
            return other.ViewName == ViewName;
        }
    }
}
