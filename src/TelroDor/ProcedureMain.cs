/*
 * Owns one Game for the procedure's whole life: it is created once in OnInit, started on each
 * OnEnter, advanced on every update with the frame's elapsed times, and stopped in OnLeave before
 * the base leave runs. GetGame returns null before OnInit. ProcedurePreload changes to this
 * procedure once loading completes, and the launcher's Screen and AttackRound reach the game
 * through GetGame.
 */
using GameFramework.Procedure;
using ProcedureOwner = GameFramework.Fsm.IFsm<GameFramework.Procedure.IProcedureManager>;

namespace TelroDor
{
    /// <summary>
    /// 主流程：持有唯一的 Game，进入时打开主菜单，每帧驱动它。
    /// </summary>
    public class ProcedureMain : ProcedureBase
    {
        private Game _game;

        public Game GetGame()
        {
            return _game;
        }

        protected override void OnInit(ProcedureOwner procedureOwner)
        {
            base.OnInit(procedureOwner);
            _game = new Game();
        }

        protected override void OnEnter(ProcedureOwner procedureOwner)
        {
            base.OnEnter(procedureOwner);
            // Start 打开主菜单
            _game.Start();
        }

        protected override void OnUpdate(ProcedureOwner procedureOwner, float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(procedureOwner, elapseSeconds, realElapseSeconds);
            _game.Update(elapseSeconds, realElapseSeconds);
        }

        protected override void OnLeave(ProcedureOwner procedureOwner, bool isShutdown)
        {
            _game.Stop();
            base.OnLeave(procedureOwner, isShutdown);
        }
    }
}
