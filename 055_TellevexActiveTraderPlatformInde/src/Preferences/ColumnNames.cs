/*
 * Supplies string identifiers for the order-status grid's columns and a catalogue of column
 * entries built from an embedded XML string. GetAllColumns parses ALL_COLUMNS on its first call,
 * keeps only column elements with a non-empty id attribute, and pairs each id with its desc text
 * as a ColumnInfo. It caches that sequence in a static field and returns it on every later call.
 * Most constant values equal an XML id, but the XML also lists "TradeDesc", which has no constant
 * here.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces;
using System.Linq;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences
{
  public static class ColumnNames
  {
    #region Public Fields

    public const string Action = "Action";
    public const string Account = "Account";
    public const string Ask = "Ask";
    public const string Basket = "Basket";
    public const string CancelDate = "CancelDate";
    public const string Symbol = "Symbol";
    public const string Status = "Status";
    public const string OrderType = "OrderType";
    public const string Description = "Description";
    public const string TIF = "TIF";
    public const string LastPrice = "LastPrice";
    public const string LastTick = "LastTick";
    public const string OrderNumber = "OrderNumber";
    public const string OrderDateTime = "OrderDateTime";
    public const string MarketSession = "MarketSession";
    public const string TradeType = "TradeType";
    public const string Destination = "Destination";
    /// <summary>
    /// The value is "ExchangeFund", which matches the XML id, not the member name.
    /// </summary>
    public const string ExchangeFundSymbol = "ExchangeFund";
    public const string ExchangeFundDescription = "ExchangeFundDescription";
    public const string SecurityDescription = "SecurityDescription";
    public const string CUSIP = "CUSIP";  
    public const string Currency = "Currency";
    public const string Bid = "Bid";
    public const string TrailingType = "TrailingType";
    public const string TrailAmount = "TrailAmount";
    public const string Conditions = "Conditions";
    public const string Quantity = "Quantity";
    public const string DisplayQuantity = "DisplayQuantity";
    public const string ISIN = "ISIN";
    #endregion Public Fields

    #region Private Fields

    /// <summary>
    /// Stays null until GetAllColumns first runs, and is never reset afterwards.
    /// </summary>
    private static IEnumerable<IOrderStatusColumnInfo> _allColumnInfo;

    #endregion Private Fields

    #region Public Methods
    public static IEnumerable<IOrderStatusColumnInfo> GetAllColumns()
    {
      if (_allColumnInfo == null)
      {
        // Only XElement.Parse runs here. Where, Select and Cast are deferred, so each enumeration
        // of the cached sequence builds new ColumnInfo objects from the same parsed tree. Every
        // element that passes the filter must carry a desc attribute, because its Value is read
        // directly.
        _allColumnInfo =
          XElement.Parse(ALL_COLUMNS)
            .Elements("column")
            .Where(c => (c.Attribute("id") != null && !string.IsNullOrEmpty(c.Attribute("id").Value)))
            .Select(c => new ColumnInfo { ColumnID = c.Attribute("id").Value, Description = c.Attribute("desc").Value })
            .Cast<IOrderStatusColumnInfo>();


      }
      // Returns the same cached query object on every call after the first.
      return _allColumnInfo;
    }
    #endregion Public Methods

    #region Private Fields
    /// <summary>
    /// The element order here sets the order that GetAllColumns yields. An entry with a missing or
    /// empty id is filtered out, so it never shows up as a column.
    /// </summary>
    private const string ALL_COLUMNS =
      @"<columns>
        <column id=""Symbol"" desc=""Symbol"" />
        <column id=""Action"" desc=""Action"" />
        <column id=""Status"" desc = ""Status"" />
        <column id=""OrderType"" desc = ""Order Type"" />
        <column id=""TradeDesc"" desc = ""Trade Description"" />
        <column id=""TIF"" desc = ""TIF"" />
        <column id=""Account"" desc = ""Account"" />
        <column id=""OrderDateTime"" desc = ""Order Time"" />
        <column id=""LastPrice"" desc = ""Last"" />
        <column id=""LastTick"" desc = ""Tick"" />
        <column id=""Bid"" desc = ""Bid"" />
        <column id=""Ask"" desc = ""Ask"" />
        <column id=""OrderNumber"" desc = ""Order Number"" />
        <column id=""MarketSession"" desc = ""Market Session"" />
        <column id=""CancelDate"" desc = ""Cancel Date"" />
        <column id=""Basket"" desc = ""Basket"" />
        <column id=""TradeType"" desc = ""Trade Type"" />
        <column id=""Destination"" desc = ""Destination"" />
        <column id=""ExchangeFund"" desc = ""Exchange Fund Symbol"" />
        <column id=""ExchangeFundDescription"" desc = ""Exchange Fund Description"" />
        <column id=""SecurityDescription"" desc = ""Security Description"" />
        <column id=""CUSIP"" desc = ""CUSIP/SEDOL"" />
        <column id=""ISIN"" desc = ""ISIN"" />   
        <column id=""Currency"" desc = ""Currency"" />
        <column id=""TrailingType"" desc = ""Trailing Value"" />
        <column id=""TrailAmount"" desc = ""Trail Amount"" />
        <column id=""Conditions"" desc = ""Conditions"" />
        <column id=""Quantity"" desc = ""Quantity"" />
        <column id=""DisplayQuantity"" desc = ""Display Quantity"" />
      </columns>";
    #endregion Private Fields

    #region Nested Types

    /// <summary>
    /// Plain settable holder that GetAllColumns fills from one XML element's id and desc.
    /// </summary>
    public class ColumnInfo : IOrderStatusColumnInfo
    {

      #region Public Properties

      public string ColumnID { get; set; }
      public string Description { get; set; }

      #endregion Public Properties
    }
    #endregion Nested Types
  }
}
