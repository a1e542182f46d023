/*
 * Routes export requests to the CSV builder or the spreadsheet XML builder according to
 * ExportFileType. The Bars overload first copies the bar series into PriceItem objects and takes
 * the intraday flag from the bars. It then calls the general overload without optional headers, so
 * those items carry no indicator data.
 */
using System;
using System.Collections.Generic;
using Tellevex.AdvancedChart.Common.Enums;
using Tellevex.WealthLab;

namespace Tellevex.AdvancedChart.Common.ExportModels
{
    public static class PriceHistoryExportService
    {
        public static string CreateExportText(Bars bars, ExportFileType fileType, DateTime marketTimeStamp, string tabName = "Historical Data")
        {            
            // The tab name is passed through. The optional headers stay null, so no indicator
            // columns are added.
            return CreateExportText(CreateExportList(bars), bars.IsIntraday, marketTimeStamp, fileType, tabName);
        }

        public static string CreateExportText(IEnumerable<PriceItem> historicalPrices, bool intraday, DateTime marketTimeStamp, ExportFileType fileType, string tabName = "Historical Data", IEnumerable<string> optionalHeaders = null)
        {
            switch (fileType)
            {
                case ExportFileType.CSV:
                    return CSVExporter.CreateCSVText(historicalPrices, intraday, marketTimeStamp, optionalHeaders);
                case ExportFileType.Excel:
                    return ExcelExporter.CreateExcelText(historicalPrices, intraday, marketTimeStamp, tabName, optionalHeaders);
            }

            // Any file type other than CSV or Excel reaches this line and throws, naming the value
            // in the message.
            throw new InvalidOperationException(string.Format("{0} is unsupported file type", fileType));
        }

        private static IEnumerable<PriceItem> CreateExportList(Bars bars)
        {
            var priceItems = new List<PriceItem>();
            for (int i = 0; i < bars.Count; i++)
            {
                // Every field reads the same index i across the parallel bar series. Date and Time
                // are the strings the spreadsheet export writes, while DateTime is what the CSV
                // export formats.
                priceItems.Add(new PriceItem
                {                           
                    Date = bars.Date[i].ToString("MM/dd/yyyy"),
                    Time = bars.Date[i].ToString("h:mm tt"),
                    DateTime = bars.Date[i],
                    Open = bars.Open[i],
                    High = bars.High[i],
                    Low = bars.Low[i],
                    Close = bars.Close[i],
                    Volume = bars.Volume[i]
                });
            }
            return priceItems;
        }
    }
}
