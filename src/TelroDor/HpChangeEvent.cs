/***********************************************
 * 文件名称：HpChangeEvent
 * 功能：Hp改变的事件。
 **********************************************/


using UnityEngine;

namespace TelroDor
{
    /// <summary>
    /// Pooled event for floating damage or heal numbers at a world position.
    /// </summary>
    public class HpChangeEvent:GameFramework.Event.GameEventArgs
    {
        public override int Id => EventId;
        public static readonly int EventId = typeof(HpChangeEvent).GetHashCode();
        /// <summary>
        /// These setters are public, unlike in the other events, so handlers can change the values
        /// in place.
        /// </summary>
        public Vector3 WorldPos { get; set; }

        public int Damage { get; set; }
        public bool IsCrit { get; set; }
        public bool IsCure { get; set; }

        /// <summary>
        /// isCrit is stored in IsCrit. All fields are set on each Create, so no stale pooled values
        /// carry over.
        /// </summary>
        public static HpChangeEvent Create(Vector3 pos, int damage, bool isCrit, bool isCure)
        {
            HpChangeEvent hpChange = GameFramework.ReferencePool.Acquire<HpChangeEvent>();
            hpChange.WorldPos= pos;
            hpChange.Damage= damage;
            hpChange.IsCrit = isCrit;
            hpChange.IsCure = isCure;
            return hpChange;
        }
        public override void Clear()
        {
        }
    }
}
