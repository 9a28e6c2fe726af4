/*
 * Runs the treasure box reward panel. OnOpen reads a loot table id and a slot count from the item
 * row named by userData, then rolls the gold. The player either watches a rewarded ad, which
 * raises the slot count, or takes the base count, and both paths call RefreshData. RefreshData
 * fills each slot using CheckEvo, RecursiveGetPool, GetPlayerDrawPool and LuckyDraw in that order,
 * then OpenBox builds one card per reward and LoadImage fills the icons through the shared sprite
 * cache. Clicking the result view runs CloseInfor, which sends the rewards and gold as events and
 * closes the panel; OnClose then clears the per-opening state, because the panel is reused.
 */
using System.Collections.Generic;
using System.Linq;
using GameFramework.DataTable;
using GameFramework.Resource;
using MelneTec;
using LitJson;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

namespace TelroDor
{
    public class BoxPanel : UGuiForm
    {
        /// <summary>
        /// The choice view. It is shown on open together with the video and lost buttons.
        /// </summary>
        public GameObject Bg1;
        /// <summary>
        /// The result view. RefreshData shows it, and its Button runs CloseInfor to finish the
        /// opening.
        /// </summary>
        public GameObject Bg2;


        public Text GetGoldText;
        /// <summary>
        /// Parent transform under which OpenBox instantiates one card per reward.
        /// </summary>
        public GameObject ADDCountContent;
        /// <summary>
        /// Card template cloned by OpenBox. It must have the children "Name", "Describe",
        /// "Icon/Image", "Icon/Text" and "Icon/New".
        /// </summary>
        public GameObject ItemEntity;
        /// <summary>
        /// Gold display. It stays hidden on the choice view and RefreshData shows it.
        /// </summary>
        public GameObject GoldEntity;

        public Button VideoBtn;
        public Button LostBtn;


        /// <summary>
        /// One entry per instantiated card. The index matches the same index in _playerGetTools.
        /// CleanEntity destroys these cards when the panel closes.
        /// </summary>
        private List<BoxItemData> _itemEntities;
        /// <summary>
        /// Rewards gathered in this opening, in slot order. It includes evolutions that CheckEvo
        /// adds directly. OpenBox and CloseInfor read it, and OnClose clears it.
        /// </summary>
        private List<ToolData> _playerGetTools;
        /// <summary>
        /// Number of reward slots, taken from the second field of the box item's BonusValue. A
        /// successful ad raises it from 1 to 3 or from 3 to 5.
        /// </summary>
        private int _playerCanGetToolCount = 0;
       
        /// <summary>
        /// Gold rolled once in OnOpen and granted in CloseInfor.
        /// </summary>
        private int _gold = 0;

        /// <summary>
        /// Starting loot table row. RecursiveGetPool follows its PoolEmpty chain from here.
        /// </summary>
        private int _boxId = 0;
        /// <summary>
        /// Player Luck attribute read in OnOpen. GetPlayerDrawPool multiplies ItemsByLuck weights
        /// by it.
        /// </summary>
        private float _playerLucky = 0;
        private Game _game = null;


        /// <summary>
        /// Set to 0 or 1 by the button handlers and by CloseInfor. Its value is passed to
        /// SendOpenBoxEvent.
        /// </summary>
        private int isVideo;


        /// <summary>
        /// Created once in OnInit and shared by every LoadImage request. Results come back through
        /// OnLoadSuccess or OnLoadFailed.
        /// </summary>
        private LoadAssetCallbacks _loadAssetCallbacks = null;

        /// <summary>
        /// Widgets of one reward card plus the strings to put in them. OpenBox fills the strings
        /// first and then calls Init, which copies them into the Text components.
        /// </summary>
        private class BoxItemData
        {
            public GameObject ItemEntity;
            public Text NameText;
            public string Name;
            public Text LevelText;
            public string level;
            public Image Icon;
            public Text DescribeText;
            public string Describe;
            public GameObject NewSign;

            public void Init()
            {
                NameText.text = Name;
                // Table text stores line breaks as a literal backslash-n pair. They are turned
                // into real newlines so the description wraps where the table intends.
                DescribeText.text = Describe.Replace("\\n", "\n");
                // The level string gets a prefix, so "3" is shown as "Lv3".
                LevelText.text = "Lv" + level;
            }
        }

        #region 面板相关事件
        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            // One callback pair serves all icon loads. Each request carries its own LoadContent as
            // userData, so the callbacks can tell the targets apart.
            _loadAssetCallbacks = new LoadAssetCallbacks(OnLoadSuccess, OnLoadFailed);
            _itemEntities = new List<BoxItemData>();
            _playerGetTools = new List<ToolData>();

            VideoBtn.onClick.AddListener(OnClickVideoBtn);
            LostBtn.onClick.AddListener(OnClickLostBtn);
            // Bg2 needs a Button component. Clicking anywhere on the result view finishes the box
            // and closes the panel.
            Bg2.GetComponent<Button>().onClick.AddListener(CloseInfor);
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            // The cast throws InvalidCastException unless the current procedure is a
            // ProcedureMain.
            ProcedureMain procedureMain = (ProcedureMain)GameEntry.Procedure.CurrentProcedure;
            _game = procedureMain.GetGame();

            // Fired with false,false here and paired with the true,true event that OnClose fires.
            GameEntry.Event.Fire(this, CanOpenPanelEventArgs.Create(false, false));

            Bg1.SetActive(true);
            Bg2.SetActive(false);


            //根据传进来的宝箱id，得到宝箱
            IDataTable<TBItemBase> dtItems = GameEntry.DataTable.GetDataTable<TBItemBase>();
            // userData must be a string holding an item id, or int.Parse throws.
            int id = int.Parse((string)userData);
            // BonusValue is read as "tableId|count". For example "2001|3" gives _boxId 2001 and
            // three slots.
            string[] boxIdAndCount = dtItems.GetDataRow(id).BonusValue.Split('|');
            if (boxIdAndCount.Length == 2)
            {
                _boxId = int.Parse(boxIdAndCount[0]);
                _playerCanGetToolCount = int.Parse(boxIdAndCount[1]);
            }
            else
            {
                // On any other shape only an error is logged. _boxId and _playerCanGetToolCount
                // keep whatever values they held before this open.
                Debug.LogError("Box is error");
            }


            GoldEntity.SetActive(false);
            // The BonusValue of row 60016 is read as "min|max" gold per slot, and both ends are
            // scaled by the slot count.
            string[] goldNumber = dtItems.GetDataRow(60016).BonusValue.Split('|');
            int goldMin = int.Parse(goldNumber[0]) * _playerCanGetToolCount;
            int goldMax = int.Parse(goldNumber[1]) * _playerCanGetToolCount;

            // Unity's int Random.Range excludes the max. With "10|20" and 3 slots the roll is 30
            // to 59. The gold is rolled before any ad upgrade, so a later change in slot count
            // does not rescale it.
            _gold = Random.Range(goldMin, goldMax);
            GetGoldText.text = _gold.ToString();


            // The ad button appears only when isHaveCount(1) is true and the count is not already
            // 5, the top of the 1, 3, 5 steps.
            if (NowGameData.Instance.isHaveCount(1) && _playerCanGetToolCount != 5)
            {
                VideoBtn.gameObject.SetActive(true);
            }
            else
            {
                VideoBtn.gameObject.SetActive(false);
            }

            LostBtn.gameObject.SetActive(true);

            isVideo = 0;

            // Luck is read once per opening. Changes to it while the panel is open do not affect
            // the draw weights.
            _playerLucky = _game.GetScene().GetPlayer().GetAttributeFieldValue("Luck");


            AdManager.Instance.SendGetBoxEvent(NowGameData.Instance.GoldNum, _game.GetScene().GetPlayer().GetPlayerID(), _game.GetScene().SceneId, _game.GetScene().GameTime, NowGameData.Instance.Level, NowGameData.Instance.KillNum, _playerCanGetToolCount, _game.HardIndex);
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);

            GameEntry.Event.Fire(this, CanOpenPanelEventArgs.Create(true, true));

            // Resumes the game object fetched in OnOpen.
            _game.Resume();

            // CleanEntity destroys the card objects while _itemEntities still refers to them.
            // Clearing the list first would leave the cards in the scene.
            CleanEntity();
            // This clear is required. RefreshData and CheckEvo stop filling as soon as this list's
            // Count equals the slot count, so leftover entries from a previous opening would cut
            // the next one short and misalign OpenBox.
            _playerGetTools.Clear();
            _itemEntities.Clear();
        }
        #endregion
        #region 加载相关事件
        private void OnLoadSuccess(string assetName, object asset, float duration, object userData)
        {
            // The explicit cast throws if userData is some other type. A null userData passes
            // through the cast and is caught by the check below.
            LoadContent loadContent = (LoadContent)userData;
            if (loadContent == null)
            {
                Debug.LogError("GetToolPanel LoadContent is null ");
                return;
            }

            if (loadContent.Node == null)
            {
                Debug.LogError("GetToolPanel LoadContent Node is null");
                return;
            }

            Sprite tempSprite = null;
            // UnityEngine.Object converts to bool, so this is true only for a non-null,
            // not-destroyed Texture2D.
            if (asset as Texture2D)
            {
                Texture2D texture2D = (Texture2D)asset;
                // Wraps the whole texture in a sprite with a centred pivot. Each Texture2D load
                // builds a new sprite.
                tempSprite = Sprite.Create(texture2D, new Rect(0, 0, texture2D.width, texture2D.height), new Vector2(0.5f, 0.5f));
                tempSprite.name = texture2D.name;
            }
            else if (asset as Sprite)
            {
                tempSprite = (Sprite)asset;
            }

            if (tempSprite != null)
            {
                loadContent.Node.sprite = tempSprite;
                loadContent.Node.SetNativeSize();
                loadContent.Node.transform.localScale = loadContent.Scale;
                // Caches the sprite by resource name so later LoadImage calls for that name skip
                // loading. If two loads of the same name finish, the first sprite stays in the
                // cache.
                if (!Global.Instance.LoadedImage.ContainsKey(loadContent.Name))
                {
                    Global.Instance.LoadedImage.Add(loadContent.Name, tempSprite);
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
        #region 按钮事件
        private void OnClickVideoBtn()
        {
            Game.PlaySound("UI", 5, false);
            // The callback may arrive several times with status strings such as show, click,
            // success or fail. GetReward handles each one.
            AdManager.Instance.ShowRewardedAd("10003", ADType.MultGet, (string s) =>
            {
                GetReward(s);
            });
        }

        private void GetReward(string result)
        {
            switch (result)
            {
                case "AdShow":
                    AdManager.Instance.SendRewardAdShowEvent(ADType.MultGet);
                    break;
                case "AdClick":
                    AdManager.Instance.SendRewardAdClickEvent(ADType.MultGet);
                    break;
                case "AdSuccess":
                    // Only counts of 1 and 3 are raised. Any other count goes to RefreshData
                    // unchanged.
                    if (_playerCanGetToolCount == 3)
                    {
                        _playerCanGetToolCount = 5;
                    }
                    else
                    if (_playerCanGetToolCount == 1)
                    {
                        _playerCanGetToolCount = 3;
                    }

                    // A successful ad reveals the rewards at once with the raised count, so the
                    // lost button is not needed afterwards.
                    RefreshData();

                    isVideo = 1;

                    AdManager.Instance.SendRewardAdSuccessEvent(ADType.MultGet);
                    break;
                case "AdFail":
                    AdManager.Instance.SendRewardAdFailEvent(ADType.MultGet);
                    break;
                default:
                    break;
            }


        }



        private void OnClickLostBtn()
        {
            Game.PlaySound("UI", 5, false);

            // Reveals the rewards with the base slot count.
            RefreshData();

            isVideo = 0;
        }


        private void RefreshData()
        {
            // Switches to the result view.
            Bg1.SetActive(false);
            Bg2.SetActive(true);

            GoldEntity.SetActive(true);

            // Both buttons are hidden so neither handler can run RefreshData a second time in this
            // opening.
            VideoBtn.gameObject.SetActive(false);
            LostBtn.gameObject.SetActive(false);


            // One draw per reward slot. Evolutions added by CheckEvo also fill slots, so the loop
            // can stop early once the list reaches the count.
            for (int i = 0; i < _playerCanGetToolCount; i++)//_playerCanGetToolCount就是开宝箱个数 根据类型计算掉落池角色拥有的
            {
                List<int> playerToolClass;
                // CheckEvo runs once per slot. It may append evolved weapons to _playerGetTools,
                // and those take up slots without a draw.
                CheckEvo(out playerToolClass);
                // If evolutions have already filled every slot, the cards are shown without
                // drawing anything.
                if (_playerGetTools.Count == _playerCanGetToolCount)
                {
                    OpenBox(_playerCanGetToolCount);
                    return;
                }

                int boxId = RecursiveGetPool(_boxId, playerToolClass);

                List<ToolData> playerGetTemp;
                GetPlayerDrawPool(boxId, out playerGetTemp);
                // LuckyDraw raises the chosen entry's ToolLevel by one. For an empty pool it
                // returns a default ToolData with ToolLevel 1.
                ToolData temp = LuckyDraw(playerGetTemp);

                //LuckyDraw得到的是1级，然后重新写入数据
                if (temp.ToolClass == 1)
                {
                    // isNew is decided before AddPlayerWeapon. After the add, HasWeaponID would
                    // report the weapon as owned.
                    if (NowGameData.Instance.HasWeaponID(temp.ID))
                    {
                        temp.isNew = false;
                    }
                    else
                    {
                        temp.isNew = true;
                    }
                    NowGameData.Instance.AddPlayerWeapon(temp.ID, 1, false);
                    // Only logs when more than six weapons are held. The weapon has already been
                    // added.
                    if (NowGameData.Instance.GetPlayerWeapon().Count > 6)
                    {
                        Debug.LogError("武器越界");
                    }
                }
                else if (temp.ToolClass == 2)
                {
                    // As with weapons, ownership is checked before AddPlayerEquip records the
                    // equipment.
                    if (NowGameData.Instance.HasEquipId(temp.ID))
                    {
                        temp.isNew = false;
                    }
                    else
                    {
                        temp.isNew = true;
                    }
                    NowGameData.Instance.AddPlayerEquip(temp.ID, 1);
                    if (NowGameData.Instance.GetPlayerEquip().Count > 6)
                    {
                        Debug.LogError("装备越界");
                    }
                }

                // Class 3 items are stored here without being recorded in NowGameData. They go out
                // with the rest in CloseInfor's event.
                _playerGetTools.Add(temp);
                if (_playerGetTools.Count == _playerCanGetToolCount)
                {
                    OpenBox(_playerCanGetToolCount);
                    return;
                }

            }
        }





        private void CleanEntity()
        {
            // Guards against the list being null, which is the case before OnInit has run.
            if (_itemEntities != null)
            {
                for (int i = 0; i < _itemEntities.Count; i++)
                {
                    // Unity's Destroy takes effect at the end of the frame, so the cards stay
                    // visible until then.
                    Destroy(_itemEntities[i].ItemEntity);
                }
                _itemEntities.Clear();
            }
        }



        private void CloseInfor()
        {
            Game.PlaySound("UI", 5, false);

            int addNumber = 0;

            // Each reward becomes a ToolSendMessage. IsEvo and FromTid are kept so receivers can
            // tell an evolution from a plain draw.
            List<ToolSendMessage> playerToComplete = new List<ToolSendMessage>();
            for (int i = 0; i < _playerGetTools.Count; i++)
            {
                ToolSendMessage toolSendMessage = new ToolSendMessage();
                toolSendMessage.Tid = _playerGetTools[i].ID;
                toolSendMessage.ToolClass = _playerGetTools[i].ToolClass;
                toolSendMessage.IsEvo = _playerGetTools[i].IsEvo;
                toolSendMessage.FromTid = _playerGetTools[i].FromTid;
                // addNumber counts weapons and equipment, evolutions included, but not class 3
                // items.
                if (toolSendMessage.ToolClass != 3)
                {
                    addNumber++;
                }
                playerToComplete.Add(toolSendMessage);
            }

            GameEntry.Event.Fire(this, GetWeaponAndEquipEventArgs.Create(playerToComplete, false));


            // Gold is granted through an event rather than by changing NowGameData here.
            GameEntry.Event.Fire(this, AddPlayerGoldEventArgs.Create(true, _gold));


            // Overwrites the flag set by the button handlers before it is sent below.
            isVideo = 1;

            IDataTable<TBItemBase> dtItems = GameEntry.DataTable.GetDataTable<TBItemBase>();
            int playerGetCharm = 0;
            int XpNumber = 0;


            List<int> otherIds = new List<int>();
            for (int i = 0; i < _playerGetTools.Count; i++)
            {
                if (_playerGetTools[i].ToolClass == 3)
                {
                    TBItemBase item = dtItems.GetDataRow(_playerGetTools[i].ID);
                    // Only ids 60006 and 60007 add to the XP total: their BonusValue is parsed as
                    // an int and summed. Either one sets playerGetCharm to 1.
                    if (_playerGetTools[i].ID == 60006 || _playerGetTools[i].ID == 60007)
                    {
                        playerGetCharm = 1;
                        XpNumber += int.Parse(item.BonusValue);
                    }
                }
                else
                {
                    // Ids of weapons and equipment, serialised below as a JSON array such as
                    // "[101,205]".
                    otherIds.Add(_playerGetTools[i].ID);
                }
            }

            string otherIdsToString = JsonConvert.SerializeObject(otherIds);
            AdManager.Instance.SendOpenBoxEvent(NowGameData.Instance.GoldNum, _game.GetScene().GetPlayer().GetPlayerID(), _game.GetScene().SceneId, _game.GetScene().GameTime, NowGameData.Instance.Level, NowGameData.Instance.KillNum, isVideo, addNumber, playerGetCharm, XpNumber, _gold, otherIdsToString, _game.HardIndex);
            AdManager.Instance.SendGoldChangeEvent(Global.Instance.GetPlayerGold, 10002);
            // Closing runs OnClose, which resumes the game and clears the per-opening state.
            Close(true);
        }

        #endregion

        #region 逻辑函数
        /// <summary>
        /// Walks the owned weapons. Any weapon at or above MaxLevel whose EvolveTo row has
        /// Skillseection 1, and whose WeaponNeed equipment is owned, becomes a level-1 evolution
        /// that is added straight to _playerGetTools, but only while slots remain. It also records
        /// whether any weapon or equipment is still below max. From that it builds the class codes
        /// for RecursiveGetPool: 7 or 6 for weapons, 5 or 4 for equipment, plus 1 and 3. For
        /// example, all weapons maxed and one equipment below max gives [6,5,1,3].
        /// </summary>
        private void CheckEvo(out List<int> playerToolClass)
        {
            //得到当前角色等级
            Dictionary<int, int> playerWeapons = NowGameData.Instance.GetPlayerWeapon();
            //得到当前角色装备上武器和升级等级
            Dictionary<int, int> playerEquips = NowGameData.Instance.GetPlayerEquip();
            //生成一个武器表，因为要通过进化条件找到原武器
            IDataTable<TBWeaponBase> dtWeaponBases = GameEntry.DataTable.GetDataTable<TBWeaponBase>();
            //生成一个装备表，因为要通过进化条件找到原武器
            IDataTable<TBEquipBase> dtEquipBases = GameEntry.DataTable.GetDataTable<TBEquipBase>();

            ///可以最大等级
            bool playerCanWeaponsMaxLevel = false;
            foreach (KeyValuePair<int, int> ownWeapon in playerWeapons)
            {
                // Once every slot is filled, the rest of the weapons are skipped. The list
                // assigned here is replaced when the codes are built after the loops.
                if (_playerGetTools.Count == _playerCanGetToolCount)
                {
                    playerToolClass = new List<int>();
                    continue;
                }
                TBWeaponBase weapon = dtWeaponBases.GetDataRow(ownWeapon.Key);

                // A negative WeaponNeed leaves the weapon out entirely. It cannot evolve and does
                // not set the upgradable flag even when below max.
                if (weapon.WeaponNeed < 0)
                {
                    continue;
                }
                ToolData toolData = new ToolData();
                toolData.ID = ownWeapon.Key;
                toolData.ToolLevel = ownWeapon.Value;
                toolData.ToolClass = 1;
                toolData.ToolMaxLevel = int.Parse(weapon.MaxLevel);
                toolData.ToolWeight = int.Parse(weapon.Rarity);
                //是否可以进化
                if (ownWeapon.Value >= int.Parse(weapon.MaxLevel) && weapon.EvolveTo > 0)
                {
                    // EvolveTo must name an existing weapon row. Otherwise the Skillseection check
                    // below fails on a null row.
                    TBWeaponBase evolutionWeapon = dtWeaponBases.GetDataRow(weapon.EvolveTo);

                    if (weapon.WeaponNeed != -1 && evolutionWeapon.Skillseection == 1 && playerEquips.ContainsKey(weapon.WeaponNeed))
                    {
                        toolData.ID = weapon.EvolveTo;
                        toolData.ToolLevel = 1;
                        toolData.ToolMaxLevel = 1;
                        toolData.isNew = true;

                        toolData.IsEvo = true;

                        // FromTid keeps the source weapon id so that EvoWeapon and the reward
                        // event can map the source to its evolution.
                        toolData.FromTid = ownWeapon.Key;


                        // Evolutions bypass LuckyDraw and fill a slot directly.
                        _playerGetTools.Add(toolData);
                    }
                }
                else if (ownWeapon.Value < int.Parse(weapon.MaxLevel))
                {
                    //不可以进化
                    playerCanWeaponsMaxLevel = true;
                }
            }

            for (int i = 0; i < _playerGetTools.Count; i++)
            {
                if (_playerGetTools[i].IsEvo)
                {
                    // Tells NowGameData that the source weapon has evolved into the new id.
                    NowGameData.Instance.EvoWeapon(_playerGetTools[i].FromTid,
                        _playerGetTools[i].ID);
                }

            }

            ///可以最大等级
            bool playerCanEquipsMaxLevel = false;

            // Any owned equipment below its MaxLevel sets the flag that later adds code 5.
            foreach (var ownEquip in playerEquips)
            {

                TBEquipBase equip = dtEquipBases.GetDataRow(ownEquip.Key);
                if (int.Parse(equip.MaxLevel) > ownEquip.Value)
                {
                    playerCanEquipsMaxLevel = true;
                }
            }

            //初始化装备武器列表
            playerToolClass = new List<int>();
            // Code 7 marks a weapon that can still be levelled. Code 6 equals the
            // empty-weapon-column code, which RecursiveGetPool ignores.
            if (playerCanWeaponsMaxLevel)
            {
                playerToolClass.Add(7);
            }
            else
            {
                playerToolClass.Add(6);
            }

            if (playerCanEquipsMaxLevel)
            {
                playerToolClass.Add(5);
            }
            else
            {
                playerToolClass.Add(4);
            }


            // Codes 1 and 3 are always present, so any table with ItemsByLuck or Items filled
            // matches.
            playerToolClass.Add(1);
            playerToolClass.Add(3);

            return;
        }

        /// <summary>
        /// Follows the PoolEmpty chain from boxId until it reaches a table with a filled column the
        /// player can use. Each step parses PoolEmpty as the next row id, so the chain must end at
        /// a row whose PoolEmpty is empty. A chain that loops back would recurse until the stack
        /// overflows.
        /// </summary>
        private int RecursiveGetPool(int boxId, List<int> playerToolClass)
        {
            IDataTable<TBLootTable> dt = GameEntry.DataTable.GetDataTable<TBLootTable>();
            TBLootTable box = dt.GetDataRow(boxId);

            #region 初始化宝箱池子类型 
            // Each column maps to a class code: the odd code means the column is filled and the
            // even code means it is empty. Matching is done against the codes built in CheckEvo,
            // and only odd codes count, because CheckEvo's 6 and 4 (nothing upgradable) equal the
            // empty-column codes.
            List<int> boxCanWhat = new List<int>();
            // An empty PoolEmpty ends the chain. That table is used even if none of its columns
            // match.
            if (box.PoolEmpty == "")
            {
                return boxId;
            }

            if (box.ItemsByLuck == "")
            {
                boxCanWhat.Add(0);
            }
            else
            {
                boxCanWhat.Add(1);
            }

            if (box.Items == "")
            {
                boxCanWhat.Add(2);
            }
            else
            {
                boxCanWhat.Add(3);
            }

            if (box.Equip == "")
            {
                boxCanWhat.Add(4);
            }
            else
            {
                boxCanWhat.Add(5);
            }

            if (box.Weapon == "")
            {
                boxCanWhat.Add(6);
            }
            else
            {
                boxCanWhat.Add(7);
            }

            #endregion
            //检测这个宝箱池子可以获取的是什么类型  也就是拿到玩家可获得的
            //去重复，得到宝箱池子玩家可以获取的类型
            int count = boxCanWhat.Intersect(playerToolClass).Count(code => code % 2 == 1);

            // Example: Equip and Weapon filled, the other columns empty, gives [0,2,5,7]. Against
            // the player codes [6,5,1,3] the odd match 5 is found and this table is used. Against
            // [6,4,1,3] nothing odd matches and the search moves on to PoolEmpty.
            if (count > 0)
            {
                return boxId;
            }
            else
            {
                //如果不存在，那么就通过PoolEmpty去查找低级宝箱
                return RecursiveGetPool(int.Parse(box.PoolEmpty), playerToolClass);
            }
        }


        /// <summary>
        /// Builds the weighted candidate list for one loot table from its four columns. It then
        /// removes ids the player has already evolved, so each slot draws from a fresh list.
        /// </summary>
        private void GetPlayerDrawPool(int tableId, out List<ToolData> playerCanTools)
        {
            IDataTable<TBLootTable> dtLoot = GameEntry.DataTable.GetDataTable<TBLootTable>();
            IDataTable<TBItemBase> dtItem = GameEntry.DataTable.GetDataTable<TBItemBase>();
            IDataTable<TBEquipBase> dtEquip = GameEntry.DataTable.GetDataTable<TBEquipBase>();
            IDataTable<TBWeaponBase> dtWeapon = GameEntry.DataTable.GetDataTable<TBWeaponBase>();


            //得到当前角色等级
            Dictionary<int, int> playerWeapons = NowGameData.Instance.GetPlayerWeapon();
            //得到当前角色装备上武器和升级等级
            Dictionary<int, int> playerEquips = NowGameData.Instance.GetPlayerEquip();

            //根据
            TBLootTable Table = dtLoot.GetDataRow(tableId);


            playerCanTools = new List<ToolData>();

            if (Table.ItemsByLuck != "")
            {
                // Ids are separated by '|'. Weight is Rarity times luck, rounded down, so rarity
                // 10 with luck 1.5 gives 15. A weight of 0 can never be picked.
                string[] itemsByLuck = Table.ItemsByLuck.Split('|');
                for (int i = 0; i < itemsByLuck.Length; i++)
                {

                    ToolData toolData = new ToolData();
                    toolData.ID = int.Parse(itemsByLuck[i]);
                    toolData.ToolLevel = 0;
                    toolData.ToolMaxLevel = 0;
                    toolData.ToolClass = 3;//道具
                    toolData.ToolWeight = Mathf.FloorToInt((int.Parse(dtItem.GetDataRow(toolData.ID).Rarity) * _playerLucky));

                    playerCanTools.Add(toolData);
                }
            }

            if (Table.Items != "")
            {
                string[] items = Table.Items.Split('|');
                for (int i = 0; i < items.Length; i++)
                {

                    ToolData toolData = new ToolData();
                    toolData.ID = int.Parse(items[i]);
                    toolData.ToolLevel = 0;
                    toolData.ToolMaxLevel = 0;
                    toolData.ToolClass = 3;//道具
                    // Plain Items use their Rarity as the weight, unaffected by luck.
                    toolData.ToolWeight = int.Parse(dtItem.GetDataRow(toolData.ID).Rarity);
                    playerCanTools.Add(toolData);
                }
            }


            if (Table.Equip != "")
            {
                // "RandomOwn" offers owned equipment below its max. Any other non-empty value
                // scans every equipment row, but still offers only owned equipment below max, so
                // unowned equipment never appears.
                if (Table.Equip == "RandomOwn")
                {
                    foreach (var ownEquip in playerEquips)
                    {
                        TBEquipBase ownEquipAttribute = dtEquip.GetDataRow(ownEquip.Key);

                        ToolData toolData = new ToolData();
                        toolData.ID = ownEquip.Key;
                        toolData.ToolLevel = ownEquip.Value;
                        toolData.ToolClass = 2;//装备
                        toolData.ToolMaxLevel = int.Parse(ownEquipAttribute.MaxLevel);

                        toolData.ToolWeight = int.Parse(ownEquipAttribute.Rarity);
                        if (ownEquip.Value < int.Parse(ownEquipAttribute.MaxLevel))
                        {
                            playerCanTools.Add(toolData);
                        }
                    }
                }
                else
                {
                    TBEquipBase[] equipAttribute = dtEquip.GetAllDataRows();
                    for (int i = 0; i < equipAttribute.Length; i++)
                    {
                        int tempEquipLevel;
                        if ((playerEquips.TryGetValue(equipAttribute[i].Id, out tempEquipLevel)))
                        {
                            if (int.Parse(equipAttribute[i].MaxLevel) > tempEquipLevel)
                            {
                                ToolData toolData = new ToolData();
                                toolData.ID = equipAttribute[i].Id;
                                toolData.ToolLevel = tempEquipLevel;
                                toolData.ToolClass = 2;//装备
                                toolData.ToolMaxLevel = int.Parse(equipAttribute[i].MaxLevel);

                                toolData.ToolWeight = int.Parse(equipAttribute[i].Rarity);
                                playerCanTools.Add(toolData);
                            }
                        }
                    }
                }
            }


            if (Table.Weapon != "")
            {
                if (Table.Weapon == "RandomOwn")
                {
                    foreach (KeyValuePair<int, int> ownWeapon in playerWeapons)
                    {
                        TBWeaponBase weaponAttribute = dtWeapon.GetDataRow(ownWeapon.Key);



                        // Type 0 weapons are never offered by RandomOwn.
                        if (weaponAttribute.Type == 0)
                        {
                            continue;
                        }
                        ToolData toolData = new ToolData();
                        toolData.ID = ownWeapon.Key;
                        toolData.ToolLevel = ownWeapon.Value;
                        toolData.ToolClass = 1;//武器
                        toolData.ToolMaxLevel = int.Parse(weaponAttribute.MaxLevel);

                        toolData.ToolWeight = int.Parse(weaponAttribute.Rarity);
                        if (ownWeapon.Value < int.Parse(weaponAttribute.MaxLevel))
                        {
                            playerCanTools.Add(toolData);
                        }
                    }
                }
                else
                {
                    TBWeaponBase[] weaponAttribute = dtWeapon.GetAllDataRows();



                    for (int i = 0; i < weaponAttribute.Length; i++)
                    {

                        // The full-table scan offers only rows with a nonzero Skillseection and a
                        // positive EvolveTo.
                        if (weaponAttribute[i].Skillseection == 0 || weaponAttribute[i].EvolveTo <= 0)
                        {

                            continue;
                        }
                        // With more than six weapons owned the scan stops, so the whole weapon
                        // column adds nothing.
                        if (playerWeapons.Count > 6)
                        {
                            break;
                        }
                        ToolData toolData = new ToolData();
                        toolData.ID = weaponAttribute[i].Id;
                        toolData.ToolClass = 1;//武器
                        toolData.ToolMaxLevel = int.Parse(weaponAttribute[i].MaxLevel);
                        toolData.ToolWeight = int.Parse(weaponAttribute[i].Rarity);
                        int value;
                        if (playerWeapons.TryGetValue(weaponAttribute[i].Id, out value))
                        {
                            //包含这个武器
                            toolData.ToolLevel = value;
                            // An owned weapon is offered at its current level while still below
                            // max. LuckyDraw then raises that level by one.
                            if (int.Parse(weaponAttribute[i].MaxLevel) > value)
                            {
                                playerCanTools.Add(toolData);
                            }
                        }
                        else if (playerWeapons.Count < 6)
                        {
                            //没有这个武器
                            // A weapon not yet owned is offered only while one of the six weapon
                            // slots is free.
                            toolData.ToolLevel = 1;
                            playerCanTools.Add(toolData);
                        }
                    }
                }
            }

            List<int> ownEvo = NowGameData.Instance.GetPlayerEvoed();


            // For each evolved id only the first matching candidate is removed.
            for (int i = 0; i < ownEvo.Count; i++)
            {
                for (int j = 0; j < playerCanTools.Count; j++)
                {
                    if (playerCanTools[j].ID == ownEvo[i])
                    {
                        playerCanTools.RemoveAt(j);
                        break;
                    }
                }
            }
        }


        private ToolData LuckyDraw(List<ToolData> noMaxLevel)
        {
            // An empty pool returns a fresh ToolData with default fields, the Chicken item
            // (60004, class 3), at level 1 as a draw would give it. The caller adds it to the
            // reward list.
            if (noMaxLevel.Count == 0)
            {
                //如果没有种类可以获取 那就说明没有
                ToolData noOpen = new ToolData();
                noOpen.ToolLevel = 1;
                return noOpen;
            }
            // Running totals are written into AddToolWeight on the candidate objects.
            // GetPlayerDrawPool builds new objects for each slot, so totals from one draw do not
            // carry into the next.
            for (int i = 0; i < noMaxLevel.Count; i++)
            {
                if (i == 0)
                {
                    noMaxLevel[i].AddToolWeight = noMaxLevel[i].ToolWeight;
                }
                else
                {
                    noMaxLevel[i].AddToolWeight = noMaxLevel[i].ToolWeight + noMaxLevel[i - 1].AddToolWeight;
                }
            }
            // Random.Range with ints excludes the max. With weights 10, 20, 30 the totals are
            // 10, 30, 60 and the threshold falls in 0..59, so each entry comes out by its weight.
            int threshold = UnityEngine.Random.Range(0, noMaxLevel[noMaxLevel.Count - 1].AddToolWeight);
            // Returns the first entry whose cumulative weight is above the threshold. The level is
            // then raised by one, so a drawn level-1 weapon comes back at level 2.
            for (int i = 0; i < noMaxLevel.Count; i++)
            {
                if (threshold < noMaxLevel[i].AddToolWeight)
                {
                    noMaxLevel[i].ToolLevel++;

                    return noMaxLevel[i];
                }
            }
            // Reached only when no running total is above the threshold, which the range above
            // does not allow unless weights are negative.
            return new ToolData();
        }


        /// <summary>
        /// OpenBox indexes _itemEntities from 0, so the list must be empty when it runs. OnClose's
        /// CleanEntity makes sure of that.
        /// </summary>
        private void OpenBox(int Count)//把要出来的东西实例化出来  实例化几次由Count决定   把_playerGetTools当中的信息出示在界面上放在ADDCountContent 之下
        {
            for (int i = 0; i < Count; i++)//实例化相应数量的ItemEntity
            {
                // The clone is parented under the content area and activated below, so the
                // template itself may stay inactive.
                GameObject itemObject = Instantiate(ItemEntity, ADDCountContent.transform);

                //Name text
                Text NameText = itemObject.transform.Find("Name").GetComponent<Text>();
                //Icon image
                Image IconImage = itemObject.transform.Find("Icon/Image").GetComponent<Image>();
                //Describe text
                Text DescribeText = itemObject.transform.Find("Describe").GetComponent<Text>();
                //Level text
                Text LevelText = itemObject.transform.Find("Icon/Text").GetComponent<Text>();
                //New标识
                GameObject newBiaozhi = itemObject.transform.Find("Icon/New").gameObject;


                itemObject.SetActive(true);

                BoxItemData temp = new BoxItemData();

                temp.ItemEntity = itemObject;
                temp.NameText = NameText;
                temp.DescribeText = DescribeText;
                temp.Icon = IconImage;
                temp.LevelText = LevelText;
                temp.NewSign = newBiaozhi;

                _itemEntities.Add(temp);
            }


            //将一堆道具装载出来
            IDataTable<TBItemBase> dtItems = GameEntry.DataTable.GetDataTable<TBItemBase>();
            IDataTable<TBWeaponBase> dtWeapons = GameEntry.DataTable.GetDataTable<TBWeaponBase>();
            IDataTable<TBEquipBase> dtEquips = GameEntry.DataTable.GetDataTable<TBEquipBase>();

            // The index in _playerGetTools lines up with the slot in _itemEntities, so both lists
            // must hold at least Count entries.
            for (int i = 0; i < Count; i++)
            {
                if (_playerGetTools[i].ToolClass == 1)
                {
                    TBWeaponBase weapon = dtWeapons.GetDataRow(_playerGetTools[i].ID);
                    _itemEntities[i].Name = weapon.Name;
                    string[] descs = weapon.Desc.Split('|');//武械怪物描述：“|”分割1级至5级的描述
                    _itemEntities[i].level = _playerGetTools[i].ToolLevel.ToString();
                    // A level above the number of descriptions is clamped. With four descriptions
                    // and level 5, the card shows descs[3] and the label "Lv4".
                    if (descs.Length < int.Parse(_itemEntities[i].level))
                    {
                        Debug.LogError(descs.Length.ToString() + "+" + _itemEntities[i].level);
                        _itemEntities[i].Describe = descs[descs.Length - 1];
                        _itemEntities[i].level = descs.Length.ToString();
                    }
                    else
                    {
                        // Descriptions are one per level, so level 1 reads descs[0].
                        _itemEntities[i].Describe = descs[int.Parse(_itemEntities[i].level) - 1];
                    }
                    if (_playerGetTools[i].isNew)
                    {
                        _itemEntities[i].NewSign.SetActive(true);
                    }
                    else
                    {
                        _itemEntities[i].NewSign.SetActive(false);
                    }
                    string spriteTemp = weapon.Icon;
                    string loadPath = "Public/" + spriteTemp;
                    LoadImage(_itemEntities[i].Icon, loadPath, spriteTemp, new Vector3(1f, 1f, 1f));
                }
                else if (_playerGetTools[i].ToolClass == 2)
                {
                    TBEquipBase equip = dtEquips.GetDataRow(_playerGetTools[i].ID);
                    _itemEntities[i].Name = equip.Name;
                    // Equipment uses its whole Desc string without splitting it by level.
                    _itemEntities[i].Describe = equip.Desc;
                    _itemEntities[i].level = _playerGetTools[i].ToolLevel.ToString();
                    if (_playerGetTools[i].isNew)
                    {
                        _itemEntities[i].NewSign.SetActive(true);
                    }
                    else
                    {
                        _itemEntities[i].NewSign.SetActive(false);
                    }
                    string spriteTemp = equip.Icon;
                    string loadPath = "Public/" + spriteTemp;
                    LoadImage(_itemEntities[i].Icon, loadPath, spriteTemp, new Vector3(1f, 1f, 1f));
                }
                else
                {
                    TBItemBase item = dtItems.GetDataRow(_playerGetTools[i].ID);
                    _itemEntities[i].Name = item.Name;
                    string[] descs = item.Desc.Split('|');
                    _itemEntities[i].level = _playerGetTools[i].ToolLevel.ToString();
                    // Items enter the pool at ToolLevel 0 and LuckyDraw raises them to 1, so they
                    // show descs[0].
                    _itemEntities[i].Describe = descs[int.Parse(_itemEntities[i].level) - 1];
                    // Items have no level, so the level label is hidden.
                    _itemEntities[i].LevelText.gameObject.SetActive(false);
                    if (_playerGetTools[i].isNew)
                    {
                        _itemEntities[i].NewSign.SetActive(true);
                    }
                    else
                    {
                        _itemEntities[i].NewSign.SetActive(false);
                    }
                    string spriteTemp = item.Icon;
                    string loadPath = "Public/" + spriteTemp;
                    LoadImage(_itemEntities[i].Icon, loadPath, spriteTemp, new Vector3(1f, 1f, 1f));
                }
                // Init runs last, after Name, Describe and level are set for this card.
                _itemEntities[i].Init();
            }
        }
        #endregion

        /// <summary>
        /// Uses the Global cache when the sprite is already there and sets it at once. Otherwise it
        /// starts an asynchronous load, and OnLoadSuccess later applies the sprite to the node,
        /// resizes it, scales it and caches it by resourceName.
        /// </summary>
        private void LoadImage(Image node, string loadPath, string resourceName, Vector3 iconScale)
        {
            Dictionary<string, Sprite> loadedImage = Global.Instance.LoadedImage;
            Sprite tempSprite;
            if (loadedImage.ContainsKey(resourceName))
            {
                loadedImage.TryGetValue(resourceName, out tempSprite);
                node.sprite = tempSprite;
                node.SetNativeSize();
                node.transform.localScale = iconScale;
            }
            else
            {
                LoadContent temp = new LoadContent();
                temp.Node = node;
                temp.Name = resourceName;
                temp.Scale = iconScale;
                // AssetUtility.GetUIAtlas maps the "Public/..." path to the asset name used by the
                // resource manager.
                GameEntry.Resource.LoadAsset(AssetUtility.GetUIAtlas(loadPath), _loadAssetCallbacks, temp);
            }
        }
    }
}
