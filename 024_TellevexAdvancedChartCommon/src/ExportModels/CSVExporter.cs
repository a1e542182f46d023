/*
 * Builds CSV export text from price items in a fixed order. The text is a header row, one data row
 * per item, a fixed quoted disclaimer block and a closing download-time line. CreateCSVText drives
 * BuildHeader and BuildDataRow, which must keep the same column order. Indicator names and values
 * are appended after the fixed columns and are matched to each other only by position.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Tellevex.AdvancedChart.Common.ExportModels
{
    public class CSVExporter
    {
        /// <summary>
        /// The hh and tt specifiers give a 12-hour clock, so 15:05 prints as 03:05 PM. With no
        /// format provider passed, the date separator and AM/PM text come from the current culture.
        /// </summary>
        private const string TimeStampFormat = "Date downloaded {0:MM/dd/yyyy hh:mm tt}";

        public static string CreateCSVText(IEnumerable<PriceItem> collection, bool intraday, System.DateTime marketTimeStamp, IEnumerable<string> indicatorNames = null)
        {
            var sb = new StringBuilder();
            // The header goes first, so the column names line up with every data row appended
            // after it.
            sb.AppendLine(BuildHeader(intraday, indicatorNames));
            foreach (var item in collection)
            {
                sb.AppendLine(BuildDataRow(item, intraday));
            }

            // Each disclaimer line is wrapped in double quotes, so its commas are read as text and
            // not as column separators.
            sb.AppendLine("\"The data and information in this spreadsheet is provided to you solely for\"");
            sb.AppendLine("\"your use and is not for distribution. The spreadsheet is provided for\"");
            sb.AppendLine("\"informational purposes only, and is not intended to provide advice, nor\"");
            sb.AppendLine("\"should it be construed as an offer to sell, a solicitation of an offer to buy\"");
            sb.AppendLine("\"or a recommendation for any security by Contoso or any third party. Data\"");
            sb.AppendLine("\"and information shown is based on information known to Contoso as of\"");
            sb.AppendLine("\"the date it was exported and is subject to change. It should not be used in\"");
            sb.AppendLine("\"place of your account statements or trade confirmations and is not\"");
            sb.AppendLine("\"intended for tax reporting purposes. For more information on the data\"");
            sb.AppendLine("\"included in this spreadsheet, including any limitations thereof, go to\"");
            sb.AppendLine("\"contoso.example.\"");
            sb.AppendLine();
            sb.AppendLine("\"Brokerage services are provided by Contoso Trading Corp., 100\"");
            sb.AppendLine("\"Example Road, Anytown, ST 00000. Custody and other services provided\"");
            sb.AppendLine("\"by Northwind Custody Corp. Both are Contoso group\"");
            sb.AppendLine("\"companies and members SIPC, NYSE.\"");
            sb.AppendLine();
            // Append is used rather than AppendLine, so the returned text ends without a trailing
            // newline.
            sb.Append(string.Format(TimeStampFormat, marketTimeStamp));
            return sb.ToString();
        }

        private static string BuildHeader(bool intraday, IEnumerable<string> indicatorNames)
        {
            // Intraday output adds a Time column after Date, giving seven fixed columns instead of
            // six.
            string headerRow = intraday ? "Date,Time,Open,High,Low,Close,Volume" : "Date,Open,High,Low,Close,Volume";

            // A null or empty name list leaves only the fixed header. Count() enumerates the names
            // once before they are joined.
            if (indicatorNames != null && indicatorNames.Count() > 0)
            {
                // Each indicator name is wrapped in double quotes, so two names give ,"A","B"
                // after the fixed columns.
                var indicatorHeaders = string.Join(",", indicatorNames.Select(name => string.Format("\"{0}\"", name)));
                return headerRow + "," + indicatorHeaders;
            }

            return headerRow;
        }

        private static string BuildDataRow(PriceItem item, bool intraday)
        {
            // Dates and times are formatted from the DateTime property, not from the Date and Time
            // strings. The h:mm tt pattern leaves the hour unpadded, so 09:30 prints as 9:30 AM.
            string dataRow = intraday
                                 ? string.Join(",", item.DateTime.ToString("MM/dd/yyyy"), item.DateTime.ToString("h:mm tt"), item.Open, item.High, item.Low, item.Close, item.Volume)
                                 : string.Join(",", item.DateTime.ToString("MM/dd/yyyy"), item.Open, item.High, item.Low, item.Close, item.Volume);

            // Indicator values follow in list order. Their count is not checked against the number
            // of indicator headers.
            if (item.IndicatorData != null && item.IndicatorData.Count > 0)
                return dataRow + "," + string.Join<double>(",", item.IndicatorData);

            return dataRow;
        }
    }
}
