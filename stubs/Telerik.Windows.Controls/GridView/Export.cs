// Stand-in for the outside library Telerik RadControls for WPF: the grid's export of its rows to a stream.
namespace Telerik.Windows.Controls.GridView
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Telerik.Windows.Controls;

    public partial class GridViewDataControl
    {
        /// <summary>
        /// Writes the items, in the grid's current (sorted) order, to the stream as UTF-8 text in the
        /// chosen format: one line or row per item, one value per visible bound column (columns of
        /// other kinds are not exported), the column headers first when asked. ElementExporting is
        /// raised before each part so that handlers can change a
        /// value or show and hide columns: Styles opens an Html or ExcelML document, HeaderRow comes
        /// before the header row (the columns are taken after it), then Row (Value: the item) and
        /// Cell (Context: the column, Value: the value) for every item, FooterRow after the rows when
        /// column footers are asked for, StyleClosingTags last. Values are written as the handlers
        /// leave them: Html and ExcelML text is not escaped, so a handler that needs markup characters
        /// encodes them. The stream is left open, positioned after the text.
        /// </summary>
        public void Export(Stream stream, GridViewExportOptions options)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            ExportFormat format = options.Format;
            bool styled = format == ExportFormat.Html || format == ExportFormat.ExcelML;
            var text = new StringBuilder();

            if (styled)
            {
                RaiseElementExporting(ExportElement.Styles, format, this, null);
                text.Append(format == ExportFormat.Html ? HtmlOpening : ExcelOpening);
            }

            if (options.ShowColumnHeaders)
            {
                RaiseElementExporting(ExportElement.HeaderRow, format, this, null);
            }

            IList<GridViewColumn> columns = VisibleColumns.OfType<GridViewBoundColumnBase>().ToList<GridViewColumn>();
            if (options.ShowColumnHeaders)
            {
                AppendRow(text, format, columns.Select(column => HeaderText(column)).ToList(), true);
            }

            foreach (object item in Items.Cast<object>().ToList())
            {
                RaiseElementExporting(ExportElement.Row, format, item, item);
                var values = new List<object>();
                foreach (var column in columns)
                {
                    values.Add(RaiseElementExporting(ExportElement.Cell, format, column, column.GetValueForItem(item)).Value);
                }

                AppendRow(text, format, values, false);
            }

            if (options.ShowColumnFooters)
            {
                RaiseElementExporting(ExportElement.FooterRow, format, this, null);
            }

            if (styled)
            {
                RaiseElementExporting(ExportElement.StyleClosingTags, format, this, null);
                if (format == ExportFormat.Html)
                {
                    text.Append(HtmlClosing);
                }
                else
                {
                    text.Append("</Table>");
                    if (options.ShowColumnHeaders && columns.Count > 0)
                    {
                        text.AppendFormat(CultureInfo.InvariantCulture,
                            "<AutoFilter x:Range=\"R1C1:R1C{0}\" xmlns=\"urn:schemas-microsoft-com:office:excel\"/>", columns.Count);
                    }

                    text.Append(ExcelClosing);
                }
            }

            byte[] bytes = new UTF8Encoding(false).GetBytes(text.ToString());
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        private const string HtmlOpening =
            "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"/>" +
            "<style type=\"text/css\">table{border-collapse:collapse;}th,td{border:1px solid #A0A0A0;padding:2px 4px;}th{text-align:left;}</style>" +
            "</head><body><table>\r\n";

        private const string HtmlClosing = "</table></body></html>\r\n";

        private const string ExcelOpening =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<?mso-application progid=\"Excel.Sheet\"?>\r\n" +
            "<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\" xmlns:o=\"urn:schemas-microsoft-com:office:office\" " +
            "xmlns:x=\"urn:schemas-microsoft-com:office:excel\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\">" +
            "<Styles><Style ss:ID=\"Default\" ss:Name=\"Normal\"/><Style ss:ID=\"Header\"><Font ss:Bold=\"1\"/></Style></Styles>" +
            "<Worksheet ss:Name=\"Sheet1\"><Table>";

        private const string ExcelClosing = "</Worksheet></Workbook>";

        private GridViewElementExportingEventArgs RaiseElementExporting(ExportElement element, ExportFormat format, object context, object value)
        {
            var args = new GridViewElementExportingEventArgs(element, format, context, value);
            var handler = ElementExporting;
            if (handler != null)
            {
                handler(this, args);
            }

            return args;
        }

        private static void AppendRow(StringBuilder text, ExportFormat format, IList<object> values, bool isHeader)
        {
            switch (format)
            {
                case ExportFormat.Html:
                    text.Append("<tr>");
                    foreach (var value in values)
                    {
                        text.Append(isHeader ? "<th>" : "<td>").Append(ToText(value)).Append(isHeader ? "</th>" : "</td>");
                    }

                    text.Append("</tr>\r\n");
                    break;

                case ExportFormat.ExcelML:
                    text.Append("<Row>");
                    foreach (var value in values)
                    {
                        bool isNumber = !isHeader && IsNumber(value);
                        text.Append(isHeader ? "<Cell ss:StyleID=\"Header\">" : "<Cell>")
                            .Append("<Data ss:Type=\"").Append(isNumber ? "Number" : "String").Append("\">")
                            .Append(isNumber ? Convert.ToString(value, CultureInfo.InvariantCulture) : ToText(value))
                            .Append("</Data></Cell>");
                    }

                    text.Append("</Row>");
                    break;

                case ExportFormat.Csv:
                    text.Append(string.Join(",", values.Select(value => QuoteCsv(ToText(value))))).Append("\r\n");
                    break;

                default:
                    text.Append(string.Join("\t", values.Select(ToText))).Append("\r\n");
                    break;
            }
        }

        /// <summary>A header is written as its text; a header given as a TextBlock as the block's text.</summary>
        private static object HeaderText(GridViewColumn column)
        {
            var textBlock = column.Header as System.Windows.Controls.TextBlock;
            return textBlock != null ? textBlock.Text : (column.Header ?? column.UniqueName);
        }

        private static string ToText(object value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            var formattable = value as IFormattable;
            return formattable != null ? formattable.ToString(null, CultureInfo.CurrentCulture) : value.ToString();
        }

        private static bool IsNumber(object value)
        {
            if (value is double)
            {
                return !double.IsNaN((double)value) && !double.IsInfinity((double)value);
            }

            if (value is float)
            {
                return !float.IsNaN((float)value) && !float.IsInfinity((float)value);
            }

            return value is decimal || value is int || value is long || value is short || value is byte
                || value is uint || value is ulong || value is ushort || value is sbyte;
        }

        /// <summary>A CSV field is quoted (with its quotes doubled) when it holds a comma, a quote or a line break.</summary>
        private static string QuoteCsv(string field)
        {
            if (field.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
            {
                return field;
            }

            return "\"" + field.Replace("\"", "\"\"") + "\"";
        }
    }
}
