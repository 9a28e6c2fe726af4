/*
 * Rule tests for the battle flow, driven through GameSession commands. They cover quitting and
 * settling a run with difficulty unlocks, talent shop prices and the max marker, TimerManager
 * scheduling, the pause menu freezing game state, closing the HP bar early, and rewarded ads that
 * act only on the host's success result. Saves are seeded through Play.SaveDir and read back
 * through Saved(), and private state is reached through Rules. Ad tests set
 * AndroidJavaObject.AdsReady inside try/finally, so the flag never outlives a failing test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelneTec;
using Newtonsoft.Json;
using TelroDor;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Difficulty unlock and win, talent prices, timers, pause, and the error paths.</summary>
    public class FlowRuleTests
    {
        /// <summary>
        /// Quitting opens the WinPanel past 1800 s, else the SettlePanel; the SettlePanel unlocks the
        /// next difficulty only when TBStageBase.LevelDesign has one and the run lasted over 1200 s.
        /// </summary>
        [Theory]
        [InlineData(0, 1201f, "SettlePanel", 1)]
        [InlineData(0, 1200f, "SettlePanel", 0)]
        [InlineData(1, 1500f, "SettlePanel", 1)] // LevelDesign "1|2": there is no difficulty 2
        [InlineData(0, 1801f, "WinPanel", 1)]
        public void QuittingSettlesAndUnlocksNextDifficulty(int difficulty, float seconds, string panel, int unlocked)
        {
            // Seeds the highest unlocked difficulty of scene 10001. The map picker's right arrow
            // is clicked only for difficulty 1, to select it.
            using (GameSession session = new GameSession(Play.SaveDir("Player.SceneID", "{\"10001\":" + difficulty + "}")))
            {
                session.Run("click OpenGamePanel/StartBtn", "click SelectRolePanel/EnterBtn");
                if (difficulty == 1)
                {
                    session.Run("click SelectMapPanel/RightBtn");
                }
                // Declining the video on GetToolPanel starts the clock, then StopBtn opens the
                // PausePanel whose QuitBtn is clicked below.
                session.Run("click SelectMapPanel/EnterBtn", "wait 1", "click GetToolPanel/NoVideoBtn", "wait 1", "click UIMain/StopBtn");
                Assert.Equal(difficulty, session.Game.HardIndex);
                // The run time is set directly rather than played, since the thresholds lie at
                // 1200 and 1800 seconds.
                Rules.SetGameTime(session.Game.GetScene(), seconds);
                string screen = session.Run("click PausePanel/QuitBtn", "wait 0.5", "screen");
                Assert.Contains("[" + panel + "]", screen);
                Assert.DoesNotContain(panel == "WinPanel" ? "[SettlePanel]" : "[WinPanel]", screen);
                // A won run passes through the WinPanel, which shows 500 gold, before its EnterBtn
                // leads to the same SettlePanel.
                if (panel == "WinPanel")
                {
                    Assert.Contains("WinPanel/Golds = \"500\"", screen);
                    Assert.DoesNotContain("[UIMain]", screen); // the won run's HUD is closed with its events
                    screen = session.Run("click WinPanel/EnterBtn", "wait 0.5", "screen");
                    Assert.Contains("[SettlePanel]", screen);
                }
                Assert.Contains("SettlePanel/LifeTIme = \"" + TimeUtils.FormatTime(seconds) + "\"", screen);
                // Difficulty 0 at 1201 s writes 1, while at exactly 1200 s it stays 0 because the
                // rule is strictly over 1200. Difficulty 1 stays 1.
                Assert.Equal("{\"10001\":" + unlocked + "}", session.Saved()["Player.SceneID"]);
            }
        }

        /// <summary>
        /// Level n buys level n+1 at Cost[n] (Might: 10|20|30), so 25 gold at level 2 cannot buy
        /// level 3; max level shows the Max marker instead of the button.
        /// </summary>
        [Fact]
        public void TalentShopChargesNextLevelPriceAndStopsAtMax()
        {
            // With 55 gold, two clicks buy levels 1 and 2 at 10 and 20, leaving 25, and a third
            // click at 30 is refused.
            using (GameSession session = new GameSession(Play.SaveDir("Player.Gold", "55")))
            {
                session.Run("click OpenGamePanel/StrengBtn");
                // The Max node is held so its active flag can be checked at each step, including
                // after the shop is reopened.
                GameObject max = Rules.Form<StrongerPanel>().MessageEntity.transform.Find("Max").gameObject;
                string screen = session.Run("click StrongerPanel/MessageEntity/LevelUp", "click StrongerPanel/MessageEntity/LevelUp", "screen");
                Assert.Contains("StrongerPanel/MessageEntity/LevelUp/Text = \"30\"", screen);
                Assert.Contains("StrongerPanel/PlayerGold = \"25\"", screen);
                screen = session.Run("click StrongerPanel/MessageEntity/LevelUp", "screen");
                Assert.Contains("StrongerPanel/PlayerGold = \"25\"", screen);
                Assert.Equal("{\"80001\":2}", session.Saved()["Player.Talents"]);
                Assert.False(max.activeSelf);
                // The affordable marker follows the same price: 25 gold cannot buy level 3 at 30.
                Func<bool> sign = () => Rules.Form<StrongerPanel>().transform.Find("ItemContent/Item(Clone)/Sign").gameObject.activeSelf;
                Assert.False(sign());

                // Gold from a run; the reopened shop reads level 2 and its price 30 again.
                Global.Instance.GetPlayerGold += 10;
                screen = session.Run("click StrongerPanel/CloseBtn", "click OpenGamePanel/StrengBtn", "screen");
                Assert.Contains("StrongerPanel/MessageEntity/LevelUp/Text = \"30\"", screen);
                Assert.True(sign());
                screen = session.Run("click StrongerPanel/MessageEntity/LevelUp", "screen");
                // Buying level 3 leaves 35 - 30 = 5 gold, shows Max and removes the LevelUp button
                // from the screen.
                Assert.True(max.activeSelf);
                Assert.False(sign());
                Assert.DoesNotContain("StrongerPanel/MessageEntity/LevelUp [button]", screen);
                Assert.Contains("StrongerPanel/PlayerGold = \"5\"", screen);
                Assert.Equal("{\"80001\":3}", session.Saved()["Player.Talents"]);
            }
        }

        /// <summary>TimerManager: delay, repeat count (0 forever), cancel (also from a callback), pause/recover.</summary>
        [Fact]
        public void TimersRepeatDelayCancelAndPause()
        {
            using (GameSession session = new GameSession())
            {
                session.StartBattle();
                // As the counts below show, AddTimer takes the interval, the repeat count (0 for
                // forever), the first delay and the callback. For example, (1, 1, 2) first fires
                // at 2 s, so it reads 0 at 1.5 s and 1 at 2.5 s.
                TimerManager timers = TimerManager.Instance;
                int forever = 0, twice = 0, delayed = 0, cancelled = 0, selfCancelled = 0, selfId = 0;
                timers.AddTimer(1, 0, 1, () => forever++);
                timers.AddTimer(1, 2, 1, () => twice++);
                timers.AddTimer(1, 1, 2, () => delayed++);
                int cancelId = timers.AddTimer(1, 0, 1, () => cancelled++);
                // selfId is assigned after AddTimer returns but read only inside the callback,
                // which first runs a second later. The second run cancels the timer from within
                // its own tick.
                selfId = timers.AddTimer(1, 0, 1, () => { if (++selfCancelled == 2) timers.CancelTimer(selfId); });
                Func<int[]> counts = () => new[] { forever, twice, delayed, cancelled, selfCancelled };

                session.Run("wait 1.5");
                Assert.Equal(new[] { 1, 1, 0, 1, 1 }, counts());
                timers.CancelTimer(cancelId);
                timers.CancelTimer(99999); // unknown id: nothing happens
                session.Run("wait 1");
                // At 2.5 s the cancelled timer stays at 1 and the self-cancelled one stops at 2.
                Assert.Equal(new[] { 2, 2, 1, 1, 2 }, counts());
                session.Run("wait 2");
                Assert.Equal(new[] { 4, 2, 1, 1, 2 }, counts());

                // While paused, the two seconds add no ticks; after recovery, one more second
                // brings forever from 4 to 5.
                timers.PauseAllTimer();
                session.Run("wait 2");
                Assert.Equal(4, forever);
                timers.RecoverAllTimer();
                session.Run("wait 1");
                Assert.Equal(5, forever);
            }
        }

        /// <summary>Game.Pause (the pause menu) freezes timers, the scene clock, weapons, the hero and physics; Resume restarts them.</summary>
        [Fact]
        public void PauseFreezesTimersClockWeaponsAndPhysics()
        {
            using (GameSession session = new GameSession())
            {
                session.StartBattle();
                session.Run("wait 3.2");
                int ticks = 0;
                TimerManager.Instance.AddTimer(0.5f, 0, 0.5f, () => ticks++);
                Scene scene = session.Game.GetScene();
                List<float> cooldowns = Rules.Get<List<float>>(session.Player.GetRoot().GetComponent<HeroWeapons>(), "weaponCooldowns");
                // The snapshot joins the timer ticks, scene clock, first weapon cooldown, hero
                // position and every 2D rigidbody position into one string, so a single equality
                // shows that nothing changed.
                Func<string> state = () => string.Join(";", ticks, scene.GameTime, cooldowns[0], session.Player.GetRoot().position,
                    string.Join(",", UnityEngine.Object.FindObjectsOfType<Rigidbody2D>().Select(b => b.position)));

                session.Run("click UIMain/StopBtn");
                Assert.True(session.Game.IsPause);
                // Pausing switches 2D physics to script mode, where bodies move only when code
                // steps the simulation. Resuming sets it back to FixedUpdate.
                Assert.Equal(SimulationMode2D.Script, Physics2D.simulationMode);
                string paused = state();
                // The stick is held right during the pause, showing that input does not move the
                // hero either.
                session.Run("stick 1 0", "wait 2");
                Assert.Equal(paused, state());

                session.Run("click PausePanel/ContinueBtn", "wait 1");
                Assert.False(session.Game.IsPause);
                Assert.Equal(SimulationMode2D.FixedUpdate, Physics2D.simulationMode);
                // After 1 s of resumed play the clock advances about 1 s and the 0.5 s timer ticks
                // twice. The stick, still held, moves the hero past x = 1.
                Assert.InRange(scene.GameTime - float.Parse(paused.Split(';')[1]), 0.9f, 1.1f);
                Assert.Equal(2, ticks);
                Assert.True(session.Player.GetRoot().position.x > 1f);
                Assert.NotEqual(paused.Split(';')[2], cooldowns[0].ToString());
            }
        }

        /// <summary>The HP bar, opened as a scene enters, closes without an error before a hero is added.</summary>
        [Fact]
        public void HpBarClosedBeforeTheHeroIsAddedClosesCleanly()
        {
            using (GameSession session = new GameSession())
            {
                // The HP bar is opened on the menu, where no hero exists, and closed at once. The
                // unchanged output shows that the close logged nothing.
                int serial = GameEntry.UI.OpenUIForm(AssetUtility.GetUIFormAsset("UIHpBar"), Constant.UIGroupNames.LowGroup);
                string before = session.Output.ToString();
                GameEntry.UI.CloseUIForm(serial);
                Assert.Null(Rules.Form<UIHpBar>());
                Assert.Equal(before, session.Output.ToString());
            }
        }

        /// <summary>
        /// With an ad ready, the tool pick's video grants Heart (50009) only once the host reports
        /// AdSuccess through AdManager.HandleShowReawrdResult, the method the host calls by name.
        /// </summary>
        [Fact]
        public void RewardedVideoGrantsEquipmentOnlyOnHostSuccess()
        {
            using (GameSession session = new GameSession())
            {
                session.Run("click OpenGamePanel/StartBtn", "click SelectRolePanel/EnterBtn", "click SelectMapPanel/EnterBtn", "wait 1");
                try
                {
                    AndroidJavaObject.AdsReady = true;
                    session.Run("click GetToolPanel/VideoBtn", "wait 0.5");
                    Assert.Contains("callJava(ShowRewardVideoAd, 10011)", AndroidJavaObject.Received);
                    // An AdShow result alone grants nothing: the equipment stays empty and the
                    // GetToolPanel stays open.
                    Rules.Call(AdManager.Instance, "HandleShowReawrdResult", "AdShow");
                    session.Run("wait 0.5");
                    Assert.Empty(NowGameData.Instance.GetPlayerEquip());
                    Assert.NotNull(Rules.Form<GetToolPanel>());
                    Rules.Call(AdManager.Instance, "HandleShowReawrdResult", "AdSuccess");
                    session.Run("wait 0.5");
                }
                finally
                {
                    AndroidJavaObject.AdsReady = false;
                }
                // The AdSuccess result grants Heart at count 1, raising MaxHp from 100 to 120,
                // closing the panel and resuming the game.
                Assert.Equal(new Dictionary<int, int> { { 50009, 1 } }, NowGameData.Instance.GetPlayerEquip());
                Assert.Equal(120f, session.Player.GetAttributeFieldValue("MaxHp"), 3);
                Assert.Null(Rules.Form<GetToolPanel>());
                Assert.False(session.Game.IsPause);
                Assert.Contains("UIMain/GiftContent/GiftsItem(Clone)/Text = \"Lv1\"", session.Screen());
            }
        }

        /// <summary>
        /// With six weapons and every piece at its top level, a level-up offers only the two
        /// fallback items (60004, 60006); the reroll ad, once the host reports AdSuccess, offers
        /// them again.
        /// </summary>
        [Fact]
        public void LevelUpRerollOffersTheFallbackItemsAgain()
        {
            using (GameSession session = new GameSession())
            {
                session.StartBattle();
                // The first loop adds five weapons beside the starting one, making six. The second
                // loop passes 4 for all six ids, and both pieces of equipment get 5, so the test
                // expects every piece to be at its top level.
                foreach (int id in new[] { 20003, 20004, 20005, 20006, 20007 })
                    NowGameData.Instance.AddPlayerWeapon(id, 1);
                foreach (int id in new[] { 20001, 20003, 20004, 20005, 20006, 20007 })
                    NowGameData.Instance.AddPlayerWeapon(id, 4);
                NowGameData.Instance.AddPlayerEquip(50001, 5);
                NowGameData.Instance.AddPlayerEquip(50009, 5);
                // Reads the names of up to three level-up cards, drops missing ones and sorts the
                // rest, so the offer is compared without regard to card order.
                Func<string> cards = () => string.Join(",", new[] { 1, 2, 3 }.Select(i => Play.Text(session.Screen(), Play.Card(i) + "/Name")).Where(n => n != null).OrderBy(n => n));
                session.Run("click UIMain/TestBtn", "wait 1");
                Assert.Equal("Chicken,Gold Bag", cards());
                try
                {
                    AndroidJavaObject.AdsReady = true;
                    session.Run("click LevelUpPanel/VideoBtn");
                    Rules.Call(AdManager.Instance, "HandleShowReawrdResult", "AdSuccess");
                    session.Run("wait 0.1");
                }
                finally
                {
                    AndroidJavaObject.AdsReady = false;
                }
                Assert.Equal("Chicken,Gold Bag", cards());
            }
        }
    }
}
