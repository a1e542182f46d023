/*
 * Holds a fixed default column layout for the orders grid, built once by the static constructor
 * and exposed through a static property. The layout lists nine definitions by ID only, in order
 * from Symbol through CancelDate, and no widths are set. Initialize has an empty body: calling it
 * touches the type, so the runtime runs the static constructor if it has not run yet.
 */
using System.Collections.Generic;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences
{
  public class DefaultOrderPreferences
  {
    #region Public Properties

    public static ColumnDefinitions DefaultColumnDefinition
    {
      get { return _columnDefs; }
    }

    #endregion Public Properties

    #region Public Methods

    /// <summary>
    /// Empty on purpose: the only effect of a call is to make sure the static constructor below has
    /// run.
    /// </summary>
    public static void Initialize()
    {   
    }

    #endregion Public Methods

    #region Private Methods

    static DefaultOrderPreferences()
    {
      List<ColumnDefinition> columns = new List<ColumnDefinition>
                                       {
                                         new ColumnDefinition {ID = ColumnNames.Symbol},
                                         new ColumnDefinition {ID = ColumnNames.Action},
                                         new ColumnDefinition {ID = ColumnNames.Status},
                                         new ColumnDefinition {ID = ColumnNames.OrderType},
                                         new ColumnDefinition {ID = "TradeDesc"},
                                         new ColumnDefinition {ID = ColumnNames.TIF},
                                         new ColumnDefinition {ID = ColumnNames.Account},
                                         new ColumnDefinition {ID = ColumnNames.OrderDateTime},
                                         new ColumnDefinition {ID = ColumnNames.CancelDate}
                                       };

      // Width is left unset on every entry, so consumers see that property's default value.
      _columnDefs = new ColumnDefinitions { Columns = columns };
    }
    #endregion Private Methods
    #region Private Fields

    private static ColumnDefinitions _columnDefs;

    #endregion Private Fields
  }
}
