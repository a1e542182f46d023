/*
 * Walks a fixed list of increasing intervals. CurrentInterval starts at 1000, and each read of
 * NextInterval advances one step and returns the new value: 2000, 4000, 6000, 8000, 10000, then
 * 10000 for every later read.
 */
namespace DorraNo.News.API.SlvrdInterfaceModule
{
    internal class RetryIntervals
    {
        private int[] m_Intervals = { 1000, 2000, 4000, 6000, 8000, 10000 };

        private int m_CurrentIndex = 0;


        internal int CurrentInterval
        {
            get { return m_Intervals[m_CurrentIndex]; }
        }

        internal int NextInterval
        {
            get
            {

                if (m_CurrentIndex != (m_Intervals.Length - 1))
                {
                    ++m_CurrentIndex;
                }

                return CurrentInterval;
            }
        }

        internal bool IsCurrentInterval(int value)
        {
            return (value == CurrentInterval);
        }

    }
}
