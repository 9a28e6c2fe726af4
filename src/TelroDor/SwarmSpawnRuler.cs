/*
 * Spawns monsters in formations. The constructor loads a SwarmPoints prefab whose children mark
 * the formation slots, and OnLoadSuccess instantiates it once. Apply opens a monster list and a
 * wave counter at 0 for each stage-info row, then starts that row's spawn timer. Each Spawn moves
 * the formation to a random point on a ring around the player and fills slot i with monster i. It
 * gives all of them the direction toward the player and the current wave number, schedules that
 * wave's removal after Lifetime and then increments the counter.
 */
using System.Collections.Generic;
using GameFramework;
using GameFramework.DataTable;
using GameFramework.ObjectPool;
using GameFramework.Resource;
using GameFramework.Event;
using UnityGameFramework.Runtime;
using UnityEngine;

namespace TelroDor
{
    public class SwarmSpawnRuler : SpawnRuler
    {
        private LoadAssetCallbacks _loadAssetCallbacks;

        /// <summary>
        /// The single formation instance, repositioned by every Spawn of every row.
        /// </summary>
        private GameObject _pointGo;

        private List<Vector3> _posList;
        /// <summary>
        /// Overwritten by every Spawn; each monster receives the value current when it was spawned.
        /// </summary>
        private Vector3 _direction;
        /// <summary>
        /// Next wave number per stage-info Id, starting at 0.
        /// </summary>
        private Dictionary<int, int> _waves;

        public SwarmSpawnRuler(Scene scene) : base(scene)
        {
            _loadAssetCallbacks = new LoadAssetCallbacks(OnLoadSuccess, OnLoadFailure);
            GameEntry.Resource.LoadAsset(AssetUtility.GetSceneObjectAsset("SwarmPoints"), _loadAssetCallbacks);

            _posList = new List<Vector3>();
            _waves = new Dictionary<int, int>();
        }

        private void OnLoadSuccess(string assetName, object asset, float duration, object userData)
        {
            _pointGo = GameObject.Instantiate<GameObject>(asset as GameObject);
        }

        public void Spawn(TBStageInfo info)
        {
            // Until the formation prefab has loaded, the call spawns nothing and the wave counter
            // stays where it is.
            if (_pointGo == null)
            {
                return;
            }
            int wave = _waves[info.Id];
            if (wave > info.MaxNum)
            {
                return;
            }

            // The closure captures the local wave, so the removal after Lifetime targets this wave
            // even as the counter moves on; repeat count 1 makes it run once.
            TimerManager.Instance.AddTimer((int)info.Lifetime, 1, info.Lifetime, () =>
            {
                RemoveAllMonsters(info, wave);
            });

            float radian = Utility.Random.GetRandom(0,360) * Mathf.Deg2Rad;
            float radius = Utility.Random.GetRandom((int)info.RangeMin, (int)info.RangeMax);
            Vector3 pos = _player.GetRoot().position;
            Vector3 newPos = new Vector3(-Mathf.Cos(radian) * radius, Mathf.Sin(radian) * radius, 0f);
            Vector3 newPosition = pos + newPos;

            // Points from the formation toward the player: a player at (0, 0) and a formation at
            // (-8, 0) give (8, 0).
            _direction = pos - newPosition;
            _pointGo.transform.SetParent(_world);
            _pointGo.transform.localPosition = newPosition;
            _pointGo.transform.localRotation = Quaternion.identity;
            _pointGo.transform.localScale = Vector3.one;

            for (int i = 0; i < info.Num; i++)
            {
                GameObject go = _scene.GetGameObjectFromPool(info.MobID);

                if (go == null)
                {
                    continue;
                }
                go.transform.SetParent(_world);
                // Slot i is child i of the formation, so the prefab needs at least Num children;
                // GetChild throws for a missing index.
                go.transform.localPosition = _pointGo.transform.GetChild(i).position;
                go.transform.localRotation = Quaternion.identity;
                go.transform.localScale = Vector3.one * info.Size;
                LinkMonster linkMonster = go.GetOrAddComponent<LinkMonster>();

                if (linkMonster != null)
                {
                    linkMonster.Init(info.MobID, info.Id, _monsterAttribute, this, _direction, wave);
                    _monsterDict[info.Id].Add(linkMonster.GetMonster());
                }
            }
            _waves[info.Id] += 1;
        }

        public override void Apply()
        {
            base.Apply();
            GameEntry.DataTable.GetDataTable<TBMonsterBase>();
            foreach (TBStageInfo row in _stageInfoList)
            {
                List<Monster> list = new List<Monster>();
                _monsterDict.Add(row.Id, list);
                _waves.Add(row.Id, 0);

                float start = row.Start + _scene.GameTime;

                // Limited to MaxNum repeats. The timer id is stored in _timers, so Shut cancels it.
                _timers[row.Id] = TimerManager.Instance.AddTimer((int)(row.Interval / 1000), row.MaxNum, start, () => 
                {
                    Spawn(row);
                });
            }
        }

        /// <summary>
        /// Returns only the given wave's monsters that are still in the row's list, since monsters
        /// removed earlier went out through RemoveMonster. It walks backwards so that RemoveAt does
        /// not shift entries it has yet to visit.
        /// </summary>
        public void RemoveAllMonsters(TBStageInfo info, int wave)
        {
            List<Monster> monsters;
            if (_monsterDict.TryGetValue(info.Id, out monsters))
            {
                for (int j = monsters.Count - 1; j >= 0; j--)
                {
                    Monster monster = monsters[j];
                    if (monster != null && monster.Wave == wave)
                    {
                        GameObject go = monster.GetRoot().gameObject;
                        Object.DestroyImmediate(go.GetComponent<LinkMonster>());
                        _scene.ReturnGameObjectToPool(monster.Tid, go);
                        monsters.RemoveAt(j);
                    }
                }
            }
        }

        /// <summary>
        /// The base call returns the object to its pool; the monster then leaves its row's list, so
        /// a later wave removal skips it.
        /// </summary>
        public override void RemoveMonster(Monster monster)
        {
            base.RemoveMonster(monster);

            if (monster == null)
            {
                return;
            }

            int stageInfoId = monster.StageInfoId;
            _monsterDict[stageInfoId].Remove(monster);
        }

        private void OnLoadFailure(string assetName, LoadResourceStatus status, string errorMessage, object userData)
        {
        }

        /// <summary>
        /// _waves is nulled; base.Shut cancels the spawn timers, so Spawn does not run after Shut.
        /// </summary>
        public override void Shut()
        {
            _waves.Clear();
            _waves = null;

            base.Shut();
        }
    }
}
