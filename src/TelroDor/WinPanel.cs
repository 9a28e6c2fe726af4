/*
 * Rewards a won stage. On open it reads the stage's completion reward for the current difficulty,
 * shows it and adds it to the player's global gold. The enter button pauses the game and moves on
 * to the settle panel.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
namespace TelroDor
{
    public class WinPanel : UGuiForm
    { 
        public Button EnterBtn;
        public Text Golds;
        private Game _game;


        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            EnterBtn.onClick.AddListener(OnClickEnterBtn);
        } 

        protected override void OnOpen(object userData)
        {
            ProcedureMain proc = (ProcedureMain)GameEntry.Procedure.CurrentProcedure;
            _game = proc.GetGame();
            // CompleteReward is '|'-separated and indexed by HardIndex; for example "100|200|300"
            // with HardIndex 1 gives 200.
            int golds = int.Parse(GameEntry.DataTable.GetDataTable<TBStageBase>().GetDataRow(_game.SceneId)
                .CompleteReward.Split('|')[_game.HardIndex]);
            
            Golds.text = golds.ToString();
               
            // Gold is added on each opening of this panel.
            Global.Instance.GetPlayerGold += golds;
            
            base.OnOpen(userData);
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            
            
            base.OnClose(isShutdown,userData);
        }

        private void OnClickEnterBtn()
        {
            Game.PlaySound("UI", 5, false);
            // Pauses the game, opens SettlePanel in the default group, then closes this panel.
            _game.Pause();
            GameEntry.UI.OpenUIForm(AssetUtility.GetUIFormAsset("SettlePanel"), Constant.UIGroupNames.DefaultGroup, true);
            Close(true);

        }

    }
}
