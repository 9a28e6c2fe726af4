/*
 * Runs the level-up choice panel. When opened with a level number, it shows the player's owned
 * weapons with their levels, the fifteen attribute values and up to four randomly drawn upgrade
 * cards. RefreshToolData builds weighted candidate pools from the weapon and equipment tables and
 * the player's inventory. RandomTool draws IDs from them through GetToolId and WeightChooseID, and
 * ShowTool turns each ID into a card whose icon comes from a shared sprite cache or an async load.
 * Picking a card fires a pickup event, updates the player's records, reports analytics and closes
 * the panel, which resumes the game; one rewarded ad per opening redraws the cards.
 */
using GameFramework.UI;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using GameFramework;
using GameFramework.Resource;
using GameFramework.DataTable;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TelroDor
{
    /// <summary>
    /// 升级界面
    /// </summary>
    public class LevelUpPanel : UGuiForm
    {
        /// <summary>
        /// Card template that ShowTool clones under ItemContent for each drawn ID; its children
        /// Name, EvoSign, Icon, Describe, Icon/Text and Icon/Sign are looked up by path.
        /// </summary>
        public GameObject Item;
        public GameObject ItemContent;
        /// <summary>
        /// Row template cloned under WeaponContent in OnOpen for each owned weapon, with Icon and
        /// Text children; the clones are kept in _weapons and destroyed in OnClose.
        /// </summary>
        public GameObject WeaponItem;
        public GameObject WeaponContent;
        /// <summary>
        /// Attribute groups whose Item1..Item4/Value texts are collected in OnInit; only the first
        /// three items of Content4 are used, giving fifteen texts in total.
        /// </summary>
        public GameObject Content1;
        public GameObject Content2;
        public GameObject Content3;
        public GameObject Content4;
        /// <summary>
        /// Evolution tip overlay, shown by RefreshTipMessage and hidden again when it is clicked.
        /// </summary>
        public Button Tip;
        public Button VideoBtn;
        /// <summary>
        /// MessContent is the rectangle the tip's screen point is mapped into, and MessTran is the
        /// tip box moved to that local point.
        /// </summary>
        public RectTransform MessContent;
        public RectTransform MessTran;
        /// <summary>
        /// Tip icons: the weapon, the equipment it needs and the weapon it evolves into.
        /// </summary>
        public Image NeedImagee1;
        public Image NeedImagee2;
        public Image FinalImage;
        public Text DescribeText;
        public Text TitleText;

        /// <summary>
        /// Card wrappers added by ShowTool; their ItemEntity objects are destroyed at the start of
        /// each ShowTool run.
        /// </summary>
        private List<LevelItem> _items;
        /// <summary>
        /// Fifteen value texts in the same order as the attribute names in RefreshAttribute, so
        /// index i of one matches index i of the other.
        /// </summary>
        private List<Text> _valueText;
        private List<string> _itemName;
        private List<GameObject> _weapons;

        /// <summary>
        /// Level parsed from the open userData; it is shown in the title, sent with the analytics
        /// events and used by GetToolId.
        /// </summary>
        private int _level;

        /// <summary>
        /// One callback set serves every icon load, because the target Image travels in the
        /// LoadContent user data.
        /// </summary>
        private LoadAssetCallbacks _loadAssetCallbacks;

        private Player _player;
        private Game _game;
        /// <summary>
        /// Weapon and equipment candidates from the tables with raw, non-cumulative Rarity weights,
        /// built once in OnInit and only read afterwards.
        /// </summary>
        private List<ToolData> _toolWeightWeapon;
        private List<ToolData> _toolWeightEquip;
        /// <summary>
        /// Fallback candidates 60004 and 60006, with cumulative weights. This list is filled in
        /// OnOpen and before an ad reroll, and cleared in OnClose. Picks remove entries from it,
        /// and WeightChooseID moves its contents into an empty pool.
        /// </summary>
        private List<ToolData> _chickenAndGold;
        /// <summary>
        /// IDs drawn for the current cards, in card order; RandomTool refills it and ShowTool
        /// builds one card per entry.
        /// </summary>
        private List<int> _playerGetTools;

        private Camera _camera;
        /// <summary>
        /// Links one drawn ID to the widgets of its card and to the text shown on it.
        /// </summary>
        private class LevelItem
        {
            public int ItemID;
            /// <summary>
            /// 1 for a weapon, 2 for equipment and 3 for an item, as set in ShowTool;
            /// OnClickItemBtn uses it to pick which record to update.
            /// </summary>
            public int ToolClass;
            public Text NameText;
            public string Name;
            public GameObject ItemEntity;
            public Button ItemButton;
            public Button ItemMessage;

            public Image ItemImage;
            public Text DescribeText;
            public string Describe;
            public Text LevelText;
            public int level;
            public GameObject NewSign;

            /// <summary>
            /// Table descriptions carry a literal backslash-n sequence, which is turned into a real
            /// line break here.
            /// </summary>
            public void Init()
            {
                NameText.text = Name;
                DescribeText.text = Describe.Replace("\\n", "\n");
                LevelText.text = "Lv" + level.ToString();
            }
        }

        /// <summary>
        /// Runs once for the panel: gathers the attribute texts, builds the weapon and equipment
        /// candidate lists, hooks the two buttons and takes the Game from the current procedure,
        /// which must be a ProcedureMain or the cast throws.
        /// </summary>
        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            _items = new List<LevelItem>();
            _valueText = new List<Text>();
            _weapons = new List<GameObject>();
            _loadAssetCallbacks = new LoadAssetCallbacks(OnLoadSuccess, OnLoadFailed);
            _playerGetTools = new List<int>();
            _toolWeightEquip = new List<ToolData>();
            _chickenAndGold = new List<ToolData>();
            _itemName = new List<string>() { "Item1", "Item2", "Item3", "Item4" };
            // Texts are added group by group, so Content1 gives indices 0 to 3 (MaxHp, Armor,
            // Recovery, MoveSpeed) and Content4 gives 12 to 14 (Greed, Curse, Growth).
            for (int i = 0; i < _itemName.Count; i++)
            {
                _valueText.Add(Content1.transform.Find(_itemName[i] + "/Value").GetComponent<Text>());
            }
            for (int i = 0; i < _itemName.Count; i++)
            {
                _valueText.Add(Content2.transform.Find(_itemName[i] + "/Value").GetComponent<Text>());
            }
            for (int i = 0; i < _itemName.Count; i++)
            {
                _valueText.Add(Content3.transform.Find(_itemName[i] + "/Value").GetComponent<Text>());
            }
            // Count - 1 takes Item1 to Item3 only, so the list ends at fifteen entries, matching
            // the fifteen attribute names.
            for (int i = 0; i < _itemName.Count - 1; i++)
            {
                _valueText.Add(Content4.transform.Find(_itemName[i] + "/Value").GetComponent<Text>());
            }
            _toolWeightWeapon = new List<ToolData>();
            IDataTable<TBWeaponBase> weaponDt = GameEntry.DataTable.GetDataTable<TBWeaponBase>();
            IDataTable<TBEquipBase> equipDt = GameEntry.DataTable.GetDataTable<TBEquipBase>();
            TBWeaponBase[] weaponsInfos = weaponDt.GetAllDataRows();
            TBEquipBase[] equipsInfos = equipDt.GetAllDataRows();
            for (int i = 0; i < weaponsInfos.Length; i++)
            {
                // Only weapons with a nonzero Skillseection and Type 1 can be offered; Rarity is a
                // table string that must parse as an integer or int.Parse throws.
                if (weaponsInfos[i].Skillseection != 0 && weaponsInfos[i].Type == 1)
                {
                    ToolData toolData = new ToolData
                    {
                        ID = weaponsInfos[i].Id,
                        ToolWeight = int.Parse(weaponsInfos[i].Rarity)
                    };
                    _toolWeightWeapon.Add(toolData);
                }
            }
            for (int i = 0; i < equipsInfos.Length; i++)
            {
                // Equipment is offered only when Baseseection is nonzero; its Rarity is parsed the
                // same way.
                if (equipsInfos[i].Baseseection != 0)
                {
                    TBEquipBase info = equipsInfos[i];
                    ToolData toolData = new ToolData
                    {
                        ID = info.Id,
                        ToolWeight = int.Parse(info.Rarity)
                    };
                    _toolWeightEquip.Add(toolData);
                }
            }
            // Added once in OnInit; adding them in OnOpen would stack another handler on each
            // opening.
            VideoBtn.onClick.AddListener(OnClickVideo);
            Tip.onClick.AddListener(OnClickCloseTip);
            ProcedureMain procedure = (ProcedureMain)GameEntry.Procedure.CurrentProcedure;
            _game = procedure.GetGame();
        }

        /// <summary>
        /// userData must be the level as a string; the cast or int.Parse throws otherwise.
        /// </summary>
        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            _level = int.Parse((string)userData);
            RefreshTitle();

            Dictionary<int, int> playerWeapons = NowGameData.Instance.GetPlayerWeapon();
            IDataTable<TBWeaponBase> DT = GameEntry.DataTable.GetDataTable<TBWeaponBase>();
            // Fires CanOpenPanel with false values while this panel is up; OnClose fires it again
            // with true.
            GameEntry.Event.Fire(this, CanOpenPanelEventArgs.Create(false, false));
            // One row per owned weapon, showing its icon at half scale and its current level from
            // the dictionary value.
            foreach (var item in playerWeapons)
            {
                GameObject entity = Instantiate(WeaponItem, WeaponContent.transform);
                Image image = entity.transform.Find("Icon").GetComponent<Image>();
                Text text = entity.transform.Find("Text").GetComponent<Text>();
                entity.SetActive(true);
                string iconName = DT.GetDataRow(item.Key).Icon;
                string loadIconName = "Public/" + iconName;
                LoadImage(image,loadIconName, iconName, (new Vector3(0.5f, 0.5f, 0.5f)));
                text.text = item.Value.ToString();
                _weapons.Add(entity);
            }
            // With no scene the method stops here: the title and weapon rows are shown, but no
            // fallback items, cards, attributes or video button are set up.
            Scene sc = _game.GetScene();
            if (sc == null)
            {
                return;
            }
            _player = sc.GetPlayer();

            IDataTable<TBItemBase> ItemDT = GameEntry.DataTable.GetDataTable<TBItemBase>();
            // The second total adds the first, so WeightChooseID can choose between the two with
            // one roll; rarities of 30 and 70, for example, give totals 30 and 100.
            ToolData toolData1 = new ToolData
            {
                ID = ItemDT.GetDataRow(60004).Id,
                ToolWeight = int.Parse(ItemDT.GetDataRow(60004).Rarity)
            };
            ToolData toolData2 = new ToolData
            {
                ID = ItemDT.GetDataRow(60006).Id,
                ToolWeight = int.Parse(ItemDT.GetDataRow(60006).Rarity) + toolData1.ToolWeight
            };
            // OnClose clears this list, so each opening starts with exactly these two entries.
            _chickenAndGold.Add(toolData1);
            _chickenAndGold.Add(toolData2);

            // RefreshToolData needs _player and the fallback list set above; the UI camera looked
            // up next is only used once a tip is opened.
            RefreshToolData();
            RefreshAttribute();
            VideoBtn.gameObject.SetActive(true);
            _camera = GameObject.Find("UICamera").GetComponent<Camera>();
            // Reports the level-up with gold, kill count, both inventories as JSON, the player
            // attributes and the difficulty index.
            string weaponInfo = JsonConvert.SerializeObject(NowGameData.Instance.GetPlayerWeapon());
            string equipInfo = JsonConvert.SerializeObject(NowGameData.Instance.GetPlayerEquip());
            MelneTec.AdManager.Instance.SendLevelUpEvent(NowGameData.Instance.GoldNum, _player.GetPlayerID(), _game.GetScene().SceneId, _level,
                _game.GetScene().GameTime, NowGameData.Instance.KillNum, weaponInfo, equipInfo, _player.PlayerAttributeToJson(),_game.HardIndex);
        }
        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
        }

        /// <summary>
        /// Resumes the game, empties the drawn IDs and the fallback list so the next OnOpen starts
        /// fresh, allows other panels again and destroys the weapon rows made in OnOpen.
        /// </summary>
        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
            _game.Resume();
            _playerGetTools.Clear();
            _chickenAndGold.Clear();
            GameEntry.Event.Fire(this, CanOpenPanelEventArgs.Create(true, true));
            if (_weapons != null)
            {
                for (int i = 0; i < _weapons.Count; i++)
                {
                    if (_weapons[i] != null)
                    {
                        Destroy(_weapons[i]);
                    }
                }
                _weapons.Clear();
            }
        }
        /// <summary>
        /// Completes an async icon load started by LoadImage; the LoadContent user data names the
        /// target Image, the cache key and the scale. A Texture2D is wrapped in a sprite covering
        /// the whole texture with a centred pivot, and a Sprite is used as is.
        /// </summary>
        private void OnLoadSuccess(string assetName, object asset, float duration, object userData)
        {
            LoadContent lc = (LoadContent)userData;
            if (lc == null)
            {
                Debug.LogError("GetToolPanel LoadContent is null ");
                return;
            }
            if (lc.Node == null)
            {
                Debug.LogError("GetToolPanel LoadContent Node is null");
                return;
            }
            Sprite tempSprite = null;
            // Unity objects convert to bool, so this test holds only when the asset is a live
            // Texture2D.
            if (asset as Texture2D)
            {
                var texture = (Texture2D)asset;
                tempSprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                tempSprite.name = texture.name;
            }
            else if (asset as Sprite)
            {
                tempSprite = (Sprite)asset;
            }
            if (tempSprite != null)
            {
                lc.Node.sprite = tempSprite;
                lc.Node.SetNativeSize();
                lc.Node.transform.localScale = lc.Scale;
                // Several loads of the same uncached icon can be in flight at once, because
                // LoadImage checks the cache only when a load starts; the first to finish caches
                // the sprite and later ones skip the Add, which would throw on a duplicate key.
                if (!Global.Instance.LoadedImage.ContainsKey(lc.Name))
                {
                    Global.Instance.LoadedImage.Add(lc.Name, tempSprite);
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
        /// <summary>
        /// Sets an icon from the Global sprite cache keyed by resourceName, or starts an async load
        /// of loadPath through the UI atlas path and lets OnLoadSuccess fill it in. On a hit the
        /// sprite and scale apply at once; on a miss the image keeps its old sprite until the load
        /// completes.
        /// </summary>
        private void LoadImage(Image node, string loadPath, string resourceName, Vector3 iconScale)
        {
            Dictionary<string, Sprite> dictionary = Global.Instance.LoadedImage;
            if (dictionary.ContainsKey(resourceName))
            {
                dictionary.TryGetValue(resourceName, out var value);
                node.sprite = value;
                node.SetNativeSize();
                node.transform.localScale = iconScale;
            }
            else
            {
                LoadContent lc = new LoadContent();
                lc.Node = node;
                lc.Name = resourceName;
                lc.Scale = iconScale;
                GameEntry.Resource.LoadAsset(AssetUtility.GetUIAtlas(loadPath), _loadAssetCallbacks, lc);
            }
        }


        /// <summary>
        /// Writes the fifteen player attributes into _valueText by index, with one format per kind;
        /// every attribute except MaxHp shows "-" when its shown value is zero.
        /// </summary>
        private void RefreshAttribute()
        {
            if (_player == null)
            {
                Debug.LogError("Player is null");
                return;
            }
            List<string> attributeName = new List<string>
            {
                "MaxHp","Armor","Recovery","MoveSpeed","Power","Cooldown",
                "Amount","Area","Duration","BulletSpeed","Luck","Magnitue",
                "Greed","Curse","Growth"
            };
            for (int i = 0; i < attributeName.Count; i++)
            {
                float value = _player.GetAttributeFieldValue(attributeName[i]);
                if (attributeName[i] == "MaxHp")
                {
                    // Shown as a whole number with the fraction dropped: 105.7 shows as 105.
                    value = Mathf.FloorToInt(value);
                    _valueText[i].text = value.ToString();
                }
                else if (attributeName[i] == "Recovery")
                {
                    // Rounded to two decimals: 1.236 becomes 1.24.
                    value = Mathf.Round(value * 100) / 100f;
                    if (value != 0)
                    {
                        _valueText[i].text = value.ToString();
                    }
                    else
                    {
                        _valueText[i].text = "-";
                    }

                }
                else if (attributeName[i] == "Armor" || attributeName[i] == "Amount")
                {
                    // Flat values with a plus sign: 2.6 floors to 2 and shows as "+2".
                    value = Mathf.FloorToInt(value);
                    if (value != 0)
                    {
                        _valueText[i].text = "+" + value.ToString();
                    }
                    else
                    {
                        _valueText[i].text = "-";
                    }
                }
                else if (attributeName[i] == "Cooldown")
                {
                    // Cooldown is a multiplier, shown as a signed percentage. For example, 0.9
                    // gives 0.9 - 1 = -0.1, which becomes -10 and the text "-10%"; 1.1 shows as
                    // "+10%".
                    value = value - 1;
                    value = Mathf.Round(value * 100);
                    if (value != 0)
                    {
                        _valueText[i].text = (value > 0 ? "+" : "") + value.ToString() + "%";
                    }
                    else
                    {
                        _valueText[i].text = "-";
                    }

                }
                else
                {
                    // Other attributes are multipliers around 1 shown as percentages: 1.25 gives
                    // 0.25, then 25 and "+25%"; exactly 1 shows "-".
                    value = value - 1;
                    value = Mathf.Round(value * 100);
                    if (value != 0)
                    {
                        _valueText[i].text = "+" + value.ToString() + "%";
                    }
                    else
                    {
                        _valueText[i].text = "-";
                    }
                }
            }
        }

        private void RefreshTitle()
        {
            TitleText.text =_level.ToString();
        }

        /// <summary>
        /// Opens the evolution tip beside the info button at world position pos: the point is
        /// projected to the screen with the UI camera and mapped into MessContent's local space,
        /// where MessTran is placed. weaponId must be a weapon whose WeaponNeed and EvolveTo rows
        /// exist, since their icons and names are read directly.
        /// </summary>
        private void RefreshTipMessage(int weaponId,Vector3 pos)
        {
            Tip.gameObject.SetActive(true);
            // Uses _camera, which OnOpen sets before any card can be clicked.
            Vector3 screenPoint = RectTransformUtility.WorldToScreenPoint(_camera, pos);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(MessContent, screenPoint, _camera, out Vector2 localPoint);
            MessTran.anchoredPosition = localPoint;
            IDataTable<TBWeaponBase> weapon = GameEntry.DataTable.GetDataTable<TBWeaponBase>();
            IDataTable<TBEquipBase> Equip = GameEntry.DataTable.GetDataTable<TBEquipBase>();
            TBWeaponBase thisweaponData = weapon.GetDataRow(weaponId);
            TBEquipBase needEquip = Equip.GetDataRow(thisweaponData.WeaponNeed);
            TBWeaponBase evoWeapon = weapon.GetDataRow(thisweaponData.EvolveTo);

            string iconName = thisweaponData.Icon;
            string loadIconName = "Public/" + iconName;
            LoadImage(NeedImagee1, loadIconName, iconName, (new Vector3(0.5f, 0.5f, 0.5f)));

            string iconName2 = needEquip.Icon;
            string loadIconName2 = "Public/" + iconName2;
            LoadImage(NeedImagee2, loadIconName2, iconName2, (new Vector3(0.5f, 0.5f, 0.5f)));

            string iconName3 = evoWeapon.Icon;
            string loadIconName3 = "Public/" + iconName3;
            LoadImage(FinalImage, loadIconName3, iconName3, (new Vector3(0.5f, 0.5f, 0.5f)));

            // Builds the tip text from the three names set in fixed phrases.
            DescribeText.text = thisweaponData.Name + "满级，且拥有" + needEquip.Name + "可以在宝箱中将" + evoWeapon.Name + "进化";
        }
        private void OnClickCloseTip()
        {
            Game.PlaySound("UI", 5, false);
            Tip.gameObject.SetActive(false);
        }
        /// <summary>
        /// Hides the video button before the ad is requested, so at most one ad can be asked for
        /// per opening; OnOpen shows it again. Each ad result string comes back through GetReward.
        /// </summary>
        private void OnClickVideo()
        {
            Game.PlaySound("UI", 5, false);
            VideoBtn.gameObject.SetActive(false);
            MelneTec.AdManager.Instance.ShowRewardedAd("10002", MelneTec.ADType.GetNext, (s) => {GetReward(s);});
        }

        /// <summary>
        /// Handles each ad callback string; only AdSuccess changes the panel, the other known cases
        /// only send analytics and unknown strings are ignored.
        /// </summary>
        private void GetReward(string result)
        {
            switch (result)
            {
                case "AdShow":
                    MelneTec.AdManager.Instance.SendRewardAdShowEvent(MelneTec.ADType.GetNext);
                    break;
                case "AdClick":
                    MelneTec.AdManager.Instance.SendRewardAdClickEvent(MelneTec.ADType.GetNext);
                    break;
                case "AdSuccess":
                    // The first roll used up the fallback items, so they are put back as OnOpen
                    // builds them before the reroll.
                    IDataTable<TBItemBase> ItemDT = GameEntry.DataTable.GetDataTable<TBItemBase>();
                    int chickenWeight = int.Parse(ItemDT.GetDataRow(60004).Rarity);
                    _chickenAndGold.Clear();
                    _chickenAndGold.Add(new ToolData { ID = 60004, ToolWeight = chickenWeight });
                    _chickenAndGold.Add(new ToolData { ID = 60006, ToolWeight = int.Parse(ItemDT.GetDataRow(60006).Rarity) + chickenWeight });
                    // Redraws the whole set: RandomTool clears _playerGetTools and ShowTool
                    // destroys the old cards before building new ones.
                    RefreshToolData();
                    MelneTec.AdManager.Instance.SendRewardAdSuccessEvent(MelneTec.ADType.GetNext);
                    break;
                case "AdFail":
                    MelneTec.AdManager.Instance.SendRewardAdFailEvent(MelneTec.ADType.GetNext);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Builds the candidate pools and draws a new card set. tools holds owned weapons and
        /// equipment below MaxLevel with raw weights; totalToolData is the pool with running
        /// totals, chosen by how full the six weapon and six equipment slots are. Maxed items are
        /// left out and already-evolved IDs removed before RandomTool draws.
        /// </summary>
        private void RefreshToolData()
        {
            float random = UnityEngine.Random.Range(0f, 1f);
            // A fourth card comes with chance 1 - 1/Luck: Luck 1 gives 0 and never four cards,
            // Luck 1.25 gives 0.2 and Luck 2 gives 0.5.
            float chance = 1 - 1 / _player.GetAttributeFieldValue("Luck");
            bool isSpecial = random < chance;
            int count = 0;
            if (isSpecial)
            {
                count = 4;
            }
            else
            {
                count = 3;
            }
            Dictionary<int, int> playerWeapons = NowGameData.Instance.GetPlayerWeapon();
            Dictionary<int, int> playerEquip = NowGameData.Instance.GetPlayerEquip();
            List<ToolData> tools = new List<ToolData>();
            List<ToolData> ownToolWeightWeapons = new List<ToolData>();
            List<int> evolutionWeapon = new List<int>();
            List<ToolData> ownToolWeightEquip = new List<ToolData>();
            List<int> evolutionEquip = new List<int>();
            IDataTable<TBWeaponBase> DT = GameEntry.DataTable.GetDataTable<TBWeaponBase>();
            IDataTable<TBEquipBase> equip = GameEntry.DataTable.GetDataTable<TBEquipBase>();

            foreach (var item in playerWeapons)
            {
                TBWeaponBase info = DT.GetDataRow(item.Key);
                // At or above MaxLevel the weapon cannot be upgraded, so it is noted for exclusion
                // rather than offered; MaxLevel is parsed from a table string.
                if (item.Value >= int.Parse(info.MaxLevel))
                {
                    evolutionWeapon.Add(item.Key);
                }
                else
                {
                    ToolData toolData = new ToolData
                    {
                        ID = item.Key,
                        ToolWeight = int.Parse(info.Rarity)
                    };
                    ownToolWeightWeapons.Add(toolData);
                    // Goes into both the per-kind list and tools; both keep raw weights, and the
                    // running totals below are built in new ToolData entries.
                    tools.Add(toolData);
                }
            }
            foreach (var item in playerEquip)
            {
                TBEquipBase info = equip.GetDataRow(item.Key);
                if (item.Value >= int.Parse(info.MaxLevel))
                {
                    evolutionEquip.Add(item.Key);
                }
                else
                {
                    ToolData toolData = new ToolData
                    {
                        ID = item.Key,
                        ToolWeight = int.Parse(info.Rarity)
                    };
                    ownToolWeightEquip.Add(toolData);
                    tools.Add(toolData);
                }
            }
            List<ToolData> totalToolData = new List<ToolData>();
            // Both slot groups full and nothing left to upgrade: only the two fallback items are
            // offered, with the same cumulative weights as in OnOpen.
            if (tools.Count == 0 && playerWeapons.Count >= 6 && playerEquip.Count >= 6)
            {
                IDataTable<TBItemBase> ItemDT = GameEntry.DataTable.GetDataTable<TBItemBase>();
                ToolData toolData1 = new ToolData
                {
                    ID = ItemDT.GetDataRow(60004).Id,
                    ToolWeight = int.Parse(ItemDT.GetDataRow(60004).Rarity)
                };
                ToolData toolData2 = new ToolData
                {
                    ID = ItemDT.GetDataRow(60006).Id,
                    ToolWeight = int.Parse(ItemDT.GetDataRow(60006).Rarity) + toolData1.ToolWeight
                };
                totalToolData.Add(toolData1);
                totalToolData.Add(toolData2);
            }
            else if (playerWeapons.Count >= 6 && playerEquip.Count >= 6)
            {
                // Each entry stores the running total, so raw weights 5, 3 and 2 become totals 5,
                // 8 and 10, the form WeightChooseID expects.
                for (int i = 0; i < ownToolWeightWeapons.Count; i++)
                {
                    ToolData data = new ToolData();
                    if (totalToolData.Count == 0)
                    {
                        data.ID = ownToolWeightWeapons[i].ID;
                        data.ToolWeight = ownToolWeightWeapons[i].ToolWeight;
                    }
                    else
                    {
                        data.ID = ownToolWeightWeapons[i].ID;
                        data.ToolWeight = totalToolData[totalToolData.Count - 1].ToolWeight + ownToolWeightWeapons[i].ToolWeight;
                    }
                    totalToolData.Add(data);
                }
                for (int i = 0; i < ownToolWeightEquip.Count; i++)
                {
                    ToolData data = new ToolData();
                    if (totalToolData.Count == 0)
                    {
                        data.ID = ownToolWeightEquip[i].ID;
                        data.ToolWeight = ownToolWeightEquip[i].ToolWeight;
                    }
                    else
                    {
                        data.ID = ownToolWeightEquip[i].ID;
                        data.ToolWeight = totalToolData[totalToolData.Count - 1].ToolWeight + ownToolWeightEquip[i].ToolWeight;
                    }
                    totalToolData.Add(data);
                }
            }
            else if (playerWeapons.Count >= 6)
            {
                for (int i = 0; i < ownToolWeightWeapons.Count; i++)
                {
                    ToolData data = new ToolData();
                    if (totalToolData.Count == 0)
                    {
                        data.ID = ownToolWeightWeapons[i].ID;
                        data.ToolWeight = ownToolWeightWeapons[i].ToolWeight;
                    }
                    else
                    {
                        data.ID = ownToolWeightWeapons[i].ID;
                        data.ToolWeight = ownToolWeightWeapons[i].ToolWeight + totalToolData[totalToolData.Count - 1].ToolWeight;
                    }
                    totalToolData.Add(data);
                }
                for (int i = 0; i < _toolWeightEquip.Count; i++)
                {
                    if (!evolutionEquip.Contains(_toolWeightEquip[i].ID))
                    {
                        ToolData data = new ToolData();
                        if (totalToolData.Count == 0)
                        {
                            data.ID = _toolWeightEquip[i].ID;
                            data.ToolWeight = _toolWeightEquip[i].ToolWeight;
                        }
                        else
                        {
                            data.ID = _toolWeightEquip[i].ID;
                            data.ToolWeight = _toolWeightEquip[i].ToolWeight + totalToolData[totalToolData.Count - 1].ToolWeight;
                        }
                        totalToolData.Add(data);
                    }
                }
            }
            else if (playerEquip.Count >= 6)
            {
                for (int i = 0; i < ownToolWeightEquip.Count; i++)
                {
                    ToolData data = new ToolData();
                    if (totalToolData.Count == 0)
                    {
                        data.ID = ownToolWeightEquip[i].ID;
                        data.ToolWeight = ownToolWeightEquip[i].ToolWeight;
                    }
                    else
                    {
                        data.ID = ownToolWeightEquip[i].ID;
                        data.ToolWeight = ownToolWeightEquip[i].ToolWeight + totalToolData[totalToolData.Count - 1].ToolWeight;
                    }
                    totalToolData.Add(data);
                }
                for (int i = 0; i < _toolWeightWeapon.Count; i++)
                {
                    if (!evolutionWeapon.Contains(_toolWeightWeapon[i].ID))
                    {
                        ToolData data = new ToolData();
                        if (totalToolData.Count == 0)
                        {
                            data.ID = _toolWeightWeapon[i].ID;
                            data.ToolWeight = _toolWeightWeapon[i].ToolWeight;
                        }
                        else
                        {
                            data.ID = _toolWeightWeapon[i].ID;
                            data.ToolWeight = _toolWeightWeapon[i].ToolWeight + totalToolData[totalToolData.Count - 1].ToolWeight;
                        }
                        totalToolData.Add(data);
                    }
                }
            }
            else
            {
                for (int i = 0; i < _toolWeightWeapon.Count; i++)
                {
                    if (!evolutionWeapon.Contains(_toolWeightWeapon[i].ID))
                    {
                        ToolData data = new ToolData();
                        if (totalToolData.Count == 0)
                        {
                            data.ID = _toolWeightWeapon[i].ID;
                            data.ToolWeight = _toolWeightWeapon[i].ToolWeight;
                        }
                        else
                        {
                            data.ID = _toolWeightWeapon[i].ID;
                            data.ToolWeight = _toolWeightWeapon[i].ToolWeight + totalToolData[totalToolData.Count - 1].ToolWeight;
                        }
                        totalToolData.Add(data);
                    }
                }
                for (int i = 0; i < _toolWeightEquip.Count; i++)
                {
                    if (!evolutionEquip.Contains(_toolWeightEquip[i].ID))
                    {
                        ToolData data = new ToolData();
                        if (totalToolData.Count == 0)
                        {
                            data.ID = _toolWeightEquip[i].ID;
                            data.ToolWeight = _toolWeightEquip[i].ToolWeight;
                        }
                        else
                        {
                            data.ID = _toolWeightEquip[i].ID;
                            data.ToolWeight = _toolWeightEquip[i].ToolWeight + totalToolData[totalToolData.Count - 1].ToolWeight;
                        }
                        totalToolData.Add(data);
                    }
                }
            }
            // IDs the player has already evolved are taken out of the pool; only the first entry
            // with each ID is removed.
            List<int> evoed=NowGameData.Instance.GetPlayerEvoed();
            for (int i = 0; i < evoed.Count; i++)
            {
                for (int j = 0; j < totalToolData.Count; j++)
                {
                    if (totalToolData[j].ID==evoed[i])
                    {
                        totalToolData.RemoveAt(j);
                        break;
                    }
                }
            }
            // tools and totalToolData are new lists built in this call, so RandomTool can remove
            // from them freely.
            RandomTool(count, tools, totalToolData);
        }
        /// <summary>
        /// Applies the chosen card: fires the pickup event with one message, adds one level to the
        /// weapon or equipment record for classes 1 and 2, reports the selection and closes the
        /// panel. Class 3 items go out only in the event. The count checks only log when more than
        /// six are held.
        /// </summary>
        private void OnClickItemBtn(int tid, int toolClass)
        {
            Game.PlaySound("UI", 5, false);
            List<ToolSendMessage> toolSendMessages = new List<ToolSendMessage>();
            ToolSendMessage toolSendMessage = new ToolSendMessage();
            toolSendMessage.Tid = tid;
            toolSendMessage.ToolClass = toolClass;
            toolSendMessages.Add(toolSendMessage);
            GameEntry.Event.Fire(this, GetWeaponAndEquipEventArgs.Create(toolSendMessages, false));
            if (toolClass == 1)
            {
                NowGameData.Instance.AddPlayerWeapon(tid, 1, false);
                if (NowGameData.Instance.GetPlayerWeapon().Count > 6)
                {
                    Debug.LogError("武器越界");
                }
            }
            else if (toolClass == 2)
            {
                NowGameData.Instance.AddPlayerEquip(tid, 1);
                if (NowGameData.Instance.GetPlayerEquip().Count > 6)
                {
                    Debug.LogError("装备越界");
                }
            }
            string weaponInfo = JsonConvert.SerializeObject(NowGameData.Instance.GetPlayerWeapon());
            string equipInfo = JsonConvert.SerializeObject(NowGameData.Instance.GetPlayerEquip());
            string toolsInfo = JsonConvert.SerializeObject(_playerGetTools);
            MelneTec.AdManager.Instance.SendSelectWeaponEvent(NowGameData.Instance.GoldNum, _player.GetPlayerID(), _game.GetScene().SceneId, _level,
                _game.GetScene().GameTime, NowGameData.Instance.KillNum, _playerGetTools.Count, weaponInfo, equipInfo, toolsInfo, tid,_game.HardIndex);
            // Closing runs OnClose, which resumes the game and clears the draw state.
            Close(true);
        }
        
        /// <summary>
        /// Draws up to count IDs into _playerGetTools and then calls ShowTool. The first two come
        /// from GetToolId, which may prefer an owned upgrade from tools; later ones come from the
        /// weighted pool. Each drawn ID is removed from the pool, tools and the fallback list so it
        /// is not offered twice, and an ID of 0 is skipped.
        /// </summary>
        private void RandomTool(int count, List<ToolData> tools, List<ToolData> playerCanChoose)
        {
            // The list normally exists from OnInit; this only covers a missing one.
            if (_playerGetTools == null)
            {
                _playerGetTools = new List<int>();
            }
            else
            {
                _playerGetTools.Clear();
            }
            int id = GetToolId(tools, playerCanChoose, out List<ToolData> tempTools);
            for (int i = 0; i < playerCanChoose.Count; i++)
            {
                if (playerCanChoose[i].ID == id)
                {
                    playerCanChoose.RemoveAt(i);
                    break;
                }
            }
            for (int i = 0; i < tempTools.Count; i++)
            {
                if (tempTools[i].ID == id)
                {
                    tempTools.RemoveAt(i);
                    break;
                }
            }
            for (int i = 0; i < _chickenAndGold.Count; i++)
            {
                if (_chickenAndGold[i].ID == id)
                {
                    _chickenAndGold.RemoveAt(i);
                    break;
                }
            }
            // 0 means no pick was made, so nothing is added.
            if (id != 0)
            {
                _playerGetTools.Add(id);
            }

            // The second draw reuses the same lists; tempTools is the list the first GetToolId
            // call handed back, with the first pick already removed.
            int id2 = GetToolId(tempTools, playerCanChoose, out List<ToolData> tempTools2);
            for (int i = 0; i < playerCanChoose.Count; i++)
            {
                if (playerCanChoose[i].ID == id2)
                {
                    playerCanChoose.RemoveAt(i);
                    break;
                }
            }
            for (int i = 0; i < tempTools.Count; i++)
            {
                if (tempTools[i].ID == id2)
                {
                    tempTools.RemoveAt(i);
                    break;
                }
            }
            for (int i = 0; i < _chickenAndGold.Count; i++)
            {
                if (_chickenAndGold[i].ID == id2)
                {
                    _chickenAndGold.RemoveAt(i);
                    break;
                }
            }
            if (id2 != 0)
            {
                _playerGetTools.Add(id2);
            }
            // Nothing left to draw from, so at most two cards are shown.
            if (playerCanChoose.Count == 0 && _chickenAndGold.Count == 0)
            {
                ShowTool();
                return;
            }
            // From the third card on, picks come only from the pool; when it is empty,
            // WeightChooseID moves in the fallback items first.
            int id3 = WeightChooseID(playerCanChoose, 8);
            for (int i = 0; i < playerCanChoose.Count; i++)
            {
                if (playerCanChoose[i].ID == id3)
                {
                    playerCanChoose.RemoveAt(i);
                    break;
                }
            }
            for (int i = 0; i < _chickenAndGold.Count; i++)
            {
                if (_chickenAndGold[i].ID == id3)
                {
                    _chickenAndGold.RemoveAt(i);
                    break;
                }
            }
            if (id3 != 0)
            {
                _playerGetTools.Add(id3);
            }
            if (playerCanChoose.Count == 0 && _chickenAndGold.Count == 0)
            {
                ShowTool();
                return;
            }

            // The fourth card is drawn only when RefreshToolData rolled count 4 through Luck.
            if (count > 3)
            {
                for (int i = 0; i < playerCanChoose.Count; i++)
                {
                    if (playerCanChoose[i].ID == id3)
                    {
                        playerCanChoose.RemoveAt(i);
                        break;
                    }
                }
                int id4 = WeightChooseID(playerCanChoose, 9);
                if (id4 != 0)
                {
                    _playerGetTools.Add(id4);
                }
            }
            ShowTool();
        }

        /// <summary>
        /// Builds one card per drawn ID after destroying the previous cards. Each ID is looked up
        /// in the weapon table, then equipment, then items, which sets ToolClass 1, 2 or 3. A card
        /// shows the level the pick would reach, marks items not yet owned, and shows an info
        /// button when taking it can lead to an evolution.
        /// </summary>
        private void ShowTool()
        {
            IDataTable<TBWeaponBase> DT = GameEntry.DataTable.GetDataTable<TBWeaponBase>();
            IDataTable<TBEquipBase> equip = GameEntry.DataTable.GetDataTable<TBEquipBase>();
            IDataTable<TBItemBase> item = GameEntry.DataTable.GetDataTable<TBItemBase>();
            Dictionary<int, int> playerWeapons = NowGameData.Instance.GetPlayerWeapon();
            Dictionary<int, int> playerEquip = NowGameData.Instance.GetPlayerEquip();
            if (_items != null)
            {
                for (int i = 0; i < _items.Count; i++)
                {
                    Destroy(_items[i].ItemEntity);
                }
            }
            for (int i = 0; i < _playerGetTools.Count; i++)
            {
                GameObject gameObject = Instantiate(Item, ItemContent.transform);
                Text nameText = gameObject.transform.Find("Name").GetComponent<Text>();
                Button infoBtn = gameObject.transform.Find("EvoSign").GetComponent<Button>();
                Image image = gameObject.transform.Find("Icon").GetComponent<Image>();
                Text text = gameObject.transform.Find("Describe").GetComponent<Text>();
                Text iconText = gameObject.transform.Find("Icon/Text").GetComponent<Text>();
                GameObject signObj = gameObject.transform.Find("Icon/Sign").gameObject;
                gameObject.SetActive(true);
                LevelItem levelItem = new LevelItem();
                levelItem.ItemID = _playerGetTools[i];
                levelItem.NameText = nameText;
                levelItem.ItemMessage = infoBtn;
                levelItem.ItemImage = image;
                levelItem.DescribeText = text;
                levelItem.ItemEntity = gameObject;
                levelItem.ItemButton = gameObject.GetComponent<Button>();
                levelItem.LevelText = iconText;
                levelItem.NewSign = signObj;

                TBWeaponBase weaponInfo = DT.GetDataRow(_playerGetTools[i]);
                if (weaponInfo != null)
                {
                    levelItem.ToolClass = 1;
                    levelItem.Name = weaponInfo.Name;
                    // The card shows the level the weapon would reach: owned at level 2 gives 3
                    // and hides the new sign; not owned gives 1 and shows it.
                    int currentLevel = 1;
                    if (playerWeapons.TryGetValue(_playerGetTools[i], out int level))
                    {
                        currentLevel = level + 1;
                        levelItem.NewSign.SetActive(false);
                    }
                    else
                    {
                        levelItem.NewSign.SetActive(true);
                    }
                    levelItem.level = currentLevel;
                    // Desc holds one text per level separated by '|'. With "a|b|c", level 2 picks
                    // "b"; level 4 exceeds the three parts, is logged and shows the last part "c".
                    string[] describe = DT.GetDataRow(_playerGetTools[i]).Desc.Split('|');
                    if (describe.Length < currentLevel)
                    {
                        Debug.LogError(levelItem.ItemID + "+" + describe.Length + "+" + currentLevel);
                        levelItem.Describe = describe[describe.Length - 1];
                    }
                    else
                    {
                        levelItem.Describe = describe[currentLevel - 1];
                    }

                    //进化信息
                    TBWeaponBase thisweaponData = DT.GetDataRow(_playerGetTools[i]);
                    // The info button shows only when this upgrade reaches MaxLevel, the weapon
                    // has an evolution, the player owns the equipment it needs and the evolved
                    // weapon has Skillseection 1.
                    if (int.Parse(thisweaponData.MaxLevel) <= currentLevel && thisweaponData.EvolveTo > 0)
                    {
                        int needEquipId = thisweaponData.WeaponNeed;
                        TBWeaponBase weaponData = DT.GetDataRow(thisweaponData.EvolveTo);
                        if (playerEquip.ContainsKey(needEquipId) && DT.GetDataRow(thisweaponData.EvolveTo).Skillseection == 1)
                        {
                            string thisWeapon = DT.GetDataRow(levelItem.ItemID).Name;
                            string needEquip = equip.GetDataRow(needEquipId).Name;
                            levelItem.ItemMessage.gameObject.SetActive(true);
                            // levelItem is declared inside the loop, so each lambda captures its
                            // own card's ID and button.
                            levelItem.ItemMessage.onClick.AddListener(() => { RefreshTipMessage(levelItem.ItemID, levelItem.ItemMessage.transform.position); });
                        }
                        else
                        {
                            levelItem.ItemMessage.gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        levelItem.ItemMessage.gameObject.SetActive(false);
                    }
                        
                        
                    //结束

                    string iconName = DT.GetDataRow(_playerGetTools[i]).Icon;
                    string loadIconName = "Public/" + iconName;
                    LoadImage(levelItem.ItemImage, loadIconName, iconName, (new Vector3(1, 1, 1)));
                }
                else
                {
                    TBEquipBase equipInfo = equip.GetDataRow(_playerGetTools[i]);
                    if (equipInfo != null)
                    {
                        levelItem.ToolClass = 2;
                        levelItem.Name = equipInfo.Name;
                        int currentLevel = 1;
                        if (playerEquip.TryGetValue(_playerGetTools[i], out int level))
                        {
                            currentLevel = level + 1;
                            levelItem.NewSign.SetActive(false);
                        }
                        else
                        {
                            levelItem.NewSign.SetActive(true);
                        }
                        levelItem.level = currentLevel;
                        // Equipment uses its whole Desc, with no per-level split.
                        levelItem.Describe = equipInfo.Desc;

                        //进化信息
                        int needId = 0;
                        // RelatedWeapon is an ID string that may be empty; needId then stays 0 and
                        // the owned-weapon lookup below uses 0.
                        if (equipInfo.RelatedWeapon!="")
                        {
                            needId = int.Parse(equipInfo.RelatedWeapon);
                        }
                        // For equipment the hint needs the related weapon owned at MaxLevel; level
                        // is reused here to hold that weapon's level.
                        if (playerWeapons.TryGetValue(needId, out level))
                        {
                            TBWeaponBase needWeapon = DT.GetDataRow(needId);
                            TBWeaponBase weaponData = DT.GetDataRow(int.Parse(equipInfo.EvolveWeapon));
                            if (int.Parse(needWeapon.MaxLevel) <= level && weaponData.Skillseection == 1)
                            {
                                string thisWeapon = DT.GetDataRow(needId).Name;
                                string needEquip = equip.GetDataRow(levelItem.ItemID).Name;
                                levelItem.ItemMessage.gameObject.SetActive(true);
                                // The tip opens for the related weapon, not for the equipment on
                                // the card.
                                levelItem.ItemMessage.onClick.AddListener(() => { RefreshTipMessage(needId, levelItem.ItemMessage.transform.position); });
                            }
                            else
                            {
                                levelItem.ItemMessage.gameObject.SetActive(false);
                            }
                        }
                        else
                        {
                            levelItem.ItemMessage.gameObject.SetActive(false);
                        }


                        //结束
                        string iconName = equipInfo.Icon;
                        string loadIconName = "Public/" + iconName;
                        LoadImage(levelItem.ItemImage, loadIconName, iconName, (new Vector3(1, 1, 1)));
                    }
                    else
                    {
                        // An ID found in neither the weapon nor the equipment table is treated as
                        // an item from TBItemBase: level 1, no new sign and no info button.
                        levelItem.NewSign.SetActive(false);
                        levelItem.level = 1;
                        TBItemBase itemData = item.GetDataRow(_playerGetTools[i]);
                        if (itemData == null)
                        {
                            Debug.LogError(_playerGetTools[i]);
                        }
                        levelItem.ToolClass = 3;
                        levelItem.Name = itemData.Name;
                        levelItem.Describe = itemData.Desc;
                        levelItem.ItemMessage.gameObject.SetActive(false);
                        string iconName = itemData.Icon;
                        string loadIconName = "Public/" + iconName;
                        LoadImage(levelItem.ItemImage, loadIconName, iconName, (new Vector3(1, 1, 1)));
                    }
                }
                // levelItem is a fresh local per iteration, so the click hands this card's own ID
                // and class to OnClickItemBtn.
                levelItem.ItemButton.onClick.RemoveAllListeners();
                levelItem.ItemButton.onClick.AddListener(() => { OnClickItemBtn(levelItem.ItemID, levelItem.ToolClass); });
                levelItem.Init();
                _items.Add(levelItem);
            }
        }

        /// <summary>
        /// Draws one ID. With owned upgrades in tools, a roll below chance picks from tools by raw
        /// weight and removes the pick; otherwise the pool is used through WeightChooseID. With no
        /// tools it draws from the pool, and with both empty from the fallback list. tempTools
        /// hands back tools, or a new empty list in the last case.
        /// </summary>
        private int GetToolId(List<ToolData> tools, List<ToolData> playerCanChoose, out List<ToolData> tempTools)
        {
            if (tools.Count > 0)
            {
                float random = UnityEngine.Random.Range(0f, 1f);
                int qualityIndex = 0;
                if (_level / 2 == 0)
                {
                    qualityIndex = 2;
                }
                else
                {
                    qualityIndex = 1;
                }
                // With Luck 1 this gives 1 + 0.3 - 1 = 0.3 for qualityIndex 1 and 0.6 for
                // qualityIndex 2; higher Luck raises the chance of an owned upgrade, and a chance
                // above 1 always picks from tools.
                float chance = 1 + 0.3f * qualityIndex - 1 / _player.GetAttributeFieldValue("Luck");
                if (random < chance)
                {
                    // tools holds raw weights: the roll runs over their sum, and the loop picks the
                    // entry whose share holds the roll, defaulting to index 0.
                    int total = 0;
                    for (int i = 0; i < tools.Count; i++)
                    {
                        total += tools[i].ToolWeight;
                    }
                    int weight = UnityEngine.Random.Range(0, total);
                    int id = 0;
                    int index = 0;
                    // Weights 4 and 6 give a total of 10; a roll of 5 leaves 1 after the first
                    // entry and -5 after the second, so index 1 is picked.
                    for (int i = 0; i < tools.Count; i++)
                    {
                        weight -= tools[i].ToolWeight;
                        if (weight < 0)
                        {
                            index = i;
                            id = tools[i].ID;
                            break;
                        }
                    }
                    // Removing the pick here keeps the same tool from coming out of tools twice.
                    tools.RemoveAt(index);
                    tempTools = tools;
                    return id;
                }
                else
                {
                    tempTools = tools;
                    return WeightChooseID(playerCanChoose, 3);
                }
            }
            else if (tools.Count == 0 && playerCanChoose.Count != 0)
            {
                tempTools = tools;
                return WeightChooseID(playerCanChoose, 2);
            }
            else
            {
                // The fallback list already holds running totals, which is the form WeightChooseID
                // reads.
                tempTools = new List<ToolData>();
                return WeightChooseID(_chickenAndGold, 1);
            }
        }

        /// <summary>
        /// toolWeight must hold running totals in ascending order. If it is empty, the fallback
        /// items are moved into it and the fallback list is emptied. If both are empty, reading
        /// toolWeight[0] throws. The index argument is not used.
        /// </summary>
        private int WeightChooseID(List<ToolData> toolWeight, int index)
        {
            // Once moved in, the fallback items sit only in toolWeight, where the caller's
            // removals after each pick apply to them.
            if (toolWeight.Count == 0 && _chickenAndGold.Count != 0)
            {
                for (int i = 0; i < _chickenAndGold.Count; i++)
                {
                    toolWeight.Add(_chickenAndGold[i]);
                }
                _chickenAndGold.Clear();
            }
            int id = 0;
            // For example, with totals of 3, 8 and 10, a roll is drawn from 0 to 9. A roll of 0 to
            // 2 picks the first entry, 3 to 7 the second and 8 or 9 the last.
            int weight = UnityEngine.Random.Range(0, toolWeight[toolWeight.Count - 1].ToolWeight);
            // Picks the first entry whose running total exceeds the roll; the roll is below the
            // last total, so with ascending totals some entry always matches.
            for (int i = 0; i < toolWeight.Count; i++)
            {
                if (weight < toolWeight[i].ToolWeight)
                {
                    id = toolWeight[i].ID;
                    break;
                }
            }
            return id;
        }
    }
}
