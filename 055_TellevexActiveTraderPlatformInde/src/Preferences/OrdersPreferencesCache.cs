/*
 * Holds an editable copy of an IOrdersPreferences instance. The constructor copies the settings,
 * each column entry and each sort entry into new objects, so edits here leave the source untouched
 * until Update runs. RestoreToDefault resets only this copy, using the same defaults as
 * OrdersPreferences. Update hands fresh copies back to the source through its property setters.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences
{
  public class OrdersPreferencesCache
  {

    #region Public Constructors

    /// <summary>
    /// Reading the source's properties can make an OrdersPreferences source store its defaults
    /// first, when nothing is stored there.
    /// </summary>
    public OrdersPreferencesCache(IOrdersPreferences orderPref)
    {
      _originalOrderPreferences = orderPref;
      OrderSettings = new OrdersSettingsPreference
                      {
                        ShowVerifiedCanceledOrders = orderPref.OrderSettings.ShowVerifiedCanceledOrders,
                        LockedColumnCount = orderPref.OrderSettings.LockedColumnCount
                      };

      OrderColumns = orderPref.OrderColumns.Select(
        c => new OrdersColumnPreference { ColumnID = c.ColumnID, ColumnWidth = c.ColumnWidth })
        .ToList();

      OrderSortedBy = orderPref.OrderSortedBy.Select(
        s => new OrdersSortedColumnPreference { ColumnID = s.ColumnID, SortOrder = s.SortOrder })
        .ToList();

      // An int is copied by value, so no new object is needed here.
      OrderNearingExpirationAlertDays = orderPref.OrderNearingExpirationAlertDays;
    }

    #endregion Public Constructors

    #region Public Properties

    public OrdersSettingsPreference OrderSettings { get; set; }
    public List<OrdersColumnPreference> OrderColumns { get; set; }
    public List<OrdersSortedColumnPreference> OrderSortedBy { get; set; }
    public int OrderNearingExpirationAlertDays { get; set; }
    #endregion Public Properties

    #region Public Methods

    /// <summary>
    /// Changes only this copy. OrderNearingExpirationAlertDays keeps its current value, and nothing
    /// reaches the source until Update is called.
    /// </summary>
    public void RestoreToDefault()
    {
      ColumnDefinitions defaultColDefs = DefaultOrderPreferences.DefaultColumnDefinition;

      OrderSettings = new OrdersSettingsPreference
                      {
                        ShowVerifiedCanceledOrders = true,
                        LockedColumnCount = 1
                      };

      OrderColumns = defaultColDefs.Columns
        .Select(c => new OrdersColumnPreference
        {
          ColumnID = c.ID,
          ColumnWidth = c.Width
        }).ToList();

      OrderSortedBy = new List<OrdersSortedColumnPreference>()
                      {
                        new OrdersSortedColumnPreference
                        {
                          ColumnID = DefaultColumnID,
                          SortOrder = ListSortDirection.Descending
                        }
                      };
    }

    /// <summary>
    /// Hands new copies of this copy's lists and settings to the source, so later edits to this
    /// copy do not change what the source holds.
    /// </summary>
    public void Update()
    {
      // For an OrdersPreferences source, the new references always differ from the stored ones, so
      // each setter really writes.
      _originalOrderPreferences.OrderColumns = OrderColumns.Select(
        c => new OrdersColumnPreference { ColumnID = c.ColumnID, ColumnWidth = c.ColumnWidth })
        .ToList();
      _originalOrderPreferences.OrderSettings = new OrdersSettingsPreference
                      {
                        ShowVerifiedCanceledOrders = OrderSettings.ShowVerifiedCanceledOrders,
                        LockedColumnCount = OrderSettings.LockedColumnCount
                      };
      _originalOrderPreferences.OrderSortedBy = OrderSortedBy.Select(
        s => new OrdersSortedColumnPreference { ColumnID = s.ColumnID, SortOrder = s.SortOrder })
        .ToList();
      // A plain value write. For an OrdersPreferences source it is stored without an equality
      // check.
      _originalOrderPreferences.OrderNearingExpirationAlertDays = OrderNearingExpirationAlertDays;
    }

    #endregion Public Methods

    #region Private Fields

    /// <summary>
    /// Has the same value as OrdersPreferences.DefaultColumnID and is used only by RestoreToDefault
    /// here.
    /// </summary>
    public const string DefaultColumnID = "OrderDateTime";
    /// <summary>
    /// The instance the constructor copied from; Update writes back into it.
    /// </summary>
    private IOrdersPreferences _originalOrderPreferences;

    #endregion Private Fields


  }
}
