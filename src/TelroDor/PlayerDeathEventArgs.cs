/*
 * Pooled event with no payload, raised for the player's death. Subscribers match it by EventId,
 * Create reuses an instance from the reference pool, and Clear has nothing to reset.
 */
using GameFramework;
using GameFramework.Event;

namespace TelroDor
{
    /// <summary>
    /// 玩家死亡事件。
    /// </summary>
    public class PlayerDeathEventArgs : GameEventArgs
    {
        /// <summary>
        /// 玩家死亡事件编号。
        /// </summary>
        public static readonly int EventId = typeof(PlayerDeathEventArgs).GetHashCode();

        public PlayerDeathEventArgs()
        {
        }

        public override int Id
        {
            get { return EventId; }
        }

        /// <summary>
        /// 创建玩家死亡事件。
        /// </summary>
        /// <returns>创建的玩家死亡事件。</returns>
        public static PlayerDeathEventArgs Create()
        {
            return ReferencePool.Acquire<PlayerDeathEventArgs>();
        }

        public override void Clear()
        {
        }
    }
}
