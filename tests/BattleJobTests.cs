/*
 * Drives whole battles through a GameSession harness and checks the result both in game objects
 * and in the rendered screen text. Each fact starts a battle, then advances it with scripted
 * commands, single frames, timed waits or joystick input. It reads state back through the helpers
 * imported from Tests.Play, the data tables behind Entry, and NowGameData.Instance. The local
 * helpers below take snapshots of monsters, play until a panel appears, and pull weapon,
 * equipment, HUD slot and card lines out of the tables and the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TelroDor;
using UnityEngine;
using Xunit;
using Entry = TelroDor.GameEntry;
using Host = UnityEngine.AndroidJavaObject;
using static Tests.Play;

namespace Tests;

/// <summary>
/// Each fact creates and disposes its own session with using. State that outlives a session sits in
/// statics such as NowGameData.Instance and Host.Received, so facts clear Host.Received before they
/// count messages in it.
/// </summary>
public class BattleJobTests
{
    /// <summary>
    /// Records what the spawn fact saw of one monster: its Tid, where it was first seen, how far
    /// from the hero it was then, the closest it came, and whether it ever left its first spot.
    /// </summary>
    private class Seen
    {
        public int Tid;
        public Vector3 First;
        /// <summary>
        /// Both distances are measured in the x-y plane with z dropped, so depth sorting cannot
        /// change them.
        /// </summary>
        public float FirstDistance, MinDistance;
        /// <summary>
        /// Latches true once the position differs from First; Unity's Vector3 != allows a tiny
        /// tolerance, so jitter does not count as moving.
        /// </summary>
        public bool Moved;
    }

    /// <summary>
    /// Watches the first 13 seconds of play, tracking every monster on each sample and checking the
    /// HP bar against the hero's HP.
    /// </summary>
    [Fact]
    public void MonstersSpawnByStageRowsChaseAndHurtTheHero()
    {
        using GameSession s = new GameSession();
        s.StartBattle();
        var seen = new Dictionary<Monster, Seen>();
        bool hurtNumber = false;
        // Both start at 100, the full bar the hero begins with; lastHp is the HP read on the
        // previous sample, and the bar may still show it.
        float lastHp = 100f, lowestBar = 100f;
        Battle(s, 13f, screen =>
        {
            Vector3 hero = HeroPos(s);
            foreach (Monster m in Monsters())
            {
                Vector3 p = m.GetRoot().position;
                // Monster and hero positions are flattened to z = 0 so only ground distance
                // counts.
                float d = Vector3.Distance(new Vector3(p.x, p.y, 0f), new Vector3(hero.x, hero.y, 0f));
                Seen e;
                // The first sighting fixes First and FirstDistance; later samples can only lower
                // MinDistance or set Moved.
                if (!seen.TryGetValue(m, out e))
                    seen[m] = e = new Seen { Tid = m.Tid, First = p, FirstDistance = d, MinDistance = d };
                e.MinDistance = Math.Min(e.MinDistance, d);
                e.Moved |= p != e.First;
            }
            // The hero's wounds show the bats' damage (5, 3 for the swarm); the monsters' show the whip's.
            hurtNumber |= Regex.IsMatch(screen, "UIHpBar/_damageGo\\(Clone\\)(#[0-9]+)? = \"-[35]\"");
            // The bar shows the HP of at most 0.2 s ago.
            float bar = float.Parse(Text(screen, "UIHpBar/HpText").Split(':')[0]);
            // The HP text is split at ':' and the leading number is taken as the shown HP, which
            // must equal either the previous sample's HP or the current one.
            Assert.Contains(bar, new[] { lastHp, s.Player.CurHp });
            // The slider holds HP as a fraction, compared to two decimals: a bar of 87 must show
            // 0.87.
            Assert.Equal(bar / 100f, Slider(screen, "UIHpBar/HpSlider"), 2);
            lastHp = s.Player.CurHp;
            lowestBar = Math.Min(lowestBar, bar);
        });
        // A lookup returns an empty sequence for a Tid that never appeared, which lets the fact
        // assert that none of a type spawned.
        ILookup<int, Seen> byTid = seen.Values.ToLookup(e => e.Tid);
        // Ring row 101: bats appear 7..9 from the hero and close in.
        Assert.NotEmpty(byTid[30001]);
        // The ranges are a little wider than the stage rows state, to allow for spawn rounding and
        // movement within the first sample.
        Assert.All(byTid[30001], e => Assert.InRange(e.FirstDistance, 6.7f, 9.05f));
        // At least one bat must get 3 units closer than where it spawned.
        Assert.Contains(byTid[30001], e => e.MinDistance < e.FirstDistance - 3f);
        // Row 102 (target 9): braziers 3..5 away that never move.
        Assert.NotEmpty(byTid[30003]);
        // Every brazier is checked one by one: it must never move, and it must spawn just inside
        // 3..5.
        Assert.All(byTid[30003], e => Assert.True(!e.Moved && e.FirstDistance > 2.95f && e.FirstDistance < 5.05f));
        // Swarm row 103: 5 bats 9..10 away (give or take the formation) crossing the field.
        Assert.True(byTid[30004].Count() >= 5);
        Assert.All(byTid[30004], e => Assert.InRange(e.FirstDistance, 7.5f, 11.5f));
        Assert.Contains(byTid[30004], e => e.Moved);
        // Chomper row 104: a ring of 12 at radius 6 closing on its centre.
        Assert.Equal(12, byTid[30005].Count());
        Assert.All(byTid[30005], e => Assert.InRange(e.FirstDistance, 5.5f, 6.05f));
        Assert.Contains(byTid[30005], e => e.MinDistance < e.FirstDistance - 1f);
        // Golem row 105 starts at 60 s.
        Assert.Empty(byTid[30002]);
        // The hero must have been hurt: the bar dropped below 100 and a -5 or -3 damage number was
        // shown.
        Assert.True(lowestBar < 100f && hurtNumber, "the hero was not hurt");
    }

    /// <summary>
    /// Maps each live monster to [Hp, velocity x, velocity y, FrozenTime]. Taking one snapshot
    /// before and one after a frame shows hits (Hp falls), knockback (velocity changes away from
    /// the hero) and freezes (FrozenTime rises).
    /// </summary>
    private static Dictionary<Monster, float[]> Snapshot() =>
        UnityEngine.Object.FindObjectsOfType<LinkMonster>().Where(l => l.GetMonster() != null).ToDictionary(l => l.GetMonster(), l =>
        {
            Vector2 v = l.GetComponent<Rigidbody2D>().velocity;
            return new[] { l.GetMonster().Hp, v.x, v.y, l.GetMonster().FrozenTime };
        });

    /// <summary>
    /// Isolates one weapon for each distinct Check class in turn and watches launch intervals and
    /// effects, frame by frame, for up to 1200 frames.
    /// </summary>
    [Fact]
    public void EachCheckKindFiresOnItsCooldownAndHitsKnocksBackOrFreezes()
    {
        using GameSession s = new GameSession();
        s.StartBattle();
        // Six seconds let monsters spawn, so each weapon has targets.
        s.Run("wait 6");
        HeroWeapons arms = s.Player.GetRoot().GetComponent<HeroWeapons>();
        // One weapon per Check class; the garlic ring (Duration 0) never goes away, so it comes last.
        TBWeaponBase[] rows = Entry.DataTable.GetDataTable<TBWeaponBase>().GetAllDataRows()
            .GroupBy(r => r.Target).Select(g => g.First()).OrderBy(r => float.Parse(r.Duration.Split('|')[0]) <= 0f).ToArray();
        // The table's rows fall into nine Target classes.
        Assert.Equal(9, rows.Length);
        var missing = new List<string>();
        foreach (TBWeaponBase row in rows)
        {
            // The hero keeps only this weapon, added as a level-up pick adds it.
            Action isolate = () => { arms.ReSet(); s.Player.AddWeapon(row.Id); };
            isolate();
            Weapon weapon = s.Player.GetAllWeapons().Single();
            // The effective cooldown is the weapon's own value times the hero's Cooldown
            // multiplier; for example 1.0 × 0.9 means a launch is due after 0.9 s.
            float cooldown = weapon.Cooldown * s.Player.GetAttributeFieldValue("Cooldown");
            // Knockback is expected when the first level's value is positive; only ShiZhenCheck is
            // expected to freeze.
            bool expectKnock = float.Parse(row.Knockback.Split('|')[0]) > 0f, freezes = row.Target == "ShiZhenCheck";
            bool hit = false, knocked = false, frozen = false;
            var gaps = new List<float>();
            int launches = 0;
            // sinceLaunch is -1 until a launch has been seen since isolation; every frame is
            // counted as 0.05 s.
            float sinceLaunch = -1f, sinceIsolate = 0f;
            // Checks that exist before a frame are not new launches; only checks that appear after
            // the frame count.
            var before = new HashSet<Check>(UnityEngine.Object.FindObjectsOfType<Check>());
            for (int frame = 0; frame < 1200; frame++)
            {
                s.Player.CurHp = 100f; // the hero must outlast the test, not the monsters
                Dictionary<Monster, float[]> was = Snapshot();
                // Advances exactly one frame, so the snapshots bracket a single frame's effects.
                s.Launcher.Frames(1);
                sinceIsolate += 0.05f;
                // The launch clock only runs once a first launch has been seen.
                sinceLaunch += sinceLaunch >= 0f ? 0.05f : 0f;
                var after = new HashSet<Check>(UnityEngine.Object.FindObjectsOfType<Check>());
                foreach (Check c in after.Where(c => !before.Contains(c) && c.GetType().Name == row.Target))
                {
                    // The first launch of the fact records its delay since isolation. A later
                    // check created in the same frame as a launch (sinceLaunch still 0) is part of
                    // the same volley and adds no gap. After a re-isolation sinceLaunch is -1, so
                    // that first launch adds no gap either.
                    if (++launches == 1 || sinceLaunch > 0f)
                        gaps.Add(sinceLaunch > 0f ? sinceLaunch : sinceIsolate);
                    sinceLaunch = 0f;
                }
                // A change in this frame is the weapon's when its checks were the only ones out.
                if (before.Count + after.Count > 0 && before.Concat(after).All(c => c.GetType().Name == row.Target))
                {
                    // Only monsters present in both snapshots are compared, so spawns and despawns
                    // are ignored.
                    foreach (KeyValuePair<Monster, float[]> now in Snapshot().Where(kv => was.ContainsKey(kv.Key)))
                    {
                        float[] old = was[now.Key];
                        hit |= now.Value[0] < old[0];
                        // A knock pushes the monster away from the hero.
                        Vector3 away = now.Key.GetRoot().position - HeroPos(s);
                        // A knock needs a changed velocity whose dot product with the
                        // hero-to-monster vector is positive. For example, a monster to the hero's
                        // right that is moving at (2, 0) counts.
                        knocked |= (now.Value[1] != old[1] || now.Value[2] != old[2]) && now.Value[1] * away.x + now.Value[2] * away.y > 0f;
                        frozen |= now.Value[3] > old[3];
                    }
                }
                before = after;
                string screen = s.Screen();
                // A level-up or box panel pauses play and its pick may add weapons, so the hero is
                // reduced to the weapon again and the timing restarts.
                if (Shows(screen, "LevelUpPanel") || Shows(screen, "BoxPanel"))
                {
                    // Never the garlic: its ring would stay out after the weapon is taken away.
                    Answer(s, screen, card => card != "Garlic");
                    isolate();
                    sinceLaunch = -1f;
                    sinceIsolate = 0f;
                }
                // The loop stops early once two gaps have been measured (or at once for a ring)
                // and the expected effects were seen: a freeze alone for the freezing kind, or a
                // hit with the expected knockback otherwise.
                if ((weapon.Duration <= 0f || gaps.Count >= 2) && (freezes ? frozen : hit && knocked == expectKnock))
                    break;
            }
            // Each failed kind is collected instead of asserted, so one run reports every kind
            // that misbehaved. A freezing weapon that also hurt counts as a failure.
            if (launches == 0 || (weapon.Duration > 0f && gaps.Count < 2) || (freezes ? !frozen || hit : !hit || knocked != expectKnock))
                missing.Add(string.Format("{0}: launches {1} hit {2} knocked {3} frozen {4}", row.Target, launches, hit, knocked, frozen));
            // A launch comes on the first frame past the cooldown; a ring (Duration 0) at once.
            float due = weapon.Duration > 0f ? cooldown : 0f;
            // Gaps are measured in 0.05 s frames, so a 0.9 s cooldown accepts gaps from 0.89 to
            // 1.02.
            Assert.All(gaps, g => Assert.InRange(g, due - 0.01f, due + 0.12f));
        }
        Assert.True(missing.Count == 0, string.Join("\n", missing));
    }

    /// <summary>
    /// Walks the hero toward braziers and kills what it meets until each kind of pickup has been
    /// seen taking effect, or 2000 quarter-second steps have passed.
    /// </summary>
    [Fact]
    public void KilledMonstersDropTheirLootWhichFliesToTheHeroAndGivesXpHpGoldOrABox()
    {
        using GameSession s = new GameSession();
        s.StartBattle();
        // The items the stage's rows can drop, from their loot tables.
        var lootItems = new HashSet<int>();
        // Collects every stage-1 row. Its LootTable is a '|'-separated list of loot-table ids,
        // each of which is looked up.
        foreach (TBStageInfo row in Entry.DataTable.GetDataTable<TBStageInfo>().GetAllDataRows().Where(r => r.StageID == "1"))
        {
            // Each loot table adds its ItemsByLuck and Items ids. Empty entries are dropped, so an
            // empty part parses to nothing.
            foreach (TBLootTable loot in row.LootTable.Split('|').Select(t => Entry.DataTable.GetDataTable<TBLootTable>().GetDataRow(int.Parse(t))))
                lootItems.UnionWith((loot.ItemsByLuck + "|" + loot.Items).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse));
        }
        var dropped = new HashSet<int>();
        var died = new HashSet<Monster>();
        var flying = new Dictionary<DropItem, float>();
        bool flew = false, xp = false, healed = false, gold = false, box = false;
        // Stops once all five flags are set; otherwise the cap is 500 s of play.
        for (int step = 0; step < 2000 && !(flew && xp && healed && gold && box); step++)
        {
            // Wounded but alive, so a chicken can heal.
            s.Player.CurHp = Math.Max(s.Player.CurHp, 40f);
            // Walk to the nearest brazier: it holds the richer loot.
            Vector3 hero = HeroPos(s);
            // The nearest brazier is found by squared distance; with none alive the hero stands
            // still.
            Monster brazier = Monsters().Where(m => m.Tid == 30003).OrderBy(m => (m.GetRoot().position - hero).sqrMagnitude).FirstOrDefault();
            Vector3 to = brazier != null ? brazier.GetRoot().position - hero : Vector3.zero;
            // Input stops within 0.2 units of the target, so the hero does not jitter on top of
            // it.
            s.Launcher.Stick(to.magnitude > 0.2f ? new Vector2(to.x, to.y) : Vector2.zero);
            s.Launcher.Wait(0.25f);
            // Dead monsters are gathered over the whole run, to bound the kill count later.
            died.UnionWith(UnityEngine.Object.FindObjectsOfType<LinkMonster>().Select(l => l.GetMonster()).Where(m => m != null && m.IsDead));
            hero = HeroPos(s);
            foreach (DropItem item in UnityEngine.Object.FindObjectsOfType<DropItem>().Where(d => d.enabled))
            {
                dropped.Add(item.Tid);
                FollowTarget follow = item.GetComponent<FollowTarget>();
                float d = (item.transform.position - hero).magnitude, before;
                // An item counts as flying only once its follow has started; if its distance to
                // the hero shrank between two steps, it is flying toward the hero.
                if (follow != null && follow.enabled && follow.IsStart)
                {
                    flew |= flying.TryGetValue(item, out before) && d < before;
                    flying[item] = d;
                }
            }
            // Each pickup has its sound and its effect on the HUD.
            string screen = s.Screen();
            // Each pickup must be confirmed by its sound and by its effect on the HUD, such as the
            // experience bar filling or a level-up.
            xp |= screen.Contains("GetExp.mp3") && (Slider(screen, "UIMain/ExpSlider") > 0f || Shows(screen, "LevelUpPanel"));
            // A heal shows as a +30 number on the hero's HP bar.
            healed |= screen.Contains("Heal.mp3") && Regex.IsMatch(screen, "UIHpBar/_damageGo\\(Clone\\)(#[0-9]+)? = \"30\"");
            gold |= screen.Contains("GetGold.mp3") && Text(screen, "UIMain/GoldText") != "0";
            box |= screen.Contains("OpenBox.mp3") && Shows(screen, "BoxPanel");
            Answer(s, screen);
        }
        Assert.NotEqual("0", Text(s.Screen(), "UIMain/KillText"));
        // A kill counts once, though more hits land on the dying monster (the last one seen may
        // not be counted yet).
        Assert.InRange(NowGameData.Instance.KillNum, 1, died.Count);
        // xUnit's Subset takes the superset first: every dropped Tid must come from the stage's
        // loot tables.
        Assert.Subset(lootItems, dropped);
        Assert.Contains(60001, dropped);
        Assert.True(flew, "no pickup flew to the hero");
        Assert.True(xp && healed && gold && box, string.Format("xp {0} hp {1} gold {2} box {3}", xp, healed, gold, box));
        Assert.Contains(Host.Received, r => r.Contains("\"reason\":\"10003\""));
    }

    /// <summary>
    /// Repeated kills send monsters back to the pool while new ones are taken out; every object
    /// tagged Monster must stay linked to a live Monster.
    /// </summary>
    [Fact]
    public void MonstersTakenFromThePoolInTheFrameOthersWentBackStayLive()
    {
        using GameSession s = new GameSession();
        s.StartBattle();
        // Forty-odd level-ups arm the hero with every weapon, so monsters die and return often.
        s.Run("click UIMain/TestBtn");
        // Six 20 s legs, alternating right and left, keep new monsters spawning around the hero.
        for (int i = 0; i < 6; i++)
        {
            s.Run(i % 2 == 0 ? "stick 1 0" : "stick -1 0");
            Battle(s, 20f, screen =>
                Assert.All(GameObject.FindGameObjectsWithTag("Monster"), g => Assert.NotNull(g.GetComponent<LinkMonster>()?.GetMonster())));
        }
        // No exception may reach the session's log during any of the legs.
        Assert.DoesNotContain("[Exception]", s.Output.ToString());
    }

    // Plays (keeping the hero alive) until the form shows; returns the screen.
    private static string PlayUntil(GameSession s, string form, Action<string> onScreen = null)
    {
        // Up to 240 steps of 0.25 s, which is 60 s of play.
        for (int step = 0; step < 240; step++)
        {
            // HP is floored at 60 on each step so the hero cannot die before the form appears.
            s.Player.CurHp = Math.Max(s.Player.CurHp, 60f);
            s.Launcher.Wait(0.25f);
            string screen = s.Screen();
            onScreen?.Invoke(screen);
            if (Shows(screen, form))
                return screen;
        }
        // The error message carries the last screen so a failure shows what was visible.
        throw new Exception(form + " did not show:\n" + s.Screen());
    }

    /// <summary>
    /// Returns 0 when no weapon has this name; callers take 0 to mean "not a weapon".
    /// </summary>
    private static int WeaponId(string name) =>
        Entry.DataTable.GetDataTable<TBWeaponBase>().GetAllDataRows().Where(r => r.Name == name).Select(r => r.Id).FirstOrDefault();

    /// <summary>
    /// Returns null when no equipment row has this name.
    /// </summary>
    private static TBEquipBase Equip(string name) =>
        Entry.DataTable.GetDataTable<TBEquipBase>().GetAllDataRows().FirstOrDefault(r => r.Name == name);

    /// <summary>
    /// One trimmed line per weapon slot on the HUD; counting them shows whether a pick added a
    /// slot.
    /// </summary>
    private static string[] HudSlots(string screen) =>
        screen.Split('\n').Where(l => l.Contains("UIMain/WeaponContent/WeaponItem(Clone)")).Select(l => l.Trim()).ToArray();

    /// <summary>
    /// The level-up card lines, joined, so two screens can be compared to tell whether the offer
    /// changed.
    /// </summary>
    private static string Cards(string screen) =>
        string.Join("\n", screen.Split('\n').Where(l => l.Contains("LevelUpPanel/ItemContent")));

    /// <summary>
    /// Plays to the first level-up, then keeps picking cards until a new weapon, a raised weapon
    /// and a piece of equipment have each been taken.
    /// </summary>
    [Fact]
    public void LevelUpFillsTheBarOffersUpgradesAndAPickAddsOrRaisesAWeaponOrEquipment()
    {
        using GameSession s = new GameSession();
        s.StartBattle();
        var bar = new List<float>();
        string screen = PlayUntil(s, "LevelUpPanel", sc =>
        {
            bar.Add(Slider(sc, "UIMain/ExpSlider"));
            // The percentage text is the floor of the slider value: 42.7 shows as "42%".
            if (bar.Last() > 0f)
                Assert.Equal(Mathf.FloorToInt(bar.Last()) + "%", Text(sc, "UIMain/SliderValue"));
        });
        Assert.Contains(bar, v => v > 0f && v < 100f);
        Assert.Equal("2", Text(screen, "LevelUpPanel/TitleText"));
        Assert.Equal("2", Text(screen, "UIMain/Level"));
        Assert.True(s.Game.IsPause);

        // The reroll ad is not ready: the host is asked, told to load one, and the offer stays.
        Host.Received.Clear();
        s.Run("click LevelUpPanel/VideoBtn");
        // Ad event reports are left out; what remains must be exactly the not-ready sequence.
        Assert.Equal(NotReady.Split('|'), Host.Received.Where(r => !r.StartsWith("SendAdEvent")));
        Assert.Equal(Cards(screen), Cards(s.Screen()));
        Assert.False(Shows(s.Screen(), "LevelUpPanel/VideoBtn"));

        HashSet<string> wanted = new HashSet<string> { "new weapon", "raised weapon", "equipment" };
        // Up to 30 picks, ending early once every wanted kind has been taken.
        for (int pick = 0; pick < 30 && wanted.Count > 0; pick++)
        {
            screen = pick == 0 ? screen : PlayUntil(s, "LevelUpPanel");
            // Each card shows its name and the level it brings.
            var cards = new List<(int Weapon, TBEquipBase Equip, int Level, string Kind)>();
            // Cards are numbered from 1; the loop ends at the first card with no Name text.
            for (int i = 1; Text(screen, Card(i) + "/Name") != null; i++)
            {
                string name = Text(screen, Card(i) + "/Name");
                int weapon = WeaponId(name);
                TBEquipBase equip = Equip(name);
                // The current level comes from the weapon or equipment record; -1 marks a card
                // that is neither.
                int lv = weapon != 0 ? NowGameData.Instance.GetWeaponLevel(weapon) : equip != null ? NowGameData.Instance.GetEquipLevel(equip.Id) : -1;
                // A card shows the level it brings, one above the current: a weapon at level 2
                // shows "Lv3".
                Assert.True(lv < 0 || Text(screen, Card(i) + "/Icon/Text") == "Lv" + (lv + 1), name);
                cards.Add((weapon, equip, lv, weapon != 0 ? (lv == 0 ? "new weapon" : "raised weapon") : equip != null ? "equipment" : "item"));
            }
            Assert.InRange(cards.Count, 3, 4);
            // FindIndex returns -1 when no card is wanted; Math.Max then takes the first card.
            int chosen = Math.Max(0, cards.FindIndex(c => wanted.Contains(c.Kind)));
            var (weaponId, equipRow, before, kind) = cards[chosen];
            // The stat is read before the pick so its rise can be checked afterward.
            float stat = equipRow != null ? s.Player.GetAttributeFieldValue(equipRow.BonusProperty) : 0f;
            int slots = HudSlots(screen).Length;

            s.Run("click " + Card(chosen + 1), "wait 0.1");
            screen = s.Screen();
            Assert.False(Shows(screen, "LevelUpPanel") || s.Game.IsPause);
            if (weaponId != 0)
            {
                Assert.Equal(before + 1, NowGameData.Instance.GetWeaponLevel(weaponId));
                Weapon w = s.Player.GetAllWeapons().Single(x => x.ID == weaponId);
                Assert.Equal(before + 1, w.Level);
                // BaseDamage levels are '|'-separated and zero-based, so the old level indexes the
                // new level's entry: at level 0 the first entry becomes the damage for Lv1.
                Assert.Equal(float.Parse(Entry.DataTable.GetDataTable<TBWeaponBase>().GetDataRow(weaponId).BaseDamage.Split('|')[before]), w.BaseDamage);
                // Only a new weapon adds a HUD slot; raising a weapon keeps the slot count.
                Assert.Equal(before == 0 ? slots + 1 : slots, HudSlots(screen).Length);
                Assert.Contains(HudSlots(screen), l => l.EndsWith("= \"Lv" + (before + 1) + "\""));
            }
            else if (equipRow != null)
            {
                Assert.Equal(before + 1, NowGameData.Instance.GetEquipLevel(equipRow.Id));
                Assert.True(s.Player.GetAttributeFieldValue(equipRow.BonusProperty) > stat, equipRow.BonusProperty + " did not rise");
            }
            wanted.Remove(kind);
            if (pick == 0)
                s.Run("click UIMain/TestBtn"); // the HUD's test button pours in experience for more level-ups
        }
        Assert.Empty(wanted);
    }

    /// <summary>
    /// Opens the box once to check its rewards, then sets up a maxed whip with its ring and checks
    /// that the next box evolves it.
    /// </summary>
    [Fact]
    public void TreasureBoxGivesItsRewardsAndEvolvesAMaxedWeaponWithItsEquipment()
    {
        using GameSession s = new GameSession();
        s.StartBattle();
        s.Run("wait 1", "click UIMain/BoxBtn");
        Assert.True(s.Game.IsPause);
        int boxGold = int.Parse(Text(s.Screen(), "BoxPanel/GetGoldText"));
        // The box pays between 10 and 19 gold.
        Assert.InRange(boxGold, 10, 19);
        s.Run("click BoxPanel/LostBtn");
        string reward = Text(s.Screen(), "BoxPanel/ADDCountContent/ItemEntity(Clone)/Name");
        Assert.NotNull(reward);
        int whip = NowGameData.Instance.GetWeaponLevel(20001);
        s.Run("click BoxPanel/Bg2", "wait 0.3");
        string screen = s.Screen();
        Assert.False(Shows(screen, "BoxPanel") || s.Game.IsPause);
        // A Chicken reward must show its +30 heal; a Whip reward must raise weapon 20001 by one
        // level.
        Assert.True(reward != "Chicken" || screen.Contains("UIHpBar/_damageGo(Clone) = \"30\""));
        Assert.True(reward != "Whip" || NowGameData.Instance.GetWeaponLevel(20001) == whip + 1);
        s.Run("wait 1.5");
        // A Gold Bag reward adds 10 more gold on top of the box's gold.
        int gold = reward == "Gold Bag" ? boxGold + 10 : boxGold;
        Assert.Equal(gold, Gold(s));
        Assert.Equal(gold, NowGameData.Instance.GoldNum);

        // The whip at its top level 5 with the Power Ring evolves into the Blood Whip. (Set up with the
        // calls that four Whip picks and a Power Ring pick on LevelUpPanel make.)
        while (NowGameData.Instance.GetWeaponLevel(20001) < 5)
            NowGameData.Instance.AddPlayerWeapon(20001, 1);
        // Adds equipment 50001, the ring the evolution needs.
        NowGameData.Instance.AddPlayerEquip(50001, 1);
        s.Run("click UIMain/BoxBtn", "click BoxPanel/LostBtn");
        Assert.Equal("Blood Whip", Text(s.Screen(), "BoxPanel/ADDCountContent/ItemEntity(Clone)/Name"));
        s.Run("click BoxPanel/Bg2", "wait 0.5");
        // The source whip is gone; only the evolved weapon remains, at level 1.
        Assert.Equal(new Dictionary<int, int> { { 20002, 1 } }, NowGameData.Instance.GetPlayerWeapon());
        // The evolved list records the source weapon's id.
        Assert.Contains(20001, NowGameData.Instance.GetPlayerEvoed());
        Weapon evolved = s.Player.GetAllWeapons().Single();
        Assert.Equal(20002, evolved.ID);
        Assert.Equal(30f, evolved.BaseDamage);
        // The HUD shows one weapon slot, at Lv1.
        Assert.Equal(new[] { "UIMain/WeaponContent/WeaponItem(Clone)/Text = \"Lv1\"" }, HudSlots(s.Screen()));
        // The Blood Whip lashes on its own cooldown.
        bool lashed = false;
        for (int f = 0; f < 40 && !lashed; f++)
        {
            s.Launcher.Frames(1);
            // A lash counts when a WhipCheck's parent AttackRound belongs to weapon 20002.
            lashed = UnityEngine.Object.FindObjectsOfType<WhipCheck>().Any(c => c.transform.parent.GetComponent<AttackRound>().weapon.ID == 20002);
        }
        Assert.True(lashed);
        // The evolution belongs to this run: the results clear it with the run's weapons.
        Pause(s);
        s.Run("click PausePanel/QuitBtn", "wait 1", "click SettlePanel/EnterBtn", "wait 1");
        Assert.Empty(NowGameData.Instance.GetPlayerEvoed());
    }

    /// <summary>
    /// Checks that pause freezes the game and shows the hero's weapons and stats, that the audio
    /// toggles are saved, and that continue and quit work.
    /// </summary>
    [Fact]
    public void PauseShowsWeaponsAndStatsTogglesSavedMusicAndSoundContinuesAndQuits()
    {
        using GameSession s = new GameSession();
        s.StartBattle();
        s.Run("wait 1", "click UIMain/StopBtn");
        string screen = s.Screen();
        Assert.True(s.Game.IsPause);
        // The single weapon slot reads level 1.
        Assert.Equal("1", Text(screen, "PausePanel/SkillContent/SkillEntity(Clone)/Text"));
        // Fifteen stat values across the four stat groups.
        Assert.Equal(15, Regex.Matches(screen, "PausePanel/Content[1-4]/Item[1-4]/Value = ").Count);
        Assert.Equal("100", Text(screen, "PausePanel/Content1/Item1/Value"));
        Assert.Equal(1f, Slider(screen, "PausePanel/MusicSlider"));
        Assert.Equal(1f, Slider(screen, "PausePanel/EffectSlider"));
        // While paused, neither the clock nor the hero may change, even with the stick held.
        string clock = Text(screen, "UIMain/GameTimeText");
        Vector3 hero = HeroPos(s);
        s.Run("stick 1 0", "wait 2", "stick 0 0");
        Assert.Equal(clock, Text(s.Screen(), "UIMain/GameTimeText"));
        Assert.Equal(hero, HeroPos(s));

        // Sliding to 0 and clicking the button stops the battle music and saves false; sliding
        // back to 1 and clicking again restores both.
        s.Run("slide PausePanel/MusicSlider 0", "click PausePanel/MusicBtn");
        Assert.DoesNotContain("BattleBg", s.Screen());
        Assert.Equal("false", s.Saved()["Player.Music"]);
        s.Run("slide PausePanel/MusicSlider 1", "click PausePanel/MusicBtn");
        Assert.Contains("BattleBg", s.Screen());
        Assert.Equal("true", s.Saved()["Player.Music"]);
        s.Run("slide PausePanel/EffectSlider 0", "click PausePanel/EffectBtn");
        Assert.Equal("false", s.Saved()["Player.SoundEffect"]);
        Assert.Equal(0f, Slider(s.Screen(), "PausePanel/EffectSlider"));

        s.Run("click PausePanel/ContinueBtn", "wait 2");
        screen = s.Screen();
        Assert.False(Shows(screen, "PausePanel") || s.Game.IsPause);
        // After continuing, two seconds of play move the clock again.
        Assert.NotEqual(clock, Text(screen, "UIMain/GameTimeText"));

        s.Run("click UIMain/StopBtn", "click PausePanel/QuitBtn", "wait 1");
        screen = s.Screen();
        Assert.False(Shows(screen, "PausePanel") || Shows(screen, "UIMain"));
        // Quitting from pause goes straight to the results, which keep the game paused.
        Assert.True(Shows(screen, "SettlePanel") && s.Game.IsPause);
    }

    /// <summary>
    /// Lets the hero die, checks that the revive ad is not ready, then gives up and checks the
    /// results.
    /// </summary>
    [Fact]
    public void DeathOffersAnAdReviveThatIsNotReadyAndGivingUpShowsTheResults()
    {
        using GameSession s = new GameSession();
        s.StartBattle();
        // Plays up to 120 s, stopping as soon as the game-over panel shows.
        Battle(s, 120f, null, () => Shows(s.Screen(), "GameOverPanel"));
        string screen = s.Screen();
        Assert.True(Shows(screen, "GameOverPanel") && s.Player.IsDead);
        Assert.Contains("hero: hp 0/", screen);
        Assert.Contains(Host.Received, r => r.Contains("\"eventId\":\"PlayerDeath\""));
        string clock = Text(screen, "UIMain/GameTimeText");

        Host.Received.Clear();
        s.Run("click GameOverPanel/VideoBtn", "wait 2");
        // Only the not-ready sequence is sent to the host.
        Assert.Equal(NotReady.Split('|'), Host.Received);
        screen = s.Screen();
        Assert.True(Shows(screen, "GameOverPanel") && s.Player.IsDead);
        Assert.Equal(0f, s.Player.CurHp);
        // The failed revive attempt is still counted once, and the hero stays dead at 0 HP with
        // the clock stopped.
        Assert.Equal(1, NowGameData.Instance.PlayerRevive);
        Assert.Equal(clock, Text(screen, "UIMain/GameTimeText"));

        s.Run("click GameOverPanel/GiveUpBtn", "wait 1");
        screen = s.Screen();
        Assert.False(Shows(screen, "GameOverPanel"));
        // The results show the time the hero survived, which is the clock at death.
        Assert.Equal(clock, Text(screen, "SettlePanel/LifeTIme"));
    }

    /// <summary>
    /// Starts with 7 saved gold so the results can be checked adding the run's gold to it.
    /// </summary>
    [Fact]
    public void ResultsShowTheRunBankItsGoldAndEnterReturnsToACleanMainMenu()
    {
        using GameSession s = new GameSession(SaveDir("Player.Gold", "7"));
        s.StartBattle();
        // Fights until HP drops below 60, enough time to make kills.
        Battle(s, 15f, null, () => s.Player.CurHp < 60f);
        Pause(s);
        // A box is opened so the run holds gold before quitting.
        s.Run("click PausePanel/ContinueBtn", "click UIMain/BoxBtn", "click BoxPanel/LostBtn", "click BoxPanel/Bg2", "wait 1.5");
        Pause(s);
        string hud = s.Screen();
        int hudGold = Gold(s);
        Assert.True(hudGold >= 10);
        int kills = int.Parse(Text(hud, "UIMain/KillText"));
        Assert.True(kills > 0);
        s.Run("click PausePanel/QuitBtn", "wait 1");
        string screen = s.Screen();
        Assert.Equal(TimeUtils.FormatTime(s.Game.GetScene().GameTime), Text(screen, "SettlePanel/LifeTIme"));
        Assert.Equal(Text(hud, "UIMain/Level"), Text(screen, "SettlePanel/Level"));
        // Quit resumes the battle for one frame before the results pause it again.
        Assert.Equal(NowGameData.Instance.KillNum.ToString(), Text(screen, "SettlePanel/Kill"));
        // During the resumed frame, up to two more kills may land.
        Assert.InRange(NowGameData.Instance.KillNum, kills, kills + 2);
        int gold = NowGameData.Instance.GoldNum;
        // The same frame may also bring in up to 10 more gold.
        Assert.InRange(gold, hudGold, hudGold + 10);
        Assert.Equal(gold.ToString(), Text(screen, "SettlePanel/GoldText"));
        // The saved total is the starting 7 plus this run's gold.
        Assert.Equal((7 + gold).ToString(), s.Saved()["Player.Gold"]);
        Assert.Contains(Host.Received, r => r.Contains("\"eventId\":\"Settlement\""));

        // Marks the log length so only lines written after Enter is clicked are searched for
        // errors.
        int mark = s.Output.GetStringBuilder().Length;
        s.Run("click SettlePanel/EnterBtn", "wait 5");
        screen = s.Screen();
        Assert.True(Shows(screen, "OpenGamePanel"));
        Assert.False(Shows(screen, "SettlePanel"));
        Assert.Equal((7 + gold).ToString(), Text(screen, "OpenGamePanel/Gold"));
        Assert.Contains("MenuBg", screen);
        Assert.DoesNotContain("BattleBg", screen);
        Assert.DoesNotContain("hero:", screen);
        // Leaving the results ends the scene, deactivates every monster and clears the run's
        // weapons.
        Assert.Null(s.Game.GetScene());
        Assert.DoesNotContain(GameObject.FindGameObjectsWithTag("Monster"), g => g.activeInHierarchy);
        Assert.Empty(NowGameData.Instance.GetPlayerWeapon());
        string after = s.Output.ToString().Substring(mark);
        Assert.DoesNotContain("[Error]", after);
        Assert.DoesNotContain("[Exception]", after);
    }
}
