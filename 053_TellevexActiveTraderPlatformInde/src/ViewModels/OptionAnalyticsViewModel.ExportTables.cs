/*
 * Builds the rows of a tabular export of the option analytics screen, writing them into a
 * caller-supplied DataTable whose columns are addressed by position, not by name. The P/L part
 * writes a block of header rows (calculator, timestamp, symbol, dates, volatility, view and
 * graphed positions). It then builds a table from ProfitLossItems and pivots it, so each of that
 * table's columns becomes one exported row. The positions part writes an account row, a header row
 * driven by PLCalcPreferences, then one row per strategy plus its leg rows. Most sections end with
 * an empty row as a separator, and the target table needs at least as many columns as the widest
 * row written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Data;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using System.Windows;
using System.Collections;
using System.ComponentModel.Composition;
using static Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences.OAPositionsColumnNames;


namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// ViewModel for the option analytics screen
    /// Model-View-ViewModel pattern
    /// Uses MVVM foundation (http://mvvmfoundation.codeplex.com/) for now, since it has built-in support
    /// for both WPF and Silverlight.
    /// </summary>
    public partial class OptionAnalyticsViewModel : BaseQuoteViewModel, IOptionAnalyticsViewModel
    {
        /// <summary>
        /// Collects each header row as a list of strings, then copies every list into a new row,
        /// cell k going into column k starting from column 0.
        /// </summary>
        private void CreatePLGridHeaderInfoToExport(DataTable dataTableForExcelCsv)
        {
            //Headers
            var positionsForGraph = "Positions graphed:";
            var pLInfoRows = new List<List<string>>();

            // Column cursor shared by the copy loop below; it is reset to 0 after each row so
            // every row starts at the first column.
            int colNo = 0;

            pLInfoRows.Add(new List<string> { PnLCalculator });
            // Timestamp of the export, e.g. "03/07/2024 : 02:15:09 PM ET" in this pattern, with a
            // 12-hour clock and AM/PM marker.
            pLInfoRows.Add(new List<string> { CurrentDate.ToString("MM/dd/yyyy : hh:mm:ss tt ET") });
            pLInfoRows.Add(new List<string>() { string.Empty });
            pLInfoRows.Add(new List<string> { SelectionSymbol, UnderlyingPrice });
            // Option data shows three dated rows: today, then evaluation and expiration in an
            // order set by EvalDateRowNumberInPLGrid. When it is 2 the evaluation date comes
            // first, otherwise expiration does; the same rule orders the headers and columns of
            // the pivoted P/L grid.
            if (IsOptionData)
            {
                pLInfoRows.Add(new List<string> { DateColumn, TodaysDate, CurrentDate.ToString(MonthDateYearDateFormat) });
                // The two extra date rows are written only when both dates are set; otherwise only
                // the today row appears.
                if (EvaluationDate != null && ExpirationDate != null)
                {
                    pLInfoRows.Add(new List<string> { string.Empty, EvalDateRowNumberInPLGrid == 2 ? EvalDate : ExpDate, EvalDateRowNumberInPLGrid == 2 ?EvaluationDate.Value.ToString(MonthDateYearDateFormat) : ExpirationDate.Value.ToString(MonthDateYearDateFormat) });
                    pLInfoRows.Add(new List<string> { string.Empty, EvalDateRowNumberInPLGrid == 2 ? ExpDate : EvalDate, EvalDateRowNumberInPLGrid == 2 ? ExpirationDate.Value.ToString(MonthDateYearDateFormat) :EvaluationDate.Value.ToString(MonthDateYearDateFormat) });
                }
            }
            else
            {
                // Non-option data gets a single date row. The label is EvalDate only when the
                // evaluation date lies after CurrentDate, while the value shown is the evaluation
                // date whenever one is set, falling back to CurrentDate.
                pLInfoRows.Add(new List<string> { DateColumn, EvaluationDate != null && EvaluationDate.Value > CurrentDate ? EvalDate : TodaysDate, EvaluationDate != null ? EvaluationDate.Value.ToString(MonthDateYearDateFormat) : CurrentDate.ToString(MonthDateYearDateFormat) });
            }
            if (SelectedIVItem != null)
            {
                // An unset IV value leaves the second cell empty rather than omitting the row.
                pLInfoRows.Add(new List<string> { SelectedIVItem.Description, IVValue != null ? IVValue.Value.ToString() : string.Empty });
            }
            if (SelectedVolatilityPreset != null)
            {
                // Volatility is written with a literal "%" appended, so a value of 25 appears as
                // "25%".
                pLInfoRows.Add(new List<string> { SelectedVolatilityPreset.Description, Volatility + "%" });
            }
            pLInfoRows.Add(new List<string> { ViewColumn, SelectedPLChartType.ToString() });
            pLInfoRows.Add(new List<string> { SelectedPLChartExpiredOption.ToString() });
            pLInfoRows.Add(new List<string> { string.Empty });

            // Null entries are skipped. The "Positions graphed:" label is written only in the
            // first position row; after that the variable is cleared so later rows start with an
            // empty first cell.
            foreach (var position in SelectedOptionPositions.Where(x => x != null))
            {
                // A leg whose strategy is also among the selected positions is indented by two
                // spaces so it reads as belonging to that strategy; every other position is
                // written flush.
                if (position.IsLegData &&
                    (SelectedOptionPositions.Any(
                        y => (y is StrategyPositionItemData && y.StrategyLegs.Contains(position)))))
                {
                    pLInfoRows.Add(new List<string> { positionsForGraph, "  " + position.Description });
                    positionsForGraph = string.Empty;
                }
                else
                {
                    pLInfoRows.Add(new List<string> { positionsForGraph, position.Description });
                    positionsForGraph = string.Empty;
                }
            }

            // A row longer than the table's column count would index past the last column, so the
            // table must be at least as wide as the longest list built above.
            foreach (var row in pLInfoRows)
            {
                Microsoft.Data.DataRow dataRow = dataTableForExcelCsv.NewRow();
                foreach (var rowColumn in row)
                {
                    dataRow[dataTableForExcelCsv.Columns[colNo].ColumnName] = rowColumn;
                    colNo++;
                }
                colNo = 0;
                dataTableForExcelCsv.Rows.Add(dataRow);
            }

            // Empty row separating this header block from the P/L grid that follows.
            dataTableForExcelCsv.Rows.Add(dataTableForExcelCsv.NewRow());
        }

        /// <summary>
        /// Writes the P/L grid transposed: each column of the table from CreatePrimaryDataTable
        /// becomes one exported row. Column 0 holds a label and columns 1..n hold the values of the
        /// n P/L items.
        /// </summary>
        private void PivotTableAndCreatePLGridDataTableToExport(DataTable dataTableForExcelCsv)
        {
            // Labels for the exported rows, one per primary-table column and in the same order.
            // PLGridHeader labels the strike/price row, and the date labels follow the
            // EvalDateRowNumberInPLGrid ordering used when the columns are created.
            var headers = new List<string> { PLGridHeader };

            if (IsOptionData)
            {
                headers.Add(CurrentDate.ToString(MonthDateYearDateFormat));
                if (EvaluationDate != null && ExpirationDate != null)
                {
                    headers.Add(EvalDateRowNumberInPLGrid == 2 ? EvaluationDate.Value.ToString(MonthDateYearDateFormat) : ExpirationDate.Value.ToString(MonthDateYearDateFormat));
                    headers.Add(EvalDateRowNumberInPLGrid == 2 ? ExpirationDate.Value.ToString(MonthDateYearDateFormat) : EvaluationDate.Value.ToString(MonthDateYearDateFormat));
                }
            }
            else
            {
                headers.Add(EvaluationDate != null ? EvaluationDate.Value.ToString(MonthDateYearDateFormat) : CurrentDate.ToString(MonthDateYearDateFormat));
            }

            DataTable primaryDataTable = CreatePrimaryDataTable();

            // will create as many rows in the grid as number of columns in data table. Because data table column is a row in the grid
            for (int i = 1; i <= primaryDataTable.Columns.Count; i++)
            {
                string columnNameInPrimaryDataTable = GetPosition(i);

                DataRow dataRowForExcelCsvFile = dataTableForExcelCsv.NewRow();
                // Walks the P/L items; item j lands in export column j + 1. For example, with 3
                // items and 4 primary columns this writes 4 rows, each with a label plus 3 values.
                for (int j = 0; j <= primaryDataTable.Rows.Count - 1; j++)
                {
                    // The label is written only together with the first item, so with no
                    // ProfitLossItems each exported row stays empty.
                    if (j == 0)
                    {
                        dataRowForExcelCsvFile[dataTableForExcelCsv.Columns[j].ColumnName] = headers[i - 1];
                        // Values are formatted with "{0:0.00}", so a numeric 12.5 becomes "12.50";
                        // string or null cells pass through the format unchanged.
                        dataRowForExcelCsvFile[dataTableForExcelCsv.Columns[j + 1].ColumnName] = string.Format("{0:0.00}", primaryDataTable.Rows[j][columnNameInPrimaryDataTable]);
                    }
                    else
                    {
                        dataRowForExcelCsvFile[dataTableForExcelCsv.Columns[j + 1].ColumnName] = string.Format("{0:0.00}", primaryDataTable.Rows[j][columnNameInPrimaryDataTable]);
                    }
                }

                dataTableForExcelCsv.Rows.Add(dataRowForExcelCsvFile);
            }

            // Empty row separating the P/L grid from whatever is written next.
            dataTableForExcelCsv.Rows.Add(dataTableForExcelCsv.NewRow());
        }

        /// <summary>
        /// Builds an untransposed table with one row per P/L item and one column per series. The
        /// first column holds the strike or underlying price, and the remaining columns are chosen
        /// by the same conditions as the header labels in the pivot method.
        /// </summary>
        private DataTable CreatePrimaryDataTable()
        {
            //Create a data table for P&L grid and then pivot the data table (RowsOfData are internally transposed, i.e. stored as column properties ... this is how we will show it in our generated excel file)
            DataTable primaryDataTable = new DataTable();

            primaryDataTable.Columns.Add(new Microsoft.Data.DataColumn { ColumnName = StrikePrice });
            if (IsOptionData)
            {
                primaryDataTable.Columns.Add(new Microsoft.Data.DataColumn { ColumnName = TodaysProfitLoss });
                // Evaluation and expiration columns are added in an order that depends on
                // EvalDateRowNumberInPLGrid, because the pivot reads columns in order and must
                // stay aligned with the header labels.
                primaryDataTable.Columns.Add(new Microsoft.Data.DataColumn { ColumnName = EvalDateRowNumberInPLGrid == 2 ? EvalDateProfitLoss : ExpirationProfitLoss });
                primaryDataTable.Columns.Add(new Microsoft.Data.DataColumn { ColumnName = EvalDateRowNumberInPLGrid == 2 ? ExpirationProfitLoss : EvalDateProfitLoss });
            }
            else
            {
                // Non-option data has a single value column. It is named for the evaluation date
                // only when that date is after CurrentDate, otherwise for today, matching the date
                // row written in the header block.
                primaryDataTable.Columns.Add(new Microsoft.Data.DataColumn { ColumnName = EvaluationDate != null && EvaluationDate.Value > CurrentDate ? EvalDateProfitLoss : TodaysProfitLoss });
            }

            //Add rows of data to the data table
            foreach (ProfitLossTableBaseItem profitLossTableBaseItem in ProfitLossItems)
            {
                Microsoft.Data.DataRow dataRow = primaryDataTable.NewRow();
                // Strike items contribute their strike and underlying items their underlying
                // price, both in the StrikePrice column; any other item type leaves that cell
                // unset.
                if (profitLossTableBaseItem is ProfitLossTableStrikeItem)
                {
                    var strikeItem = profitLossTableBaseItem as ProfitLossTableStrikeItem;
                    dataRow[StrikePrice] = strikeItem.StrikePrice;
                }
                else if (profitLossTableBaseItem is ProfitLossTableUnderlyingItem)
                {
                    var underlyingItem = profitLossTableBaseItem as ProfitLossTableUnderlyingItem;
                    dataRow[StrikePrice] = underlyingItem.UnderlyingPrice;
                }

                // Cells are set by column name, so all three series are written whatever order the
                // columns were added in.
                if (IsOptionData)
                {
                    dataRow[TodaysProfitLoss] = profitLossTableBaseItem.TodayProfitLoss;
                    dataRow[EvalDateProfitLoss] = profitLossTableBaseItem.EvalDateProfitLoss;
                    dataRow[ExpirationProfitLoss] = profitLossTableBaseItem.ExpirationProfitLoss;
                }
                else
                {
                    // Repeats the condition used when creating the column, so the value goes into
                    // the single column that actually exists.
                    if (EvaluationDate != null &&
                        EvaluationDate.Value > CurrentDate)
                    {
                        dataRow[EvalDateProfitLoss] = profitLossTableBaseItem.EvalDateProfitLoss;
                    }
                    else
                    {
                        dataRow[TodaysProfitLoss] = profitLossTableBaseItem.TodayProfitLoss;
                    }

                }

                primaryDataTable.Rows.Add(dataRow);
            }
            return primaryDataTable;
        }

        #region Columns

        /// <summary>
        /// Writes a label cell and the selected account's name in the first two columns, followed
        /// by a blank row; SelectedAccount must be set before this runs.
        /// </summary>
        private void PositionGridHeaderInfoToExport(DataTable dataTableForExcelCsv)
        {
            //Assign account to the P/L calculator
            DataRow accountRow = dataTableForExcelCsv.NewRow();
            accountRow[dataTableForExcelCsv.Columns[0].ColumnName] = "P/L Calculator :";
            accountRow[dataTableForExcelCsv.Columns[1].ColumnName] = SelectedAccount.Name;

            dataTableForExcelCsv.Rows.Add(accountRow);
            dataTableForExcelCsv.Rows.Add(dataTableForExcelCsv.NewRow());
        }

        /// <summary>
        /// Writes one header row listing the configured P/L columns in preference order. Each
        /// preference is looked up by ColumnID in the full PLCalc column list.
        /// </summary>
        private void PositionGridColumnHeadersToExport(DataTable dataTableForExcelCsv)
        {
            //Add POSITIONS GRID column headers
            List<IOAPositionsColumnInfo> allColumnInfo = OAPositionsColumnNames.GetAllColumns(OAColumnsType.PLCalc).ToList();
            DataRow dataRowForPositionRow = dataTableForExcelCsv.NewRow();
            int indexOfColumnInDataTable = 0;
            // Without preferences no header row is added at all.
            if (PLCalcPreferences != null)
            {
                foreach (var column in PLCalcPreferences.PLCalcColumns.Select(oaPositionsColumnPreference => allColumnInfo.FirstOrDefault(x => x.ColumnID == oaPositionsColumnPreference.ColumnID)))
                {
                    // Preferences with no matching column info, and the simulated-flag column, get
                    // an empty cell rather than being skipped. The index still advances, so
                    // headers stay aligned with data rows that also fill one cell per preference.
                    if (column != null && IsSimulatedColumnId.Equals(column.Description) == false)
                    {
                        // "Theo PL" is the one description rewritten for the export, becoming
                        // "Theo P/L".
                        dataRowForPositionRow[dataTableForExcelCsv.Columns[indexOfColumnInDataTable].ColumnName] = column.Description == "Theo PL" ? "Theo P/L" : column.Description;
                    }
                    else
                    {
                        dataRowForPositionRow[dataTableForExcelCsv.Columns[indexOfColumnInDataTable].ColumnName] = string.Empty;
                    }
                    indexOfColumnInDataTable++;
                }

                dataTableForExcelCsv.Rows.Add(dataRowForPositionRow);
            }
        }

        //add all the positions stored in the flattened list to the data table in their simplest form
        private void PositionGridDataTableToExport(DataTable dataTableForExcelCsv)
        {
            // With no preferences an empty list is used, so each strategy and leg still adds a
            // row, but with no cells filled.
            var plCalcColumnPreferencess = (PLCalcPreferences != null ? PLCalcPreferences.PLCalcColumns : new List<OAPositionsColumnPreference>());

            PositionGridColumnHeadersToExport(dataTableForExcelCsv);

            // Only strategy items are taken from FlattenedList; legs are reached through each
            // strategy's StrategyLegs instead.
            foreach (var positionItemData in FlattenedList.Where(x => x is StrategyPositionItemData))
            {
                AddStrategyRowData(dataTableForExcelCsv, positionItemData as StrategyPositionItemData, plCalcColumnPreferencess);
                if (positionItemData.StrategyLegs != null)
                {
                    // Leg rows follow their strategy row only when the strategy is expanded or
                    // selected and has more than one leg, so a single-leg strategy exports as its
                    // strategy row alone.
                    if (positionItemData.IsExpanded || positionItemData.IsSelected)
                    {
                        if (positionItemData.StrategyLegs.Count > 1)
                        {
                            // go over each leg and populate the data table
                            foreach (StrategyLegPositionItemData legPosition in positionItemData.StrategyLegs)
                            {
                                AddStrategyLegRowData(dataTableForExcelCsv, legPosition, plCalcColumnPreferencess);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills one row for a strategy, cell k holding the value for preference k, so column order
        /// follows the preference list used for the header row.
        /// </summary>
        private static void AddStrategyRowData(DataTable dataTableForExcelCsv, StrategyPositionItemData strategyPosition, IEnumerable<OAPositionsColumnPreference> plCalcColumns)
        {
            int indexOfColumnInDataTable = 0;
            var dataRowForStrategyRow = dataTableForExcelCsv.NewRow();
            foreach (var plCalcColumn in plCalcColumns)
            {
                dataRowForStrategyRow[dataTableForExcelCsv.Columns[indexOfColumnInDataTable].ColumnName] = GetStrategyLevelColumnValue(strategyPosition, plCalcColumn.ColumnID);
                indexOfColumnInDataTable++;
            }
            dataTableForExcelCsv.Rows.Add(dataRowForStrategyRow);
        }

        /// <summary>
        /// Same layout as the strategy row, but each cell comes from GetLegLevelColumnValue.
        /// </summary>
        private static void AddStrategyLegRowData(DataTable dataTableForExcelCsv, StrategyLegPositionItemData legPosition, IEnumerable<OAPositionsColumnPreference> plCalcColumns)
        {
            int indexOfColumnInDataTable = 0;
            var dataRowForStrategyLegRow = dataTableForExcelCsv.NewRow();
            foreach (var plCalcColumn in plCalcColumns)
            {
                dataRowForStrategyLegRow[dataTableForExcelCsv.Columns[indexOfColumnInDataTable].ColumnName] = GetLegLevelColumnValue(legPosition, plCalcColumn.ColumnID);
                indexOfColumnInDataTable++;
            }
            dataTableForExcelCsv.Rows.Add(dataRowForStrategyLegRow);
        }

        /// <summary>
        /// Returns the display string for one strategy-level column, or an empty string for a
        /// ColumnID not listed here. Numbers use "#,0.00##": thousands separators, at least two and
        /// up to four decimals, e.g. 1234.5 gives "1,234.50" and 0.123456 gives "0.1235". NaN
        /// values are shown as "--".
        /// </summary>
        private static string GetStrategyLevelColumnValue(StrategyPositionItemData strategyPosition, string columnID)
        {
            var colValue = string.Empty;

            switch (columnID)
            {
                case StrategyColumnId:
                    if (strategyPosition.Description != null)
                    {
                        colValue = strategyPosition.Description;
                    }
                    break;
                case IsSimulatedColumnId:
                    if (strategyPosition.IsSimulatedPosition)
                    {
                        colValue = "sim";
                    }
                    break;
                case QuantityColumnId:
                    // Summary rows show no quantity, and neither does a strategy without a display
                    // quantity.
                    if (strategyPosition.DisplayTotalQuantity != null && !strategyPosition.IsSummaryData)
                    {
                        colValue = strategyPosition.DisplayTotalQuantity.Value.ToString();
                    }

                    break;
                case BidColumnId:
                    // Summary rows leave bid blank; a missing bid on a normal row is shown as
                    // "0.00".
                    colValue = !strategyPosition.IsSummaryData ? (strategyPosition.NetBid != null ? strategyPosition.NetBid.Value.ToString("#,0.00##") : "0.00") : "";
                    break;
                case AskColumnId:
                    colValue = !strategyPosition.IsSummaryData ? (strategyPosition.NetAsk != null ? strategyPosition.NetAsk.Value.ToString("#,0.00##") : "0.00") : "";
                    break;
                case EvalPriceColumnId:
                    // NaN and null evaluation prices both show "--" here, unlike bid and ask,
                    // which fall back to "0.00".
                    colValue = !strategyPosition.IsSummaryData ? ((strategyPosition.TotalEvalPrice != null && !Double.IsNaN(strategyPosition.TotalEvalPrice.Value)) ? strategyPosition.TotalEvalPrice.Value.ToString("#,0.00##") : "--") : "";
                    break;
                case BasisColumnId:
                    // Basis, Theo P/L and unrealized gain/loss are filled on summary rows too,
                    // unlike bid, ask and prices.
                    colValue = !Double.IsNaN(strategyPosition.TotalBasis) ? strategyPosition.TotalBasis.ToString("#,0.00##") : "--";
                    break;
                case TheoPriceColumnId:
                    colValue = !strategyPosition.IsSummaryData ? (strategyPosition.DisplayTheoPrice != null ? strategyPosition.DisplayTheoPrice.Value.ToString("#,0.00##") : "0.00") : "";
                    break;
                case TheoPLColumnId:
                    colValue = strategyPosition.OptionAnalyticsData != null && !Double.IsNaN(strategyPosition.OptionAnalyticsData.TheoPL) ? strategyPosition.OptionAnalyticsData.TheoPL.ToString("#,0.00##") : "--";
                    break;
                case ProbProfitColumnId:
                    // The percent format multiplies by 100, so 0.4567 becomes "45.67%"; a missing
                    // probability is shown as "0.00" with no percent sign.
                    colValue = !strategyPosition.IsSummaryData ? (strategyPosition.OptionAnalyticsData != null && strategyPosition.OptionAnalyticsData.ProbProfit != null ? strategyPosition.OptionAnalyticsData.ProbProfit.Value.ToString("#,0.00%") : "0.00")
                        : "";
                    break;
                case UnrealizedGainLossColumnId:
                    colValue = !Double.IsNaN(strategyPosition.UnrealizedGainLoss) ? strategyPosition.UnrealizedGainLoss.ToString("#,0.00##") : "--";
                    break;
                case ImpliedVolatilityColumnId:
                    // Missing implied volatility leaves the cell empty rather than "0.00".
                    colValue = !strategyPosition.IsSummaryData ? ((strategyPosition.OptionAnalyticsData != null && strategyPosition.OptionAnalyticsData.ImpliedVolatility != null) ? strategyPosition.OptionAnalyticsData.ImpliedVolatility.Value.ToString("#,0.00##") : "") : "";
                    break;
                case DeltaColumnId:
                    // The Greeks are shown on summary rows as well; only missing analytics data
                    // falls back to "0.00".
                    colValue = strategyPosition.OptionAnalyticsData != null ? strategyPosition.OptionAnalyticsData.Delta.ToString("#,0.00##") : "0.00";
                    break;
                case GammaColumnId:
                    colValue = strategyPosition.OptionAnalyticsData != null ? strategyPosition.OptionAnalyticsData.Gamma.ToString("#,0.00##") : "0.00";
                    break;
                case ThetaColumnId:
                    colValue = strategyPosition.OptionAnalyticsData != null ? strategyPosition.OptionAnalyticsData.Theta.ToString("#,0.00##") : "0.00";
                    break;
                case VegaColumnId:
                    colValue = strategyPosition.OptionAnalyticsData != null ? strategyPosition.OptionAnalyticsData.Vega.ToString("#,0.00##") : "0.00";
                    break;
                case RhoColumnId:
                    colValue = strategyPosition.OptionAnalyticsData != null ? strategyPosition.OptionAnalyticsData.Rho.ToString("#,0.00##") : "0.00";
                    break;
            }

            return colValue;
        }

        #endregion
    }
}
