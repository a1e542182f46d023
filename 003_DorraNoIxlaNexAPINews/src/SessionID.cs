/*
 * Hands out increasing session numbers, unique within the process, starting at 1 through an atomic
 * increment.
 */
namespace DorraNo.IxlaNex.API.News
{
    using System.Threading;

    internal class SessionID
    {
        private static int m_CurrentID;

        internal static int NewID
        {
            get
            {
                return Interlocked.Increment(ref m_CurrentID);
            }
        }
    }
}
