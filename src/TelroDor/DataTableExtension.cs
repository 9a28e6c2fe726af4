/*
 * Separator arrays for splitting and trimming data table columns, shared as static readonly
 * fields.
 */
namespace TelroDor
{
    /// <summary>
    /// 数据表文本的分隔规则：一行按制表符分列，每列去掉两端的双引号。
    /// </summary>
    public static class DataTableExtension
    {
        public static readonly char[] DataSplitSeparators = new char[] { '\t' };
        public static readonly char[] DataTrimSeparators = new char[] { '\"' };
    }
}
