namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// Supplies growing reconnect delays in milliseconds by stepping through a fixed table and
    /// holding at its last entry.
    /// </summary>
    internal class RetryIntervals
    {
        private int[] m_Intervals = new int[] { 0x3e8, 0x7d0, 0xfa0, 0x1770, 0x1f40, 0x2710 };
        private int m_CurrentIndex;

        public int CurrentInterval
        {
            get
            {
                return this.m_Intervals[this.m_CurrentIndex];
            }
        }

        /// <summary>
        /// Advances before reading, so on a fresh instance successive calls give 2000, 4000, 6000,
        /// 8000, then 10000 repeatedly.
        /// </summary>
        public int NextInterval
        {
            get
            {
                if (this.m_CurrentIndex != (this.m_Intervals.Length - 1))
                {
                    this.m_CurrentIndex++;
                }
                return this.CurrentInterval;
            }
        }

        public bool IsCurrentInterval(int value)
        {
            return (value == this.CurrentInterval);
        }
    }
}
