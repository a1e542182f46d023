/*
 * Keeps the orders grid's settings, column list and sort list in a preference store, reached
 * through the base class indexer keyed by preference type and a fixed name. Each getter reads the
 * stored value; when it is missing (or, for the lists, empty), the getter writes a default through
 * the matching setter and returns what it reads back. A setter writes only when the new value
 * compares unequal to the stored one. Update replaces all three values and then raises change
 * notifications for Settings, Columns and SortedBy. RestoreToDefault writes the three defaults
 * without calling RaisePropertyChanged itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;
using System.Runtime.Serialization;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences
{
  [Export(typeof(IOrdersPreferences))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  [DataContract(Name = "ordersPreferences", Namespace = "")]
  public class OrdersPreferences : BasePreferenceData, IOrdersPreferences, INotifyPropertyChanged
  {
    #region Public Constructors

    [ImportingConstructor]
    public OrdersPreferences([Import]IPreferenceDataStore preferenceDataStore, [Import] ILog logger)
      : base(preferenceDataStore, logger, true)
    {
      // Every read and write in this class uses this type, set once here after the base
      // constructor runs.
      defaultType = PreferenceType.Global;
    }

    #endregion Public Constructors

      #region Private Fields

      private const string PREF_SETTINGS = "OrderSettings";
      private const string PREF_COLUMNS = "OrderColumns";
      private const string PREF_SORTEDBY = "OrderSortedBy";

      /// <summary>
      /// RestoreSortToDefault sorts on this column.
      /// </summary>
      public const string DefaultColumnID = "OrderDateTime";
      public const string OrderTypeColumnID = "OrderType";
      public const string TradeDescColumnID = "TradeDesc";
      public const string TIFColumnID = "TIF";
      public const string AccountColumnID = "Account";
      public const string SymbolColumnID = "Symbol";
      public const string ActionColumnID = "Action";
      public const string StatusColumnID = "Status";

      private static PropertyChangedEventArgs SettingsPropertyEventArgs = new PropertyChangedEventArgs("Settings");
      private static PropertyChangedEventArgs ColumnsPropertyEventArgs = new PropertyChangedEventArgs("Columns");
      private static PropertyChangedEventArgs SortedByPropertyEventArgs = new PropertyChangedEventArgs("SortedBy");

      /// <summary>
      /// Lets Update report all three properties in a single RaisePropertyChanged call.
      /// </summary>
      private static PropertyChangedEventArgs[] AllPropertiesEventArgs =
        new[] { SettingsPropertyEventArgs, ColumnsPropertyEventArgs, SortedByPropertyEventArgs };

      public const string SettingsPropertyName = "Settings";
      public const string ColumnsPropertyName = "Columns";
      public const string SortedByPropertyName = "SortedBy";

      private PreferenceType defaultType;
      #endregion Private Fields

      #region Public Properties

      [DataMember(Name = "settings")]
      public OrdersSettingsPreference OrderSettings
    {
      get
      {

        OrdersSettingsPreference settings = GetBaseSettings();

        if (settings == null)
        {
          // Writes the default through the setter, and the second read returns it, so a missing
          // value is stored rather than only returned.
          RestoreSettingsToDefault();
          settings = GetBaseSettings();
        }

        return settings;
      }
        set
        {
          OrdersSettingsPreference cur = GetBaseSettings();
          // When the value compares equal to the stored one, the store is not touched, so passing
          // back the same instance after editing it in place writes nothing.
          if (cur != value)
          {
            base[defaultType, PREF_SETTINGS] = value;
          }
        }
      }
      [DataMember(Name = "columns")]
      public List<OrdersColumnPreference> OrderColumns
      {
        get
        {

          List<OrdersColumnPreference> columns = GetBaseColumns();
          // An empty list is treated like a missing one and replaced by the default columns.
          if (columns == null || columns.Count == 0)
          {
            RestoreColumnsToDefault();
            columns = GetBaseColumns();
          }

          return columns;
        }
        set
        {
          List<OrdersColumnPreference> cur = GetBaseColumns();
          if (cur != value)
          {
            base[defaultType, PREF_COLUMNS] = value;
          }
        }
      }
      [DataMember(Name = "sortedBy")]
      public List<OrdersSortedColumnPreference> OrderSortedBy
      {
        get
        {

          List<OrdersSortedColumnPreference> sortedBy = GetBaseSortedBy();
          if (sortedBy == null || sortedBy.Count == 0)
          {
            RestoreSortToDefault();
            sortedBy = GetBaseSortedBy();
          }

          return sortedBy;
        }
        set
        {
          List<OrdersSortedColumnPreference> cur = GetBaseSortedBy();
          if (cur != value)
          {
            base[defaultType, PREF_SORTEDBY] = value;
          }
        }
      }
      public int OrderNearingExpirationAlertDays
      {
        get
        {
          object storedDays = base[defaultType, "OrderNearingExpirationAlertDays"];
          if (storedDays == null)
          {
            // Falls back to 1 when nothing is stored. A stored value must be a boxed int, or the
            // cast below throws.
            return 1;
          }
          return (int)storedDays;
        }
        set
        {
          base[defaultType, "OrderNearingExpirationAlertDays"] = value;

        }
      }
      #endregion Public Properties
      #region Public Methods

      /// <summary>
      /// The same-instance checks exist because the setters skip equal values. For example, if a
      /// caller reads OrderColumns, changes one width and passes that list back, OrderColumns ==
      /// columnPreferences holds, so a copy is built; the setter then sees a different reference
      /// and stores it.
      /// </summary>
      public void Update(OrdersSettingsPreference settings,
                         List<OrdersColumnPreference> columnPreferences,
                         List<OrdersSortedColumnPreference> sortedColumnPreferences)
    {
      // Reading OrderSettings here may itself store defaults first if nothing was stored.
      if (OrderSettings == settings)
      {
        OrderSettings = new OrdersSettingsPreference
        {
          ShowVerifiedCanceledOrders = settings.ShowVerifiedCanceledOrders,
          LockedColumnCount = settings.LockedColumnCount
        };
      }
      else
      {
        OrderSettings = settings;
      }

      if (OrderColumns == columnPreferences)
      {
        OrderColumns = columnPreferences.Select(
          c => new OrdersColumnPreference
          {
            ColumnID = c.ColumnID,
            ColumnWidth = c.ColumnWidth
          })
        .ToList();
      }
      else
      {
        OrderColumns = columnPreferences;
      }

      if (OrderSortedBy == sortedColumnPreferences)
      {
        OrderSortedBy = sortedColumnPreferences.Select(
          s => new OrdersSortedColumnPreference
                     {
                       ColumnID = s.ColumnID,
                       SortOrder = s.SortOrder
                     }
          )
          .ToList();
      }
      else
      {
        OrderSortedBy = sortedColumnPreferences;
      }
      // Raised once, after all three writes, whether or not any of them changed a value.
      RaisePropertyChanged(AllPropertiesEventArgs);

    }

    /// <summary>
    /// Each step goes through a public setter and overwrites whatever is stored.
    /// </summary>
    public void RestoreToDefault()
    {
      RestoreSettingsToDefault();
      RestoreColumnsToDefault();
      RestoreSortToDefault();
    }

    #endregion Public Methods

      #region Private Methods

      private void RestoreSortToDefault()
    {
      // The default sorts on order time, descending, so the latest orders come first.
      OrderSortedBy = new List<OrdersSortedColumnPreference>
                      {
                        new OrdersSortedColumnPreference
                          {
                            ColumnID = DefaultColumnID,
                            SortOrder = ListSortDirection.Descending
                          }
                      };
    }

    private void RestoreColumnsToDefault()
    {
      ColumnDefinitions defaultColDefs = DefaultOrderPreferences.DefaultColumnDefinition;
      // Each stored item is a new object, so later edits to it leave the shared default
      // definitions unchanged.
      OrderColumns = defaultColDefs.Columns
        .Select(c => new OrdersColumnPreference
        {
          ColumnID = c.ID,
          ColumnWidth = c.Width
        })
        .ToList();
    }

    private void RestoreSettingsToDefault()
    {
      // By default, verified canceled orders are shown and one column is locked.
      OrderSettings = new OrdersSettingsPreference
                      {
                        ShowVerifiedCanceledOrders = true,
                        LockedColumnCount = 1
                      };
    }
    private List<OrdersSortedColumnPreference> GetBaseSortedBy()
    {
      // The as cast yields null when nothing is stored or the stored object has another type,
      // which sends the getter to its default path.
      return base[defaultType, PREF_SORTEDBY] as List<OrdersSortedColumnPreference>;
    }

    private List<OrdersColumnPreference> GetBaseColumns()
    {
      return base[defaultType, PREF_COLUMNS] as List<OrdersColumnPreference>;
    }

    private OrdersSettingsPreference GetBaseSettings()
    {
      return base[defaultType, PREF_SETTINGS] as OrdersSettingsPreference;
    }

    #endregion Private Methods
  }
}
