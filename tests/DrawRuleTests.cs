/*
 * Checks four weighted random draws by calling each private draw method 4000 times through
 * Rules.Call on objects from a live battle, then comparing each id's observed share with its
 * weight share within 0.025. A battle is started first so the player exists and its Luck reads 1,
 * which the item and level-up draws depend on. The level-up draws need the LevelUpPanel, opened
 * through the test button, and the box draw needs the BoxPanel, opened through the box button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelroDor;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each weighted draw gives every entry the chance its own weight says, the first entry and
    /// the last included. The private draws are called on the live objects with lists built here.
    /// </summary>
    public class DrawRuleTests
    {
        /// <summary>
        /// At 4000 draws a share near 0.5 has a standard error of about 0.008, so the 0.025
        /// tolerance sits near three standard errors.
        /// </summary>
        private const int Draws = 4000;

        /// <summary>
        /// Builds a level-1 tool of class 1 whose weight field carries either a raw weight or a
        /// running total, depending on which draw reads it.
        /// </summary>
        private static ToolData Tool(int id, int weight)
        {
            return new ToolData { ID = id, ToolClass = 1, ToolWeight = weight, ToolLevel = 1 };
        }

        [Theory]
        [InlineData("DropItemFactory.GetTools")]
        [InlineData("LevelUpPanel.WeightChooseID")]
        [InlineData("LevelUpPanel.GetToolId")]
        [InlineData("BoxPanel.LuckyDraw")]
        public void WeightedDrawGivesEachEntryItsWeightShare(string draw)
        {
            using (GameSession session = new GameSession())
            {
                session.StartBattle();
                session.Run("wait 1");
                // The expected shares below are worked out for Luck 1, so this check guards them.
                Assert.Equal(1f, session.Player.GetAttributeFieldValue("Luck"));
                Func<int> once;
                Dictionary<int, double> expected;
                switch (draw)
                {
                    case "DropItemFactory.GetTools":
                        // TBItemBase rarities: 60004 -> 10 (scaled by Luck 1), 60001 -> 100, 60006 -> 10.
                        once = () => (int)Rules.Call(typeof(DropItemFactory), "GetTools",
                            new Dictionary<int, bool> { { 60004, true }, { 60001, false }, { 60006, false } });
                        // Each share is a rarity over the sum 120: 10/120 ≈ 0.083 and 100/120 ≈
                        // 0.833.
                        expected = new Dictionary<int, double> { { 60004, 10 / 120.0 }, { 60001, 100 / 120.0 }, { 60006, 10 / 120.0 } };
                        break;
                    case "LevelUpPanel.WeightChooseID":
                    {
                        LevelUpPanel panel = OpenLevelUp(session);
                        // Running totals 20, 70, 100: weights 20, 50, 30.
                        once = () => (int)Rules.Call(panel, "WeightChooseID",
                            new List<ToolData> { Tool(20003, 20), Tool(20004, 70), Tool(20005, 100) }, 2);
                        expected = new Dictionary<int, double> { { 20003, 0.2 }, { 20004, 0.5 }, { 20005, 0.3 } };
                        break;
                    }
                    case "LevelUpPanel.GetToolId":
                    {
                        LevelUpPanel panel = OpenLevelUp(session);
                        // The owned-item chance in the comment below is worked out for level 2, so
                        // the panel must open at that level.
                        Assert.Equal(2, Rules.Get<int>(panel, "_level"));
                        // At level 2 with Luck 1 an owned item is drawn with chance 1 + 0.3 - 1 = 0.3, by
                        // raw weights 10, 30, 20; otherwise the wider pool by running totals 60, 100.
                        once = () =>
                        {
                            object[] args =
                            {
                                new List<ToolData> { Tool(20001, 10), Tool(20003, 30), Tool(20004, 20) },
                                new List<ToolData> { Tool(20006, 60), Tool(20007, 100) }, null
                            };
                            return (int)Rules.Call(panel, "GetToolId", args);
                        };
                        // Each owned id gets 0.3 times its weight over 60, so 20003 gets 0.3 ×
                        // 30/60 = 0.15. The wider pool shares the remaining 0.7 as 60% and 40%, so
                        // 20006 gets 0.42.
                        expected = new Dictionary<int, double>
                        {
                            { 20001, 0.3 * 10 / 60 }, { 20003, 0.3 * 30 / 60 }, { 20004, 0.3 * 20 / 60 },
                            { 20006, 0.7 * 0.6 }, { 20007, 0.7 * 0.4 }
                        };
                        break;
                    }
                    default:
                    {
                        session.Run("click UIMain/BoxBtn", "wait 0.5");
                        BoxPanel panel = Rules.Form<BoxPanel>();
                        Assert.NotNull(panel);
                        List<ToolData> pool = new List<ToolData> { Tool(20006, 10), Tool(20007, 60), Tool(20008, 30) };
                        // LuckyDraw returns the drawn ToolData, so its ID is what gets counted.
                        once = () => ((ToolData)Rules.Call(panel, "LuckyDraw", pool)).ID;
                        expected = new Dictionary<int, double> { { 20006, 0.1 }, { 20007, 0.6 }, { 20008, 0.3 } };
                        break;
                    }
                }

                Dictionary<int, int> counts = new Dictionary<int, int>();
                for (int i = 0; i < Draws; i++)
                {
                    int id = once();
                    counts[id] = counts.TryGetValue(id, out int c) ? c + 1 : 1;
                }
                string seen = string.Join(", ", counts.Select(kv => kv.Key + ":" + kv.Value));
                // Any drawn id missing from the table fails here, before the per-id share checks.
                Assert.True(counts.Keys.All(expected.ContainsKey), draw + " drew an id outside its list: " + seen);
                foreach (KeyValuePair<int, double> entry in expected)
                {
                    // An expected id that was never drawn counts as share 0, so a draw that skips
                    // an entry, such as the first or the last, fails the tolerance check.
                    double share = counts.TryGetValue(entry.Key, out int n) ? (double)n / Draws : 0;
                    Assert.True(Math.Abs(share - entry.Value) < 0.025,
                        draw + ": id " + entry.Key + " drawn " + share.ToString("F3") + ", weight share " + entry.Value.ToString("F3") + " (" + seen + ")");
                }
            }
        }

        private static LevelUpPanel OpenLevelUp(GameSession session)
        {
            session.Run("click UIMain/TestBtn", "wait 1");
            LevelUpPanel panel = Rules.Form<LevelUpPanel>();
            Assert.NotNull(panel);
            return panel;
        }
    }
}
