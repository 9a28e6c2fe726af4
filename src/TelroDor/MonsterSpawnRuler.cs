/*
 * Spawns monsters at random points around the player for each stage-info row. Apply starts an
 * asynchronous prefab load per row and passes the row along as user data. OnLoadSuccess creates
 * the scene pool for the row's MobID if needed, then the row's monster list and a spawn timer.
 * Spawn cancels its own timer once GameTime reaches End; until then it adds up to Num monsters
 * while the row stays under MaxNum. RemoveMonster drops monsters from their row's list, which
 * frees room under the cap.
 */
using System;
using System.Collections.Generic;
using GameFramework.DataTable;
using GameFramework.Resource;
using UnityEngine;
using UnityGameFramework.Runtime;
using Random = GameFramework.Utility.Random;

namespace TelroDor
{
    public class MonsterSpawnRuler:SpawnRuler
    {

        /// <summary>
        /// 资源加载状态
        /// </summary>
        private LoadAssetCallbacks _loadAssetCallbacks;
        public MonsterSpawnRuler(Scene scene) : base(scene)
        {
            _loadAssetCallbacks =
                new LoadAssetCallbacks(OnLoadSuccess, OnLoadFailure);
        }
        public override void Apply()
        {
            base.Apply();
            IDataTable<TBMonsterBase> dt = GameEntry.DataTable.GetDataTable<TBMonsterBase>();
            foreach (TBStageInfo row in _stageInfoList)
            {
                TBMonsterBase monsterBase = dt.GetDataRow(row.MobID);
                // The row travels as userData so that OnLoadSuccess can tell which row the loaded
                // asset belongs to.
                GameEntry.Resource.LoadAsset(AssetUtility.GetPlayerAsset(monsterBase.Prefab),_loadAssetCallbacks,row);
            }
        }
        private void OnLoadSuccess(string assetName, object asset, float duration, object userData)
        {
            TBStageInfo info = (TBStageInfo) userData;
            if (info == null)
            {
                return;
            }
            //load deafult pool
            if (!_scene.HasPool(info.MobID))
            {
                // Rows that share a MobID share the first pool created; later loads of the same
                // MobID reuse it.
                SPool pool = SimplePool.Instance.CreatePool(asset as GameObject, 1, 100, _pool, false);
                _scene.AddPool(info.MobID, pool);
            }
            List<Monster> monsters = new List<Monster>();
            // The list and timer exist only after a successful load, so a row whose load fails
            // never spawns.
            _monsterDict.Add(info.Id, monsters);
            float start = info.Start + _scene.GameTime;
            // Interval is divided by 1000 first, so a row value of 2000 gives 2.
            int timerId = TimerManager.Instance.AddTimer(info.Interval/1000, 0, start, () =>
            {
                Spawn(info);
            });
            _timers[info.Id] = timerId;
        }

        private void Spawn(TBStageInfo info)
        {
            // Reaching End removes the row's timer id, so the row stops spawning for good.
            if (_scene.GameTime >= info.End)
            {
                int id = _timers[info.Id];
                TimerManager.Instance.CancelTimer(id);
                _timers.Remove(info.Id);
                return;
            }
            // The cap is checked before the wave and before each monster, so a wave stops at MaxNum.
            if (_monsterDict[info.Id].Count >= info.MaxNum)
            {
                return;
            }
            Vector3 center =_player.GetRoot().position;
            // Example: with MaxNum 10, 8 alive and Num 5, at most 2 are added.
            for (int i = 0; i < info.Num && _monsterDict[info.Id].Count < info.MaxNum; i++)
            {
                GameObject monsterGo = _scene.GetGameObjectFromPool(info.MobID);
                if (monsterGo == null)
                {
                    continue;
                }

                monsterGo.transform.SetParent(_world);
                float rad = Random.GetRandom(0,360)  * Mathf.Deg2Rad;
                // The radius is a whole number drawn from the truncated RangeMin and RangeMax, so
                // 2.9 becomes 2.
                float r = Random.GetRandom((int)info.RangeMin,(int)info.RangeMax);
                Vector3 position = center+new Vector3(-Mathf.Cos(rad) * r,Mathf.Sin(rad) * r,0);
                monsterGo.transform.localPosition = position;
                monsterGo.transform.localRotation = Quaternion.identity;
                monsterGo.transform.localScale = Vector3.one *info.Size;
                LinkMonster lm = monsterGo.GetOrAddComponent<LinkMonster>();
                if (lm != null)
                {
                    lm.Init(info.MobID, info.Id, _monsterAttribute, this, Vector2.zero, 0);
                    _monsterDict[info.Id].Add(lm.GetMonster());
                }
            }

        }

        private void OnLoadFailure(string assetName, LoadResourceStatus status, string errorMessage, object userData)
        {
        }

        public override void RemoveMonster(Monster monster)
        {
            base.RemoveMonster(monster);
            if (monster != null)
            {
                int stageInfoId = monster.StageInfoId;
                // The indexer throws if the monster's StageInfoId belongs to a row that never
                // loaded.
                _monsterDict[stageInfoId].Remove(monster);
            }
        }

        public override void Shut()
        {
            
            base.Shut();
        }
    }
}
