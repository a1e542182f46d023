using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ANEAPINews = DorraNo.IxlaNex.API.News;

namespace DorraNo.IxlaNex.NewsAPI.Extension
{
  /// <summary>
  /// Wraps a search across several ticker symbols. Results arrive grouped per symbol through
  /// Completed.
  /// </summary>
  class MultiSymbolSearchStreamingImp : IMultiSymbolSearch, IDisposable
  {
    #region Constructor/Dispose

    ANEAPINews.IMultiSymbolSearch m_MultiSymbolSearch;

    /// <summary>
    /// Search completed event
    /// </summary>
    public event EventHandler<MultiSymbolSearchCompletedEventArgs> Completed;

    /// <summary>
    /// Dispose flag
    /// </summary>
    bool m_Disposed = false;

    internal MultiSymbolSearchStreamingImp(ANEAPINews.IMultiSymbolSearch multiSymbolSearch)
    {
      m_MultiSymbolSearch = multiSymbolSearch;
      m_MultiSymbolSearch.Tag = this;
      m_MultiSymbolSearch.Completed += new EventHandler<ANEAPINews.MultiSymbolSearchCompletedEventArgs>(OnMultiSymbolSearchCompleted);
    }

    /// <summary>
    /// Turns the service result into a dictionary keyed by ticker symbol, where each value is that
    /// symbol's list of wrapped headlines.
    /// </summary>
    private void OnMultiSymbolSearchCompleted(object sender, ANEAPINews.MultiSymbolSearchCompletedEventArgs e)
    {
      if (Completed != null)
      {
        // Map the headline collection from search API to NewsAPI assembly interface equivalent
        bool hasError = (e.Error != null);
        string message = string.Empty;
        if (hasError)
          message = e.Error.Message;

        // build dictionary of ticker symbol and headline list
        Dictionary<string, List<IHeadline>> headlineDict = new Dictionary<string,List<IHeadline>>();
        // Keys are taken as the service supplies them. Dictionary.Add throws on a repeated key,
        // and each value list must be non-null.
        foreach (var keyval in e.HeadlinesExt)
        {
          headlineDict.Add(keyval.Key, HeadlineStreamingImp.Create(keyval.Value));          
        }

        MultiSymbolSearchCompletedEventArgs eventArgs = new MultiSymbolSearchCompletedEventArgs(headlineDict,
          hasError, e.Cancelled, message, e.UserToken, e.Name);

        Completed(this, eventArgs);
      }
    }

    /// <summary>
    /// Dispose for proper resource management
    /// </summary>
    ~MultiSymbolSearchStreamingImp()
    {
      Dispose(false);
    }

    /// <summary>
    /// Dispose for proper resource management
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Dispose for proper resource management
    /// </summary>
    /// <param name="disposing">true = Called from the public Dispose;
    /// false = Called from the finalizer</param>
    protected virtual void Dispose(bool disposing)
    {
      if (!m_Disposed)
      {
        if (disposing)
        {
          m_MultiSymbolSearch.Completed -= new EventHandler<ANEAPINews.MultiSymbolSearchCompletedEventArgs>(OnMultiSymbolSearchCompleted);
          m_MultiSymbolSearch.Tag = null;
          m_MultiSymbolSearch.Dispose();
          m_MultiSymbolSearch = null;
        }
        m_Disposed = true;
      }
    }
    #endregion

    #region IMultiSymbolSearch Implementation
    /// <summary>
    /// Limit number of items returned to client.
    /// </summary>
    public UInt32 HeadlineLimit
    {
      get { return m_MultiSymbolSearch.HeadlineLimit; }
      set { m_MultiSymbolSearch.HeadlineLimit = value; }
    }

    /// <summary>
    /// From IxlaNex:
    /// The minimum days back to search - if the search backfill goes past designated resources for this alert 
    /// Example: We have reximported for this Alert, which would typically backfill up to 7 days back for a non-reximport'ed alert; however this Alert 
    /// is for a very impactful event that goes back 30 days, and we specify a minimum days back of 30; searchtopic back will go until 30 days, not 7
    /// </summary>
    public UInt32 DaysBack
    {
      get { return m_MultiSymbolSearch.DaysBack; }
      set { m_MultiSymbolSearch.DaysBack = value; }
    }
    

    /// <summary>
    /// Gets or sets the meta data type used in a multi-symbol search. 
    /// </summary>
    public MetaDataType MetaDataType
    {
      get { return (MetaDataType)m_MultiSymbolSearch.MetaDataType; }
      set { m_MultiSymbolSearch.MetaDataType = (ANEAPINews.MetaDataType)value; }
    }

    /// <summary>
    /// Adds codes that should be included in the search results
    /// </summary>
    /// <param name="wireCodes">Space delimited list of codes to include</param>
    public void IncludeWires(string wireCodes)
    {
      m_MultiSymbolSearch.IncludeWires(wireCodes);
    }

    /// <summary>
    /// Adds codes that should be excluded in the search results
    /// </summary>
    /// <param name="wireCodes">Space delimited list of codes to exclude</param>
    public void ExcludeWires(string wireCodes)
    {
      m_MultiSymbolSearch.ExcludeWires(wireCodes);
    }

    /// <summary>
    /// Inquires if Include or Exclude is set
    /// </summary>
    public bool Include
    {
      get { return m_MultiSymbolSearch.Include; }
    }

    /// <summary>
    /// Returns a space delimited list of codes that has
    /// been set for either inclusion or exclusion
    /// </summary>
    public string Wires
    {
      get { return m_MultiSymbolSearch.Wires; }
    }

    /// <summary>
    /// Space delimmitted ticker symbols (exhcange symbol prefixed by a '/'; ex: /NYSE)
    /// </summary>
    public string FilterString
    {
      get
      {
        // Joins the stored symbols with single spaces. An empty list gives an empty string.
        List<string> symbolList = m_MultiSymbolSearch.Symbols;

        StringBuilder joined = new StringBuilder();
        foreach (string symbol in symbolList)
        {
          if (joined.Length > 0)
            joined.Append(' ');

          joined.Append(symbol);
        }

        return joined.ToString();
      }
      set
      {
        // Example: " /ibm  /msft /ibm " becomes "/IBM  /MSFT /IBM", which is stored as [/IBM,
        // /MSFT], and the getter then returns "/IBM /MSFT".
        if (value != null) // normalize the input string (eg. ' /rtrsl ' to '/RTRSL')
          value = value.Trim().ToUpper();

        // Null, empty or whitespace-only input throws before the stored symbols are touched.
        if (string.IsNullOrEmpty(value))
          throw new ArgumentException("FilterString cannot be empty or null.");

        // Parse the string to create a ticker symbol collection and insure no duplicates are added.
        List<string> newSymbolsList = new List<string>();
        {
          // A null separator splits on any whitespace. Runs of whitespace yield empty entries,
          // which are skipped below.
          string[] newSymbolArray = value.Split((char[])null);
          foreach (string symbol in newSymbolArray)
          {
            if (!string.IsNullOrEmpty(symbol))
              newSymbolsList.Add(symbol.Trim());
          }

          // Validate that all ticker symbols are valid (prefixed by a '/').
          foreach (string symbol in newSymbolsList)
          {
            // One token without a leading '/' rejects the whole value and leaves the previous
            // symbols in place. Repeats are then dropped, keeping the first of each.
            if (!symbol.StartsWith("/"))
              throw new ArgumentException(symbol + " is not a ticker symbol.");
          }

          // Remove duplicates
          newSymbolsList = new List<string>(newSymbolsList.Distinct());
        }

        // Now call new api to set symbols list
        m_MultiSymbolSearch.Symbols = newSymbolsList;
      }
    }

    /// <summary>
    /// Enables data object to track editor data.
    /// </summary>
    public object Tag { get; set; }

    /// <summary>
    /// Gets or sets the name associated with this search.
    /// </summary>
    public string Name
    {
      get { return m_MultiSymbolSearch.Name; }
      set { m_MultiSymbolSearch.Name = value; }
    }

    /// <summary>
    /// Asynchronously call the search query
    /// </summary>
    /// <param name="userToken">Identifier for the request</param>
    /// <returns>true/false value indicating successful submit</returns>
    public bool StartSearchAsync(object userToken)
    {
      // Always returns true. The result arrives through Completed.
      m_MultiSymbolSearch.StartSearchAsync(userToken);
      return true;
    }
    #endregion
  }
}
