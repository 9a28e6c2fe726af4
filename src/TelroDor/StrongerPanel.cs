/*
 * Lists talents that can be upgraded with gold. Each TBTalent row whose Talentseection is not 0
 * gets a tile with name and icon, plus one level pip per entry of its '|'-separated Price string.
 * Pips are lit up to the level stored in Global.Instance.GetTalents. Selecting a tile fills the
 * shared detail area with icon, name and description, and either the next price with a level-up
 * button or the max marker. LevelUp spends gold locally and in Global, adds one talent level,
 * reports the change, and refreshes the detail area and each tile's affordable marker. _items,
 * _chooseId and _golds are the state these steps share.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameFramework.Resource;
using GameFramework.DataTable;

namespace TelroDor
{
    public class StrongerPanel : UGuiForm
    {
        public GameObject Item;
        public Transform ItemContent;
        public Button CloseBtn;
        public GameObject MessageEntity;
        public Text PlayerGold;            //玩家拥有的金币
        /// <summary>
        /// Tiles in creation order. Each entry's id equals its index here, which OnClickItemBtn
        /// relies on when it reads _items[btnId].
        /// </summary>
        private List<ItemMessage> _items;
        private string[] _tools;

        /// <summary>
        /// Index in _items of the selected tile. OnClickItemBtn sets it and LevelUp reads it.
        /// </summary>
        private int _chooseId;
        /// <summary>
        /// Detail-area widgets, looked up once in OnInit because MessageEntity is not rebuilt
        /// between opens.
        /// </summary>
        private ChooseMessage _chooseMessage;

        /// <summary>
        /// Working copy of the player's gold, read from Global on open. LevelUp lowers it and
        /// writes it back, and every price check compares against it.
        /// </summary>
        private int _golds;
        private LoadAssetCallbacks _loadAssetCallbacks;
        /// <summary>
        /// Only OnInit sets this true, so only the first selection after the form is created is
        /// silent. Later opens play the sound on the automatic first click.
        /// </summary>
        private bool _isDefault;
        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            _loadAssetCallbacks = new LoadAssetCallbacks(OnLoadSuccess, OnLoadFailed);
            _items = new List<ItemMessage>();
            CloseBtn.onClick.AddListener(OnClickCloseBtn);
            _chooseMessage = new ChooseMessage();
            // These paths must exist under MessageEntity, or OnInit throws.
            Image icon = MessageEntity.transform.Find("Describe/IconBg/Icon").GetComponent<Image>();
            Text name = MessageEntity.transform.Find("Describe/Name").GetComponent<Text>();
            Text describe = MessageEntity.transform.Find("Describe/Text").GetComponent<Text>();
            Button levelUpBtn = MessageEntity.transform.Find("LevelUp").GetComponent<Button>();
            GameObject maxEntity = MessageEntity.transform.Find("Max").gameObject;
            Text goldText = MessageEntity.transform.Find("LevelUp/Text").GetComponent<Text>();
            _chooseMessage.Icon = icon;
            _chooseMessage.Name = name;
            _chooseMessage.Describe = describe;
            _chooseMessage.LevelUpBtn = levelUpBtn;
            _chooseMessage.MaxEntity = maxEntity;
            _chooseMessage.GoldText = goldText;
            _isDefault = true;
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            IDataTable<TBTalent> table = GameEntry.DataTable.GetDataTable<TBTalent>();
            TBTalent[] rows = table.GetAllDataRows();
            Dictionary<int, int> talentDic = Global.Instance.GetTalents();
            for(int i=0;i<rows.Length;i++)
            {
                // Rows with Talentseection 0 are skipped. The rest become tiles in the order
                // GetAllDataRows returns them.
                if (rows[i].Talentseection != 0)
                {
                    ItemMessage mes = new ItemMessage();
                    GameObject itemEntity = Object.Instantiate(Item, ItemContent);
                    Text itemName = itemEntity.transform.Find("Text").GetComponent<Text>();
                    Image toolImage = itemEntity.transform.Find("ToolBg/Image").GetComponent<Image>();
                    GameObject sign = itemEntity.transform.Find("Sign").gameObject;
                    GameObject noHave = itemEntity.transform.Find("Level/NoHave").gameObject;
                    GameObject chooseEntity = itemEntity.transform.Find("Choose").gameObject;
                    sign.SetActive(false);
                    #region 初始化item
                    // A Price of "100|200|300" gives a Cost of length 3, which means three pips
                    // and a maximum level of 3.
                    mes.Cost = rows[i].Price.Split(new char[] { '|' });
                    mes.TalentID = rows[i].Id;

                    for(int l=0;l<mes.Cost.Length;l++)
                    {
                        // Each pip is a copy of the hidden NoHave template placed beside it. Its
                        // Have child is the lit state and is stored in signs, so signs[k] stands
                        // for level k+1.
                        GameObject noHaveEntity = Object.Instantiate(noHave, noHave.transform.parent);
                        GameObject haveEntity = noHaveEntity.transform.Find("Have").gameObject;
                        noHaveEntity.SetActive(true);
                        haveEntity.SetActive(false);
                        mes.signs.Add(haveEntity);
                    }
                    int level;
                    // A talent missing from the saved dictionary starts at level 0. A stored level
                    // 2 lights signs[0] and signs[1].
                    if (talentDic.TryGetValue(mes.TalentID, out level))
                    {
                        mes.Level = level;
                        for(int j=0;j<level;j++)
                        {
                            mes.signs[j].SetActive(true);
                        }

                    }
                    else
                        mes.Level = 0;

                    string iconName = rows[i].Icon;
                    string loadPath = "Public/" + iconName;
                    LoadImage(toolImage, loadPath, iconName, new Vector3(0.5f, 0.5f, 0.5f));
                    itemEntity.SetActive(true);
                    // id is assigned before Add, so it equals the index this entry takes in
                    // _items.
                    mes.id = _items.Count;
                    mes.ItemEntity = itemEntity;
                    mes.ToolName = itemName;
                    mes.ToolImage = toolImage;
                    mes.sign = sign;
                    mes.Describe = rows[i].Desc;
                    mes.Name = rows[i].Name;
                    mes.ToolName.text = mes.Name;
                    mes.IconName = iconName;
                    mes.ChooseEntity = chooseEntity;
                    // mes is declared inside the if body, so each lambda captures its own tile's
                    // id.
                    itemEntity.GetComponent<Button>().onClick.AddListener(() => { OnClickItemBtn(mes.id); });
                    _items.Add(mes);
                    #endregion
                }
            }

            // Gold is read before the first-tile click because RefreshInfo, run by that click,
            // compares prices with _golds.
            _golds = Global.Instance.GetPlayerGold;
            PlayerGold.text = _golds.ToString();
            // Needs at least one talent with a nonzero Talentseection. With none, _items is empty
            // and this line throws.
            _items[0].ItemEntity.GetComponent<Button>().onClick.Invoke();
            RefreshLevelUp();
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
            // Pips were cloned under each tile's Level node, so destroying the tile roots removes
            // them as well.
            CleanEntities();
        }
        #region 回调函数
        /// <summary>
        /// Applies a finished load to the target Image. The new sprite is cached in
        /// Global.Instance.LoadedImage under LoadContent.Name. The ContainsKey check avoids
        /// Dictionary.Add throwing when the same name, for example a tile icon and the detail icon,
        /// finished loading twice.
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
        /// Reached only through the listener RefreshInfo attaches when _golds covers the cost. The
        /// pip at the current Level is lit before Level is incremented, so level 1 lights signs[1]
        /// and becomes 2. RefreshInfo then shows the next price or the max marker against the
        /// reduced gold. Gold and talent level are saved, the events report the new gold and the
        /// level change from Level-1 to Level, and RefreshLevelUp updates every tile's marker.
        /// </summary>
        private void LevelUp(int cost)
        {
            Game.PlaySound("UI", 5, false);
            _items[_chooseId].signs[_items[_chooseId].Level].SetActive(true);
            _golds -= cost;
            PlayerGold.text = _golds.ToString();
            _items[_chooseId].Level++;
            RefreshInfo(_items[_chooseId]);
            Global.Instance.GetPlayerGold = _golds;
            Global.Instance.AddPlayerTalent(_items[_chooseId].TalentID, 1);
            MelneTec.AdManager.Instance.SendGoldChangeEvent(Global.Instance.GetPlayerGold, 20001);
            MelneTec.AdManager.Instance.SendEnhanceEvent(Global.Instance.GetPlayerGold, _items[_chooseId].TalentID.ToString(), _items[_chooseId].Level - 1,_items[_chooseId].Level);
            RefreshLevelUp();
        }

        /// <summary>
        /// Opens OpenGamePanel before closing this form, and OnClose then destroys the tiles.
        /// </summary>
        private void OnClickCloseBtn()
        {
            Game.PlaySound("UI", 5, false);
            GameEntry.UI.OpenUIForm(AssetUtility.GetUIFormAsset("OpenGamePanel"), Constant.UIGroupNames.DefaultGroup, true);
            Close(true);
        }
        private void CleanEntities()
        {
            if (_items != null)
            {
                for (int i = 0; i < _items.Count; i++)
                {
                    Object.Destroy(_items[i].ItemEntity);
                }
                _items.Clear();
            }
        }
        /// <summary>
        /// Shows the Choose frame only on the tile whose id matches and hides it on all others,
        /// then fills the detail area from that tile.
        /// </summary>
        private void OnClickItemBtn(int btnId)
        {
            if (!_isDefault)
            {
                Game.PlaySound("UI", 5, false);
            }
            _isDefault = false;
            for(int i=0;i<_items.Count;i++)
            {
                if (_items[i].id == btnId)
                    _items[i].ChooseEntity.SetActive(true);
                else
                    _items[i].ChooseEntity.SetActive(false);
            }
            RefreshMessage(_items[btnId]);
            _chooseId = btnId;
        }

        /// <summary>
        /// The detail icon goes through the same cache as the tiles, but at scale 1 instead of 0.5.
        /// </summary>
        private void RefreshMessage(ItemMessage mess)
        {
            string iconName = mess.IconName;
            string loadPath = "Public/" + iconName;
            LoadImage(_chooseMessage.Icon, loadPath, iconName, new Vector3(1, 1, 1));
            _chooseMessage.Name.text = mess.Name;
            _chooseMessage.Describe.text = mess.Describe;
            RefreshInfo(mess);
        }

        /// <summary>
        /// At max level the marker replaces the button. Otherwise the price is shown, the button's
        /// listeners are cleared so it never keeps a previously selected tile's action, and LevelUp
        /// is attached only when _golds covers the price; an unaffordable price shows in red.
        /// int.Parse throws if a price entry is not an integer.
        /// </summary>
        private void RefreshInfo(ItemMessage mess)
        {
            if (mess.Level >= mess.Cost.Length)
            {
                _chooseMessage.MaxEntity.SetActive(true);
                _chooseMessage.LevelUpBtn.gameObject.SetActive(false);
            }
            else
            {
                _chooseMessage.MaxEntity.SetActive(false);
                _chooseMessage.LevelUpBtn.gameObject.SetActive(true);
                string cost = "";
                // Level n buys level n+1 at Cost[n], so "100|200|300" charges 100, 200 and 300.
                cost = mess.Cost[mess.Level];
                _chooseMessage.GoldText.text = cost;
                if (_golds >= int.Parse(cost))
                {
                    _chooseMessage.GoldText.color = Color.white;
                    _chooseMessage.LevelUpBtn.onClick.RemoveAllListeners();
                    _chooseMessage.LevelUpBtn.onClick.AddListener(() => { LevelUp(int.Parse(cost)); });
                }
                else
                {
                    _chooseMessage.GoldText.color = Color.red;
                    _chooseMessage.LevelUpBtn.onClick.RemoveAllListeners();
                }
            }
        }

        /// <summary>
        /// Sets each item's affordable marker using the same price rule as RefreshInfo: level n buys
        /// level n+1 at Cost[n], and an item at max level is never marked.
        /// </summary>
        public void RefreshLevelUp()
        {
            if (_items == null || _items.Count == 0)
                return;
            for (int i=0;i<_items.Count;i++)
            {
                if (_items[i].Level < _items[i].Cost.Length && _golds >= int.Parse(_items[i].Cost[_items[i].Level]))
                {
                    _items[i].sign.SetActive(true);
                }
                else
                    _items[i].sign.SetActive(false);
            }
        }

        /// <summary>
        /// A cache hit is applied at once. On a miss, Name goes on LoadContent so OnLoadSuccess can
        /// cache the sprite under the bare icon name.
        /// </summary>
        private void LoadImage(Image node, string loadPath, string resourceName, Vector3 imageScale)
        {
            var images = Global.Instance.LoadedImage;
            if (images.ContainsKey(resourceName))
            {
                Sprite sprite;
                images.TryGetValue(resourceName, out sprite);
                node.sprite = sprite;
                node.SetNativeSize();
                node.transform.localScale = imageScale;
                return;
            }
            LoadContent loadContent = new LoadContent();
            loadContent.Node = node;
            loadContent.Scale = imageScale;
            loadContent.Name = resourceName;
            GameEntry.Resource.LoadAsset(AssetUtility.GetUIAtlas(loadPath), _loadAssetCallbacks, loadContent);
        }

        private Vector3 _imageScale = new Vector3(1, 1, 1);

        /// <summary>
        /// Detail-area widgets shared by every tile selection and by LevelUp.
        /// </summary>
        private class ChooseMessage
        {
            public Image Icon;
            public Text Name;
            public Text Describe;
            public Button LevelUpBtn;
            public GameObject MaxEntity;
            public Text GoldText;
        }

        /// <summary>
        /// Per-talent tile state. Level is the owned level and indexes both Cost and signs, and
        /// sign is the affordable marker set by RefreshLevelUp.
        /// </summary>
        private class ItemMessage
        {
            public int id;               //天赋的下标
            public int TalentID;
            public GameObject ItemEntity;
            public Text ToolName;
            public string Name;
            public Image ToolImage;
            public int Level;
            public string[] Cost;
            public GameObject sign;
            public List<GameObject> signs = new List<GameObject>();
            public string Describe;
            public string IconName;
            public GameObject ChooseEntity;
        }
    }
}
