/*
 * Implements the start menu, the in-battle pause panel and the map and difficulty picker as
 * UGuiForm panels, along with small data holders. The start panel listens for EnterBattleEventArgs
 * while open: an event with IsStart false only stores the role, and one with IsStart true sets up
 * the running Game, enters the battle scene paused and opens the tool and main UI. The map
 * picker's enter button fires such an IsStart true event. The pause panel lists the player's
 * weapons and formatted attributes, switches the music and effect flags in Global, and resumes the
 * game when it closes. The pause and map panels both get icons from the
 * Global.Instance.LoadedImage cache or load them asynchronously, and the load callback applies the
 * sprite to the Image carried in LoadContent.
 */
using GameFramework;
using GameFramework.DataTable;
using GameFramework.Event;
using GameFramework.Resource;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TelroDor
{

    // 面板数据
    public class ToolData
    {
        // 攻击物ID
        public int ID = 60004;
        // 道具类型
        public int ToolClass = 3;
        // 权重
        public int ToolWeight;
        // 当前等级
        public int ToolLevel;
        // 最高等级
        public int ToolMaxLevel;
        // 增加的权重
        public int AddToolWeight;
        // 是否是新的
        public bool isNew;
        // 是否是进化
        public bool IsEvo;
        // 进化来自tid
        public int FromTid;
    }

    /// <summary>
    /// Carries only a weapon's id, class and evolution source. It is a subset of ToolData, without
    /// the weight or level fields.
    /// </summary>
    public class ToolSendMessage
    {
        // 武器ID
        public int Tid;
        // 武器类型
        public int ToolClass;
        // 是否进化
        public bool IsEvo;
        // 进化来自tid
        public int FromTid;
    }


    /// <summary>
    /// Start menu. Its buttons open role selection or the upgrade panel. While open, it also turns
    /// battle-start events into a configured Game.
    /// </summary>
    public class OpenGamePanel : UGuiForm
    {
        public Button StartBtn;
        public Button StrengBtn;
        public Text Gold;
        /// <summary>
        /// Filled by an EnterBattleEventArgs with IsStart false, then copied into Game.PlayerId
        /// when a start event arrives. It stays 0 until such an event is received.
        /// </summary>
        private int RoleId;
        protected override void OnInit(object userData)
        {
            base.OnInit(userData);

            // Listeners are added once in OnInit, not in OnOpen, so reopening the form does not
            // stack duplicate handlers.
            StartBtn.onClick.AddListener(StartGame);
            StrengBtn.onClick.AddListener(OpenStreng);
        }
        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            // The gold text is read only when the form opens, so it does not change while the menu
            // stays open.
            Gold.text = Global.Instance.GetPlayerGold.ToString();
            // The subscription is paired with the Unsubscribe in OnClose. Battle-start events are
            // handled only while this menu is open.
            GameEntry.Event.Subscribe(EnterBattleEventArgs.EventId, EnterGame);
            // Stops whatever background track is playing before starting the menu track. The new
            // sound id is stored in Global so that later code can stop this track.
            GameEntry.Sound.StopSound(Global.Instance.MusicBgID);
            Global.Instance.MusicBgID = Game.PlaySound("Bg", 1, true);
            GameEntry.Event.Fire(this, LoadStartGameOkEventArgs.Create());
        }
        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
        }
        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
            GameEntry.Event.Unsubscribe(EnterBattleEventArgs.EventId, EnterGame);
        }
        /// <summary>
        /// The same event type carries two cases. IsStart false only records the chosen role.
        /// IsStart true uses that role plus the event's scene and difficulty ids to start a battle.
        /// </summary>
        private void EnterGame(object sender, GameEventArgs e)
        {
            EnterBattleEventArgs args = (EnterBattleEventArgs)e;
            if (args.IsStart == true)
            {
                // Assumes the current procedure is ProcedureMain. The cast throws if any other
                // procedure is active.
                Game game = ((ProcedureMain)GameEntry.Procedure.CurrentProcedure).GetGame();
                game.PlayerId = RoleId;
                game.SceneId = args.SceneID;
                game.HardIndex = args.DiffId;
                // The scene is entered and then paused right away, so nothing runs while
                // GetToolPanel is showing in the tip group.
                game.EnterBattleScene();
                game.Pause();

                GameEntry.UI.OpenUIForm(AssetUtility.GetUIFormAsset("GetToolPanel"), Constant.UIGroupNames.TipGroup, true);

                GameEntry.UI.OpenUIForm(AssetUtility.GetUIFormAsset("UIMain"), Constant.UIGroupNames.DefaultGroup, true);
                // The menu closes itself last. Its OnClose then removes the event subscription
                // that brought control here.
                Close(true);
            }
            else
            {
                RoleId = args.RoleID;
            }
        }
        private void StartGame()
        {
            Game.PlaySound("UI", 5);
            // Opens role selection on top of this menu. This menu stays open, so it can still
            // receive that panel's events.
            GameEntry.UI.OpenUIForm(AssetUtility.GetUIFormAsset("SelectRolePanel"), Constant.UIGroupNames.TopGroup, true);
        }
        public void OpenStreng()
        {
            Game.PlaySound("UI", 5);
            GameEntry.UI.OpenUIForm(AssetUtility.GetUIFormAsset("StrongerPanel"), Constant.UIGroupNames.DefaultGroup, true);
            // Unlike StartGame, this closes the menu, which also drops its battle-event
            // subscription until it is opened again.
            Close(true);
        }

    }

    /// <summary>
    /// Pause screen shown during battle. It lists owned weapons with their levels, shows formatted
    /// player attributes and holds the sound switches. Closing it resumes the game.
    /// </summary>
    public class PausePanel : UGuiForm
    {
        //道具属性1-4
        public GameObject Content1;
        public GameObject Content2;
        public GameObject Content3;
        public GameObject Content4;
        //科技展示
        public GameObject SkillContent;
        public GameObject SkillEntity;
        public Slider MusicSlider;
        public Slider EffectSlider;
        public Button MusicBtn;
        public Button EffectBtn;
        public Button QuitBtn;
        public Button ContinueBtn;
        /// <summary>
        /// Child names searched under each Content object to find the attribute value texts.
        /// </summary>
        private List<string> _itemName;
        /// <summary>
        /// Holds 15 texts in a fixed order: Item1 to Item4 of Content1, Content2 and Content3, then
        /// Item1 to Item3 of Content4. RefreshAttribute fills them by index, so this order must
        /// match its list of attribute names.
        /// </summary>
        private List<Text> _valueText;
        /// <summary>
        /// One entry per weapon row created in OnOpen. OnClose destroys them all, so reopening does
        /// not duplicate rows.
        /// </summary>
        private List<SkillShow> _skills;
        private LoadAssetCallbacks _loadAssetCallbacks;

        private Game _game;
        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            _loadAssetCallbacks = new LoadAssetCallbacks(OnLoadSuccess, OnLoadFailed);
            _valueText = new List<Text>();
            _skills = new List<SkillShow>();
            _itemName = new List<string> { "Item1", "Item2", "Item3", "Item4" };
            for (int i = 0; i < _itemName.Count; i++)
            {
                // Path lookup such as "Item1/Value". A missing child makes Find return null, and
                // GetComponent then throws during init.
                Text text = Content1.transform.Find(_itemName[i] + "/Value").GetComponent<Text>();
                _valueText.Add(text);
            }
            for (int i = 0; i < _itemName.Count; i++)
            {
                Text text = Content2.transform.Find(_itemName[i] + "/Value").GetComponent<Text>();
                _valueText.Add(text);
            }
            for (int i = 0; i < _itemName.Count; i++)
            {
                Text text = Content3.transform.Find(_itemName[i] + "/Value").GetComponent<Text>();
                _valueText.Add(text);
            }
            // Stops one short, so Content4 adds only Item1 to Item3. The total becomes 4+4+4+3 =
            // 15, one text per attribute name.
            for (int i = 0; i < _itemName.Count - 1; i++)
            {
                Text text = Content4.transform.Find(_itemName[i] + "/Value").GetComponent<Text>();
                _valueText.Add(text);
            }
            QuitBtn.onClick.AddListener(OnClickQuit);
            ContinueBtn.onClick.AddListener(OnClickContinue);
            MusicBtn.onClick.AddListener(OnClickMusic);
            EffectBtn.onClick.AddListener(OnClickEffect);
            _skills = new List<SkillShow>();
        }
        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            ProcedureMain procedure = (ProcedureMain)GameEntry.Procedure.CurrentProcedure;
            _game = procedure.GetGame();
            // Sent with false, false while paused. OnClose sends true, true, so the two events
            // always come in pairs.
            GameEntry.Event.Fire(this, CanOpenPanelEventArgs.Create(false, false));
            IDataTable<TBWeaponBase> dt = GameEntry.DataTable.GetDataTable<TBWeaponBase>();
            // Each key is used as a TBWeaponBase row id to find the icon, and each value is shown
            // as the weapon's level.
            Dictionary<int, int> weapons = NowGameData.Instance.GetPlayerWeapon();
            foreach (var item in weapons)
            {
                // SkillEntity is a template object. Each copy is parented under SkillContent and
                // activated below.
                GameObject obj = UnityEngine.Object.Instantiate(SkillEntity, SkillContent.transform);
                Text lv = obj.transform.Find("Text").GetComponent<Text>();
                Image skillImage = obj.transform.Find("Icon").GetComponent<Image>();
                string iconName = dt.GetDataRow(item.Key).Icon;
                string loadPath = "Public/" + iconName;
                // The icon may come from the cache right away or be set later by OnLoadSuccess
                // once the asynchronous load finishes.
                LoadImage(skillImage, loadPath, iconName);
                lv.text = item.Value.ToString();

                obj.SetActive(true);
                SkillShow s = new SkillShow();
                s.SkillEntity = obj;
                s.SkillImage = skillImage;
                s.Level = lv;
                _skills.Add(s);
            }
            // Attributes are refreshed only on open, so the values stay fixed while the panel is
            // showing.
            RefreshAttribute();
            // The sliders only show the on or off state stored in Global here. The handlers below
            // switch the state by comparing the slider against 0.5.
            if (Global.Instance.GetMusic == true)
            {
                MusicSlider.value = 100;
            }
            else
            {
                MusicSlider.value = 0f;
            }
            if (Global.Instance.GetSoundEffect == true)
            {
                EffectSlider.value = 100;
            }
            else
            {
                EffectSlider.value = 0f;
            }
        }
        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
        }
        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
            // Resuming here means every way of closing the panel, both Quit and Continue, lets the
            // game run again.
            _game.Resume();
            GameEntry.Event.Fire(this, CanOpenPanelEventArgs.Create(true, true));
            if (_skills != null)
            {
                for (int i = 0; i < _skills.Count; i++)
                {
                    if (_skills[i] != null)
                    {
                        // Destroys the instantiated row object itself. This is more than clearing
                        // the list.
                        Destroy(_skills[i].SkillEntity);
                    }
                }
                _skills.Clear();
            }
        }
        /// <summary>
        /// Shared completion handler for icon loads started by LoadImage. userData is the
        /// LoadContent that names the Image to fill.
        /// </summary>
        private void OnLoadSuccess(string assetName, object asset, float duration, object userData)
        {
            LoadContent loadInfo = (LoadContent)userData;
            if (loadInfo == null)
            {
                Debug.LogError("GetToolPanel LoadContent is null ");
                return;
            }
            if (loadInfo.Node == null)
            {
                Debug.LogError("GetToolPanel LoadContent Node is null");
                return;
            }
            Sprite tempSprite = null;
            // Uses Unity's object-to-bool conversion, which is false for null and for other asset
            // types. A Texture2D is wrapped into a sprite that covers the whole texture with a
            // centred pivot.
            if (asset as Texture2D)
            {
                Texture2D tmpTexture = (Texture2D)asset;
                tempSprite = Sprite.Create(tmpTexture, new Rect(0, 0, tmpTexture.width, tmpTexture.height), new Vector2(0.5f, 0.5f));
                tempSprite.name = tmpTexture.name;
            }
            else
            {
                // Assets that already are sprites are used as they are.
                if (asset as Sprite)
                {
                    tempSprite = (Sprite)asset;
                }
            }
            if (tempSprite != null)
            {
                loadInfo.Node.sprite = tempSprite;
                // Resizes the Image to the sprite's own pixel size before the scale is applied.
                loadInfo.Node.SetNativeSize();
                // The scale comes from LoadContent.Scale, which PausePanel.LoadImage never
                // assigns.
                loadInfo.Node.transform.localScale = loadInfo.Scale;
                // Only the pause panel adds loaded sprites to the shared LoadedImage cache, keyed
                // by LoadContent.Name.
                if (!Global.Instance.LoadedImage.ContainsKey(loadInfo.Name))
                {
                    Global.Instance.LoadedImage.Add(loadInfo.Name, tempSprite);
                }
            }
            else
            {
                Debug.LogError("GetToolPanel tempSprite is null");
            }
        }

        /// <summary>
        /// Only logs. The target Image keeps whatever sprite it had before.
        /// </summary>
        private void OnLoadFailed(string assetName, LoadResourceStatus status, string errorMessage, object userData)
        {
            Debug.Log("加载失败+" + assetName);
        }

        private void OnClickQuit()
        {
            // Fires a PlayerRaisedEventArgs created with false, then closes. OnClose then resumes
            // the game and frees the weapon rows.
            GameEntry.Event.Fire(this, PlayerRaisedEventArgs.Create(false));
            Close(true);
        }
        private void OnClickContinue()
        {
            Close(true);
        }
        /// <summary>
        /// Runs on the music button. If music is on and the slider is below 0.5, music turns off
        /// and the stored background track stops. If music is on and the slider is at 0.5 or more,
        /// the slider snaps back to 1. From off, a slider at 0.5 or more turns music on and
        /// restarts the looping background track. For example, a slider at 0.3 with music on turns
        /// it off.
        /// </summary>
        public void OnClickMusic()
        {
            //关
            if (Global.Instance.GetMusic == true)
            {
                if (MusicSlider.value < 0.5f)
                {
                    Global.Instance.GetMusic = !Global.Instance.GetMusic;
                    MusicSlider.value = 0;
                    GameEntry.Sound.StopSound(Global.Instance.MusicBgID);
                }
                else
                {
                    MusicSlider.value = 1;
                }
            }
            else
            {
                //从关到开，先设置为开
                if (MusicSlider.value < 0.5f)
                {
                    MusicSlider.value = 0;
                }
                else
                {
                    Global.Instance.GetMusic = !Global.Instance.GetMusic;
                    MusicSlider.value = 1;
                    // Stores the new track's id so that a later switch-off or menu open can stop
                    // this same sound.
                    Global.Instance.MusicBgID = Game.PlaySound("Bg", 2, true);
                }
            }
        }
        /// <summary>
        /// Same switch logic as OnClickMusic, applied to the sound-effect flag. No sound is started
        /// or stopped here.
        /// </summary>
        public void OnClickEffect()
        {
            //关
            if (Global.Instance.GetSoundEffect == true)
            {
                if (EffectSlider.value < 0.5f)
                {
                    Global.Instance.GetSoundEffect = !Global.Instance.GetSoundEffect;
                    EffectSlider.value = 0;
                }
                else
                {
                    EffectSlider.value = 1;
                }
            }
            else
            {
                //从关到开，先设置为开
                if (EffectSlider.value < 0.5f)
                {
                    EffectSlider.value = 0;
                }
                else
                {
                    Global.Instance.GetSoundEffect = !Global.Instance.GetSoundEffect;
                    EffectSlider.value = 1;
                }
            }
        }
        public void DragSlider()
        {
            UnityEngine.Debug.Log("拖拽");
        }

        /// <summary>
        /// Reads 15 named player attributes and writes each one to the _valueText entry with the
        /// same index. The result is "一" whenever a rounded value is zero.
        /// </summary>
        private void RefreshAttribute()
        {

            // Returns quietly when no scene exists yet, which leaves the texts as they were. A
            // missing player is logged as an error.
            Scene scene = ((ProcedureMain)GameEntry.Procedure.CurrentProcedure).GetGame().GetScene();
            if (scene == null)
            {
                return;
            }
            Player player = scene.GetPlayer();
            if (player == null)
            {
                Debug.LogError("Player is null");
                return;
            }
            List<string> attributeNames = new List<string>() { "MaxHp", "Armor", "Recovery", "MoveSpeed", "Power", "Cooldown", "Amount", "Area", "Duration", "BulletSpeed", "Luck", "Magnitue" ,"Greed", "Curse", "Growth"};
            for (int i = 0; i < attributeNames.Count; i++)
            {
                float value = player.GetAttributeFieldValue(attributeNames[i]);
                if (attributeNames[i] == "MaxHp")
                {
                    // Whole number with no sign. For example, 120.7 shows as "120".
                    value = Mathf.FloorToInt(value);
                    _valueText[i].text = value.ToString();
                }
                else if (attributeNames[i] == "Recovery")
                {
                    // Rounded to two decimals. For example, 0.456 shows as "0.46" and 0.004 shows
                    // as "一".
                    value = (Mathf.Round(value * 100f) / 100f);
                    if (value != 0)
                    {
                        _valueText[i].text = value.ToString();
                    }
                    else
                    {
                        _valueText[i].text = "一";
                    }
                }
                else if (attributeNames[i] == "Armor" || attributeNames[i] == "Amount")
                {
                    // Floored and prefixed with "+". For example, 2.7 shows as "+2".
                    value = Mathf.FloorToInt(value);
                    if (value != 0)
                    {
                        _valueText[i].text = "+" + value.ToString();

                    }
                    else
                    {
                        _valueText[i].text = "一";
                    }
                }
                else if (attributeNames[i] == "Cooldown")
                {
                    // Cooldown is a multiplier, so 1 means no change. For example, 0.9 becomes
                    // -0.1, then -10, and shows as "-10%"; 1.1 shows as "+10%".
                    value--;
                    value = Mathf.Round(value * 100);
                    if (value != 0)
                    {
                        _valueText[i].text = (value > 0 ? "+" : "") + value.ToString() + "%";
                    }
                    else
                    {
                        _valueText[i].text = "一";
                    }
                }
                else
                {
                    // The other attributes are treated as multipliers around 1 and shown as a
                    // percentage gain. For example, Power 1.25 becomes 0.25, then 25, and shows as
                    // "+25%". A value of exactly 1 shows "一".
                    value--;
                    value = Mathf.Round(value * 100);
                    if (value != 0)
                    {
                        _valueText[i].text = "+" + value.ToString() + "%";
                    }
                    else
                    {
                        _valueText[i].text = "一";
                    }
                }
            }
        }
        /// <summary>
        /// Uses the cached sprite when resourceName is already in Global's LoadedImage. Otherwise
        /// it starts an asynchronous load whose result OnLoadSuccess applies, and that result is
        /// cached under the same name.
        /// </summary>
        private void LoadImage(Image node, string loadPath, string resourceName)
        {
            Dictionary<string, Sprite> loadedImage = Global.Instance.LoadedImage;
            Sprite sprite;
            if (loadedImage.ContainsKey(resourceName))
            {
                loadedImage.TryGetValue(resourceName, out sprite);
                node.sprite = sprite;
            }
            else
            {
                LoadContent info = new LoadContent();
                info.Node = node;
                // The name here must be the same key the cache check above uses, so that
                // OnLoadSuccess stores the sprite under a name that later calls will find.
                info.Name = resourceName;
                GameEntry.Resource.LoadAsset(AssetUtility.GetUIAtlas(loadPath), _loadAssetCallbacks, info);
            }
        }

    }
    /// <summary>
    /// References to one instantiated weapon row, kept so that the pause panel can destroy it on
    /// close.
    /// </summary>
    public class SkillShow
    {
        public GameObject SkillEntity;
        public Text Level;
        public Image SkillImage;
    }

    /// <summary>
    /// Map picker. It builds one item per unlocked scene, highlights the chosen map, steps through
    /// difficulty images and fires a battle-start event on Enter.
    /// </summary>
    public class SelectMapPanel : UGuiForm
    {
        //地图选择按钮
        public Button LeftBtn;
        public Button RightBtn;
        public Button CloseBtn;
        public Button EnterBtn;
        public GameObject Item;
        public GameObject Content;

        /// <summary>
        /// UI references and data for one map item. UnlockCount is the highest difficulty index
        /// that the right button may reach for this map.
        /// </summary>
        class SelectMap
        {
            public int Index;
            public GameObject ItemEntity;
            public GameObject Bg1;
            public GameObject Bg2;
            public Image MapIcon;
            public Text Desc;
            public Text MapName;
            public int UnlockCount;
            public int SceneID;
        }

        /// <summary>
        /// Scene id of the selected map, not its list index. It is reset to 0 on open.
        /// </summary>
        private int _mapID;
        //杯子难度选择
        public Image NowDiff;
        /// <summary>
        /// Maps a difficulty index to the Image whose sprite NowDiff copies. Only keys 0 and 1 are
        /// added.
        /// </summary>
        public Dictionary<int, Image> Difficulties;
        public Image Image1;
        public Image Image2;

        private int _diffID = 0;
        /// <summary>
        /// Copied from the selected map. OnClickRightBtn hides the right button once _diffID
        /// reaches this value.
        /// </summary>
        private int _unlockCount = 0;

        private List<SelectMap> _selectMaps;

        private Game _game;
        private LoadAssetCallbacks _loadAssetCallbacks;
        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            _selectMaps = new List<SelectMap>();

            Difficulties = new Dictionary<int, Image>();
            _loadAssetCallbacks = new LoadAssetCallbacks(OnLoadSuccess, OnLoadFailed);

            CloseBtn.onClick.AddListener(OnClickCloseBtn);
            EnterBtn.onClick.AddListener(OnClickEnterBtn);

            LeftBtn.onClick.AddListener(OnClickLeftBtn);
            RightBtn.onClick.AddListener(OnClickRightBtn);

            Difficulties.Add(0, Image1);
            Difficulties.Add(1, Image2);

        }
        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            IDataTable<TBStageBase> dt = GameEntry.DataTable.GetDataTable<TBStageBase>();
            // Each key is a scene id, used as the TBStageBase row id, and each value becomes that
            // map's UnlockCount.
            Dictionary<int, int> sceneDifficulties = Global.Instance.GetSceneDifficulties();
            int index = 0;
            // Reset so that the first item's forced click below is not skipped by OnClickItemBtn's
            // early return for the already-selected map.
            _mapID = 0;
            
            foreach (var item in sceneDifficulties)
            {
                GameObject obj = Instantiate(Item, Content.transform);
                GameObject bg1 = obj.transform.Find("bg1").gameObject;
                GameObject bg2 = obj.transform.Find("bg2").gameObject;
                Image mapIcon = obj.transform.Find("HeadPhoto/RolPhoto").GetComponent<Image>();
                
                Text mapName = obj.transform.Find("Describe").GetComponent<Text>();
                Text desc = obj.transform.Find("Describe/Text").GetComponent<Text>();

                obj.SetActive(true);

                SelectMap selectmap = new SelectMap();
                selectmap.Index = index;
                selectmap.ItemEntity = obj;
                selectmap.Bg1 =bg1;
                selectmap.Bg2 = bg2;
                selectmap.MapIcon = mapIcon;
                selectmap.MapName = mapName;
                selectmap.Desc = desc;
                selectmap.UnlockCount = item.Value;
                selectmap.SceneID = item.Key;

                Button b = selectmap.ItemEntity.GetComponent<Button>();
                // selectmap is declared inside the loop, so each button's lambda captures its own
                // entry.
                b.onClick.AddListener(() =>
                {
                    OnClickItemBtn(selectmap);
                });

                _selectMaps.Add(selectmap);
                
                index++;
            }
            //修改地图显示
            for (int i = 0; i < _selectMaps.Count; i++)
            {
                TBStageBase stage = dt.GetDataRow(_selectMaps[i].SceneID);
                string loadPath = "Public/" + stage.Icon;
                // Map icons are always forced to unit scale, whether they come from the cache or
                // from a load.
                LoadImage(_selectMaps[i].MapIcon, loadPath,stage.Icon,new Vector3(1,1,1));
                _selectMaps[i].MapName.text = stage.Name;
                _selectMaps[i].Desc.text = stage.Desc;
            }
            // Selects the first map by running its button's listeners, the same path as a user
            // click.
            _selectMaps[0].ItemEntity.GetComponent<Button>().onClick.Invoke();

        }
        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
        }
        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
            // Destroys the map items so that the next open builds them again from current data.
            CleanEntity();

        }
        /// <summary>
        /// Same sprite handling as the pause panel's handler. It applies the stored scale but never
        /// adds to the shared LoadedImage cache.
        /// </summary>
        private void OnLoadSuccess(string assetName, object asset, float duration, object userData)
        {
            LoadContent loadInfo = (LoadContent)userData;
            if (loadInfo == null)
            {
                Debug.LogError("GetToolPanel LoadContent is null ");
                return;
            }
            if (loadInfo.Node == null)
            {
                Debug.LogError("GetToolPanel LoadContent Node is null");
                return;
            }
            Sprite tempSprite = null;
            if (asset as Texture2D)
            {
                Texture2D tmpTexture = (Texture2D)asset;
                tempSprite = Sprite.Create(tmpTexture, new Rect(0, 0, tmpTexture.width, tmpTexture.height), new Vector2(0.5f, 0.5f));
                tempSprite.name = tmpTexture.name;
            }
            else
            {
                if (asset as Sprite)
                {
                    tempSprite = (Sprite)asset;
                }
            }
            if (tempSprite != null)
            {
                loadInfo.Node.sprite = tempSprite;
                loadInfo.Node.SetNativeSize();
                loadInfo.Node.transform.localScale = loadInfo.Scale;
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
        private void CleanEntity()
        {
            if (_selectMaps != null)
            {
                for (int i = 0; i < _selectMaps.Count; i++)
                {
                    if (_selectMaps[i].ItemEntity != null)
                    {
                        Destroy(_selectMaps[i].ItemEntity);
                    }
                }
                _selectMaps.Clear();
            }

        }
        private void OnClickCloseBtn()
        {
            Close(true);
        }

        private void OnClickEnterBtn()
        {
            // The IsStart true event is handled by OpenGamePanel.EnterGame if that menu is open
            // and subscribed. The scene and difficulty come from the current selection.
            GameEntry.Event.Fire(this, EnterBattleEventArgs.Create(0, _mapID, _diffID, true));

            Close(true);
        }

        /// <summary>
        /// Steps the difficulty down and shows its image. At index 0 the left button hides and the
        /// right button shows.
        /// </summary>
        private void OnClickLeftBtn()
        {
            _diffID--;
            NowDiff.sprite = Difficulties[_diffID].sprite;
            NowDiff.SetNativeSize();
            if (_diffID == 0)
            {
                LeftBtn.gameObject.SetActive(false);
                RightBtn.gameObject.SetActive(true);
            }
        }
        /// <summary>
        /// Steps the difficulty up. When it reaches the map's UnlockCount, the right button hides
        /// and the left button shows. For example, with UnlockCount 1, one click moves from 0 to 1
        /// and switches the buttons.
        /// </summary>
        private void OnClickRightBtn()
        {
            _diffID++;

            NowDiff.sprite = Difficulties[_diffID].sprite;
            NowDiff.SetNativeSize();
            if (_unlockCount == _diffID)
            {
                LeftBtn.gameObject.SetActive(true);
                RightBtn.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Clicking the map that is already selected does nothing. Otherwise the previous map is
        /// restored to bg1 at scale 1, and the new one shows bg2 at scale 1.15.
        /// </summary>
        private void OnClickItemBtn(SelectMap selectMap)
        {
            if (_mapID == selectMap.SceneID)
            {
                return;
            }
            for (int i = 0; i < _selectMaps.Count; i++)
            {
                if (_selectMaps[i].SceneID == _mapID)
                {
                    _selectMaps[i].Bg1.SetActive(true);
                    _selectMaps[i].Bg2.SetActive(false);
                    _selectMaps[i].ItemEntity.transform.localScale = new Vector3(1, 1, 1);
                    break;
                }
            }
            selectMap.Bg1.SetActive(false);
            selectMap.Bg2.SetActive(true);
            selectMap.ItemEntity.transform.localScale = new Vector3(1.15f, 1.15f, 1.15f);

            _mapID = selectMap.SceneID;
            // Every map change resets the difficulty to the first image, so a higher choice never
            // carries over to another map.
            _diffID = 0;
            _unlockCount = selectMap.UnlockCount;

            NowDiff.sprite = Difficulties[_diffID].sprite;
            NowDiff.SetNativeSize();
            //关卡解锁
            if (selectMap.UnlockCount > 0)
            {
                LeftBtn.gameObject.SetActive(false);
                RightBtn.gameObject.SetActive(true);
            }
            else
            {
                LeftBtn.gameObject.SetActive(false);
                RightBtn.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Cache-first icon loading like the pause panel's version. On a cache hit the scale is set
        /// directly, and on a load the scale travels in LoadContent for OnLoadSuccess to apply.
        /// </summary>
        private void LoadImage(Image node, string loadPath, string resourceName, Vector3 iconScale, bool IsHave = true)
        {
            Dictionary<string, Sprite> loadedImage = Global.Instance.LoadedImage;
            Sprite sprite;
            if (loadedImage.ContainsKey(resourceName))
            {
                loadedImage.TryGetValue(resourceName, out sprite);
                node.sprite = sprite;
                node.transform.localScale = iconScale;
            }
            else
            {
                LoadContent info = new LoadContent();
                info.Node = node;
                info.Scale = iconScale;
                GameEntry.Resource.LoadAsset(AssetUtility.GetUIAtlas(loadPath), _loadAssetCallbacks, info);
            }
        }


    }
}
