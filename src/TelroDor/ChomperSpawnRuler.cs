/*
 * Spawns monsters in rings around the player from stage-info rows. Apply gives each row an empty
 * list in _monsterDict and a timer that calls Spawn. Spawn places up to Num pooled monsters evenly
 * on a circle of radius RangeMin around the player and records each one in the row's list. Each
 * Spawn also sets a Lifetime timer that makes AllDeath kill that row's list. RemoveMonster keeps
 * the lists in step.
 */
using System;
using System.Collections.Generic;
using GameFramework.DataTable;
using UnityEngine;
using UnityGameFramework.Runtime;
using Random = GameFramework.Utility.Random;

namespace TelroDor
{
    public class ChomperSpawnRuler:SpawnRuler
    {
        private Vector3 _center;
        public ChomperSpawnRuler(Scene scene) : base(scene)
        {
        }
        public override void Apply()
        {
            base.Apply();
            IDataTable<TBMonsterBase> dt = GameEntry.DataTable.GetDataTable<TBMonsterBase>();
            foreach (TBStageInfo row in _stageInfoList)
            {
                List<Monster> monsters = new List<Monster>();
                // Dictionary.Add throws on a repeated key, so stage row Ids must be distinct.
                _monsterDict.Add(row.Id, monsters);
                TBMonsterBase monsterBase = dt.GetDataRow(row.MobID);
                // The start is shifted by the current GameTime, so Start 5 at GameTime 30 gives
                // 35.
                float start = row.Start + _scene.GameTime;
                int timerId = TimerManager.Instance.AddTimer(row.Interval, 1, start, () =>
                {
                    Spawn(row);
                });
                _timers[row.Id] = timerId;

            }
        }
        
        /// <summary>
        /// Returns the player position taken by the latest Spawn, or Vector3.zero before any spawn.
        /// </summary>
        public Vector3 GetCenter()
        {
            return _center;
        }

        /// <summary>
        /// Kills monsters from every wave of the row, not just the newest one.
        /// </summary>
        private void AllDeath(TBStageInfo info)
        {
            if (_monsterDict.TryGetValue(info.Id, out List<Monster> monsterList))
            {
                foreach (Monster monster in monsterList)
                {
                    if (monster != null)
                    {
                        monster.Death(false);
                    }
                }
            }
        }

        private void Spawn(TBStageInfo info)
        {
            TimerManager.Instance.AddTimer(float.MaxValue,1,info.Lifetime, () =>
            {
                AllDeath(info);
            });
            Vector3 center =_player.GetRoot().position;
            _center = center;
            // Num 4 gives 90-degree steps, placing monsters at (-r,0), (0,r), (r,0) and (0,-r)
            // from the center; Num 0 runs no iterations.
            float averageAngle = 360.0f / info.Num;
            float r = info.RangeMin;
            for (int i = 0; i < info.Num; i++)
            {
                GameObject monsterGo = _scene.GetGameObjectFromPool(info.MobID);
                if (monsterGo == null)
                {
                    // A missing pooled object leaves a gap in the ring.
                    continue;
                }

                monsterGo.transform.SetParent(_world);
                float rad = i * averageAngle * Mathf.Deg2Rad;
                Vector3 position = center + new Vector3(-Mathf.Cos(rad) * r, Mathf.Sin(rad) * r, 0);
                monsterGo.transform.localPosition = position;
                monsterGo.transform.localRotation = Quaternion.identity;
                monsterGo.transform.localScale = Vector3.one * info.Size;
                LinkMonster lm = monsterGo.GetOrAddComponent<LinkMonster>();
                if (lm != null)
                {
                    lm.Init(info.MobID, info.Id, _monsterAttribute, this, Vector2.zero, 0);
                    _monsterDict[info.Id].Add(lm.GetMonster());
                }
            }
        }
        public override void RemoveMonster(Monster monster)
        {
            base.RemoveMonster(monster); 
            if (monster != null)
            {
                int stageInfoId = monster.StageInfoId;
                // The indexer throws if StageInfoId has no list from Apply.
                _monsterDict[stageInfoId].Remove(monster);
            }
        }

        public override void Shut()
        {
            base.Shut();
        }
    }
}
