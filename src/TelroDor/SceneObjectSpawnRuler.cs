/*
 * Spawns timed batches of monsters in a ring around the player, with one timer per stage-info row.
 * Apply starts one asset load per row, passing the row as userData. When the load arrives,
 * OnLoadSuccess registers a pool for the monster's prefab in the Scene if none exists, opens the
 * row's monster list and starts a repeating timer that calls Spawn. Spawn cancels its own timer
 * once GameTime reaches the row's End and holds back while the row has MaxNum live monsters;
 * RemoveMonster frees room in that count.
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
    public class SceneObjectSpawnRuler : SpawnRuler
    {
        private LoadAssetCallbacks _loadAssetCallbacks;
        public SceneObjectSpawnRuler(Scene scene) : base(scene)
        {
            _loadAssetCallbacks = new LoadAssetCallbacks(OnLoadSuccess, OnLoadFailure);
        }

        public override void Apply()
        {
            base.Apply();
            IDataTable<TBMonsterBase> dtMonster = GameEntry.DataTable.GetDataTable<TBMonsterBase>();
            foreach (TBStageInfo info in _stageInfoList)
            {
                // Each MobID needs a TBMonsterBase row; a missing row leaves row null, and the
                // Prefab access throws.
                TBMonsterBase row = dtMonster.GetDataRow(info.MobID);
                GameEntry.Resource.LoadAsset(AssetUtility.GetPlayerAsset(row.Prefab), _loadAssetCallbacks, info);
            }
        }

        private void OnLoadSuccess(string assetName, object asset, float duration, object userData)
        {
            TBStageInfo info = userData as TBStageInfo;

            if (info == null)
            {
                return;
            }

            if (!_scene.HasPool(info.MobID))
            {
                SPool pool = SimplePool.Instance.CreatePool(asset as GameObject, 1, 100, _pool, false);
                _scene.AddPool(info.MobID, pool);
            }

            List<Monster> monsters = new List<Monster>();
            _monsterDict.Add(info.Id, monsters);

            float start = info.Start + _scene.GameTime;

            // Interval is divided by 1000 and truncated: 2500 gives 2, and anything under 1000
            // gives 0.
            int timerIndex = TimerManager.Instance.AddTimer((int)(info.Interval / 1000), 0, start, () =>
            {
                Spawn(info);
            });

            _timers[info.Id] = timerIndex;
        }

        private void Spawn(TBStageInfo info)
        {
            if (_scene.GameTime >= info.End)
            {
                int timer = _timers[info.Id];
                TimerManager.Instance.CancelTimer(timer);
                _timers.Remove(info.Id);
                return;
            }

            // The check runs once per batch, so with MaxNum 10, 9 alive and Num 5, the row reaches
            // 14.
            if (_monsterDict[info.Id].Count >= info.MaxNum)
            {
                return;
            }

            Vector3 pos = _player.GetRoot().position;

            for (int i = 0; i < info.Num; i++)
            {
                GameObject go = _scene.GetGameObjectFromPool(info.MobID);

                if (go == null)
                {
                    continue;
                }
                go.transform.SetParent(_world);
                // Offset on a ring: with angle 0 and radius 8, it is (-8, 0, 0) from the player's
                // position.
                float radian = Utility.Random.GetRandom(0, 360) * Mathf.Deg2Rad;
                float radius = Utility.Random.GetRandom((int)info.RangeMin, (int)info.RangeMax);
                Vector3 newPos = new Vector3(-Mathf.Cos(radian) * radius, Mathf.Sin(radian) * radius, 0f);

                Vector3 newPosition = pos + newPos;
                go.transform.localPosition = newPosition;
                go.transform.localRotation = Quaternion.identity;
                go.transform.localScale = Vector3.one * info.Size;

                // Pairs with DestroyOnly removing this component, so each reuse gets a fresh
                // LinkMonster initialised with this ruler.
                LinkMonster linkMonster = go.GetOrAddComponent<LinkMonster>();

                if (linkMonster != null)
                {
                    linkMonster.Init(info.MobID, info.Id, _monsterAttribute, this, Vector2.zero, 0);
                    _monsterDict[info.Id].Add(linkMonster.GetMonster());
                }
            }
        }

        private void OnLoadFailure(string assetName, LoadResourceStatus status, string errorMessage, object userData)
        {
        }

        /// <summary>
        /// The base call returns the object to its pool; the monster is then removed from its row's
        /// list, which frees a MaxNum slot.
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

        public override void Shut()
        {
            base.Shut();
        }
    }
}
