/***********************************************
 * 功能：掉落物体工厂
 **********************************************/
using System.Collections.Generic;
using System.Globalization;
using GameFramework.DataTable;
using UnityEngine;
using UnityGameFramework.Runtime;

namespace TelroDor
{
    /// <summary>
    /// Turns a stage's loot columns into spawned drop objects. It rolls each loot table against its
    /// chance, picks one item per passing table by weighted draw, removes repeated ids, then spawns
    /// one DropItem per distinct id at the given position.
    /// </summary>
    public class DropItemFactory
    {
        /// <summary>
        /// stageInfo is a TBStageInfo row id. The cast to ProcedureMain means this only works while
        /// the main procedure is current.
        /// </summary>
        public static void CreateDropItem(int stageInfo, Vector3 pos)
        {
            IDataTable<TBStageInfo> table = GameEntry.DataTable.GetDataTable<TBStageInfo>();
            TBStageInfo info = table.GetDataRow(stageInfo);
            IDataTable<TBMonsterBase> monsterTable = GameEntry.DataTable.GetDataTable<TBMonsterBase>();
            // MobID links the stage to its monster row, whose Xp later becomes the value of every
            // spawned drop.
            TBMonsterBase monsterBase = monsterTable.GetDataRow(info.MobID);
            var lootTable = GameEntry.DataTable.GetDataTable<TBLootTable>();
            // LootTable and LootChance are parallel '|'-separated lists: the i-th chance gates the
            // i-th table id, so LootTable needs at least as many entries as LootChance.
            var lootTables = info.LootTable.Split('|');
            var lootChances = info.LootChance.Split('|');
            var curScene = ((ProcedureMain)GameEntry.Procedure.CurrentProcedure).GetGame().GetScene();
            var player = curScene.GetPlayer();
            List<int> dropLootID = new List<int>();
            for (int i = 0; i < lootChances.Length; i++)
            {
                // The float Random.Range includes both ends, so a chance of 1 always passes.
                // Chances are parsed with the invariant culture, so "0.25" reads the same in every
                // locale.
                float ranValue = Random.Range(0f, 1f);
                if (ranValue <= float.Parse(lootChances[i], CultureInfo.InvariantCulture))
                {
                    dropLootID.Add(int.Parse(lootTables[i]));
                }
            }

            // One dictionary per passing table, mapping each item id to whether its weight is
            // scaled by luck.
            List<Dictionary<int, bool>> rewardsList = new List<Dictionary<int, bool>>();
            for (int i = 0; i < dropLootID.Count; i++)
            {
                var lootData = lootTable.GetDataRow(dropLootID[i]);
                // Ids from ItemsByLuck are stored with true and get their weight multiplied by the
                // player's Luck in GetTools. Ids from Items are stored with false and keep their
                // plain weight.
                string[] itemsByLuck = lootData.ItemsByLuck.Split('|');
                string[] items = lootData.Items.Split('|');
                Dictionary<int, bool> rewards = new Dictionary<int, bool>();
                if (itemsByLuck != null)
                {
                    for (int j = 0; j < itemsByLuck.Length; j++)
                    {
                        // Dictionary.Add throws if an id appears twice, whether within one list or
                        // across both lists.
                        rewards.Add(int.Parse(itemsByLuck[j]), true);
                    }
                }

                if (items != null)
                {
                    for (int j = 0; j < items.Length; j++)
                    {
                        rewards.Add(int.Parse(items[j]), false);
                    }
                }

                rewardsList.Add(rewards);
            }

            // Each passing table yields exactly one item. Contains keeps only the first
            // occurrence, so two tables landing on the same id spawn it once.
            List<int> result = new List<int>();
            for (int i = 0; i < rewardsList.Count; i++)
            {
                int tools = GetTools(rewardsList[i]);
                if (!result.Contains(tools))
                {
                    result.Add(tools);
                }
            }

            for (int i = 0; i < result.Count; i++)
            {
                // The scene's drop-item collection is indexed by item id. Each spawn is enabled
                // and given its id, start position and value, and InitData runs last so it sees
                // those fields.
                DropItem item = curScene.GetDropItem()[result[i]].Spawn().GetOrAddComponent<DropItem>();
                item.enabled = true;
                item.Tid = result[i];
                item.StartPos = pos;
                item.value = monsterBase.Xp;
                item.InitData();
            }
        }

        /// <summary>
        /// One entry of the weighted draw. Rarity holds the running total of weights up to and
        /// including this entry, not the item's own weight.
        /// </summary>
        class DropData
        {
            public int ID;
            public int Rarity;
        }

        /// <summary>
        /// Returns one item id from a single loot table. It builds cumulative totals in the
        /// dictionary's enumeration order, draws one integer below the final total, and returns the
        /// first entry whose total exceeds the draw.
        /// </summary>
        private static int GetTools(Dictionary<int, bool> rewards)
        {
            // Reads the player's current Luck attribute on every call.
            float lucky = ((ProcedureMain)GameEntry.Procedure.CurrentProcedure).GetGame().GetScene().GetPlayer()
                .GetAttributeFieldValue("Luck");

            var table = GameEntry.DataTable.GetDataTable<TBItemBase>();
            var drops = new List<DropData>();
            foreach (var t in rewards)
            {
                var tool = table.GetDataRow(t.Key);
                if (t.Value)
                {
                    DropData drop = new DropData();
                    drop.ID = t.Key;
                    if (drops.Count == 0)
                    {
                        // Luck scales each luck entry's weight. With rarity 10 and luck 1.5 it
                        // becomes 15, floored.
                        drop.Rarity = Mathf.FloorToInt(int.Parse(tool.Rarity) * lucky);
                    }
                    else
                    {
                        // Later entries add their weight to the previous total. Rarities 10, 20
                        // and 30 give totals 10, 30 and 60.
                        drop.Rarity = Mathf.FloorToInt(int.Parse(tool.Rarity) * lucky) + drops[drops.Count - 1].Rarity;
                    }

                    drops.Add(drop);
                }
                else
                {
                    DropData drop = new DropData();
                    drop.ID = t.Key;
                    if (drops.Count == 0)
                    {
                        // Plain-list items use their table weight unscaled; luck does not touch
                        // them.
                        drop.Rarity = int.Parse(tool.Rarity);
                    }
                    else
                    {
                        // The running total grows the same way as for luck entries, so both kinds
                        // share one cumulative scale.
                        drop.Rarity = int.Parse(tool.Rarity) + drops[drops.Count - 1].Rarity;
                    }

                    drops.Add(drop);
                }
            }

            // The roll runs from 0 to the last total, with the last value excluded by int
            // Random.Range. With totals 10/30/60, rolls 10..29 pick the second entry. An empty
            // rewards set makes drops[0] throw.
            int randomNum = Random.Range(0, drops[drops.Count - 1].Rarity);
            for (int i = 0; i < drops.Count; i++)
            {
                if (randomNum < drops[i].Rarity)
                {
                    return drops[i].ID;
                }
            }

            // Reached only when no total exceeds the draw. For example, when every weight is 0,
            // Random.Range(0, 0) returns 0 and 0 < 0 fails for every entry.
            return 60001;
        }
    }
}
