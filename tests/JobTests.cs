/*
 * Job tests drive the game as a player would, through typed commands on a GameSession, and read
 * results from the screen text, the saved settings and the host call log. Play holds the shared
 * moves: it seeds save folders, pulls values out of screen lines with regular expressions, answers
 * level-up and box panels, plays battles in quarter-second steps and reaches the pause menu. The
 * tests cover the talent shop, role and map selection with difficulty locks, the run-start tool
 * pick, joystick movement with ground tiles that follow the hero, settings that survive a restart,
 * sound playback, and what the phone host receives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using TelroDor;
using UnityEngine;
using Xunit;
using Entry = TelroDor.GameEntry;
using Host = UnityEngine.AndroidJavaObject;
using static Tests.Play;

namespace Tests;

// Shared moves of the job tests: save folders, reading the screen, playing a battle.
internal static class Play
{
    /// <summary>
    /// These are the two host calls made by an ad request when no reward ad is ready: a readiness
    /// query, then a load request.
    /// </summary>
    public const string NotReady = "CallJavaDirect(IsAdRewardReady)|callJava(LoadRewardAd, 0)";

    // A save folder with settings.json as SettingComponent writes it.
    public static string SaveDir(params string[] keyValues)
    {
        // Pairs are read as key then value. The i + 1 bound drops an odd trailing key, and a
        // repeated key keeps its last value. For example, SaveDir("Player.Gold", "25") writes
        // {"Player.Gold": "25"} into a new folder under the session root.
        string dir = GameSession.NewDataDir();
        var settings = new Dictionary<string, string>();
        for (int i = 0; i + 1 < keyValues.Length; i += 2)
            settings[keyValues[i]] = keyValues[i + 1];
        File.WriteAllText(Path.Combine(dir, "settings.json"), JsonConvert.SerializeObject(settings, Formatting.Indented));
        return dir;
    }

    public static string Text(string screen, string path)
    {
        // Matches a whole screen line made of two spaces, the path, then = and a quoted value. It
        // returns the text between the quotes, or null when the line is absent; \r? allows Windows
        // line ends.
        Match m = Regex.Match(screen, "^  " + Regex.Escape(path) + " = \"(.*)\"\\r?$", RegexOptions.Multiline);
        return m.Success ? m.Groups[1].Value : null;
    }

    public static float Slider(string screen, string path)
    {
        // A slider line ends with its value in digits and dots, parsed with the invariant culture
        // so a comma locale cannot misread it. A missing line fails the test.
        Match m = Regex.Match(screen, "^  " + Regex.Escape(path) + " slider ([0-9.]+)\\r?$", RegexOptions.Multiline);
        Assert.True(m.Success, path + " not on screen");
        return float.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
    }

    // Whether a form or an active node at PATH is on the screen.
    public static bool Shows(string screen, string formOrPath) =>
        screen.Contains("[" + formOrPath + "]") || Regex.IsMatch(screen, "^  " + Regex.Escape(formOrPath) + "[ \\r\\n]", RegexOptions.Multiline);

    /// <summary>
    /// Card 1 has no suffix, and later cards take #2 and #3, matching how the screen names repeated
    /// clones: Card(3) is LevelUpPanel/ItemContent/Item(Clone)#3.
    /// </summary>
    public static string Card(int i) => "LevelUpPanel/ItemContent/Item(Clone)" + (i > 1 ? "#" + i : "");

    // Takes the first level-up card that take accepts; opens a treasure box without the ad.
    public static void Answer(GameSession s, string screen, Func<string, bool> take = null)
    {
        // The loop runs while the given screen shows the level-up panel and checks card names in
        // order. Card 1 is clicked when there is no take or when a card has no name. If take
        // rejects every card, Text returns null past the last card, so card 1 is taken then.
        for (int i = 1; Shows(screen, "LevelUpPanel"); i++)
        {
            string name = Text(screen, Card(i) + "/Name");
            if (name == null || take == null || take(name))
            {
                s.Run("click " + Card(name == null ? 1 : i));
                break;
            }
        }
        if (Shows(screen, "BoxPanel"))
            s.Run("click BoxPanel/LostBtn", "click BoxPanel/Bg2");
    }

    // Plays in quarter seconds; each screen goes to onScreen, then is answered.
    public static void Battle(GameSession s, float seconds, Action<string> onScreen = null, Func<bool> until = null)
    {
        // Each step waits 0.25 s of game time, so 5 seconds make 20 steps. until is checked before
        // each step and can end the loop early.
        for (float t = 0f; t < seconds && (until == null || !until()); t += 0.25f)
        {
            s.Launcher.Wait(0.25f);
            string screen = s.Screen();
            // onScreen sees each screen before Answer clicks anything, so callers can record a
            // level-up or box before it is dismissed.
            onScreen?.Invoke(screen);
            Answer(s, screen);
        }
    }

    // Opens the pause menu (StopBtn does nothing while a level-up is on its way).
    public static void Pause(GameSession s)
    {
        // Makes up to 20 tries before asserting that the menu opened. Each try answers any open
        // panel, clicks StopBtn, and waits 0.3 s if the menu is still closed.
        for (int i = 0; i < 20 && !Shows(s.Screen(), "PausePanel"); i++)
        {
            Answer(s, s.Screen());
            s.Run("click UIMain/StopBtn");
            if (!Shows(s.Screen(), "PausePanel"))
                s.Launcher.Wait(0.3f);
        }
        Assert.True(Shows(s.Screen(), "PausePanel"));
    }

    public static List<Monster> Monsters() =>
        UnityEngine.Object.FindObjectsOfType<LinkMonster>().Select(l => l.GetMonster()).Where(m => m != null && !m.IsDead).ToList();

    public static Vector3 HeroPos(GameSession s) => s.Player.GetRoot().position;

    /// <summary>
    /// Reads the HUD gold text; int.Parse throws if the text is missing.
    /// </summary>
    public static int Gold(GameSession s) => int.Parse(Text(s.Screen(), "UIMain/GoldText"));
}

public class JobTests
{
    [Fact]
    public void TalentShopBuysAnAffordableLevelWithSavedGoldAndRefusesOneTooDear()
    {
        using GameSession s = new GameSession(SaveDir("Player.Gold", "25"));
        // With 25 gold, Might level 1 costs 10, leaving 15. The next price then shows 20, the save
        // is written at once, and the host gets an attribute event from level 0 to 1.
        s.Run("click OpenGamePanel/StrengBtn");
        string screen = s.Screen();
        Assert.Equal("25", Text(screen, "StrongerPanel/PlayerGold"));
        Assert.Equal("Might", Text(screen, "StrongerPanel/MessageEntity/Describe/Name"));
        Assert.Equal("10", Text(screen, "StrongerPanel/MessageEntity/LevelUp/Text"));

        s.Run("click StrongerPanel/MessageEntity/LevelUp");
        screen = s.Screen();
        Assert.Equal("15", Text(screen, "StrongerPanel/PlayerGold"));
        Assert.Equal("20", Text(screen, "StrongerPanel/MessageEntity/LevelUp/Text"));
        Assert.Equal("15", s.Saved()["Player.Gold"]);
        Assert.Equal("{\"80001\":1}", s.Saved()["Player.Talents"]);
        Assert.Contains(Host.Received, r => r.Contains("\"atributeName\":\"80001\",\"oldLv\":\"0\",\"newLv\":\"1\""));

        // Vitality costs 5000: its button stays but buys nothing.
        s.Run("click StrongerPanel/ItemContent/Item(Clone)#2");
        Assert.Equal("Vitality", Text(s.Screen(), "StrongerPanel/MessageEntity/Describe/Name"));
        // The refused buy leaves the gold, the talents and the shown price of 5000 unchanged.
        s.Run("click StrongerPanel/MessageEntity/LevelUp", "wait 0.5");
        screen = s.Screen();
        Assert.Equal("15", Text(screen, "StrongerPanel/PlayerGold"));
        Assert.Equal("5000", Text(screen, "StrongerPanel/MessageEntity/LevelUp/Text"));
        Assert.Equal("15", s.Saved()["Player.Gold"]);
        Assert.Equal("{\"80001\":1}", s.Saved()["Player.Talents"]);
    }

    [Fact]
    public void RoleAndMapSelectEnterOnlyUnlockedDifficulties()
    {
        using (GameSession a = new GameSession())
        {
            // A fresh save: no difficulty beyond the first, so no arrow to it.
            a.Run("click OpenGamePanel/StartBtn", "click SelectRolePanel/EnterBtn");
            Assert.Equal("Forest", Text(a.Screen(), "SelectMapPanel/Content/Item(Clone)/Describe"));
            Assert.False(Shows(a.Screen(), "SelectMapPanel/RightBtn"));
            // Clicking a hidden button prints an error line instead of acting, and the returned
            // output shows that line.
            Assert.Contains("not active or not a Button: SelectMapPanel/RightBtn", a.Run("click SelectMapPanel/RightBtn"));
        }
        // A save with difficulty 1 unlocked, as SettlePanel writes it.
        using GameSession s = new GameSession(SaveDir("Player.SceneID", "{\"10001\":1}"));
        s.Run("click OpenGamePanel/StartBtn");
        Assert.Equal("Hunter", Text(s.Screen(), "SelectRolePanel/ItemsContent/Item(Clone)/Describe"));
        // Opened a second time, the picker still raises its first tile, the role already chosen.
        s.Run("click SelectRolePanel/CloseBtn", "click OpenGamePanel/StartBtn");
        Assert.Equal(new Vector3(1.15f, 1.15f, 1.15f), Rules.Form<SelectRolePanel>().ItemsContent.transform.Find("Item(Clone)").localScale);
        s.Run("click SelectRolePanel/ItemsContent/Item(Clone)", "click SelectRolePanel/EnterBtn");
        string screen = s.Screen();
        Assert.True(Shows(screen, "SelectMapPanel/RightBtn"));
        Assert.False(Shows(screen, "SelectMapPanel/LeftBtn"));
        // From difficulty 0 the right arrow moves to difficulty 1, where the arrows swap: left
        // shows and right hides.
        s.Run("click SelectMapPanel/Content/Item(Clone)", "click SelectMapPanel/RightBtn");
        screen = s.Screen();
        Assert.False(Shows(screen, "SelectMapPanel/RightBtn"));
        Assert.True(Shows(screen, "SelectMapPanel/LeftBtn"));
        // Difficulty 2 is locked: its arrow is hidden and a click on it does nothing.
        Assert.Contains("not active or not a Button", s.Run("click SelectMapPanel/RightBtn"));

        s.Run("click SelectMapPanel/EnterBtn", "wait 1");
        screen = s.Screen();
        Assert.True(Shows(screen, "GetToolPanel") && Shows(screen, "UIMain"));
        Assert.False(Shows(screen, "SelectMapPanel"));
        Assert.Equal(new[] { 10001, 10001, 1 }, new[] { s.Game.PlayerId, s.Game.SceneId, s.Game.HardIndex });
        Assert.Equal(10001, s.Player.GetPlayerID());
        // The stage row's second column: monsters have 1.5 times their HP.
        Assert.Equal(1.5f, s.Game.GetScene().GetMonsterAttribute().MaxHp);
        Assert.Contains(Host.Received, r => r.Contains("\"hardIndex\":\"1\",\"eventId\":\"EnterGameScene\""));
    }

    [Fact]
    public void RunStartFreeChoiceResumesAndAdChoiceGrantsNothing()
    {
        using GameSession s = new GameSession();
        // After 2 s on the tool pick, the game stays paused and the clock stays at 00:00 until the
        // pick is made.
        s.Run("click OpenGamePanel/StartBtn", "click SelectRolePanel/EnterBtn", "click SelectMapPanel/EnterBtn", "wait 2");
        Assert.True(s.Game.IsPause);
        Assert.Equal("00:00", Text(s.Screen(), "UIMain/GameTimeText"));

        Host.Received.Clear();
        s.Run("click GetToolPanel/VideoBtn", "wait 1");
        // With no ad ready, the video button only queries and loads. It grants nothing, leaves the
        // panel open and keeps the game paused.
        Assert.Equal(NotReady.Split('|'), Host.Received);
        Assert.True(Shows(s.Screen(), "GetToolPanel"));
        Assert.True(s.Game.IsPause);
        Assert.Empty(NowGameData.Instance.GetPlayerEquip());
        Assert.Equal(100f, s.Player.GetAttributeFieldValue("MaxHp"));

        s.Run("click GetToolPanel/NoVideoBtn", "wait 2.5");
        string screen = s.Screen();
        Assert.False(Shows(screen, "GetToolPanel"));
        Assert.False(s.Game.IsPause);
        // The free choice resumes play: 2.5 s later the clock reads 00:02, and still no equipment
        // has been granted.
        Assert.Equal("00:02", Text(screen, "UIMain/GameTimeText"));
        Assert.Empty(NowGameData.Instance.GetPlayerEquip());
    }

    [Fact]
    public void HudJoystickMovesHeroClockRunsAndGroundTilesFollow()
    {
        using GameSession s = new GameSession();
        s.StartBattle();
        float speed = s.Player.GetAttributeFieldValue("MoveSpeed");
        s.Run("stick 1 0", "wait 5");
        string screen = s.Screen();
        Vector3 p = HeroPos(s);
        // Moving right for 5 s should cover speed × 5 along x within 0.2, with y unchanged.
        Assert.InRange(p.x, speed * 5f - 0.2f, speed * 5f + 0.2f);
        Assert.Equal(0f, p.y);
        Assert.Contains(string.Format(System.Globalization.CultureInfo.InvariantCulture, "hero: hp 100/100 level 1 at ({0:0.00}, 0.00)", p.x), screen);
        Assert.Equal("00:05", Text(screen, "UIMain/GameTimeText"));

        // Crossing into cell 1 moves the column of tiles left behind (x = -1) to the front (x = 2).
        // (Not Transform.Find: on the placeholder scene it makes what it does not find.)
        Transform root = GameObject.FindGameObjectWithTag("SceneRoot").transform;
        Func<Dictionary<string, Vector3>> tiles = () => Enumerable.Range(0, root.childCount).Select(root.GetChild)
            .Where(t => t.name.StartsWith("Map")).ToDictionary(t => t.name, t => t.localPosition);
        // Cells are 10.24 wide, so x / 10.24 gives the cell index. At cell 1 the tiles named
        // Map2_y sit at x = 2 × 10.24 = 20.48.
        Assert.Equal(1, (int)(p.x / 10.24f));
        for (int y = -1; y <= 1; y++)
            Assert.Equal(new Vector3(20.48f, y * 10.24f, 0f), tiles()["Map2_" + y]);
        Assert.DoesNotContain(tiles().Keys, k => k.StartsWith("Map-1_"));

        s.Run("stick 0 0", "wait 1");
        Assert.Equal(p, HeroPos(s));
        Assert.Equal("00:06", Text(s.Screen(), "UIMain/GameTimeText"));

        s.Run("stick 0 -1", "wait 4");
        // Moving down for 4 s passes y = -10.24, so the row below is laid at y = -20.48 and every
        // tile in row 1 is gone.
        Assert.True(HeroPos(s).y < -10.24f);
        Assert.Equal(new Vector3(20.48f, -20.48f, 0f), tiles()["Map2_-2"]);
        Assert.DoesNotContain(tiles().Keys, k => k.EndsWith("_1"));
    }

    [Fact]
    public void SavedProgressGoldTalentsRolesDifficultyAndSoundFlagsSurviveARestart()
    {
        string dir;
        int gold;
        using (GameSession a = new GameSession())
        {
            dir = a.DataDir;
            a.StartBattle();
            // The run includes a box opened without the ad. The settle screen must show at least
            // 10 gold, so that the 10-gold Might level can be bought.
            a.Run("click UIMain/BoxBtn", "click BoxPanel/LostBtn", "click BoxPanel/Bg2", "wait 1.5");
            Pause(a);
            // Setting both sliders to 0 and clicking both mute buttons turns music and effects
            // off, and the restart below reads both flags back as false.
            a.Run("slide PausePanel/MusicSlider 0", "click PausePanel/MusicBtn", "slide PausePanel/EffectSlider 0",
                "click PausePanel/EffectBtn", "click PausePanel/QuitBtn", "wait 1");
            int runGold = int.Parse(Text(a.Screen(), "SettlePanel/GoldText"));
            Assert.True(runGold >= 10, "run gold " + runGold);
            a.Run("click SettlePanel/EnterBtn", "click OpenGamePanel/StrengBtn", "click StrongerPanel/MessageEntity/LevelUp");
            gold = runGold - 10;
            Assert.Equal(gold.ToString(), Text(a.Screen(), "StrongerPanel/PlayerGold"));
            // SettlePanel makes this call after a run past 20 minutes (a rule test covers when);
            // playing that long here would take most of a minute.
            Global.Instance.AddSceneDifficulties(10001, 1);
        }
        using GameSession s = new GameSession(dir);
        string screen = s.Screen();
        // The second session on the same folder is a restart: gold, talents, role, difficulty and
        // sound flags all come from settings.json.
        Assert.Equal(gold.ToString(), Text(screen, "OpenGamePanel/Gold"));
        Assert.False(Global.Instance.GetMusic || Global.Instance.GetSoundEffect);
        // With music off no menu music appears on screen, and later clicks play no Click sound.
        Assert.DoesNotContain("MenuBg", screen);
        Assert.Equal(new Dictionary<int, int> { { 80001, 1 } }, Global.Instance.GetTalents());
        Assert.Equal(new Dictionary<int, bool> { { 10001, true } }, Global.Instance.GetPlayerRole());
        Assert.Equal(new Dictionary<int, int> { { 10001, 1 } }, Global.Instance.GetSceneDifficulties());

        s.Run("click OpenGamePanel/StrengBtn");
        Assert.Equal("20", Text(s.Screen(), "StrongerPanel/MessageEntity/LevelUp/Text"));
        s.Run("click StrongerPanel/CloseBtn", "click OpenGamePanel/StartBtn");
        Assert.Equal("Hunter", Text(s.Screen(), "SelectRolePanel/ItemsContent/Item(Clone)/Describe"));
        s.Run("click SelectRolePanel/EnterBtn");
        Assert.True(Shows(s.Screen(), "SelectMapPanel/RightBtn"));
        Assert.DoesNotContain("Click.mp3", s.Screen());
    }

    [Fact]
    public void PlaySoundPlaysTheAudioRowInItsGroupAndNothingWhenItsSettingIsOff()
    {
        const string Sounds = "Assets/GameMain/Sounds/";
        using (GameSession a = new GameSession())
        {
            UnityGameFramework.Runtime.SoundComponent first = Entry.Sound;
            // The menu plays MenuBg looping in group Bg, and a click plays Click once in group UI.
            Assert.Contains(first.PlayingSounds, p => p.SoundAssetName == Sounds + "MenuBg.mp3" && p.SoundGroupName == "Bg" && p.Loop);
            a.Run("click OpenGamePanel/StartBtn");
            Assert.Contains(first.PlayingSounds, p => p.SoundAssetName == Sounds + "Click.mp3" && p.SoundGroupName == "UI" && !p.Loop);
            // Every audio row plays under its name plus .mp3, found through the serial id that
            // PlaySound returns.
            foreach (TBAudio row in Entry.DataTable.GetDataTable<TBAudio>().GetAllDataRows())
            {
                int id = Game.PlaySound("UI", row.Id);
                Assert.Equal(Sounds + row.AudioName + ".mp3", first.PlayingSounds.Single(p => p.SerialId == id).SoundAssetName);
            }
            a.Run("wait 2");
            // After 2 s only the menu music still plays, because the one-shot sounds have ended.
            Assert.Equal(new[] { Sounds + "MenuBg.mp3" }, first.GetPlayingSoundAssetNames());
            a.StartBattle();
            Assert.Equal(new[] { Sounds + "BattleBg.mp3" }, first.PlayingSounds.Where(p => p.Loop).Select(p => p.SoundAssetName));
        }
        // Music and sound effects turned off, then the program started again.
        using GameSession s = new GameSession(SaveDir("Player.Music", "false", "Player.SoundEffect", "false"));
        UnityGameFramework.Runtime.SoundComponent sound = Entry.Sound;
        Assert.DoesNotContain("MenuBg", s.Screen());
        s.Run("click OpenGamePanel/StartBtn");
        Assert.True(Shows(s.Screen(), "SelectRolePanel"));
        // With both settings off, PlaySound returns -1 and nothing plays, whether looping music or
        // a UI sound.
        Assert.Equal(-1, Game.PlaySound("Bg", 1, true));
        Assert.Equal(-1, Game.PlaySound("UI", 5));
        Assert.Empty(sound.PlayingSounds);
    }

    [Fact]
    public void PhoneHostGetsAnalyticsAdCommandsAndErrorReports()
    {
        using GameSession s = new GameSession();
        List<string> host = Host.Received;
        // Boot sends GameStep events to the host and also writes them to the output with a
        // [PhoneHost] prefix.
        Assert.Contains("SendAdEvent({\"step\":\"10009\",\"eventId\":\"GameStep\"})", host);
        Assert.Contains("SendAdEvent({\"step\":\"10007\",\"eventId\":\"GameStep\"})", host);
        Assert.Contains("[PhoneHost] SendAdEvent({\"step\":\"10009\"", s.Output.ToString());
        s.StartBattle();
        Assert.Contains(host, r => r.StartsWith("SendAdEvent({\"totalGold\":\"0\",\"playerId\":\"10001\",\"sceneId\":\"10001\"") && r.Contains("\"eventId\":\"EnterGameScene\""));

        host.Clear();
        MelneTec.AdManager.Instance.ShowBanner();
        MelneTec.AdManager.Instance.ShowRewardedAd("10011", MelneTec.ADType.Enhance, r => Assert.Fail("reward " + r));
        MelneTec.UmManager.sendUmEvent("Open", new Dictionary<string, string> { { "k", "v" } });
        Assets.MelneTec.GarvaTor.iphoneVibrate(50);
        // Each call maps to one host command, in order. ShowRewardedAd with no ad ready only
        // queries and loads, so its reward callback, which would fail the test, is not called
        // here.
        Assert.Equal(new[] { "callJava(showBanner, 10001)", "CallJavaDirect(IsAdRewardReady)", "callJava(LoadRewardAd, 0)",
            "sendEvent({\"k\":\"v\",\"eventId\":\"Open\"})", "callJava(iphoneVibrate, 50)" }, host);

        // Errors and exceptions logged by the game reach the crash reporter; plain logs do not.
        host.Clear();
        Debug.Log("just a log");
        // Both logs below run in this frame, so the frame number in each report matches.
        int frame = Time.frameCount;
        Debug.LogError("Player is null");
        Debug.LogException(new InvalidOperationException("broken"));
        // Debug.Log produces no report, so only the error and the exception reach the host, each
        // prefixed with its kind and frame.
        Assert.Equal(2, host.Count);
        Assert.StartsWith("SendBuglyExceptionLog([Error][" + frame + "]Player is null", host[0]);
        Assert.StartsWith("SendBuglyExceptionLog([Exception][" + frame + "]System.InvalidOperationException: broken", host[1]);
    }
}
