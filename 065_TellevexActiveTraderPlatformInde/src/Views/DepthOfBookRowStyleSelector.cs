/*
 * Picks a row Style for depth-of-book grid rows from two inputs: the item's ColorGroup, which
 * becomes a level number from 1 to 7, and the book color scheme from the injected preferences,
 * which becomes the name suffix. The static constructor reads every named style from the
 * application resources once into a dictionary. Each SelectStyle call builds a name such as
 * "DepthofBookLevel3RowStyle_Blue" and looks it up there. The instance constructor must fill
 * DTPreferences through MEF before SelectStyle runs, because SelectStyle reads it on every call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Util;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    public class DepthOfBookRowStyleSelector : StyleSelector
    {
        /// <summary>
        /// Runs once, before the first instance is used, so Application.Current and its resources
        /// must already be loaded by then. Styles are cached by name, and a later change to the
        /// resources is not seen.
        /// </summary>
        static DepthOfBookRowStyleSelector()
        {
            _rowStyleNames = new List<String> { "DepthofBookLevel1RowStyle_Blue", 
                                                "DepthofBookLevel2RowStyle_Blue",
                                                "DepthofBookLevel3RowStyle_Blue",
                                                "DepthofBookLevel4RowStyle_Blue",
                                                "DepthofBookLevel5RowStyle_Blue",
                                                "DepthofBookLevel6RowStyle_Blue",
                                                "DepthofBookLevel7RowStyle_Blue",
                                                "DepthofBookLevel1RowStyle_Industry", 
                                                "DepthofBookLevel2RowStyle_Industry",
                                                "DepthofBookLevel3RowStyle_Industry",
                                                "DepthofBookLevel4RowStyle_Industry",
                                                "DepthofBookLevel5RowStyle_Industry",
                                                "DepthofBookLevel6RowStyle_Industry",
                                                "DepthofBookLevel7RowStyle_Industry"};

            _rowStyles = new Dictionary<String, Style>();

            foreach (String styleName in _rowStyleNames)
            {
                // A resource that is missing or is not a Style is stored as null by the "as" cast,
                // and SelectStyle later returns that null for rows of that level.
                _rowStyles.Add(styleName, Application.Current.Resources[styleName] as Style);
            }           
        }

        [Import]
        public IDirectedTradePreferences DTPreferences
        {
            get;
            set;
        }

        public DepthOfBookRowStyleSelector()
        {
            // Fills the [Import] DTPreferences property from the shared container. Without this,
            // reading BookColorScheme in SelectStyle would throw a NullReferenceException.
            ClassFactory.Container.SatisfyImportsOnce(this);
        }

        public override Style SelectStyle(Object item, DependencyObject container)
        {
            // This empty Style is what callers get for any item that is not a DepthOfBookItem.
            Style retValue = new Style();
            
            // The lookup at the end only succeeds for "Blue" or "Industry", the two suffixes
            // cached above. Any other scheme makes the dictionary indexer throw
            // KeyNotFoundException.
            String bookColorScheme = DTPreferences.BookColorScheme;

            String rowStyleName = "";

            DepthOfBookItem dbItem = item as DepthOfBookItem;

            if (dbItem != null)
            {
                // Level 6 is the default branch and SecondLastCombination maps to level 7. For
                // example, ColorGroup LastItem with scheme "Industry" gives
                // "DepthofBookLevel1RowStyle_Industry".
                switch (dbItem.ColorGroup)
                {
                    case (int)DepthOfBookColorGroup.LastItem:
                        rowStyleName = "DepthofBookLevel1RowStyle_" + bookColorScheme;
                        break;
                    case (int)DepthOfBookColorGroup.SecondLastCancelledOnly:
                        rowStyleName = "DepthofBookLevel2RowStyle_" + bookColorScheme;
                        break;
                    case (int)DepthOfBookColorGroup.SecondLastNewOnly:
                        rowStyleName = "DepthofBookLevel3RowStyle_" + bookColorScheme;
                        break;
                    case (int)DepthOfBookColorGroup.SecondLastTransitioningToNew:
                        rowStyleName = "DepthofBookLevel4RowStyle_" + bookColorScheme;
                        break;
                    case (int)DepthOfBookColorGroup.SecondLastTransitioningToCancelled:
                        rowStyleName = "DepthofBookLevel5RowStyle_" + bookColorScheme;
                        break;
                    case (int)DepthOfBookColorGroup.SecondLastCombination:
                        rowStyleName = "DepthofBookLevel7RowStyle_" + bookColorScheme;
                        break;
                    default:
                        rowStyleName = "DepthofBookLevel6RowStyle_" + bookColorScheme;
                        break;
                }

                retValue = _rowStyles[rowStyleName];
            }
            
            return retValue;
        }

        /// <summary>
        /// Static field initializers run before the static constructor body, so these nulls are
        /// replaced rather than overwriting the filled collections.
        /// </summary>
        private static List<String> _rowStyleNames = null;

        private static Dictionary<String, Style> _rowStyles = null;
    }
}
