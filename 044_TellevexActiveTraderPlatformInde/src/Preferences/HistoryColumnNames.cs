/*
 * Builds the catalogue of columns the History grid can offer from a fixed XML string, turning each
 * column element into a HistoryColumnInfo carrying its ID, caption, width and whether it is shown
 * by default. The catalogue is created on the first call to GetAllColumns and kept in a static
 * field, and the preference classes read it to work out the default column layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences
{
    public static class HistoryColumnNames
    {
        /// <summary>
        /// Eighteen columns, of which the nine marked isdefault T (Date through Type) start
        /// selected. Every element must carry width, isdefault, id and desc: the query below checks
        /// only id for null, and Convert.ToInt32 throws on a width that is not a whole number.
        /// </summary>
        private const string ALL_COLUMNS = @"<columns>
                                            <column width=""79"" isdefault=""T"" id=""Date"" desc=""Date"" />
                                            <column width=""154"" isdefault=""T"" id=""Description"" desc=""Description"" />
                                            <column width=""76"" isdefault=""T"" id=""Symbol"" desc=""Symbol"" />
                                            <column width=""66"" isdefault=""T"" id=""Quantity"" desc=""Quantity"" />
                                            <column width=""91"" isdefault=""T"" id=""Price"" desc=""Price"" />
                                            <column width=""105"" isdefault=""T"" id=""Amount"" desc=""Amount"" />
                                            <column width=""82"" isdefault=""T"" id=""Commission"" desc=""Commission"" />
                                            <column width=""48"" isdefault=""T"" id=""Fees"" desc=""Fees"" />
                                            <column width=""49"" isdefault=""T"" id=""Type"" desc=""Type"" />
                                            <column width=""262"" isdefault=""F"" id=""Security Description"" desc=""Security Description"" />
                                            <column width=""102"" isdefault=""F"" id=""Settlement Date"" desc=""Settlement Date"" />
                                            <column width=""106"" isdefault=""F"" id=""Accrued Interest"" desc=""Accrued Interest"" />
                                            <column width=""155"" isdefault=""F"" id=""Account"" desc=""Account"" />                                            
                                            <column width=""86"" isdefault=""F"" id=""Basket Name"" desc=""Basket Name"" />
                                            <column width=""66"" isdefault=""F"" id=""Currency"" desc=""Currency"" />
                                            <column width=""100"" isdefault=""F"" id=""CUSIP"" desc=""CUSIP"" />
                                            <column width=""65"" isdefault=""F"" id=""SEDOL"" desc=""SEDOL"" />
                                            <column width=""100"" isdefault=""F"" id=""ISIN"" desc=""ISIN"" />
                                            </columns>";

        /// <summary>
        /// Holds the query built on the first call; being public and static, it is shared by every
        /// caller and any code can replace it.
        /// </summary>
        public static IEnumerable<IHistoryColumnInfo> _allColumnInfo;

        public static IEnumerable<IHistoryColumnInfo> GetAllColumns()
        {
            // Only XElement.Parse runs here. The Elements, Where and Select steps are deferred, so
            // each enumeration of the returned sequence runs Select again and yields new
            // HistoryColumnInfo objects. A change to IsSelected on objects from one enumeration is
            // therefore not seen in the next.
            if (_allColumnInfo == null)
            {
                _allColumnInfo = XElement.Parse(ALL_COLUMNS)
                    .Elements("column")
                    // ignore columns without ID specified
                    .Where(c => c.Attribute("id") != null && !string.IsNullOrEmpty(c.Attribute("id").Value))
                    //now create actual columns
                    .Select(c => new HistoryColumnInfo()
                    {
                        ColumnID = c.Attribute("id").Value,
                        Text = c.Attribute("desc").Value,
                        IsEnabled = c.Attribute("id").Value != "Date" && c.Attribute("id").Value != "Description",     // "Date and "Description" can not be unselected
                        IsSelected = c.Attribute("isdefault").Value == "T",
                        ColumnWidth = Convert.ToInt32(c.Attribute("width").Value)
                    }
                );
            }

            return _allColumnInfo;
        }
    }
}
