/*
 * Collects connection statistics between reports: running min, max, sum and count for ping and
 * client wait times, plus reconnect and disconnect counters. SendToServer, once the interval has
 * passed since the last reset, turns them into min, max and average, sends them on the game state
 * channel and calls Reset. Reset must run before the first samples, because a default struct
 * starts min and max at zero. As a struct, each copy keeps its own counts.
 */
using System;

namespace Frontend.Data
{
    public struct ConnectionStats
    {
        private int ping_min;
        private int ping_max;
        private long ping_sum;
        private int ping_count;

        private int client_wait_time_min;
        private int client_wait_time_max;
        private long client_wait_time_sum;
        private int client_wait_time_count;

        private int silent_reconnects;
        private int disconnects;

        private DateTime m_LastSend;

        /// <summary>
        /// Sums are kept as long so many int samples can be added before averaging.
        /// </summary>
        public void AddPing(int time)
        {
            if (time < ping_min) ping_min = time;
            if (time > ping_max) ping_max = time;

            ping_sum += time;
            ping_count++;
        }

        public void AddClientWaitTime(int time)
        {
            if (time < client_wait_time_min) client_wait_time_min = time;
            if (time > client_wait_time_max) client_wait_time_max = time;

            client_wait_time_sum += time;
            client_wait_time_count++;
        }

        public void AddReconnect()
        {
            silent_reconnects++;
        }

        public void AddDisconnect()
        {
            disconnects++;
        }

        public void Reset()
        {
            // Sentinels make the first sample become both min and max.
            ping_min = Int32.MaxValue;
            ping_max = Int32.MinValue;
            ping_sum = 0;
            ping_count = 0;

            client_wait_time_min = Int32.MaxValue;
            client_wait_time_max = Int32.MinValue;
            client_wait_time_sum = 0;
            client_wait_time_count = 0;

            silent_reconnects = 0;
            disconnects = 0;

            // Starts the next reporting interval.
            m_LastSend = DateTime.UtcNow;
        }

        public void SendToServer(int interval)
        {
            // Whole seconds, truncated: with an interval of 60, 59.9 elapsed seconds gives 59 and
            // nothing is sent.
            int dt = (int)(DateTime.UtcNow - m_LastSend).TotalSeconds;
            if (dt < interval)
                return;

            int ping_avg;
            // With no samples the sentinels are replaced by zeros so they are never reported.
            if (ping_count == 0)
            {
                ping_min = 0;
                ping_max = 0;
                ping_avg = 0;
            }
            else
            {
                // Integer average: a sum of 250 over 3 pings gives 83.
                ping_avg = (int)(ping_sum / ping_count);
            }

            int client_wait_time_avg;
            if (client_wait_time_count == 0)
            {
                client_wait_time_min = 0;
                client_wait_time_max = 0;
                client_wait_time_avg = 0;
            }
            else
            {
                client_wait_time_avg = (int)(client_wait_time_sum / client_wait_time_count);
            }

            // Without a channel nothing is sent, yet Reset below still clears the counters.
            if (DataManager.GameStateChannel != null)
            {
                DataManager.GameStateChannel.BeginReportConnectionStats(
                    ping_min, ping_max, ping_avg,
                    client_wait_time_min, client_wait_time_max, client_wait_time_avg,
                    silent_reconnects, disconnects,
                    r => DataManager.GameStateChannel.EndReportConnectionStats(r),
                    null);
            }

            Reset();
        }

        /// <summary>
        /// No static state: nothing to clear on a version change.
        /// </summary>
        internal static void VersionChangeReset()
        {
        }
    }
}
