/*
 * Shows the results of a finished run. Each entry of NowGameData.Instance.GetPlayerWeapon gets a
 * tile with its icon and level, beside survival time, level, kills and gold. Opening the panel
 * adds the run's gold to Global.Instance.GetPlayerGold, may unlock the stage's next difficulty,
 * and sends a settlement event with weapons and equipment serialized to JSON. Closing destroys the
 * tiles, shuts the run data, and fires CanOpenPanelEventArgs with true, true after OnOpen sent
 * false, false. It then resumes and stops the current Game. OnLoadSuccess adds each newly loaded
 * icon to the shared Global.Instance.LoadedImage cache.
 */
using GameFramework.Resource;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using GameFramework.DataTable;

namespace TelroDor
{
    public class SettlePanel :UGuiForm
    {
        /// <summary>
        /// Parent for the cloned weapon tiles. ItemEntity is the template and must contain children
        /// named Image and Text.
        /// </summary>
        public GameObject ItemCount;   //武器项的容器
        public GameObject ItemEntity;
        public Text LifeTIme;
        public Text Level;
        public Text Kill;
        public Text GoldText;       //获得金币数外
        public Button EnterBtn;

        /// <summary>
        /// Tiles made by the current open, kept only so CleanItems can destroy them.
        /// </summary>
        private List<SkillShow> _weaponTiles;

        private LoadAssetCallbacks _loadAssetCallbacks;
        /// <summary>
        /// Taken from ProcedureMain in OnOpen and used again in OnClose. OnOpen must therefore run
        /// first, and the current procedure must be a ProcedureMain or the cast throws.
        /// </summary>
        private Game _game;
        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            _loadAssetCallbacks = new LoadAssetCallbacks(OnLoadSuccess, OnLoadFailed);
            EnterBtn.onClick.AddListener(OnClickEnterBtn);
            _weaponTiles = new List<SkillShow>();
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            GameEntry.Event.Fire(this, CanOpenPanelEventArgs.Create(false,false));
            var procedureMain = (ProcedureMain)GameEntry.Procedure.CurrentProcedure;
            _game = procedureMain.GetGame();
            Dictionary<int, int> weapon = NowGameData.Instance.GetPlayerWeapon();
            IDataTable<TBWeaponBase> tableWeapon = GameEntry.DataTable.GetDataTable<TBWeaponBase>();
            // Key is the weapon ID looked up in the weapon table, and Value is the level printed
            // on the tile. An entry 7 → 3 shows weapon 7's icon with the text "3".
            foreach (var item in weapon)                       //技能组件实例化  存放技能头像和等级
            {
                GameObject weaponEntity = Object.Instantiate(ItemEntity, ItemCount.transform);
                Image weaponImage = weaponEntity.transform.Find("Image").GetComponent<Image>();
                Text weaponLevel = weaponEntity.transform.Find("Text").GetComponent<Text>();
                weaponEntity.SetActive(true);
                string iconName = tableWeapon.GetDataRow(item.Key).Icon;
                string loadPath = "Public/"+iconName;
                LoadImage(weaponImage, loadPath, iconName, new Vector3(0.5f,0.5f,0.5f));
                weaponLevel.text = item.Value.ToString();
                SkillShow tile = new SkillShow();
                tile.SkillEntity = weaponEntity;
                tile.SkillImage = weaponImage;
                tile.Level = weaponLevel;
                _weaponTiles.Add(tile);
            }
            LifeTIme.text = TimeUtils.FormatTime(_game.GetScene().GameTime);
            Level.text = NowGameData.Instance.Level.ToString();
            Kill.text = NowGameData.Instance.KillNum.ToString();
            GoldText.text = NowGameData.Instance.GoldNum.ToString();
            // Credits the run's gold to the saved total on each open, while GoldText shows only
            // this run's amount.
            Global.Instance.GetPlayerGold += NowGameData.Instance.GoldNum;
            //难度解锁
            int sceneId = _game.SceneId;
            int hardIndex = _game.HardIndex;
            // The stage row is looked up by the current SceneId. Its LevelDesign string, split on
            // '|', gives the stage's number of difficulties.
            TBStageBase rowStage = GameEntry.DataTable.GetDataTable<TBStageBase>().GetDataRow(sceneId);
            // Unlocks the next difficulty only if one exists and the run lasted over 1200
            // game-time units, which is 20 minutes if GameTime counts seconds. With 3 LevelDesign
            // entries, indexes 0 and 1 can unlock 1 and 2, and index 2 unlocks nothing.
            if (hardIndex+1 < rowStage.LevelDesign.Split('|').Length && _game.GetScene().GameTime > 1200)
            {
                hardIndex++;
                // hardIndex is incremented before the call, so Global records the next difficulty
                // rather than the one just played.
                Global.Instance.AddSceneDifficulties(sceneId, hardIndex);
            }

            //结算时天梯数据存储(宝石、武器、装备)
            string JsonPlayerWeapon = JsonConvert.SerializeObject(NowGameData.Instance.GetPlayerWeapon());
            // Both JSON strings are built here, before OnClose calls Shut, so they carry this
            // run's data. The event receives _game.HardIndex, the difficulty played, not the
            // incremented local.
            string JsonPlayerEquip = JsonConvert.SerializeObject(NowGameData.Instance.GetPlayerEquip());
            MelneTec.AdManager.Instance.SendSettlementEvent(NowGameData.Instance.GoldNum, _game.GetScene().GetPlayer().GetPlayerID(), _game.GetScene().SceneId, NowGameData.Instance.Level, _game.GetScene().GameTime, NowGameData.Instance.KillNum, JsonPlayerWeapon, JsonPlayerEquip,0,_game.HardIndex);
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
        }


        /// <summary>
        /// Order of teardown: tiles are removed and run data is shut first, the CanOpenPanel flags
        /// are restored next, and the game is resumed before Stop is called.
        /// </summary>
        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
            CleanItems();
            NowGameData.Instance.Shut();
            GameEntry.Event.Fire(this, CanOpenPanelEventArgs.Create(true, true));
            _game.Resume();
            _game.Stop();
        }

        #region 回调函数
        /// <summary>
        /// Same handling as in the role panel, plus caching: the sprite is stored in
        /// Global.Instance.LoadedImage under LoadContent.Name, so later LoadImage calls with that
        /// name are served synchronously. The ContainsKey check matters because Dictionary.Add
        /// throws on a duplicate key, which happens when two loads of one name were started before
        /// either finished.
        /// </summary>
        private void OnLoadSuccess(string assetName, object asset, float duration, object userData)
        {
            LoadContent load = (LoadContent)userData;
            if (load == null)
            {
                Debug.LogError("GetToolPanel LoadContent is null ");
                return;
            }
            if (load.Node == null)
            {
                Debug.LogError("GetToolPanel LoadContent Node is null");
                return;
            }
            Sprite tempSprite = null;
            if (asset as Texture2D)
            {
                Texture2D tempResources = (Texture2D)asset;
                tempSprite = Sprite.Create(tempResources, new Rect(0, 0, tempResources.width, tempResources.height), new Vector2(0.5f, 0.5f));
                tempSprite.name = tempResources.name;
            }
            else if (asset as Sprite)
            {
                tempSprite = (Sprite)asset;
            }
            if (tempSprite != null)
            {
                load.Node.sprite = tempSprite;
                load.Node.SetNativeSize();
                load.Node.transform.localScale = load.Scale;
                if (!Global.Instance.LoadedImage.ContainsKey(load.Name))
                {
                    Global.Instance.LoadedImage.Add(load.Name, tempSprite);
                }
            }
            else
            {
                Debug.LogError("GetToolPanel tempSprite is null");
            }
        }
        private void OnLoadFailed(string assetName, LoadResourceStatus status, string errorMessage, object userData)
        {
            Debug.Log("加载失败+" + assetName);
        }
        #endregion
        /// <summary>
        /// Opens OpenGamePanel and then closes this form. Closing runs OnClose, which stops the
        /// game.
        /// </summary>
        private void OnClickEnterBtn()
        {
            Game.PlaySound("UI", 5, false);
            GameEntry.UI.OpenUIForm(AssetUtility.GetUIFormAsset("OpenGamePanel"), Constant.UIGroupNames.DefaultGroup, true);
            Close(true);
        }
        private void CleanItems()
        {
            // Tiles are destroyed and _weaponTiles is cleared, so the next run's results start with an
            // empty list.
            if (_weaponTiles == null || _weaponTiles.Count == 0)
                return;
            for (int i = 0; i < _weaponTiles.Count; i++)
            {
                Object.Destroy(_weaponTiles[i].SkillEntity);
            }
            _weaponTiles.Clear();
        }
        /// <summary>
        /// The cache key is the bare icon name, and the load path is "Public/" plus that name
        /// through AssetUtility.GetUIAtlas. Name is put on LoadContent so OnLoadSuccess can cache
        /// the result under it.
        /// </summary>
        private void LoadImage(Image node, string loadPath, string resourceName, Vector3 iconScale)
        {
            var images = Global.Instance.LoadedImage;
            if (images.ContainsKey(resourceName))
            {
                Sprite _sprite;
                images.TryGetValue(resourceName, out _sprite);
                node.sprite = _sprite;
                node.SetNativeSize();
                node.transform.localScale = iconScale;
                return;
            }
            LoadContent loadContent = new LoadContent();
            loadContent.Node = node;
            loadContent.Name = resourceName;
            loadContent.Scale = iconScale;
            GameEntry.Resource.LoadAsset(AssetUtility.GetUIAtlas(loadPath), _loadAssetCallbacks, loadContent);
        }
    }
}
