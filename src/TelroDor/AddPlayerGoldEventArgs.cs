/*
 * Pooled event announcing a change in the player's gold. Create takes an instance from the
 * reference pool and sets the direction flag and the amount, and handlers matched by EventId read
 * both. GoldCount is the size of the change, and IsAdd tells whether it is a gain or a loss.
 */
using GameFramework;
using GameFramework.Event;

namespace TelroDor
{
    /// <summary>
    /// 金币数量发生变化（增加或者减少）
    /// </summary>
    public class AddPlayerGoldEventArgs : GameEventArgs
    {
        public override int Id
        {
            get { return EventId; }
        }

        /// <summary>
        /// 增加或者减少
        /// </summary>
        public bool IsAdd { get; private set;}
        /// <summary>
        /// 变化数量
        /// </summary>
        public int GoldCount { get; private set;}
        /// <summary>
        /// Built from the type object's hash code, so every instance of this class shares one id
        /// for subscribing and firing.
        /// </summary>
        public static readonly int EventId = typeof(AddPlayerGoldEventArgs).GetHashCode();
        public static AddPlayerGoldEventArgs Create(bool isAdd,int goldCount)
        {
            AddPlayerGoldEventArgs addPlayerGoldEventArgs = ReferencePool.Acquire<AddPlayerGoldEventArgs>();
            addPlayerGoldEventArgs.IsAdd = isAdd;
            addPlayerGoldEventArgs.GoldCount = goldCount;
            return addPlayerGoldEventArgs;
        }
        /// <summary>
        /// Leaves both values in place; Create overwrites them on every reuse.
        /// </summary>
        public override void Clear()
        {
        }
    }
}
