namespace TelroDor
{
    /// <summary>
    /// 时间显示工具。
    /// </summary>
    public static class TimeUtils
    {
        /// <summary>
        /// Seconds as "mm:ss", fractions dropped: 0 gives "00:00", 75.9 gives "01:15". Minutes go
        /// past 59 rather than adding an hour field.
        /// </summary>
        public static string FormatTime(float seconds)
        {
            int total = seconds > 0f ? (int)seconds : 0;
            return string.Format("{0:00}:{1:00}", total / 60, total % 60);
        }
    }
}
