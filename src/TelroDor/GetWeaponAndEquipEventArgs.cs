/*
 * Pooled event that hands subscribers a list of ToolSendMessage items together with a flag for
 * opening a panel. Create fills both on each reuse from the reference pool, and isOpen defaults to
 * false.
 */
using System.Collections.Generic;
using GameFramework;
using GameFramework.Event;

namespace TelroDor
{
    public class GetWeaponAndEquipEventArgs : GameEventArgs
    {
        /// <summary>
        /// 拾取装备事件编号。
        /// </summary>
        public static readonly int EventId = typeof(GetWeaponAndEquipEventArgs).GetHashCode();

        public override int Id
        {
            get { return EventId; }
        }

        /// <summary>是否打开界面</summary>
        public bool IsOpen { get; private set; }

        public List<ToolSendMessage> Tools { get; private set; }

        /// <summary>
        /// 创建拾取装备事件。
        /// </summary>
        /// <param name="tools"></param>
        /// <param name="isOpen"></param>
        /// <returns>创建的拾取装备事件。</returns>
        public static GetWeaponAndEquipEventArgs Create(List<ToolSendMessage> tools,bool isOpen=false)
        {
            GetWeaponAndEquipEventArgs getWeaponAndEquipEv = ReferencePool.Acquire<GetWeaponAndEquipEventArgs>();
            // Keeps the caller's list reference, so later changes to that list are visible to
            // handlers.
            getWeaponAndEquipEv.Tools = tools;
            getWeaponAndEquipEv.IsOpen =isOpen;
            return getWeaponAndEquipEv;
        }
        public override void Clear()
        {
        }
    }
}
