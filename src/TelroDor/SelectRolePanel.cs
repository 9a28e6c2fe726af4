/*
 * Builds one selectable tile per key in Global.Instance.GetPlayerRole and fills each tile's name
 * and description from the character table. Each tile also shows the role icon and the icon of
 * that role's starting weapon. Enter fires an enter-battle event carrying the chosen RoleID and
 * opens the map panel. OnInit wires the buttons and the load callbacks once. OnOpen builds the
 * tiles and then clicks the first one, so OnClickBtn highlights it without a sound. OnClose
 * destroys every tile. Icons come from Global.Instance.LoadedImage on a cache hit and otherwise
 * load asynchronously, landing in OnLoadSuccess through the LoadContent passed as user data.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameFramework.Resource;
using GameFramework.DataTable;

namespace TelroDor
{
    public class SelectRolePanel : UGuiForm
    {
        /// <summary>
        /// Template tile cloned under ItemsContent. It must contain Bg1, Bg2, HeadPhoto/RolPhoto,
        /// HeadPhoto/Weapon, Describe and Describe/Text, and carry a Button, or OnOpen throws while
        /// wiring the clone.
        /// </summary>
        public GameObject Item;
        public GameObject ItemsContent;
        public Button EnterBtn;
        public Button CloseBtn;
        /// <summary>
        /// Reset to 0 on each open before the first tile is selected. OnClickBtn returns early
        /// when the clicked role already equals RoleID.
        /// </summary>
        public int RoleID;     //按钮点击选择时候的角色ID
        /// <summary>
        /// Created once in OnInit and reused by every asynchronous icon load. Each load carries its
        /// own LoadContent, so overlapping loads still reach their own Image.
        /// </summary>
        private LoadAssetCallbacks _loadAssetCallbacks;

        /// <summary>
        /// Tiles of the current open. OnClickBtn searches this list for the previously selected
        /// role, and CleanEntity empties it on close so the next open starts from nothing.
        /// </summary>
        private List<SelectRole> _roles; //存储头像组件
        /// <summary>
        /// Set in OnInit and again on each open, so the first selection of each open is silent.
        /// </summary>
        private bool isDefault;     //第一次选中
        /// <summary>
        /// Runs once per form instance, so the button listeners added here are not stacked again
        /// when the panel reopens.
        /// </summary>
        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            _loadAssetCallbacks = new LoadAssetCallbacks(OnLoadSuccess, OnLoadFailed);
            CloseBtn.onClick.AddListener(OnClickClose);
            EnterBtn.onClick.AddListener(OnClickEnter);
            _roles = new List<SelectRole>();
            isDefault = true;

        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            IDataTable<TBCharacterBase> tableCharacterBase = GameEntry.DataTable.GetDataTable<TBCharacterBase>();
            IDataTable<TBWeaponBase> tableTBWeaponBase = GameEntry.DataTable.GetDataTable<TBWeaponBase>();
            // Only the keys are used, so every entry gets a tile whatever its bool value.
            // HasRoleUnlock later decides which LoadImage calls are made.
            Dictionary<int, bool> playerRoles = Global.Instance.GetPlayerRole();
            List<int> roleIds = new List<int>();
            foreach(var role in playerRoles)            //存储已经解锁的角色
            {
                roleIds.Add(role.Key);
            }
            // Tiles follow the dictionary's enumeration order, so _roles[0], the tile
            // auto-selected at the end of OnOpen, belongs to the first key enumerated.
            for (int i=0; i<roleIds.Count; i++)           //创建具体的头像实例
            {
                GameObject itemEntity = Object.Instantiate(Item, ItemsContent.transform);
                GameObject bg1 = itemEntity.transform.Find("Bg1").gameObject;
                GameObject bg2 = itemEntity.transform.Find("Bg2").gameObject;
                Image rolePhoto = itemEntity.transform.Find("HeadPhoto/RolPhoto").GetComponent<Image>();
                Image weaponPhoto = itemEntity.transform.Find("HeadPhoto/Weapon").GetComponent<Image>();
                Text name = itemEntity.transform.Find("Describe").GetComponent<Text>();
                Text describe = itemEntity.transform.Find("Describe/Text").GetComponent<Text>();
                Button itemBtn = itemEntity.GetComponent<Button>();
                itemEntity.SetActive(true);
                SelectRole sr = new SelectRole();
                sr.ItemEntity = itemEntity;
                sr.RoleID = roleIds[i];
                sr.RolePhoto = rolePhoto;
                sr.WeaponPhoto = weaponPhoto;
                sr.Name = name;
                sr.Describe = describe;
                sr.ItemBtn = itemBtn;
                sr.Bg1 = bg1;
                sr.Bg2 = bg2;
                // sr is declared inside the loop body, so each lambda captures its own tile's
                // entry rather than the last one built.
                sr.ItemBtn.onClick.AddListener(()=> { OnClickBtn(sr); });
                _roles.Add(sr);
            }
            for(int i=0;i<_roles.Count;i++)                       //设置每个创建的角色头像信息
            {
                // Text comes from the character row. The weapon icon comes from the weapon-table
                // row named by that character's InitialWeapon.
                TBCharacterBase rowCha = tableCharacterBase.GetDataRow(_roles[i].RoleID);
                _roles[i].Name.text = rowCha.Name;
                _roles[i].Describe.text = rowCha.Desc;
                // Both branches build the same paths and load the same icons. The locked branch
                // only passes false as LoadImage's last argument.
                if (Global.Instance.HasRoleUnlock(_roles[i].RoleID))
                {
                    // The load path is "Public/" plus the icon name, resolved through
                    // AssetUtility.GetUIAtlas, while the bare icon name is the cache key. For an
                    // Icon of "Hero1" the path is "Public/Hero1" and the key is "Hero1".
                    string roleLoadPath = "Public/" + rowCha.Icon;

                    TBWeaponBase rowWe = tableTBWeaponBase.GetDataRow(rowCha.InitialWeapon);
                    string weaponLoadPath = "Public/"+rowWe.Icon;
                    // Scale is applied after SetNativeSize. The portrait keeps its native pixel
                    // size and the weapon badge shows at half of its own.
                    LoadImage(_roles[i].RolePhoto,roleLoadPath,rowCha.Icon, new Vector3(1, 1, 1));
                    LoadImage(_roles[i].WeaponPhoto,weaponLoadPath,rowWe.Icon,new Vector3(0.5f, 0.5f, 0.5f));
                }
                else
                {
                    string roleLoadPath = "Public/" + rowCha.Icon;
                    TBWeaponBase rowWe = tableTBWeaponBase.GetDataRow(rowCha.InitialWeapon);
                    string weaponLoadPath = "Public/"+rowWe.Icon;

                    LoadImage(_roles[i].RolePhoto, roleLoadPath,rowCha.Icon, new Vector3(1, 1, 1),false);
                    LoadImage(_roles[i].WeaponPhoto, weaponLoadPath,rowWe.Icon, new Vector3(0.5f, 0.5f, 0.5f),false);
                }
            }
            // Simulates a click on the first tile so one role is always highlighted on open. This
            // throws if the role dictionary is empty. isDefault suppresses the click sound. RoleID
            // is cleared first, so a role chosen on an earlier open does not make the click return
            // early and leave the new tiles unhighlighted.
            RoleID = 0;
            isDefault = true;
            _roles[0].ItemBtn.onClick.Invoke();
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
        }

        /// <summary>
        /// Pairs with the Instantiate calls in OnOpen. Without this cleanup, each reopen would add
        /// another full set of tiles next to the old ones.
        /// </summary>
        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
            CleanEntity();
        }

        #region 加载图片回调函数
        /// <summary>
        /// Applies a finished asynchronous load to the Image stored in userData. A Texture2D is
        /// wrapped in a new Sprite covering the whole texture with a centred pivot, a Sprite is
        /// used as it is, and any other asset is logged as an error. SetNativeSize runs before the
        /// stored scale is applied.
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
            // The as-cast followed by UnityEngine.Object's bool conversion is false both for
            // assets of another type and for destroyed objects.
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
            }
            else
            {
                Debug.LogError("GetToolPanel tempSprite is null");
            }
        }
        /// <summary>
        /// Only logs the asset name. The target Image keeps whatever sprite it already had.
        /// </summary>
        private void OnLoadFailed(string assetName, LoadResourceStatus status, string errorMessage, object userData)
        {
            Debug.Log("加载失败+" + assetName);
        }
        #endregion
        /// <summary>
        /// The event is fired before Close, so RoleID still holds the current selection when it is
        /// read.
        /// </summary>
        private void OnClickEnter()
        {
            Game.PlaySound("UI", 5, false);
            GameEntry.Event.Fire(this, EnterBattleEventArgs.Create(RoleID,0,0,false));
            GameEntry.UI.OpenUIForm(AssetUtility.GetUIFormAsset("SelectMapPanel"), Constant.UIGroupNames.TipGroup, true);
            Close(true);
        }
        private void OnClickClose()
        {
            Game.PlaySound("UI", 5, false);
            Close(true);
        }
        /// <summary>
        /// Destroys each tile's GameObject, and the listeners attached in OnOpen go with their
        /// buttons. Destroy takes effect at the end of the frame, but the list is emptied at once.
        /// </summary>
        private void CleanEntity()
        {
            if (_roles != null)
            {
                for(int i=0;i<_roles.Count;i++)
                {
                    Object.Destroy(_roles[i].ItemEntity);
                }
                _roles.Clear();
            }
        }
        /// <summary>
        /// Clicking the current role does nothing. Otherwise the previous tile goes back to Bg1 at
        /// scale 1, and the new tile gets Bg2 at scale 1.15. The first call on each open skips the
        /// sound and the reset because no tile has been highlighted yet.
        /// </summary>
        private void OnClickBtn(SelectRole role)
        {
            if (RoleID == role.RoleID)
                return;
            if (!isDefault)
            {
                Game.PlaySound("UI", 5, false);
                // Finds the previously selected tile and restores its normal look. One match is
                // enough because each role key appears once.
                for (int i = 0; i < _roles.Count; i++)
                {
                    if (_roles[i].RoleID == RoleID)
                    {
                        _roles[i].Bg1.SetActive(true);
                        _roles[i].Bg2.SetActive(false);
                        _roles[i].ItemEntity.transform.localScale = new Vector3(1, 1, 1);
                        break;
                    }
                }
            }
            isDefault = false;
            RoleID = role.RoleID;
            // Scale 1.15 on the tile root enlarges the selected tile by 15 percent. The previous
            // tile was reset to 1 just above.
            role.ItemEntity.transform.localScale = new Vector3(1.15f,1.15f,1.15f);
            role.Bg1.SetActive(false);
            role.Bg2.SetActive(true);
        }

        /// <summary>
        /// On a cache hit, sets sprite, native size and scale immediately and returns, so no
        /// callback runs for this Image. Otherwise it starts an asynchronous load, and
        /// OnLoadSuccess applies the result with the same scale.
        /// </summary>
        private void LoadImage(Image node,string loadPath,string resourceName,Vector3 iconScale,bool IsHave = true)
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
            loadContent.Scale = iconScale;
            GameEntry.Resource.LoadAsset(AssetUtility.GetUIAtlas(loadPath), _loadAssetCallbacks, loadContent);
        }

        /// <summary>
        /// Per-tile references gathered once in OnOpen, so later clicks and loads need no Find
        /// lookups.
        /// </summary>
        private class SelectRole
        {
            public GameObject ItemEntity;
            public Button ItemBtn;
            public int RoleID;
            public Image RolePhoto;
            public Image WeaponPhoto;
            public Text Name;
            public Text Describe;
            public GameObject ChooseEntity;
            public GameObject Bg1;
            public GameObject Bg2;
        }
    }
}
