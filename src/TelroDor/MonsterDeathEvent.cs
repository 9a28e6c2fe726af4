/*
 * Pooled event with no payload, raised for an enemy death. Handlers subscribe by EventId, Create
 * takes an instance from the reference pool, and Clear has nothing to reset.
 */
using GameFramework;
using GameFramework.Event;

namespace TelroDor
{
    /// <summary>
    /// 敌人死亡事件。
    /// </summary>
    public class MonsterDeathEvent : GameEventArgs
    {
        /// <summary>
        /// 敌人死亡事件编号。
        /// </summary>
        public static readonly int EventId = typeof(MonsterDeathEvent).GetHashCode();

        public MonsterDeathEvent()
        {
        }

        public override int Id
        {
            get { return EventId; }
        }

        /// <summary>
        /// 创建敌人死亡事件。
        /// </summary>
        /// <returns>创建的敌人死亡事件。</returns>
        public static MonsterDeathEvent Create()
        {
            return ReferencePool.Acquire<MonsterDeathEvent>();
        }

        public override void Clear()
        {
        }
    }
}
