/*
 * Collects response-time samples and exposes them only through a snapshot. Update folds each
 * elapsed time into running fastest, slowest, average and last values. Reset clears those values
 * and restarts the uptime clock, and SnapShot copies the running values into the fields the
 * properties return. All three take a lock on the instance, so they can be called from different
 * threads, and readers see nothing new until SnapShot runs.
 */
using System;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    class ConnectionStat : IConnectionStat
    {
        #region Fields
        DateTime m_StartedTime = DateTime.Now;
        /// <summary>
        /// TimeSpan.MaxValue means no sample has arrived yet; Update checks m_Fastest against it to
        /// find the first sample, and a snapshot taken before any sample reports MaxValue.
        /// </summary>
        TimeSpan m_Fastest = TimeSpan.MaxValue;
        TimeSpan m_Slowest = TimeSpan.MaxValue;
        TimeSpan m_Average = TimeSpan.MaxValue;
        TimeSpan m_Last = TimeSpan.MaxValue;
        TimeSpan m_TotalElapsed = TimeSpan.Zero;
        long m_SamplesCount = 0;


        /// <summary>
        /// The properties return MinValue until SnapShot has run once; Reset leaves these snapshot
        /// fields unchanged.
        /// </summary>
        TimeSpan m_snapshotUpdateTime = TimeSpan.MinValue;
        TimeSpan m_snapshotFastest = TimeSpan.MinValue;
        TimeSpan m_snapshotSlowest = TimeSpan.MinValue;
        TimeSpan m_snapshotAverage = TimeSpan.MinValue;
        TimeSpan m_snapshotLast = TimeSpan.MinValue;
        #endregion


        #region Internal functions
        internal void Reset()
        {
            lock (this)
            {
                m_StartedTime = DateTime.Now;
                m_Fastest = TimeSpan.MaxValue;
                m_Slowest = TimeSpan.MaxValue;
                m_Average = TimeSpan.MaxValue;
                m_Last = TimeSpan.MaxValue;
                m_TotalElapsed = TimeSpan.Zero;
                m_SamplesCount = 0;
            }
        }

        internal void Update(TimeSpan elapsed)
        {
            lock (this)
            {
                m_SamplesCount++;
                m_TotalElapsed += elapsed;

                m_Last = elapsed;
                if (TimeSpan.MaxValue == m_Fastest)
                {
                    m_Fastest = elapsed;
                    m_Slowest = elapsed;
                    m_Average = elapsed;
                }
                else
                {
                    if (m_Fastest > elapsed)
                        m_Fastest = elapsed;

                    if (m_Slowest < elapsed)
                        m_Slowest = elapsed;

                    // The average is whole milliseconds, truncated: samples of 100 ms and 101 ms
                    // give 201 / 2 = 100.5, stored as 100 ms.
                    m_Average = new TimeSpan(0, 0, 0, 0, (int)(m_TotalElapsed.TotalMilliseconds / m_SamplesCount));
                }
            }
        }
        #endregion


        #region Implementation of IConnectionStat
        public TimeSpan UpTime { get { return m_snapshotUpdateTime; } }
        public TimeSpan FastestResponseTime { get { return m_snapshotFastest; } }
        public TimeSpan SlowestResponseTime { get { return m_snapshotSlowest; } }
        public TimeSpan AverageResponseTime { get { return m_snapshotAverage; } }
        public TimeSpan LastResponseTime { get { return m_snapshotLast; } }

        public void SnapShot()
        {
            lock (this)
            {
                m_snapshotUpdateTime = DateTime.Now - m_StartedTime;

                m_snapshotFastest = m_Fastest;
                m_snapshotSlowest = m_Slowest;
                m_snapshotAverage = m_Average;
                m_snapshotLast = m_Last;
            }
        }
        #endregion
    }
}
