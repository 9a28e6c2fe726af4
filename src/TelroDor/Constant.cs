/*
 * Launcher registers these four group names with depths 0 to 3 in this order, so its Find searches
 * Top forms first.
 */
namespace TelroDor
{
    /// <summary>
    /// 常量。
    /// </summary>
    public static class Constant
    {
        /// <summary>
        /// 界面组名称，深度从低到高：Low、Default、Tip、Top。
        /// </summary>
        public static class UIGroupNames
        {
            public const string LowGroup = "Low";
            public const string DefaultGroup = "Default";
            public const string TipGroup = "Tip";
            public const string TopGroup = "Top";
        }
    }
}
