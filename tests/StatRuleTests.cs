using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TelroDor;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Player.GetAttributeFieldValue sums the base+passive, talent, equipment and stage layers:
    /// MaxHp multiplies the layers (0 counts as 1), the flat stats add them, the rest are 1 + sum.
    /// Weapons read their per-level '|' columns at level-1 and evolve into EvolveTo at level 1.
    /// </summary>
    public class StatRuleTests
    {
        [Fact]
        public void AttributeLayersCombineTalentsEquipmentAndStage()
        {
            // Saved before the run: Might level 3 (Power +0.15), Vitality level 2 (MaxHp x1.2).
            using (GameSession session = new GameSession(Play.SaveDir("Player.Talents", "{\"80001\":3,\"80002\":2}")))
            {
                session.StartBattle();
                session.Run("wait 0.5");
                Player player = session.Player;
                Scene scene = session.Game.GetScene();

                // Stage layer from TBStageBase at difficulty 0: MaxHP 1, PlayerSpeed 0, Luck 0.
                PlayerAttribute stage = scene.GetPlayerAttribute();
                Assert.Equal(new[] { 1f, 0f, 0f }, new[] { stage.MaxHp, stage.MoveSpeed, stage.Luck });

                // (100 + 0) x talent 1.2 x equipment 0->1 x stage 1; the run starts at full HP.
                Assert.Equal(120f, player.GetAttributeFieldValue("MaxHp"), 3);
                Assert.Equal(120f, player.CurHp, 3);
                Assert.Equal(1.15f, player.GetAttributeFieldValue("Power"), 3);
                Assert.Equal(3f, player.GetAttributeFieldValue("MoveSpeed"), 3); // 1 + base 2
                Assert.Equal(0f, player.GetAttributeFieldValue("Armor"), 3);
                Assert.Contains("UIHpBar/HpSlider slider 1", session.Screen());

                // Equipment: Heart level 2 (x1.4), Power Ring level 1 (+0.1), then flat and multiplier bonuses.
                NowGameData.Instance.AddPlayerEquip(50009, 1);
                Assert.Equal(144f, player.GetAttributeFieldValue("MaxHp"), 3);
                NowGameData.Instance.AddPlayerEquip(50009, 1);
                NowGameData.Instance.AddPlayerEquip(50001, 1);
                player.SetEquipmentAttribute("Armor", 2f);
                player.SetEquipmentAttribute("Recovery", 1f);
                player.SetEquipmentAttribute("Area", 0.5f);
                Assert.Equal(168f, player.GetAttributeFieldValue("MaxHp"), 3);
                Assert.Equal(1.25f, player.GetAttributeFieldValue("Power"), 3);
                Assert.Equal(2f, player.GetAttributeFieldValue("Armor"), 3);
                Assert.Equal(1f, player.GetAttributeFieldValue("Recovery"), 3);
                Assert.Equal(1.5f, player.GetAttributeFieldValue("Area"), 3);

                // A stage layer of 1.5 multiplies too.
                stage.MaxHp = 1.5f;
                Assert.Equal(252f, player.GetAttributeFieldValue("MaxHp"), 3);
            }
        }

        [Fact]
        public void TableStatsReadTheSameOnACommaDecimalDevice()
        {
            // Difficulty 1 of stage 10001 (MobMaxHP 1|1.5, MobMoveSpd 1|1.2), the whip and a talent, on a
            // German-locale device.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (GameSession session = new GameSession(Play.SaveDir("Player.SceneID", "{\"10001\":1}", "Player.Talents", "{\"80001\":3}")))
                {
                    session.Run("click OpenGamePanel/StartBtn", "click SelectRolePanel/EnterBtn", "click SelectMapPanel/RightBtn",
                        "click SelectMapPanel/EnterBtn", "wait 1", "click GetToolPanel/NoVideoBtn", "wait 0.5");
                    MonsterAttribute mob = session.Game.GetScene().GetMonsterAttribute();
                    Assert.Equal((1.5f, 1.5f, 1.2f), (mob.MaxHp, mob.Damage, mob.MoveSpeed));
                    Weapon whip = session.Player.GetAllWeapons().Single();
                    Assert.Equal((1.5f, 0.3f, 0.05f), (whip.Cooldown, whip.Duration, whip.Critical));
                    Assert.Equal(1.15f, session.Player.GetAttributeFieldValue("Power"), 3); // Might level 3: +0.15
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void LevelPassiveGrowsPowerEveryTenLevelsUpToItsCap()
        {
            // Hunter's passive 40001: Power +0.1 per 10 levels past level 1, at most +0.5.
            using (GameSession session = new GameSession())
            {
                session.StartBattle();
                session.Run("click UIMain/TestBtn"); // enough experience for 60 levels
                Dictionary<int, float> power = new Dictionary<int, float>();
                for (int guard = 0; guard < 400 && session.Player.Level < 61; guard++)
                {
                    session.Run("wait 0.5");
                    LevelUpPanel panel = Rules.Form<LevelUpPanel>();
                    if (panel == null)
                    {
                        continue;
                    }
                    Player player = session.Player;
                    Assert.Equal(player.Level, NowGameData.Instance.Level);
                    power[player.Level] = player.GetAttributeFieldValue("Power");
                    // Take any card but the Power Ring, so only the passive moves Power.
                    int pick = Rules.Get<List<int>>(panel, "_playerGetTools").FindIndex(id => id != 50001);
                    session.Run("click LevelUpPanel/ItemContent/Item(Clone)" + (pick == 0 ? "" : "#" + (pick + 1)));
                }
                Assert.Equal(61, session.Player.Level);
                Assert.Contains("UIMain/Level = \"61\"", session.Screen());
                Assert.Equal(1f, power[10], 3);
                Assert.Equal(1.1f, power[11], 3);
                Assert.Equal(1.2f, power[21], 3);
                Assert.Equal(1.5f, power[51], 3);
                Assert.Equal(1.5f, session.Player.GetAttributeFieldValue("Power"), 3);
            }
        }

        [Fact]
        public void WeaponStatsFollowLevelColumnsAndEvolution()
        {
            using (GameSession session = new GameSession())
            {
                session.StartBattle();
                session.Run("wait 0.5");
                Weapon whip = session.Player.GetAllWeapons().Single();
                // TBWeaponBase 20001 at level 1: first entry of each '|' column (Critical from Chance).
                Assert.Equal((20001, 1, 5, 10f, 1f, 1, 1.5f, 0.05f, 2f, 20),
                    (whip.ID, whip.Level, whip.MaxLevel, whip.BaseDamage, whip.Area, whip.Amount, whip.Cooldown, whip.Critical, whip.CritRatio, whip.PoolLimit));

                NowGameData.Instance.AddPlayerWeapon(20001, 1);
                NowGameData.Instance.AddPlayerWeapon(20001, 1);
                Assert.Equal((3, 14f, 1.1f, 2, 1.3f), (whip.Level, whip.BaseDamage, whip.Area, whip.Amount, whip.Cooldown));
                NowGameData.Instance.AddPlayerWeapon(20001, 2);
                Assert.Equal((5, 20f, 1.2f, 2, 1f), (whip.Level, whip.BaseDamage, whip.Area, whip.Amount, whip.Cooldown));

                // Evolution: the same weapon object becomes Blood Whip 20002 at level 1.
                NowGameData.Instance.EvoWeapon(20001, 20002);
                Assert.Same(whip, session.Player.GetAllWeapons().Single());
                Assert.Equal((20002, 1, 1, 30f, 1.5f, 2, 1f), (whip.ID, whip.Level, whip.MaxLevel, whip.BaseDamage, whip.Area, whip.Amount, whip.Cooldown));
                Assert.Equal(new Dictionary<int, int> { { 20002, 1 } }, NowGameData.Instance.GetPlayerWeapon());
                Assert.Contains(20001, NowGameData.Instance.GetPlayerEvoed());
            }
        }
    }
}
