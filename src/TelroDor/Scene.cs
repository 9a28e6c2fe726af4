/*
 * Runs one gameplay stage. The constructor reads the stage row and the difficulty column to build
 * monster and player attributes, and routes stage-info rows to three spawn rulers. OnEnter
 * subscribes to scene-load events, opens the HP bar and starts loading the scene asset;
 * OnLoadSceneSuccess then finds the tagged objects, creates the player, starts the rulers and
 * loads drop-item prefabs into pools. Update advances GameTime, which the rulers use for timer
 * starts, and moves the background tiles with the player. The rulers share monster pools through
 * the prefab-keyed lookup methods, and CleanUp followed by OnLeave tears everything down.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using MelneTec;
using Newtonsoft.Json;
using GameFramework;
using GameFramework.DataTable;
using GameFramework.Event;
using GameFramework.Procedure;
using GameFramework.Resource;
using GameFramework.ObjectPool;
using UnityGameFramework.Runtime;

namespace TelroDor
{
    public class Scene
    {
        private Player _player = null;
        private Transform _world = null;
        private Transform _root = null;
        private Camera _camera = null;
        private Transform _pool = null;
        /// <summary>
        /// Static, so all Scene instances share it; it is reassigned on every successful scene
        /// load.
        /// </summary>
        public static GameObject Pool = null;

        /// <summary>
        /// Sums scaled elapsed time alongside GameTime and is reset to zero by the constructor.
        /// </summary>
        private float _accumTime = 0f;
        /// <summary>
        /// Seconds of game time since OnEnter, summed from Update's elapseSeconds; spawn rulers add
        /// it to stage-info start times.
        /// </summary>
        public float GameTime { get; private set; }
        public float StartTime { get; private set; }
        /// <summary>
        /// Difficulty column index taken from the game; it picks one entry out of every
        /// '|'-separated stage field.
        /// </summary>
        public int HardIndex { get; private set; }

        private const float CHECKTIME = 1f;
        /// <summary>
        /// World-unit width and height of one background tile; tile (x, y) sits at (x * 10.24, y *
        /// 10.24).
        /// </summary>
        private const float MAPSIZE = 10.24f;

        /// <summary>
        /// Tile coordinates of the player at the last completed tile shift; LoopMap only rebuilds
        /// when the player's tile differs from these.
        /// </summary>
        private int lastX = 0;
        private int lastY = 0;

        private TBStageBase _stageBaseRow;
        private List<TBStageInfo> _stageInfoList;

        private MonsterAttribute _monsterAttribute;
        private PlayerAttribute _playerAttribute;

        private MonsterSpawnRuler _monsterSpawnRuler;
        private SwarmSpawnRuler _swarmSpawnRuler;
        private ChomperSpawnRuler _chomperSpawnRuler;

        /// <summary>
        /// One pool per drop item Id, filled as item prefabs finish loading; AddDropItem recycles
        /// into it by DropItem.Tid.
        /// </summary>
        private Dictionary<int, SPool> _dropItemPools;
        private int _expCount;
        private bool _canSpawn;
        private SPool _ghostPool;
        private Game _game;
        /// <summary>
        /// Keyed by prefab name, so monster ids that share a prefab also share one pool.
        /// </summary>
        private Dictionary<string, SPool> _monsterPools;
        private LoadAssetCallbacks _loadAssetCallbacks;
        private LoadAssetCallbacks _loadAssetCallbacksDropItem;

        /// <summary>
        /// Live drops split by whether ItemClass is "AddXP"; _allDropItem receives every added drop
        /// and is emptied only by CleanUp.
        /// </summary>
        private List<DropItem> _noExpdropItem;
        private List<DropItem> _ExpdropItem;
        private List<DropItem> _allDropItem;

        /// <summary>
        /// _mapTileList holds the nine tiles laid out around the player, and _newTileList is
        /// scratch space for LoopMap; both are created with capacity 9.
        /// </summary>
        private List<MapTile> _mapTileList;
        private List<MapTile> _newTileList;

        /// <summary>
        /// Serial returned when OnEnter opens the HP bar form; OnLeave closes the form by it.
        /// </summary>
        private int _hpBarUISerial;
        /// <summary>
        /// Id of the ghost-spawning timer, cancelled in CleanUp.
        /// </summary>
        private int _ghostTimer;

        public Transform GetPool()
        {
            return _pool;
        }

        public MonsterAttribute GetMonsterAttribute()
        {
            return _monsterAttribute;
        }

        public PlayerAttribute GetPlayerAttribute()
        {
            return _playerAttribute;
        }

        /// <summary>
        /// Must run while ProcedureMain is the current procedure, because it reads the game and its
        /// difficulty from that procedure. Every stage field holds one value per difficulty
        /// separated by '|': for a field "a|b|c" and HardIndex 1, the value used is "b".
        /// </summary>
        public Scene(int sceneId)
        {
            this.SceneId = sceneId;
            _stageInfoList = new List<TBStageInfo>();
            ProcedureMain procedure = GameEntry.Procedure.CurrentProcedure as ProcedureMain;
            _game = procedure.GetGame();
            HardIndex = _game.HardIndex;
            IDataTable<TBStageBase> dtStage = GameEntry.DataTable.GetDataTable<TBStageBase>();
            _stageBaseRow = dtStage.GetDataRow(sceneId);
            string stageInfoId = _stageBaseRow.LevelDesign.Split('|')[HardIndex];

            _monsterPools = new Dictionary<string, SPool>();

            _monsterSpawnRuler = new MonsterSpawnRuler(this);
            _swarmSpawnRuler = new SwarmSpawnRuler(this);
            _chomperSpawnRuler = new ChomperSpawnRuler(this);

            GameEntry.DataTable.GetDataTable<TBMonsterBase>();

            IDataTable<TBStageInfo> dtStageInfo = GameEntry.DataTable.GetDataTable<TBStageInfo>();
            TBStageInfo[] items = dtStageInfo.GetAllDataRows();

            // 生成怪物信息
            foreach (TBStageInfo info in items)
            {
                // Target is parsed before the StageID filter, so every stage-info row in the
                // table, not only this stage's rows, must have an integer Target.
                int target = int.Parse(info.Target);
                if (info.StageID != stageInfoId)
                {
                    continue;
                }
                // Targets 1, 3 and 9 go to the ordinary monster ruler, 2 to the swarm ruler and 4
                // to the chomper ruler; any other value is dropped.
                if (target == 1 || target == 3 || target == 9)
                {
                    _monsterSpawnRuler.AddStageInfo(info);
                }
                else if (target == 2)
                {
                    _swarmSpawnRuler.AddStageInfo(info);
                }
                else if (target == 4)
                {
                    _chomperSpawnRuler.AddStageInfo(info);
                }
            }

            // 怪物属性信息
            float mobMaxHP = float.Parse(_stageBaseRow.MobMaxHP.Split('|')[HardIndex], CultureInfo.InvariantCulture);
            // Parsed with the invariant culture, so a decimal point reads the same under any
            // device locale; a field with no entry at HardIndex throws IndexOutOfRangeException.
            float mobDamage = float.Parse(_stageBaseRow.MobDamage.Split('|')[HardIndex], CultureInfo.InvariantCulture);
            float mobArmor = float.Parse(_stageBaseRow.MobArmor.Split('|')[HardIndex], CultureInfo.InvariantCulture);
            float mobMoveSpd = float.Parse(_stageBaseRow.MobMoveSpd.Split('|')[HardIndex], CultureInfo.InvariantCulture);
            float resistKnockBack = float.Parse(_stageBaseRow.ResistKnockBack.Split('|')[HardIndex], CultureInfo.InvariantCulture);
            float resistCold = float.Parse(_stageBaseRow.ResistCold.Split('|')[HardIndex], CultureInfo.InvariantCulture);
            float resistKill = float.Parse(_stageBaseRow.ResistKill.Split('|')[HardIndex], CultureInfo.InvariantCulture);

            float playerMoveSpeed = float.Parse(_stageBaseRow.PlayerSpeed.Split('|')[HardIndex], CultureInfo.InvariantCulture);
            float playerHp = float.Parse(_stageBaseRow.MaxHP.Split('|')[HardIndex], CultureInfo.InvariantCulture);
            float playerLuck = float.Parse(_stageBaseRow.Luck.Split('|')[HardIndex], CultureInfo.InvariantCulture);

            _monsterAttribute = new MonsterAttribute();
            _monsterAttribute.MaxHp = mobMaxHP;
            _monsterAttribute.Damage = mobDamage;
            _monsterAttribute.Armor = mobArmor;
            _monsterAttribute.MoveSpeed = mobMoveSpd;
            _monsterAttribute.ResistKnockBack = resistKnockBack;
            _monsterAttribute.ResistFreeze = resistCold;
            _monsterAttribute.ResistKill = resistKill;

            _playerAttribute = new PlayerAttribute();
            _playerAttribute.MoveSpeed = playerMoveSpeed;
            _playerAttribute.MaxHp = playerHp;
            _playerAttribute.Luck = playerLuck;

            // Names the scene asset that OnEnter loads.
            this.SceneName = "Test";

            _accumTime = 0f;

            _dropItemPools = new Dictionary<int, SPool>();
            _loadAssetCallbacks = new LoadAssetCallbacks(OnLoadSuccess, OnLoadFailure);
            _loadAssetCallbacksDropItem = new LoadAssetCallbacks(OnLoadSuccessDropItem, OnLoadFailureDropItem);

            _expCount = 0;

            _noExpdropItem = new List<DropItem>();
            _ExpdropItem = new List<DropItem>();
            _allDropItem = new List<DropItem>();
            _mapTileList = new List<MapTile>(9);
            _newTileList = new List<MapTile>(9);
        }

        public int SceneId { get; set; }
        public string SceneName { get; set; }

        public Player GetPlayer()
        {
            return _player;
        }

        public Transform GetWorld()
        {
            return _world;
        }

        /// <summary>
        /// Hides every loading and loaded entity, unloads every loaded scene, drops the four
        /// load-event handlers that OnEnter added and closes the HP bar form.
        /// </summary>
        public void OnLeave()
        {
            //  删掉剩余的怪
            GameEntry.Entity.HideAllLoadingEntities();
            GameEntry.Entity.HideAllLoadedEntities();

            string[] loadedSceneAssetNames = GameEntry.Scene.GetLoadedSceneAssetNames();

            for (int i = 0; i < loadedSceneAssetNames.Length; ++i)
            {
                GameEntry.Scene.UnloadScene(loadedSceneAssetNames[i]);
            }

            GameEntry.Event.Unsubscribe(LoadSceneSuccessEventArgs.EventId, OnLoadSceneSuccess);
            GameEntry.Event.Unsubscribe(LoadSceneFailureEventArgs.EventId, OnLoadSceneFailure);
            GameEntry.Event.Unsubscribe(LoadSceneUpdateEventArgs.EventId, OnLoadSceneUpdate);
            GameEntry.Event.Unsubscribe(LoadSceneDependencyAssetEventArgs.EventId, OnLoadSceneDependencyAsset);
            GameEntry.UI.CloseUIForm(_hpBarUISerial);
        }

        /// <summary>
        /// Resolves the id to its prefab name; an id with no TBMonsterBase row reports false.
        /// </summary>
        public bool HasPool(int monsterId)
        {
            TBMonsterBase row = GameEntry.DataTable.GetDataTable<TBMonsterBase>().GetDataRow(monsterId);

            if (row == null)
            {
                return false;
            }

            return _monsterPools.ContainsKey(row.Prefab);
        }

        /// <summary>
        /// The first pool registered for a prefab wins; later calls for the same prefab, or for an
        /// unknown id, are ignored.
        /// </summary>
        public void AddPool(int monsterId, SPool pool)
        {
            TBMonsterBase row = GameEntry.DataTable.GetDataTable<TBMonsterBase>().GetDataRow(monsterId);

            if (row == null)
            {
                return;
            }

            if (_monsterPools.ContainsKey(row.Prefab))
            {
                return;
            }

            _monsterPools.Add(row.Prefab, pool);
        }

        /// <summary>
        /// Returns null and logs an error when no pool exists yet for the id's prefab; spawners
        /// skip that slot.
        /// </summary>
        public GameObject GetGameObjectFromPool(int monsterId)
        {
            TBMonsterBase row = GameEntry.DataTable.GetDataTable<TBMonsterBase>().GetDataRow(monsterId);

            if (row == null)
            {
                return null;
            }

            SPool pool = null;

            if (!_monsterPools.TryGetValue(row.Prefab, out pool))
            {
                Debug.LogError("Cannot Find Pool With Id = " + monsterId);
                return null;
            }

            return pool.Spawn();
        }

        /// <summary>
        /// Objects whose id or pool cannot be resolved are left as they are and are not destroyed.
        /// </summary>
        public void ReturnGameObjectToPool(int monsterId, GameObject go)
        {
            TBMonsterBase row = GameEntry.DataTable.GetDataTable<TBMonsterBase>().GetDataRow(monsterId);

            if (row == null)
            {
                return;
            }

            SPool pool = null;

            if (!_monsterPools.TryGetValue(row.Prefab, out pool))
            {
                Debug.LogError("Cannot Find Pool With Id = " + monsterId);
                return;
            }

            pool.Recycle(go);
        }

        /// <summary>
        /// Handlers are subscribed before LoadScene starts, so the success event reaches
        /// OnLoadSceneSuccess.
        /// </summary>
        public void OnEnter()
        {
            GameEntry.Event.Subscribe(LoadSceneSuccessEventArgs.EventId, OnLoadSceneSuccess);
            GameEntry.Event.Subscribe(LoadSceneFailureEventArgs.EventId, OnLoadSceneFailure);
            GameEntry.Event.Subscribe(LoadSceneUpdateEventArgs.EventId, OnLoadSceneUpdate);
            GameEntry.Event.Subscribe(LoadSceneDependencyAssetEventArgs.EventId, OnLoadSceneDependencyAsset);

            GameEntry.Base.ResetNormalGameSpeed();

            _hpBarUISerial = GameEntry.UI.OpenUIForm(AssetUtility.GetUIFormAsset("UIHpBar"), Constant.UIGroupNames.LowGroup);
            GameEntry.Scene.LoadScene(AssetUtility.GetSceneAsset(this.SceneName), this);

            GameTime = 0;
            lastX = 0;
            lastY = 0;

            // Seeds the nine tiles around (0, 0) to match lastX and lastY; WillDelete starts true,
            // which is the resting state LoopMap expects.
            for (int i = -1; i <= 1; i++)
            {
                for (int j = -1; j <= 1; j++)
                {
                    _mapTileList.Add(new MapTile() { X = i, Y = j, WillDelete = true });
                }
            }
        }

        /// <summary>
        /// Needs _camera and _world, so it can only run after OnLoadSceneSuccess has found them.
        /// After the model starts loading, the entry event is sent with gold, player id, scene id,
        /// talents as JSON, player attributes as JSON and difficulty.
        /// </summary>
        public void AddPlayer()
        {
            int playerId = _game.PlayerId;
            _player = new Player(playerId, _playerAttribute);
            _player.Init(GetWorld(), _camera.transform);
            _player.LoadModel();

            int playerGold = Global.Instance.GetPlayerGold;
            string talent = JsonConvert.SerializeObject(Global.Instance.GetTalents());

            AdManager.Instance.SendEnterGameSceneEvent(
                playerGold,
                _game.PlayerId,
                SceneId,
                talent,
                _player.PlayerAttributeToJson(),
                _game.HardIndex);
        }

        public Camera GetCamera()
        {
            return _camera;
        }

        private void OnLoadSceneSuccess(object sender, GameEventArgs e)
        {
            // Each tagged object must exist in the loaded scene; otherwise the lookup yields null
            // and the chained access throws.
            _root = GameObject.FindGameObjectWithTag("SceneRoot").transform;
            _world = GameObject.FindGameObjectWithTag("World").transform;
            _pool = GameObject.FindGameObjectWithTag("Pool").transform;
            _camera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();

            // 提前隐藏场景中的摄像机
            GameObject cameraGo = GameObject.Find("Camera");
            if (cameraGo != null)
            {
                cameraGo.SetActive(false);
            }

            Pool = GameObject.Find("Pool");

            // Order matters: each ruler's Apply reads the player and world from this scene, so the
            // player is created first.
            AddPlayer();

            _monsterSpawnRuler.Apply();
            _swarmSpawnRuler.Apply();
            _chomperSpawnRuler.Apply();

            // 掉落物
            TBItemBase[] items = GameEntry.DataTable.GetDataTable<TBItemBase>().GetAllDataRows();
            foreach (var item in items)
            {
                // Items with Itemseection 0 get no pool. Every other item is passed as userData,
                // so its pool is keyed by the item's Id.
                if (item.Itemseection == 0)
                    continue;

                GameEntry.Resource.LoadAsset(AssetUtility.GetSceneObjectAsset(item.Icon), _loadAssetCallbacksDropItem, item);
            }
        }

        /// <summary>
        /// Assumes a player exists; a second call throws on the null _player.
        /// </summary>
        public void RemovePlayer()
        {
            _player.Destroy();
            _player = null;
        }

        private void OnLoadSceneFailure(object sender, GameEventArgs e)
        {
        }

        private void OnLoadSceneUpdate(object sender, GameEventArgs e)
        {
        }

        private void OnLoadSceneDependencyAsset(object sender, GameEventArgs e)
        {
        }

        /// <summary>
        /// elapseSeconds feeds both counters; realElapseSeconds is not used.
        /// </summary>
        public void Update(float elapseSeconds, float realElapseSeconds)
        {
            GameTime += elapseSeconds;
            _accumTime += elapseSeconds;
            LoopMap();
        }

        /// <summary>
        /// Keeps a 3x3 block of tiles centred on the player's tile by moving the tiles that fall
        /// out of the block to the coordinates that come in. Example: moving from tile (0, 0) to
        /// (1, 0) leaves the three tiles with X = -1 marked WillDelete, and (2, -1), (2, 0) and (2,
        /// 1) are queued; the loop then moves each X = -1 tile to one of these in order.
        /// </summary>
        private void LoopMap()
        {
            if (_player == null || !_player.IsLoaded || _player.IsDead)
            {
                return;
            }

            Vector3 playerPos = _player.GetRoot().position;
            // Example: a player at x = 25 gives 25 / 10.24 = 2.44, which the cast turns into tile
            // 2.
            int nX = (int)(playerPos.x / MAPSIZE);
            int nY = (int)(playerPos.y / MAPSIZE);

            if (nX == lastX && nY == lastY)
            {
                return;
            }

            _newTileList.Clear();

            for (int i = -1; i <= 1; i++)
            {
                for (int j = -1; j <= 1; j++)
                {
                    // Tiles found in the new block are flagged to stay; coordinates not found are
                    // queued as needed.
                    MapTile tile = _mapTileList.Find(v => v.X == nX + i && v.Y == nY + j);
                    if (tile == null)
                    {
                        _newTileList.Add(new MapTile() { X = nX + i, Y = nY + j, WillDelete = true });
                    }
                    else
                    {
                        tile.WillDelete = false;
                    }
                }
            }

            // If no tile is needed, the block did not change; the method logs and leaves lastX and
            // lastY as they were.
            if (_newTileList.Count <= 0)
            {
                Debug.LogError("What's Fuck?");
                return;
            }

            for (int k = 0; k < _mapTileList.Count; k++)
            {
                MapTile oldTile = _mapTileList[k];
                // Flagged tiles are reused for queued coordinates in list order, and kept tiles
                // are reset to WillDelete = true so the next shift starts from the same state.
                if (oldTile.WillDelete)
                {
                    if (_newTileList.Count > 0)
                    {
                        MapTile newTile = _newTileList[0];
                        ChangeTile(oldTile, newTile);
                        _newTileList.Remove(newTile);
                    }
                }
                else
                {
                    oldTile.WillDelete = true;
                }
            }

            // Leftover queued coordinates mean fewer tiles left the block than entered it; lastX
            // and lastY then stay unchanged.
            if (_newTileList.Count > 0)
            {
                Debug.LogError("What's Fuck? X2");
                return;
            }

            lastX = nX;
            lastY = nY;
        }

        /// <summary>
        /// Scene tiles are found by the name Map{X}_{Y} under the scene root, so the rename keeps
        /// the next lookup matching. Example: newTile (2, 0) moves the object to local (20.48, 0,
        /// 0) and names it Map2_0. If no object has the old name, only the data entry changes.
        /// </summary>
        private void ChangeTile(MapTile oldTile, MapTile newTile)
        {
            string oldName = string.Format("Map{0}_{1}", oldTile.X, oldTile.Y);
            Transform tileTransform = _root.Find(oldName);
            if (tileTransform != null)
            {
                tileTransform.localPosition = new Vector3(newTile.X * MAPSIZE, newTile.Y * MAPSIZE, 0f);
                tileTransform.name = string.Format("Map{0}_{1}", newTile.X, newTile.Y);
            }

            oldTile.X = newTile.X;
            oldTile.Y = newTile.Y;
            oldTile.WillDelete = true;
        }

        /// <summary>
        /// Called by the ghost timer. It does nothing while the player is missing, still loading or
        /// dead; otherwise it takes an object from _ghostPool, parents it to the world and sets up
        /// a GhostSprite that is given the ghost pool and the player's root.
        /// </summary>
        private void SpawnGhost()
        {
            if (_player == null || !_player.IsLoaded || _player.IsDead)
            {
                return;
            }

            GameObject go = _ghostPool.Spawn();
            go.transform.SetParent(_world);
            GhostSprite ghost = go.AddComponent<GhostSprite>();
            ghost.activeTime = 0.6f;
            ghost.activeStart = 0.2f;
            ghost.alphaOriginal = 0.6f;
            ghost.alphaMultiplier = 0.8f;
            ghost.SetPool(_ghostPool);
            ghost.SetPlayer(_player.GetRoot());
            ghost.Init();
        }

        /// <summary>
        /// Only loads with null userData are treated as the ghost prefab. They create _ghostPool
        /// and start the timer that calls SpawnGhost, keeping its id for CleanUp.
        /// </summary>
        private void OnLoadSuccess(string assetName, object asset, float duration, object userData)
        {
            if (userData == null)
            {
                _ghostPool = SimplePool.Instance.CreatePool(asset as GameObject, 5, 5, _pool, false);
                _ghostTimer = TimerManager.Instance.AddDeltaTimer(0.2f, 0, 0f, () =>
                {
                    SpawnGhost();
                });
            }
        }

        private void OnLoadFailure(string assetName, LoadResourceStatus status, string errorMessage, object userData)
        {
        }

        /// <summary>
        /// With TBItemBase userData, the pool is stored under the item's Id; Dictionary.Add throws
        /// if that Id already has a pool.
        /// </summary>
        private void OnLoadSuccessDropItem(string assetName, object asset, float duration, object userData)
        {
            SPool pool = SimplePool.Instance.CreatePool(asset as GameObject, 1, 100, _pool, false);
            TBItemBase item = userData as TBItemBase;
            if (item == null)
            {
                return;
            }

            _dropItemPools.Add(item.Id, pool);
        }

        private void OnLoadFailureDropItem(string assetName, LoadResourceStatus status, string errorMessage, object userData)
        {
        }

        /// <summary>
        /// The rulers are shut first because their Shut returns live monsters through
        /// ReturnGameObjectToPool, which needs _monsterPools still filled; the pools are destroyed
        /// only after that.
        /// </summary>
        public void CleanUp()
        {
            _monsterSpawnRuler.Shut();
            _swarmSpawnRuler.Shut();
            _chomperSpawnRuler.Shut();

            foreach (var kv in _monsterPools)
            {
                kv.Value.Destroy();
            }
            _monsterPools.Clear();

            foreach (var kv in _dropItemPools)
            {
                kv.Value.Destroy();
            }
            _dropItemPools.Clear();

            // Cancelled before ClearAllPool, so SpawnGhost no longer fires against the cleared
            // pools.
            TimerManager.Instance.CancelTimer(_ghostTimer);

            _allDropItem.Clear();
            _noExpdropItem.Clear();
            _ExpdropItem.Clear();

            SimplePool.Instance.ClearAllPool();
            // RemovePlayer needs a player, so CleanUp must follow a load that reached AddPlayer.
            RemovePlayer();

            _mapTileList.Clear();
            _newTileList.Clear();
        }

        public Dictionary<int, SPool> GetDropItem()
        {
            return _dropItemPools;
        }

        /// <summary>
        /// Builds a fresh list with non-XP drops first and XP drops after, so callers can change it
        /// without touching the scene's lists; _allDropItem is not used here.
        /// </summary>
        public List<DropItem> GetAllDropItem()
        {
            List<DropItem> list = new List<DropItem>();
            for (int i = 0; i < _noExpdropItem.Count; i++)
            {
                list.Add(_noExpdropItem[i]);
            }
            for (int i = 0; i < _ExpdropItem.Count; i++)
            {
                list.Add(_ExpdropItem[i]);
            }
            return list;
        }

        /// <summary>
        /// Drops whose ItemClass is "AddXP" go to the XP list and others to the non-XP list. A drop
        /// already in its list is logged and not added again, but it is still appended to
        /// _allDropItem.
        /// </summary>
        public void AddDropItem(DropItem item)
        {
            if (item.ItemClass == "AddXP")
            {
                if (!_ExpdropItem.Contains(item))
                {
                    _ExpdropItem.Add(item);
                }
                else
                {
                    Debug.LogError("未加入");
                }
            }
            else if (!_noExpdropItem.Contains(item))
            {
                _noExpdropItem.Add(item);
            }
            else
            {
                Debug.LogError("未加入");
            }

            _allDropItem.Add(item);

            // Caps XP drops at 200. The oldest drop's Count is folded into the next oldest, its
            // FollowTarget is disabled, its object goes back to the pool for its Tid, and the
            // entry is dropped. Example: with 201 drops and Counts 3 and 5 at the front, they
            // become one drop of 8 and the list is back to 200.
            if (_ExpdropItem.Count > 200)
            {
                _ExpdropItem[1].Count += _ExpdropItem[0].Count;
                if (_ExpdropItem[0] != null && _ExpdropItem[0].gameObject != null)
                {
                    FollowTarget follow = _ExpdropItem[0].gameObject.GetOrAddComponent<FollowTarget>();
                    if (follow != null)
                    {
                        follow.enabled = false;
                    }
                    // _dropItemPools must hold a pool for this Tid, or the indexer throws
                    // KeyNotFoundException.
                    _dropItemPools[_ExpdropItem[0].Tid].Recycle(_ExpdropItem[0].gameObject);
                    _ExpdropItem[0].enabled = false;
                }
                _ExpdropItem.RemoveAt(0);
            }
        }

        /// <summary>
        /// Checks the XP list first and removes the drop from at most one list; _allDropItem keeps
        /// it.
        /// </summary>
        public void RemoveDropItem(DropItem item)
        {
            if (_ExpdropItem.Contains(item))
            {
                _ExpdropItem.Remove(item);
                return;
            }

            if (_noExpdropItem.Contains(item))
            {
                _noExpdropItem.Remove(item);
            }
        }
    }
}
