/*
 * Waits until the framework's resource and data table components exist, then requests every data
 * table and the attack prefab at once. Each requested asset is entered in a flag map as false, and
 * its success callback sets the flag true. Once all flags are true, the save data is initialised
 * and the procedure changes to ProcedureMain. The failure callback and a failed parse only log, so
 * the flag for that asset stays false and the procedure stays here.
 */
using System;
using System.Collections.Generic;
using GameFramework.DataTable;
using GameFramework.Procedure;
using GameFramework.Resource;
using UnityEngine;
using ProcedureOwner = GameFramework.Fsm.IFsm<GameFramework.Procedure.IProcedureManager>;

namespace TelroDor
{
    /// <summary>
    /// 入口流程：加载全部数据表和攻击预制体，完成后初始化存档数据并进入主流程。
    /// </summary>
    public class ProcedurePreload : ProcedureBase
    {
        /// <summary>
        /// 攻击预制体，英雄武器用它建对象池。
        /// </summary>
        public static AttackRound attackRound;

        /// <summary>
        /// The same path that AssetUtility.GetSceneObjectAsset("AttackRound") builds.
        /// </summary>
        private const string AttackRoundAssetName = "Assets/GameMain/SceneObject/AttackRound.prefab";

        private LoadAssetCallbacks _loadDataTableCallbacks;
        private LoadAssetCallbacks _loadPrefabCallbacks;
        /// <summary>
        /// Keyed by asset path; a value turns true only after that asset has loaded and, for
        /// tables, has parsed.
        /// </summary>
        private readonly Dictionary<string, bool> _loadedFlag = new Dictionary<string, bool>();
        private bool _isStarted;

        protected override void OnInit(ProcedureOwner procedureOwner)
        {
            base.OnInit(procedureOwner);
            // Tables and the prefab have separate success handlers but share one failure handler.
            _loadDataTableCallbacks = new LoadAssetCallbacks(OnLoadDataTableSuccess, OnLoadAssetFailure);
            _loadPrefabCallbacks = new LoadAssetCallbacks(OnLoadPrefabSuccess, OnLoadAssetFailure);
        }

        protected override void OnEnter(ProcedureOwner procedureOwner)
        {
            base.OnEnter(procedureOwner);
            // Re-entering starts over: flags cleared, loading not yet started, and no prefab held.
            _loadedFlag.Clear();
            _isStarted = false;
            attackRound = null;
        }

        protected override void OnUpdate(ProcedureOwner procedureOwner, float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(procedureOwner, elapseSeconds, realElapseSeconds);

            if (!_isStarted)
            {
                // TelroDor.GameEntry fills its components in Start, so loading waits for them.
                if (GameEntry.Resource == null || GameEntry.DataTable == null)
                {
                    // Checked again on every update until both components are present.
                    return;
                }
                _isStarted = true;
                PreloadResources();
                // Returns right after starting, so the flags are first checked on the next update.
                return;
            }

            foreach (var kv in _loadedFlag)
            {
                // Any asset still loading or failed keeps the procedure waiting another frame.
                if (!kv.Value)
                {
                    return;
                }
            }

            // 角色和地图选择要用存档数据
            Global.Instance.Init();
            ChangeState<ProcedureMain>(procedureOwner);
        }

        private void PreloadResources()
        {
            LoadDataTable<TBAudio>();
            LoadDataTable<TBTalent>();
            LoadDataTable<TBWeaponBase>();
            LoadDataTable<TBStageBase>();
            LoadDataTable<TBStageInfo>();
            LoadDataTable<TBMonsterBase>();
            LoadDataTable<TBItemBase>();
            LoadDataTable<TBCharacterBase>();
            LoadDataTable<TBPassiveBase>();
            LoadDataTable<TBEquipBase>();
            LoadDataTable<TBLevelExp>();
            LoadDataTable<TBLootTable>();

            // The flag is set before the load call, so a success reported during the call is not
            // overwritten with false.
            _loadedFlag[AttackRoundAssetName] = false;
            GameEntry.Resource.LoadAsset(AttackRoundAssetName, _loadPrefabCallbacks);
        }

        /// <summary>
        /// 文件名就是行类的名字，如 DataTables/TBAudio.txt。
        /// </summary>
        private void LoadDataTable<T>() where T : class, IDataRow, new()
        {
            string assetName = AssetUtility.GetDataTableAsset(typeof(T).Name);
            // Flagged before the load call for the same reason as the prefab.
            _loadedFlag[assetName] = false;
            // The closure carries T through the load as userData, so the table is created and
            // parsed only when its text arrives.
            Func<string, bool> parse = text => GameEntry.DataTable.CreateDataTable<T>().ParseData(text);
            GameEntry.Resource.LoadAsset(assetName, _loadDataTableCallbacks, parse);
        }

        private void OnLoadDataTableSuccess(string assetName, object asset, float duration, object userData)
        {
            TextAsset textAsset = asset as TextAsset;
            Func<string, bool> parse = userData as Func<string, bool>;
            if (textAsset == null || parse == null)
            {
                Debug.LogError(string.Format("Data table '{0}' is not a text asset.", assetName));
                return;
            }
            // A parse that fails keeps the flag false.
            if (!parse(textAsset.text))
            {
                Debug.LogError(string.Format("Parse data table '{0}' failure.", assetName));
                return;
            }
            _loadedFlag[assetName] = true;
        }

        private void OnLoadPrefabSuccess(string assetName, object asset, float duration, object userData)
        {
            GameObject go = asset as GameObject;
            // The component is taken from the loaded prefab asset itself, not from an instance of
            // it.
            attackRound = go != null ? go.GetComponent<AttackRound>() : null;
            if (attackRound == null)
            {
                Debug.LogError(string.Format("Prefab '{0}' has no AttackRound.", assetName));
                return;
            }
            _loadedFlag[assetName] = true;
        }

        private void OnLoadAssetFailure(string assetName, LoadResourceStatus status, string errorMessage, object userData)
        {
            // Only logs; the asset's flag stays false.
            Debug.LogError(string.Format("Can not load asset '{0}' ({1}): {2}", assetName, status, errorMessage));
        }
    }
}
