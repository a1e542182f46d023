/*
 * Starts an asynchronous lookup of codes by prefix and reports the result through LookupCompleted
 * with CodeListEventArgs.
 */
using System;
namespace DorraNo.IxlaNex.NewsAPI.Extension
{
	public interface ICodeListLookup : System.IDisposable
	{
        bool LookupAsync(string codePrefix, object userToken);

        string CodePrefix
        {
            get;
        }

        event System.EventHandler<CodeListEventArgs> LookupCompleted;
    }
}
