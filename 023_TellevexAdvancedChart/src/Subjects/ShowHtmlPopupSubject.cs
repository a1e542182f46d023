namespace Tellevex.AdvancedChart.Subjects
{
    /// <summary>
    /// Asks the host to open a web page; ReuqestType tells which kind of page it is.
    /// </summary>
    public class ShowHtmlPopupSubject
    {
        public string Url { get; set; }
        public string ReuqestType { get; set; }
    }
}
