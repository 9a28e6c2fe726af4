/*
 * Shows the death screen and handles its two choices. On open it takes the running game from the
 * main procedure, blocks other panels through CanOpenPanelEventArgs, and sends a death report. The
 * video button plays a rewarded ad, and only a success result revives the player. The give-up
 * button reports that no revive happened. Both paths close the form, and OnClose unblocks panels
 * and resumes the game.
 */
using DG.Tweening;
using GameFramework.Event;
using MelneTec;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TelroDor
{
    public class GameOverPanel : UGuiForm
    {
        public Button VideoBtn;
        public Button GiveUpBtn;

        /// <summary>
        /// Assigned on every OnOpen from the current ProcedureMain. OnClose and Reward read it, so
        /// they rely on the form having been opened first; the cast on the next use throws if the
        /// current procedure is not a ProcedureMain.
        /// </summary>
        private Game _game;
        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            // Listeners are attached here rather than in OnOpen, so reopening the form does not
            // stack duplicate handlers as long as OnInit runs once per instance.
            VideoBtn.onClick.AddListener(OnClickVideo);
            GiveUpBtn.onClick.AddListener(OnClickGiveUp);
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            ProcedureMain procedureMain = (ProcedureMain)GameEntry.Procedure.CurrentProcedure;
            _game = procedureMain.GetGame();
            // The flags are false while this panel is up; OnClose fires the same event with true,
            // true, so the two calls bracket the panel's lifetime.
            GameEntry.Event.Fire(this, CanOpenPanelEventArgs.Create(false, false));
            // Weapon and equipment collections are captured as JSON strings at the moment of
            // death, for the report below.
            var PlayerWeapon = JsonConvert.SerializeObject(NowGameData.Instance.GetPlayerWeapon());
            var PlayerEquip = JsonConvert.SerializeObject(NowGameData.Instance.GetPlayerEquip());
            // The last two arguments are the killer id taken from the player and the game's
            // difficulty index.
            AdManager.Instance.SendPlayerDeathEvent(NowGameData.Instance.GoldNum,_game.GetScene().GetPlayer().GetPlayerID(),_game.GetScene().SceneId,NowGameData.Instance.Level,_game.GetScene().GameTime,NowGameData.Instance.KillNum,PlayerWeapon,PlayerEquip,_game.GetScene().GetPlayer().GetKillPlayerId(),_game.HardIndex);
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);

        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
            GameEntry.Event.Fire(this, CanOpenPanelEventArgs.Create(true, true));
            // Runs on both the revive and the give-up path, since each ends in Close.
            _game.Resume();
        }
    

        private void OnClickVideo()
        {
            Game.PlaySound("UI", 5);
            // The callback receives a status string, and GetReward turns each known status into a
            // report.
            AdManager.Instance.ShowRewardedAd("10004", ADType.Revive, ((s) =>
            {
                GetReward(s);
            }));
        }

        private void GetReward(string result)
        {
            // Status strings other than these four are ignored.
            switch (result)
            {
                case "AdShow":
                    AdManager.Instance.SendRewardAdShowEvent(ADType.Revive);
                    break;
                case "AdClick":
                    AdManager.Instance.SendRewardAdClickEvent(ADType.Revive);
                    break;
                case "AdSuccess":
                    // Reward closes the form itself, so the success report is sent after OnClose
                    // has already run.
                    Reward();
                    AdManager.Instance.SendRewardAdSuccessEvent(ADType.Revive);
                    break;
                case "AdFail":
                    AdManager.Instance.SendRewardAdFailEvent(ADType.Revive);
                    break;
            }
        }

        private void Reward()
        {
            // Spends one revive from the shared run data.
            NowGameData.Instance.PlayerRevive -= 1;
            GameEntry.Event.Fire(this, PlayerRaisedEventArgs.Create(true));
            _game.GetScene().GetPlayer().Revive();
            var PlayerWeapon = JsonConvert.SerializeObject(NowGameData.Instance.GetPlayerWeapon());
            var PlayerEquip = JsonConvert.SerializeObject(NowGameData.Instance.GetPlayerEquip());
            // Same argument layout as the death report, except the killer-id slot carries the
            // literal 1.
            AdManager.Instance.SendPlayerReviveEvent(NowGameData.Instance.GoldNum, _game.GetScene().GetPlayer().GetPlayerID(), _game.GetScene().SceneId, NowGameData.Instance.Level, _game.GetScene().GameTime, NowGameData.Instance.KillNum, PlayerWeapon, PlayerEquip,1,_game.HardIndex);
            Close(true);
        }
    
        
        private void OnClickGiveUp()
        {
            Game.PlaySound("UI", 5);
            // Listeners receive false here, where Reward sends true.
            GameEntry.Event.Fire(this,PlayerRaisedEventArgs.Create(false));
            Close(true);
        }
    }
}
