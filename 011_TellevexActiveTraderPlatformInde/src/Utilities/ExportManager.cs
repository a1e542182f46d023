using Tellevex.Kali.Common.Abstractions;
using System;
using System.IO;
using Microsoft.Win32;
using Telerik.Windows.Controls;
using Tellevex.Kali.Common.Util;
using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities
{
    /// <summary>
    /// Provides methods to export data from a telerik grid with headers and footers
    /// in different file formats, i.e., CSV, Excel
    /// </summary>
    [Export(typeof(IExportManager))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ExportManager : IExportManager
    {
        private ILog _logger;
        private SessionModel _sessionModel;

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="logger"></param>
        [ImportingConstructor]
        public ExportManager(ILog logger)
        {
            _logger = logger;
            // The session model supplies the timestamp written under the headers when
            // displayDatetime is set.
            _sessionModel = ClassFactory.CreateInstance<SessionModel>();
        }

        /// <summary>
        /// Export overload without headers and footers,
        /// </summary>
        /// <param name="radGridToExport"></param>
        /// <param name="exportFormat"></param>
        public void Export(RadGridView radGridToExport, ExportFormat exportFormat)
        {
            // Null headers and footers mean the grid is written unchanged, apart from the ExcelML
            // AutoFilter replacement.
            Export(radGridToExport, exportFormat, null, null);
        }

        /// <summary>
        /// Export data from a telerik grid to a specified 
        /// file format with headers and footers added
        /// </summary>
        /// <param name="radGridToExport">Telerik grid to export</param>
        /// <param name="exportFormat">Exportable data format</param>
        /// <param name="headers">Header section of the exportable data</param>
        /// <param name="footers">Footer section of the exportable data</param>
        /// <param name="displayDatetime">Display timestamp below the headers</param>
        public void Export(RadGridView radGridToExport, ExportFormat exportFormat, string[] headers, string[] footers, bool displayDatetime = false, bool showColumnHeaders = true)
        {
            string filter = "";
            string ext = "*.*";
            if (exportFormat == ExportFormat.ExcelML)
            {
                ext = ".xls";
                filter = "Excel files|*.xls|All files|*.*";
            }
            else if (exportFormat == ExportFormat.Csv)
            {
                ext = ".csv";
                filter = "Comma Separated Value files|*.csv|All files|*.*";
            }
            else if (exportFormat == ExportFormat.Html)
            {
                ext = ".html";
                filter = "HTML files|*.html;*.htm|All files|*.*";
            }
            else if (exportFormat == ExportFormat.Text)
            {
                ext = ".txt";
                filter = "Text files|*.txt|All files|*.*";
            }

            SaveFileDialog sfd = new SaveFileDialog();
            sfd.DefaultExt = ext;
            sfd.Filter = filter;
            sfd.Title = "Export";

            try
            {
                // ShowDialog returns a nullable bool; it is null only if the dialog closes without
                // a result, and the cast would then throw into the catch below.
                if ((bool)sfd.ShowDialog())
                {
                    using (Stream stream = sfd.OpenFile())
                    {
                        // The grid is exported to memory first so the text can be edited before
                        // anything reaches the file.
                        MemoryStream ms = new MemoryStream();
                        radGridToExport.Export(ms,
                            new GridViewExportOptions()
                            {
                                Format = exportFormat,
                                ShowColumnHeaders = showColumnHeaders,
                                ShowColumnFooters = true,
                                ShowGroupFooters = false
                            });

                        if (exportFormat == ExportFormat.ExcelML)
                        {
                            AddHeaderFooterToEXCEL(headers, footers, stream, ms, displayDatetime);
                        }
                        else
                        {
                            // CSV, HTML and text are written as the grid exported them, under the
                            // header lines.
                            AddHeaderFooterToCSV(headers, footers, stream, ms, displayDatetime);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e.Message);
            }
        }

        /// <summary>
        /// Add headers and footers to a CSV, HTML or text file if they are present
        /// </summary>
        /// <param name="headers">Add headers(if not null)</param>
        /// <param name="footers">Add footers(if not null)</param>
        /// <param name="stream">File stream</param>
        /// <param name="ms">Stream representing the original grid without any headers and footers</param>
        private void AddHeaderFooterToCSV(string[] headers, string[] footers, Stream stream, MemoryStream ms, bool displayDatetime)
        {
            string headerText = null;
            string footerText = null;
            // Rewinds the buffer because the grid export leaves the position at the end.
            ms.Seek(0, SeekOrigin.Begin);
            StreamReader sr = new StreamReader(ms);
            string exportedText = sr.ReadToEnd();

            // An empty headers array still adds a blank separator line, and the timestamp too if
            // asked, because headerText stops being null.
            if (headers != null)
            {
                foreach (string headerStr in headers)
                {
                    headerText += string.Format("{0}\r\n", headerStr);
                }

                if (displayDatetime)
                {
                    // The timestamp uses a 12-hour clock with AM/PM and a literal ET suffix, e.g.
                    // 03/14/2024 02:05:09 PM ET.
                    headerText += string.Format("{0}\r\n", _sessionModel.DratefenTime.Value.ToString("MM/dd/yyyy hh:mm:ss tt ET"));
                }

                headerText += string.Format("{0}\r\n", string.Empty);
            }

            if (footers != null)
            {
                foreach (string footerStr in footers)
                {
                    // Each footer starts with its own line break, so a grid ending in a newline
                    // gets an empty line before the first footer.
                    footerText += string.Format("\r\n{0}", footerStr);
                }
            }

            if (headerText != null || footerText != null)
            {
                if (headerText != null)
                {
                    exportedText = exportedText.Insert(0, headerText);
                }
                if (footerText != null)
                {
                    exportedText += footerText;
                }
            }

            // Written as UTF-8 without a BOM, because Encoding.GetBytes never emits a preamble.
            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(exportedText);
            stream.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Add headers and footers to a EXCEL file if they are present
        /// </summary>
        /// <param name="headers">Add headers(if not null)</param>
        /// <param name="footers">Add footers(if not null)</param>
        /// <param name="stream">File stream</param>
        /// <param name="ms">Stream representing the original grid without any headers and footers</param>
        private void AddHeaderFooterToEXCEL(string[] headers, string[] footers, Stream stream, MemoryStream ms, bool displayDatetime)
        {
            string headerText = null;
            string footerText = null;
            // Every added line becomes a one-cell string row in column 1; header and footer
            // text is XML-escaped first.
            string rowTemplate = "<Row><Cell  ss:Index='1'><Data ss:Type='String'>{0}</Data></Cell></Row>";
            ms.Seek(0, SeekOrigin.Begin);
            StreamReader sr = new StreamReader(ms);
            string exportedText = sr.ReadToEnd();

            if (headers != null)
            {
                foreach (string headerStr in headers)
                {
                    headerText += string.Format(rowTemplate, System.Security.SecurityElement.Escape(headerStr));
                }

                if (displayDatetime)
                {
                    headerText += string.Format(rowTemplate, _sessionModel.DratefenTime.Value.ToString("MM/dd/yyyy hh:mm:ss tt ET"));
                }

                // An empty row keeps the headers apart from the grid rows.
                headerText += string.Format(rowTemplate, string.Empty);
            }

            if (footers != null)
            {
                foreach (string footerStr in footers)
                {
                    footerText += string.Format(rowTemplate, System.Security.SecurityElement.Escape(footerStr));
                }
            }

            if (headerText != null || footerText != null)
            {
                if (headerText != null)
                {
                    // Headers go before the first <Row>, the column header row when it is shown;
                    // with no rows the index is -1 and Insert throws.
                    exportedText = exportedText.Insert(GetIndexFromStart(exportedText, "<Row>"), headerText);
                }
                if (footerText != null)
                {
                    // Footers go before </Table> so they stay inside the worksheet table.
                    exportedText = exportedText.Insert(GetIndexFromStart(exportedText, "</Table>"), footerText);
                }

            }

            // Renames every AutoFilter element and attribute so Excel does not add filter
            // drop-downs; this also touches any cell text containing AutoFilter.
            exportedText = exportedText.Replace("AutoFilter", "Removed");
            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(exportedText);
            stream.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Get the index of a subset string from a superset string
        /// </summary>
        /// <param name="src">The string to find a subset for</param>
        /// <param name="compareTo">The string that needs to be a subset of src</param>
        /// <returns>the index of the first character in the subset or -1 if the subset doesn't exist</returns>
        private int GetIndexFromStart(string src, string compareTo)
        {
            // Searches ordinally, character by character. The loop bound leaves out the last
            // possible start, so a match at the very end of src is missed.
            if (compareTo == string.Empty) return 0;

            for (int i = 0; i < src.Length - compareTo.Length; i++)
            {
                int j = 0;
                for (; j < compareTo.Length; j++)
                {
                    if (src[i + j] != compareTo[j]) break;
                }

                if (j == compareTo.Length)
                    return i;
            }
            return -1;
        }
    }
}
