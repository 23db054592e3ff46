using System.Diagnostics;

namespace ElmeTro.Utility
{
    /// <summary>
    /// Game time in milliseconds. Now stays the same through a frame, so everything updated in it
    /// sees one time; UpdateNow moves it on at the start of each frame.
    /// </summary>
    public static class GameTime
    {
        private static readonly Stopwatch s_clock = Stopwatch.StartNew();
        private static long s_now;

        public static long Now
        {
            get { return s_now; }
        }

        public static void UpdateNow()
        {
            s_now = s_clock.ElapsedMilliseconds;
        }
    }
}
