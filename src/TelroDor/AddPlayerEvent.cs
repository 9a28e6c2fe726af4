/***********************************************
 * 文件名称：AddEquipEvent
 * 功能：角色拥有装备。
 **********************************************/

using GameFramework;
using GameFramework.Event;

namespace TelroDor
{
    /// <summary>
    /// A pooled event with no payload; subscribers react only to its arrival, matched by EventId.
    /// </summary>
    public class AddPlayerEvent : GameEventArgs
    {
        /// <summary>
        /// 装备进入事件编号。
        /// </summary>
        public static readonly int EventId = typeof(AddPlayerEvent).GetHashCode();

        public AddPlayerEvent()
        {
        }

        public override int Id
        {
            // Returns the type-level id, so the event system routes every instance to the handlers
            // subscribed under EventId.
            get { return EventId; }
        }

        /// <summary>
        /// 创建装备进入事件。
        /// </summary>
        /// <returns>创建的装备进入事件。</returns>
        public static AddPlayerEvent Create()
        {
            // Takes an instance from the framework's reference pool instead of allocating; there
            // is no state to fill.
            return ReferencePool.Acquire<AddPlayerEvent>();
        }

        /// <summary>
        /// Nothing to reset, since the event holds no fields.
        /// </summary>
        public override void Clear()
        {
        }
    }
}
