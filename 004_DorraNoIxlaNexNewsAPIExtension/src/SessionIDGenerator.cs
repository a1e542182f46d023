/*
 * Hands out process-wide increasing integers starting at 1; Interlocked gives concurrent callers
 * distinct values.
 */
using System.Threading;

namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    internal class SessionIDGenerator
    {
        private static int m_CurrentID = 0;

        internal static int NewID
        {
            get
            {
                return Interlocked.Increment(ref m_CurrentID);
            }
        }
    }
}
