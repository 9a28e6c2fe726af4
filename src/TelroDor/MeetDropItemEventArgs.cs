/*
 * Pooled event reporting contact with a drop: whether it touched and which DropItem it was. Create
 * fills both fields, and Clear resets them. A released instance therefore holds no DropItem
 * reference while it waits in the pool.
 */
using GameFramework;
using GameFramework.Event;

namespace TelroDor
{
    public class MeetDropItemEventArgs : GameEventArgs
    {
        public override int Id
        {
            get { return EventId; }
        }
        /// <summary>是否碰到</summary>
        public bool IsMeet { get; private set; }
        /// <summary>碰到的是什么掉落物</summary>
        public DropItem Item { get; private set; }
        /// <summary>实现跟随玩家事件</summary>
        public static readonly int EventId = typeof(MeetDropItemEventArgs).GetHashCode();
        public static MeetDropItemEventArgs Create(bool isMeet,DropItem dropItem)
        {
            MeetDropItemEventArgs meetDropItem = ReferencePool.Acquire<MeetDropItemEventArgs>();
            meetDropItem.IsMeet= isMeet;
            meetDropItem.Item = dropItem;
            return meetDropItem;
        }
        public override void Clear()
        {
            IsMeet = false;
            Item = null;
        }
    }
}
