/*
 * Moves this object toward Target so that it arrives when Duration runs out, then snaps it onto
 * the target and calls Owner.DestroyOwner. Speed is recomputed every frame from the remaining
 * distance and remaining time, so the object still arrives on schedule if the target moves.
 * Nothing moves until IsStart is set, or while the game is paused, and _game must be assigned
 * before that.
 */
using UnityEngine;

namespace TelroDor
{
    public class FollowTarget : MonoBehaviour
    {
        /// <summary>
        /// 时长
        /// </summary>
        public float Duration { get; set; }

        /// <summary>
        /// 目标位置
        /// </summary>
        public Transform Target { get; set; }

        /// <summary>
        /// 是否开始
        /// </summary>
        public bool IsStart { get; set; }

        /// <summary>
        /// 拥有者
        /// </summary>
        public DropItem Owner { get; set; }

        public Game _game;

        void Start()
        {
            
        }

        void Update()
        {
            if (Target == null || !IsStart || _game.IsPause)
            {
                return;
            }
            //计算距离
            float distance = Vector3.Distance(Target.position, transform.position);
            //递减
            Duration -= Time.deltaTime;
            if (Duration <= 0f)
            {
                IsStart = false;
                transform.position = Target.position;
                Owner.DestroyOwner();
                return;
            }
            //影响速度的因素为： 距离，移动的时长
            float speed = distance / Duration;
            transform.position = Vector3.MoveTowards(transform.position, Target.position, speed * Time.deltaTime);
        }
    }
}
