/*
 * Produces spreadsheet XML by filling bracketed placeholders in a template read from a WPF
 * resource stream. The intraday flag picks the template and decides whether each row gets a Time
 * cell. Header cells for extra columns and one Row element per record are built as strings first.
 * They are then substituted into the template together with the row and column counts, the tab
 * name and the download time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace Tellevex.AdvancedChart.Common.ExportModels
{
    public static class ExcelExporter
    {
        private const string TimeStampFormat = "Date downloaded {0:MM/dd/yyyy hh:mm tt}";

        public static string CreateExcelText(IEnumerable<PriceItem> records, bool intraday, DateTime marketTimeStamp, string tabName, IEnumerable<string> externalHeaders = null)
        {
            // Four is added to the record count, so 10 records give a ROWCOUNT of 14. Count()
            // enumerates the records once here and again in the loop below.
            int rowcount = records.Count() + 4;

            var rowData = new StringBuilder();
            var rowHeader = new StringBuilder();

            // The base count covers Date, Open, High, Low, Close and Volume, plus Time when
            // intraday. For example, intraday with two external headers gives 9.
            int colcount = intraday ? 7 : 6;

            // Only external header cells are built here. A null list adds no cells and does not
            // change the column count.
            if (externalHeaders != null)
            {
                foreach (var header in externalHeaders)
                {
                    rowHeader.AppendFormat("<Cell><Data ss:Type=\"String\">{0}</Data></Cell>", header);
                }
                colcount += externalHeaders.Count();
            }

            foreach (PriceItem record in records)
            {
                rowData.AppendLine("<Row>");
                // Date and Time come from the preformatted strings, not from DateTime. Every cell,
                // numbers included, is written with the String data type.
                rowData.AppendFormat("<Cell><Data ss:Type=\"String\">{0}</Data></Cell>", record.Date);

                if (intraday)
                    rowData.AppendFormat("<Cell><Data ss:Type=\"String\">{0}</Data></Cell>", record.Time);

                rowData.AppendFormat("<Cell><Data ss:Type=\"String\">{0}</Data></Cell>", record.Open);
                rowData.AppendFormat("<Cell><Data ss:Type=\"String\">{0}</Data></Cell>", record.High);
                rowData.AppendFormat("<Cell><Data ss:Type=\"String\">{0}</Data></Cell>", record.Low);
                rowData.AppendFormat("<Cell><Data ss:Type=\"String\">{0}</Data></Cell>", record.Close);
                rowData.AppendFormat("<Cell><Data ss:Type=\"String\">{0}</Data></Cell>", record.Volume);

                // A null IndicatorData adds no cells. The number of values is not compared with
                // the number of external headers.
                if (record.IndicatorData != null)
                {
                    foreach (var indicator in record.IndicatorData)
                    {
                        rowData.AppendFormat("<Cell><Data ss:Type=\"String\">{0}</Data></Cell>", indicator);
                    }
                }

                rowData.AppendLine("</Row>");
            }

            // A relative pack-style URI selects either the intraday template or the daily one from
            // the Tellevex.AdvancedChart.Common assembly.
            var xmlTemplate = Application.GetResourceStream(
                intraday ? new Uri("Tellevex.AdvancedChart.Common;component/ExcelIntradayTemplate.xml", UriKind.Relative) 
                : new Uri("Tellevex.AdvancedChart.Common;component/ExcelTemplate.xml", UriKind.Relative));
            
            var streamReader = new StreamReader(xmlTemplate.Stream);
            string xmlText = streamReader.ReadToEnd();

            // Replace swaps every occurrence of each placeholder. Any placeholder missing from the
            // template simply leaves the text unchanged.
            xmlText = xmlText.Replace("[ROWHEADER]", rowHeader.ToString());
            xmlText = xmlText.Replace("[ROWCOUNT]", rowcount.ToString());
            xmlText = xmlText.Replace("[COLUMNCOUNT]", colcount.ToString());
            xmlText = xmlText.Replace("[ROWDATA]", rowData.ToString());
            xmlText = xmlText.Replace("[TABNAME]", tabName);
            // The download line uses the same 12-hour format as the CSV export, so 15:05 prints as
            // 03:05 PM.
            xmlText = xmlText.Replace("[DOWNLOADTIME]", string.Format(TimeStampFormat, marketTimeStamp));

            streamReader.Close();

            return xmlText;
        }
    }
}
