/*
 * Pooled event carrying the data for entering a battle: the role id, the stage id, the difficulty
 * id and a start flag. Create fills all four on each reuse from the reference pool. isStart is
 * false when the caller omits it.
 */
using GameFramework;
using GameFramework.Event;

namespace TelroDor
{
    public class EnterBattleEventArgs : GameEventArgs
    {
        public override int Id
        {
            get { return EventId; }
        }
        
        /// <summary>玩家角色ID</summary>
        public int RoleID { get; private set;}
        
        /// <summary> 关卡ID </summary>
        public int SceneID { get; private set;}
        
        /// <summary> 关卡难度 </summary>
        public int DiffId { get; private set;}

        /// <summary>
        /// Passed through unchanged from Create.
        /// </summary>
        public bool IsStart { get;private set;}
        
        public static readonly int EventId = typeof(EnterBattleEventArgs).GetHashCode();
        public static EnterBattleEventArgs Create(int roleId,int sceneID,int diff,bool isStart=false)
        {
            EnterBattleEventArgs enterBattle = ReferencePool.Acquire<EnterBattleEventArgs>();
            enterBattle.RoleID = roleId;
            enterBattle.SceneID = sceneID;
            enterBattle.DiffId = diff;
            enterBattle.IsStart = isStart;
            return enterBattle;
        }
        public override void Clear()
        {
        }
    }
}
