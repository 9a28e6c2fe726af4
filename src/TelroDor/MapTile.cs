using UnityEngine;
using LitJson;

namespace TelroDor
{
    /// <summary>
    /// Grid coordinates of a map tile and a flag marking it for removal.
    /// </summary>
    public class MapTile
    {
        /// <summary>
        /// 该地图块所处的X轴坐标
        /// </summary>
        public int X;

        /// <summary>
        /// 该地图块所处的Y轴坐标
        /// </summary>
        public int Y;

        /// <summary>
        /// 该地图块是否需要销毁
        /// </summary>
        public bool WillDelete;
    }
}
