/*
 * Explicit values 0 to 3 keep each side's number fixed.
 */
namespace TelroDor
{
    /// <summary>
    /// 屏幕边界墙的四个方向。
    /// </summary>
    public enum BorderBox
    {
        Top = 0,
        Bottom = 1,
        Left = 2,
        Right = 3,
    }
}
