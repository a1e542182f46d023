using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Options menu items for the Export To File button
    /// </summary>
    public class ExportMenuItems : OptionChainMenuItems
    {
        /// <summary>
        /// Initializes a new instance of the ExportMenuItems class.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public ExportMenuItems()
        {
            // This class declares its own Items and RootItem. The base constructor has already
            // built a separate, unnamed header, and code that reaches these members through the
            // base type sees that header instead.
            Items = new ObservableCollection<MenuItemData> 
            {
                (RootItem = new MenuItemData { Text = "Export", IsHeader = true })
            };
            var items = RootItem.Items;

            // The display Text doubles as the format key. ExportRequestedEventArgs searches it for
            // "CSV", "EXCEL" or "WORD", so a renamed label must still contain one of those words.
            items.Add(new ExportMenuItem(this) { Text = "CSV (.csv)", IsHeader = false });
            items.Add(new ExportMenuItem(this) { Text = "Excel (.xls, .xlsx)", IsHeader = false });
            items.Add(new ExportMenuItem(this) { Text = "Word (.doc)", IsHeader = false });
        }

        /// <summary>
        /// Collection of sub items
        /// </summary>
        public ObservableCollection<MenuItemData> Items { get; private set; }

        /// <summary>
        /// Clicking on this item opens the sub items menu
        /// </summary>
        public MenuItemData RootItem { get; private set; }

        /// <summary>
        /// Event raised after the Export link is clicked
        /// </summary>
        public event EventHandler<ExportRequestedEventArgs> ExportRequested;

        /// <summary>
        /// Raises the ExportRequested event
        /// </summary>
        /// 
        /// <param name="exportFormat">
        /// Export Requested event args
        /// </param>
        /// 
        public void OnExportRequested(ExportRequestedEventArgs exportFormat)
        {
            if (ExportRequested != null)
            {
                ExportRequested(this, exportFormat);
            }
        }

        /// <summary>
        /// Represents a single menu item for an export requests
        /// </summary>
        private class ExportMenuItem : MenuItemData
        {
            private ExportMenuItems parentMenu;
            public ExportMenuItem(ExportMenuItems parentMenu)
            {
                // Each item keeps its owning menu so a click can raise that menu's ExportRequested
                // event.
                this.parentMenu = parentMenu;
            }
            public override void OnClick()
            {
                // Only the label text is sent. The export type is worked out from it in
                // ExportRequestedEventArgs.
                parentMenu.OnExportRequested(new ExportRequestedEventArgs(Text));
            }
        }
    }

    /// <summary>
    /// Data holder for an export requests arguments
    /// </summary>
    public class ExportRequestedEventArgs : EventArgs
    {
        /// <summary>
        /// ExportType enum
        /// </summary>
        public ExportTypes ExportType;

        /// <summary>
        /// Dictionary that holds valid extentions for the ExportTypes 
        /// </summary>
        public Dictionary<ExportTypes, List<ExportFileInfo>> ExportFileInfoList;

        /// <summary>
        /// Initializes a new instance of the ExportRequestedEventArgs class.
        /// </summary>
        /// 
        /// <param name="exportFormat">
        /// Export Format
        /// </param>
        /// 
        public ExportRequestedEventArgs(string exportFormat)
        {
            ExportFormat = exportFormat;
            // Every event gets its own freshly built dictionary, so a handler can change it
            // without affecting later requests.
            PopulateExportFileInfo();
            // Matching ignores case, and the first keyword found wins. If the text contains none
            // of the keywords, ExportType keeps its default enum value.
            if (exportFormat.ToUpper().Contains("CSV"))
            {
                ExportType = ExportTypes.CSV;
            }
            else if (exportFormat.ToUpper().Contains("EXCEL"))
            {
                ExportType = ExportTypes.Excel;
            }
            else if (exportFormat.ToUpper().Contains("WORD"))
            {
                ExportType = ExportTypes.Word;
            }
        }

        /// <summary>
        /// Populate the Dictionary of valid ExportFileInfo for the various types
        /// </summary>
        private void PopulateExportFileInfo()
        {
            // One "All Files" entry is shared by every list and always comes last. Its empty
            // Extension means no filter is applied.
            ExportFileInfo allFiles = new ExportFileInfo { Description = "All Files (*.*)", Extension = String.Empty };
            // In each list the first entry is the primary file type, and it alone carries
            // MenuText, which matches its menu label. Excel has two real entries: ".xls" first,
            // then ".xlsx".
            this.ExportFileInfoList = new Dictionary<ExportTypes, List<ExportFileInfo>>
                        {  { ExportTypes.CSV, new List<ExportFileInfo>{ new ExportFileInfo { MenuText = "CSV (.csv)", Description = "Comma-Separated Files (*.csv)", Extension = ".csv" },
                                                                        allFiles } },
                           { ExportTypes.Excel, new List<ExportFileInfo>{ new ExportFileInfo { MenuText = "Excel (.xls, .xlsx)", Description = "Microsoft Excel Files (*.xls)", Extension = ".xls" },
                                                                          new ExportFileInfo { Description = "Microsoft Excel 2007 Files (*.xlsx)", Extension = ".xlsx" },
                                                                          allFiles } },
                           { ExportTypes.Word, new List<ExportFileInfo>{ new ExportFileInfo { MenuText = "Word (.doc)", Description = "Microsoft Word Files (*.doc)", Extension = ".doc" },
                                                                         allFiles } }
                        };

        }

        /// <summary>
        /// When the menu item is selected, this will specify the type of export
        /// </summary>
        public string ExportFormat { get; private set; }

        /// <summary>
        /// Class to hold the info for a file type
        /// </summary>
        public class ExportFileInfo
        {
            /// <summary>
            /// Text to be shown in the menu
            /// </summary>
            public string MenuText { get; set; }
            /// <summary>
            /// Text to be shown in the Save As dialog and defines what types of files will be shown
            /// </summary>
            public string Description { get; set; }
            /// <summary>
            /// Criteria to filter the Save As dialog files
            /// </summary>
            public string Extension { get; set; }
        }
    }
}
