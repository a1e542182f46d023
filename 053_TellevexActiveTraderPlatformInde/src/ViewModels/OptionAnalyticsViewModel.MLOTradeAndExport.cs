/*
 * Moves positions from option analytics into a multi-leg trade ticket, keeps the probability bar
 * and the position list up to date, and exports the analytics to a file. OpenMLOTrade clears the
 * shared ContextViewModel, copies the analytics selection into its base context, adds one child
 * context per option leg, and then opens the trade manager tool. AddOptionPosition, GetNextMaxID
 * and GetSimaulatedPositionsCount all work over OptionPositions. Export builds a DataTable section
 * by section, binds it to a grid built in code, and passes that grid to ExportManager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;


using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Data;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services;

using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
  public partial class OptionAnalyticsViewModel : BaseQuoteViewModel, IOptionAnalyticsViewModel
  {
    void OpenMLOTrade(List<StrategyLegPositionItemData> legPositions, bool closingTrade, bool isSimulated, OptionStrategy mloStrategy, bool fromTradeCustomMenu = false)
    {
      // Any leg without a quote stops the whole ticket, because later steps read each leg's
      // security type from its quote.
      if (legPositions == null || legPositions.Any(item => item.QuoteData == null || item.QuoteData.Quote == null))
          return;

      //Clear the context.
      ContextViewModel.ClearContext();
      //Copy different values from OA context into "MLO" context.
      ContextViewModel.BaseContext["ContractName"] = LocalContext[0]["ContractName"];
      ContextViewModel.BaseContext["TabName"]      = SelectedTab.ToString();
      ContextViewModel.BaseContext.Symbol =        SelectionSymbol;
      ContextViewModel.BaseContext.AccountNumber = SelectedAccount != null ? SelectedAccount.Number : string.Empty;
      ContextViewModel.BaseContext["ContextAction"] = mloStrategy;
      ContextViewModel.BaseContext["SeedOptionsIntoMLO"] = true;
      ContextViewModel.BaseContext["SeedFromOA"] = true;

      // This is true only for AddRemove when the legs mix simulated and real positions; in that
      // case no quantity is seeded for any leg.
      var hasSimRealFlag = false;
      if (OptionStrategy.AddRemove == mloStrategy)
      if (legPositions.Any(item => item.Leg.IsSimulated))
          if (legPositions.Any(item => !item.Leg.IsSimulated))
              hasSimRealFlag = true;

      List<StrategyLegPositionItemData> strategyLegPositions = null;

      // Each case orders the legs, and the first leg in that order sets the ticket action through
      // SetMLOAction. A strategy with no case leaves strategyLegPositions null, so only the base
      // context is seeded.
      switch (mloStrategy)
      {
        // Futures keeps the legs in their given order, and only this case writes a quantity into
        // the base context.
        case OptionStrategy.Futures:
          strategyLegPositions = legPositions;
          ContextViewModel.SetMLOAction(strategyLegPositions[0].QuoteData.Quote.Security.Type, strategyLegPositions[0].Leg.Quantity, closingTrade);
          if (isSimulated || closingTrade)
              ContextViewModel.BaseContext["MLOQuantity"] = Math.Abs(strategyLegPositions[0].Leg.Quantity);

          break;

        case OptionStrategy.BuyCall:
        case OptionStrategy.BuyPut:
        case OptionStrategy.IronCondor:
        case OptionStrategy.BuyButterfly:
        case OptionStrategy.BuyRiskReversal:
        case OptionStrategy.Collar:
          // Closing sorts legs by ascending quantity and opening by descending quantity. For
          // example, quantities -2 and +1 put +1 first when opening and -2 first when closing.
          if (closingTrade)
              strategyLegPositions = legPositions.Where(legItem => legItem.IsOption).OrderBy(legItem => legItem.Leg.Quantity).ToList();
          else
              strategyLegPositions = legPositions.Where(legItem => legItem.IsOption).OrderByDescending(legItem => legItem.Leg.Quantity).ToList();
          
          ContextViewModel.SetMLOAction(strategyLegPositions[0].QuoteData.Quote.Security.Type, strategyLegPositions[0].Leg.Quantity, closingTrade);
            
          break;

        case OptionStrategy.Straddle:

          // Strikes are compared as doubles, so the lowest strike leads.
          strategyLegPositions = legPositions.Where(legItem => legItem.IsOption).OrderBy(legItem => Convert.ToDouble(legItem.Leg.Strike)).ToList();
          ContextViewModel.SetMLOAction(strategyLegPositions[0].QuoteData.Quote.Security.Type, strategyLegPositions[0].Leg.Quantity, closingTrade);
          break;

        case OptionStrategy.CalendarSpread:

          // Legs are ordered by the call/put indicator text, reversed when opening.
          if (closingTrade)
              strategyLegPositions = legPositions.Where(legItem => legItem.IsOption).OrderBy(legItem => legItem.Leg.CallPutIndicator).ToList();
          else
              strategyLegPositions = legPositions.Where(legItem => legItem.IsOption).OrderByDescending(legItem => legItem.Leg.CallPutIndicator).ToList();

          ContextViewModel.SetMLOAction(strategyLegPositions[0].QuoteData.Quote.Security.Type, strategyLegPositions[0].Leg.Quantity, closingTrade);
          break;

        case OptionStrategy.AddRemove:
          foreach (var legPosition in legPositions)
          {
            //Create new context for option legs
            var securityLegContext = new Context();
            securityLegContext["MLOStrike"] = legPosition.Leg.Strike;
            securityLegContext["MLOExpiration"] = legPosition.Leg.ExpirationDate;
            // Any indicator that does not start with "C" is treated as a put.
            securityLegContext["CallPut"] = legPosition.Leg.CallPutIndicator.StartsWith("C") ? "C" : "P";

            // A quantity is seeded when legs are not mixed and either the call did not come from
            // the custom trade menu and the trade is simulated or closing, or it came from that
            // menu and is a real closing trade.
            if ((!hasSimRealFlag && !fromTradeCustomMenu &&  (isSimulated || closingTrade)) ||
              (!hasSimRealFlag &&
                        (fromTradeCustomMenu != false) && !isSimulated && closingTrade)
              )
              securityLegContext["MLOQuantity"] = Math.Abs(legPosition.Leg.Quantity);

            // Unlike the other cases, each leg's own context is passed so the action is set per
            // leg.
            ContextViewModel.SetMLOAction(legPosition.QuoteData.Quote.Security.Type, legPosition.Leg.Quantity, closingTrade, securityLegContext);

            ContextViewModel.AddContext(securityLegContext);
          }
          break;

        case OptionStrategy.PutCalendarSpread:
          strategyLegPositions = legPositions.Where(legItem => legItem.IsOption).OrderBy(legItem => Convert.ToDouble(legItem.Leg.Strike)).ToList();
          ContextViewModel.SetMLOAction(strategyLegPositions[0].QuoteData.Quote.Security.Type, strategyLegPositions[0].Leg.Quantity, closingTrade);
          break;

        case OptionStrategy.StrangleButterfly:
        case OptionStrategy.Custom:
        case OptionStrategy.SpreadPortfolio:
          strategyLegPositions = legPositions.Where(legItem => legItem.IsOption).ToList();
          ContextViewModel.SetMLOAction(strategyLegPositions[0].QuoteData.Quote.Security.Type, strategyLegPositions[0].Leg.Quantity, closingTrade);
          break;
      }

      // AddRemove has already added its leg contexts inside the switch, so it is skipped here.
      // Non-option legs, such as those kept by Futures, get no child context.
      if ((strategyLegPositions != null))
        if (OptionStrategy.AddRemove != mloStrategy)
          foreach (var legPosition in strategyLegPositions)
          {
            if (legPosition.IsOption)
            {
              //Create new context for option legs
              var securityLegContext = new Context();
              securityLegContext["MLOStrike"] = legPosition.Leg.Strike;
              securityLegContext["MLOExpiration"] = legPosition.Leg.ExpirationDate;
              securityLegContext["CallPut"] = legPosition.Leg.CallPutIndicator.StartsWith("C") ? "C" : "P";

              // The absolute value is used because the leg quantity carries the buy or sell sign.
              if (isSimulated || closingTrade)
                  securityLegContext["MLOQuantity"] = Math.Abs(legPosition.Leg.Quantity);

              ContextViewModel.AddContext(securityLegContext);
            }
          }

      // Open the MLO view
      ContextViewModel.OpenTool.Execute("MLOTradeManagerView");
    }

    void SetProbBarPercentages(List<double> values)
    {
      if (PBar == null) return;

      if (values != null)
      {
        // With one value, it is the percentage above, and the rest is below; 30 gives 30/70/0.
        // With two values [20, 75], above is 20, below is 25 and between is 55. Any other count
        // leaves the bar unchanged.
        if (values.Count == 1)
        {
          PBar.AbovePct = values[0];
          PBar.BelowPct = 100 - PBar.AbovePct;
          PBar.BetweenPct = 0;
        }
        else if (values.Count == 2)
        {
          PBar.AbovePct = values[0];
          PBar.BelowPct = 100 - values[1];
          PBar.BetweenPct = 100 - (PBar.AbovePct + PBar.BelowPct);
        }
      }
      else
      {
        PBar.AbovePct = 0;
        PBar.BelowPct = 0;
        PBar.BetweenPct = 0;
      }
    }

    /// <summary>
    /// Only simulated positions are limited; the method returns false once the simulated count
    /// equals SimulatedPositionLimit, and the position is then not added.
    /// </summary>
    bool AddOptionPosition(StrategyPositionItemData itemData)
    {
      if (itemData != null)
          if (itemData.IsSimulatedPosition)
              if (SimulatedPositionLimit == GetSimaulatedPositionsCount())
                return false;

      itemData.ID = GetNextMaxID();
      OptionPositions.Add(itemData);
      return true;
    }

    long GetNextMaxID()
    {
      // Max over nullable IDs returns null for an empty list, so the first position gets ID 1; IDs
      // 3 and 7 give 8.
      var maxId = OptionPositions.Max(pos => pos.ID);

      return maxId == null ? 1 : maxId.Value + 1;
    }

    int GetSimaulatedPositionsCount()
    {
      return OptionPositions.Where(position => position.IsSimulatedPosition).Count();
    }

    void ShowErrorMessageWindow()
    {
      // The limit is put into the message template before the modal dialog is shown.
      var message = string.Format(SimulatedPositionsErrorMessage, SimulatedPositionLimit);
      var taskMessageWindow = new ATMessageWindow(string.Empty, message, MessageButtonType.Ok, MessageIconType.None);
      taskMessageWindow.ShowDialog();
    }

    void SetOmniture(string sourceViewName, string targetAction, OmnitureSource omnitureSource, OmnitureEvent omnitureEvent)
    {
      // The event is sent to every observer of the OmnitureSubject messaging singleton; nothing is
      // returned.
      var notficationMessage = new OmnitureSubject
      {
          SourceViewname = sourceViewName,
          Event = omnitureEvent,
          Source = omnitureSource,
          TargetAction = targetAction
      };

      Tellevex.Kali.Common.Services.MessagingService<OmnitureSubject>.Instance.NotifyObservers(notficationMessage);
    }

    void PopulateIVItems()
    {
      // Each call replaces the list with the same two IV choices.
      _ivItems = new List<IVItem>
      {
          new IVItem(IVKeys.IVPercentChange, "IV % Change"),
          new IVItem(IVKeys.IVValue, "IV Value")
      };
    }

    void Export(ExportFormat exportFormat)
    {
      // Columns are generated from the bound table, so the export follows whatever columns
      // DataTableToExport creates.
      var grid = new RadGridView
      {
          AutoGenerateColumns = true,
          ShowColumnHeaders = true,
      };

      grid.ItemsSource = DataTableToExport();
      // Rebind is called before export so the grid holds the new items when it is exported.
      grid.Rebind();
      
      ExportManager.Value.Export(grid, exportFormat);
    }

    DataTable DataTableToExport()
    {
      var dataTableForExcelCsv = new DataTable();
      // The columns are created first, and the later section calls share this table in a fixed
      // order. The P/L grid data is added only when CanGraphPositions is true.
      CreateDataTableColumnsToExport(dataTableForExcelCsv);
      CreatePLGridHeaderInfoToExport(dataTableForExcelCsv);

      if (CanGraphPositions)
        PivotTableAndCreatePLGridDataTableToExport(dataTableForExcelCsv);

      PositionGridHeaderInfoToExport(dataTableForExcelCsv);
      PositionGridDataTableToExport(dataTableForExcelCsv);

      return dataTableForExcelCsv;
    }

    void CreateDataTableColumnsToExport(DataTable dataTableForExcelCsv)
    {
      // The width is the larger of the P/L item count plus one and the number of preference
      // columns. For example, 5 items and 8 preference columns give 8 string columns named C1 to
      // C8.
      int defaultCount = ProfitLossItems.Count + 1;
      var columnPreferencesCount = PLCalcPreferences != null ? PLCalcPreferences.PLCalcColumns : new List<OAPositionsColumnPreference>();
      if (columnPreferencesCount.Count > defaultCount)
        defaultCount = columnPreferencesCount.Count;

      for (int i = 0; i <= defaultCount - 1; i++)
          dataTableForExcelCsv.Columns.Add(new DataColumn { DataType = typeof(string), ColumnName = string.Format("C{0}", i + 1) });
    }
  }
}
