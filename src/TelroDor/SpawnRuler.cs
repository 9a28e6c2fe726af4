/*
 * Base for the spawn rulers. The Scene fills _stageInfoList through AddStageInfo, then calls Apply
 * once its player and world exist; Apply copies the scene's pool, player, world and monster
 * attributes into protected fields. Subclasses keep timer ids in _timers and live monsters in
 * _monsterDict, both keyed by stage-info Id. This lets Shut cancel every timer and return every
 * tracked monster to the scene's pools.
 */
using System.Collections.Generic;
using GameFramework;
using GameFramework.DataTable;
using GameFramework.ObjectPool;
using GameFramework.Resource;
using UnityEngine;

namespace TelroDor
{
    public class SpawnRuler
    {
        protected Scene _scene = null;
        protected Transform _pool = null;
        protected Player _player = null;
        protected Transform _world = null;

        protected List<TBStageInfo> _stageInfoList = null;
        protected MonsterAttribute _monsterAttribute = null;

        protected Dictionary<int, int> _timers;
        protected Dictionary<int, List<Monster>> _monsterDict;

        public SpawnRuler(Scene scene)
        {
            _scene = scene;
            _stageInfoList = new List<TBStageInfo>();

            _timers = new Dictionary<int, int>();
            _monsterDict = new Dictionary<int, List<Monster>>();
        }

        /// <summary>
        /// A row already found by Contains is skipped, so it is added only once.
        /// </summary>
        public void AddStageInfo(TBStageInfo info)
        {
            if (!_stageInfoList.Contains(info))
            {
                _stageInfoList.Add(info);
            }
        }

        /// <summary>
        /// Returns the object to its pool; subclasses override this to also drop the monster from
        /// their lists.
        /// </summary>
        public virtual void RemoveMonster(Monster monster)
        {
            DestroyOnly(monster);
        }

        /// <summary>
        /// The LinkMonster component is removed at once, before the object goes back to the pool,
        /// so the next spawn, even in the same frame, adds a fresh one with GetOrAddComponent.
        /// </summary>
        protected void DestroyOnly(Monster monster)
        {
            if (monster == null)
            {
                return;
            }

            GameObject go = monster.GetRoot().gameObject;
            Object.DestroyImmediate(go.GetComponent<LinkMonster>());
            _scene.ReturnGameObjectToPool(monster.Tid, go);
        }

        public virtual void Apply()
        {
            _pool = _scene.GetPool();
            _player = _scene.GetPlayer();
            _world = _scene.GetWorld();
            _monsterAttribute = _scene.GetMonsterAttribute();
        }

        public virtual void Shut()
        {
            foreach (var kv in _timers)
            {
                TimerManager.Instance.CancelTimer(kv.Value);
            }

            _timers.Clear();

            foreach (var kv in _monsterDict)
            {
                List<Monster> list = kv.Value;
                // 怪物
                foreach (Monster monster in list)
                {
                    DestroyOnly(monster);
                }

                // Cleared after the inner loop, because removing from a list while enumerating it
                // throws.
                list.Clear();
            }
            _monsterDict.Clear();
        }

    }
}
