/*
 * Drives the in-game HUD. On open the form subscribes to gameplay events, builds twelve tool slots
 * (six weapon, six equipment) from the player's current weapons and equipment, and resets the
 * counters. Each update moves the player from the joystick, refreshes the clock and animates the
 * experience bar. Experience enters through AddExp; RefreshSlider then tweens the bar in steps.
 * When the bar fills, it raises the level and opens the level-up panel, and LevelUpOver resumes
 * the bar afterwards. Other events update the slots, the gold and kill counters, or open result
 * panels. OnClose unsubscribes every event and destroys the slots.
 */
using System;
using System.Collections.Generic;
using GameFramework.Event;
using GameFramework.DataTable;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using GameFramework.Resource;
using LitJson;

namespace TelroDor
{
    public class UIMainForm : UGuiForm
    {
        [SerializeField] 
        public Slider ExpSlider;
        [SerializeField] 
        public GameObject WeaponItem;
        [SerializeField] 
        public GameObject GiftsItem;
        [SerializeField] 
        public GameObject WeaponContent;
        [SerializeField] 
        public GameObject GiftContent;
        [SerializeField] 
        public Button StopBtn;
        [SerializeField] 
        public Button TestBtn;
        [SerializeField] 
        public Button BoxBtn;
        [SerializeField] 
        public GameObject GoldIcon;
        

        [SerializeField] public Text GameTimeText;
        [SerializeField] public Text GoldText;
        [SerializeField] public Text KillText;
        [SerializeField] public Text Level;
        [SerializeField] public Text SliderValue;

        [SerializeField] public Button MessageBtn;
        /// <summary>
        /// Amount of experience the test button adds on each press.
        /// </summary>
        public int NeedCount =  20000;

        private List<GameObject> _weapons;
        private List<GameObject> _gifts;
        private List<GameObject> _signsList;
        /// <summary>
        /// One callback pair shared by every asynchronous icon load from LoadImage; the LoadContent
        /// travels as userData to OnLoadSuccess.
        /// </summary>
        private LoadAssetCallbacks _loadAssetCallbacks;
        private float _inTime;
        private float _gameTime;
        private int _kills;
        private float _golds;
        private int _level;
        private int _timeCount;
        /// <summary>
        /// Experience toward the current level. When the bar fills, the level's ExpReq is
        /// subtracted, so any surplus carries into the next level.
        /// </summary>
        private float _exp;
        private bool _isAddExp;
        private int _count;
        private int timeCount;
        private Camera _uiCamera;
        public float min_radius;
        public float max_radius;

        /// <summary>
        /// Taken once in OnInit from the current procedure; OnUpdate does nothing while it is null.
        /// </summary>
        private Game _game;
        /// <summary>
        /// Stays null until OnAddPlayer runs, so movement, the clock and the bar stay idle until
        /// then.
        /// </summary>
        private Player _player;
        private Joystick _joystick;
        /// <summary>
        /// Seconds since the last bar tween started. A new tween may start once it reaches 0.21,
        /// and AddExp and LevelUpOver set it straight to 0.21 so the next update tweens at once.
        /// </summary>
        private float _sliderRefreshTime;
        /// <summary>
        /// True while the bar may still lag behind _exp. Each finished tween sets it again by
        /// checking whether more experience arrived meanwhile.
        /// </summary>
        private bool _isRefresh;
        /// <summary>
        /// Cleared when the bar fills and set again by LevelUpOver. While it is false, the bar does
        /// not refresh and the pause button does nothing.
        /// </summary>
        private bool _isCanOpen;
        /// <summary>
        /// Twelve slots after InitTools: indexes 0 to 5 hold weapons and 6 to 11 hold equipment.
        /// RefreshTools depends on this split.
        /// </summary>
        private List<MainToolData> _playerTool;
        private List<int> _testNoEvoList;
        [SerializeField] 
        public Button ShiftButton;
        /// <summary>
        /// Last value the bar tween wrote. RefreshSlider skips a tween when this already meets the
        /// target, and it is reset to 0 after a level-up.
        /// </summary>
        private float recordValue;
        /// <summary>
        /// Set from CanOpenPanel events; while false, OnUpdate stops the player every frame.
        /// </summary>
        private bool _isMove;
        /// <summary>
        /// Lets only one full bar start a level-up. RefreshSlider clears it, and a CanOpenPanel
        /// event sets it again.
        /// </summary>
        private bool _isOpenPanel;


        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            
            _loadAssetCallbacks = new LoadAssetCallbacks(OnLoadSuccess, OnLoadFailed);
            _weapons = new List<GameObject>();
            _gifts = new List<GameObject>();
            _signsList = new List<GameObject>();
            _playerTool = new List<MainToolData>();
            
            _testNoEvoList = new List<int>()
            {
                10001,
                10002,
                10003,
                10007,
                10008,
                20001,
            };

            StopBtn.onClick.AddListener(OnClickStop);
            BoxBtn.onClick.AddListener(OnClickBoxBtn);
            // Feeds NeedCount through AddExp, the same path experience pickups take.
            TestBtn.onClick.AddListener((() =>
            {
              
                AddExp(NeedCount);
          
                _count++;
            }));
            MessageBtn.onClick.AddListener(DebugMessage);
            ShiftButton.onClick.AddListener(ShiftWeapon);
            min_radius = 450;
            max_radius = 900;
            _uiCamera = GameObject.Find("UICamera").GetComponent<Camera>();
            // The cast assumes the current procedure is a ProcedureMain; any other procedure
            // throws InvalidCastException.
            ProcedureMain proc = (ProcedureMain)GameEntry.Procedure.CurrentProcedure;
            _game = proc.GetGame();
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            // Every handler subscribed here is unsubscribed in OnClose, so the two lists must stay
            // matched.
            GameEntry.Event.Subscribe(AddPlayerEvent.EventId, OnAddPlayer);
            GameEntry.Event.Subscribe(GetWeaponAndEquipEventArgs.EventId, LevelUpOver);
            GameEntry.Event.Subscribe(AddPlayerGoldEventArgs.EventId, RefreshPlayerGold);
            GameEntry.Event.Subscribe(PlayerRaisedEventArgs.EventId, JumpSettle);
            GameEntry.Event.Subscribe(MeetDropItemEventArgs.EventId, GetProps);
            GameEntry.Event.Subscribe(MonsterDeathEvent.EventId, RefreshKill);
            GameEntry.Event.Subscribe(PlayerDeathEventArgs.EventId, JumpDeath);
            GameEntry.Event.Subscribe(CanOpenPanelEventArgs.EventId, OpenPanel);

           

            // The child named Joystick must carry a VariableJoystick; it is kept through its
            // Joystick base type.
            GameObject joystickObject =  transform.Find("Joystick").gameObject;
            _joystick = joystickObject.GetComponent<VariableJoystick>();
  
            _inTime = 0;
            _gameTime = 0;
            _gameTime = 3550;
            
            // Run state is reset here rather than in OnInit, so each opening starts at level 1
            // with an empty bar and zero gold and kills.
            _kills = 0;
            _golds = 0;
            _timeCount = 0;
            _exp = 0;
            GameTimeText.text = "00:00";
            _isAddExp = false;
            ExpSlider.value = 0;
            SliderValue.text = "0%";
            _level = 1;
            timeCount = 1;
            _sliderRefreshTime = 0f;
            _isRefresh = false;

          
            
            // Needs an empty _playerTool; CleanEntity in OnClose clears it, so a reopen builds
            // exactly twelve new slots.
            InitTools();
            
          
            Level.text = "1";
            GoldText.text = "0";
            KillText.text = "0";
            recordValue = 0;
            _isCanOpen = true;
            
            // Stops the track whose ID was stored earlier, then starts "Bg" looping and stores its
            // new ID so the next switch can stop it.
            GameEntry.Sound.StopSound(Global.Instance.MusicBgID);
            
            Global.Instance.MusicBgID = Game.PlaySound("Bg", 2, true);
            _isMove = true;
            _isOpenPanel = true;

        }
        
        /// <summary>
        /// 初始化跟踪物
        /// </summary>
        private void InitTools()
        {
            // Weapon slots are created first, which makes indexes 0 to 5 the weapons. Each slot
            // starts with its icon hidden and isAdd true, which marks it empty.
            for (int i = 0; i < 6; i++)
            {
                GameObject obj = Instantiate(WeaponItem,WeaponContent.transform);
                Image icon = obj.transform.Find("Image").GetComponent<Image>();
                Text levelText = obj.transform.Find("Text").GetComponent<Text>();
                Text evoType = obj.transform.Find("Image/Text").GetComponent<Text>();
                obj.SetActive(true);
                icon.gameObject.SetActive(false);
                MainToolData main = new MainToolData();
                main.ToolEntity = obj;
                main.Icon = icon;
                main.isAdd = true;
                main.LevelText = levelText;
          
                _playerTool.Add(main);
            }

            for (int i = 0; i < 6; i++)
            {
                GameObject obj = Instantiate(GiftsItem,GiftContent.transform);
                Image icon = obj.transform.Find("Image").GetComponent<Image>();
                Text levelText = obj.transform.Find("Text").GetComponent<Text>();
                Text evoType = obj.transform.Find("Image/Text").GetComponent<Text>();
                obj.SetActive(true);
                icon.gameObject.SetActive(false);
                MainToolData main = new MainToolData();
                main.ToolEntity = obj;
                main.Icon = icon;
                main.isAdd = true;
                main.LevelText = levelText;
              
                _playerTool.Add(main);
            }

            IDataTable<TBWeaponBase> weaponTable = GameEntry.DataTable.GetDataTable<TBWeaponBase>();
            IDataTable<TBEquipBase> equipTable = GameEntry.DataTable.GetDataTable<TBEquipBase>();
            Dictionary<int, int> weapons = NowGameData.Instance.GetPlayerWeapon();
            Dictionary<int, int> equips = NowGameData.Instance.GetPlayerEquip();
            // Weapons fill slots from index 0 and equipment from index 6, in dictionary
            // enumeration order. Each filled slot is marked not empty and shows "Lv" plus its
            // level; for example Level 2 shows "Lv2". Its icon then loads from the table row's
            // Icon under "Public/".
            int index = 0;
            foreach (KeyValuePair<int ,int> item in weapons)
            {
                _playerTool[index].Tid = item.Key;
                _playerTool[index].Level = item.Value;
                _playerTool[index].isAdd = false;
                _playerTool[index].LevelText.gameObject.SetActive(true);
                _playerTool[index].Init();
                index++;
                
                var iconName = weaponTable.GetDataRow(item.Key).Icon;
                var loadPath = "Public/"+iconName;
                // Uses index - 1 because index was already advanced past the slot just filled.
                LoadImage(_playerTool[index - 1].Icon,loadPath,iconName,new Vector3(0.5f,0.5f,0.5f));
             
            }

            index = 6;
            foreach (KeyValuePair<int ,int> item in equips)
            {
                _playerTool[index].Tid = item.Key;
                _playerTool[index].Level = item.Value;
                _playerTool[index].LevelText.gameObject.SetActive(true);
                _playerTool[index].isAdd = false;
                _playerTool[index].Init();
                index++;
                var iconName = equipTable.GetDataRow(item.Key).Icon;
                var loadPath = "Public/"+iconName;
                LoadImage(_playerTool[index - 1].Icon,loadPath,iconName,new Vector3(0.5f,0.5f,0.5f));
                
            }
        }

        /// <summary>
        /// Destroys each slot's GameObject and empties the list, so the next InitTools starts from
        /// nothing.
        /// </summary>
        void CleanEntity()
        {
            if (_playerTool != null)
            {
                for (int i = 0; i < _playerTool.Count; i++)
                {
                    if (_playerTool[i].ToolEntity != null)
                    {
                        Destroy(_playerTool[i].ToolEntity);
                    }
                }
                
                _playerTool.Clear();
            }
        }

        /// <summary>
        /// Caches the player from the scene and does nothing if there is no scene yet. It then
        /// passes each current weapon as ToolClass 1 to RefreshTools. For Tids already in a slot
        /// this only re-reads the level, and any weapon not yet shown takes the first empty slot.
        /// </summary>
        private void OnAddPlayer(object sender,GameEventArgs e)
        {
            Scene scene = _game.GetScene();
            if (scene == null)
            {
                return;
            }
            _player = scene.GetPlayer();
            Dictionary<int, int> weapon = NowGameData.Instance.GetPlayerWeapon();
            List<ToolSendMessage> weapons = new List<ToolSendMessage>();
            foreach (KeyValuePair<int,int> item in weapon)
            {
                ToolSendMessage tool = new ToolSendMessage();
                tool.Tid = item.Key;
                tool.ToolClass = 1;
                weapons.Add(tool);
            }
            RefreshTools(weapons);
            
        }
        
        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
            // Returning early while there is no game, the game is paused or there is no player
            // freezes the clock and the bar as well.
            if (_game == null)
            {
                return;
            }
            
            if (_game.IsPause == true)
            {
                return;
            }

            if (_player == null)
            {
                return;
            }
            
           

            // The player moves only while input is held, the joystick is visible with a nonzero
            // direction and _isMove is set; otherwise it is stopped on every frame.
            if ((Input.anyKey && _joystick.Direction != Vector2.zero && _joystick.gameObject.activeInHierarchy)&& _isMove)
            {
                _player.Move(_joystick.Direction);
            }
            else
            {
                _player.StopMove();
            }
            
            
            RefreshGameTime();
            RefreshSlider();
            
        }

        private void RefreshSlider()
        {
            if (_isRefresh == true && _isCanOpen == true)
            {
                _sliderRefreshTime += Time.deltaTime;
                // Allows a new 0.2-second tween at most every 0.21 seconds, so successive bar
                // tweens do not overlap.
                if (_sliderRefreshTime >= 0.21f)
                {
                    IDataTable<TBLevelExp> dataTable = GameEntry.DataTable.GetDataTable<TBLevelExp>();

                    // Past the last row of the level table, the bar is pinned full and no further
                    // level-up starts.
                    if (_level > dataTable.GetAllDataRows().Length)
                    {
                        ExpSlider.value = 100;
                        return;
                    }

                    TBLevelExp levelExp = dataTable.GetDataRow(_level);
                    // Percent of the current level filled. Example: _exp 30 with ExpReq 120 gives
                    // 25.
                    float targetValue = _exp / levelExp.ExpReq * 100;
                    int expReq = levelExp.ExpReq;
                    // Snapshot of _exp at tween start. After the tween it tells whether experience
                    // arrived while the tween was running.
                    float dotweenStartExp = _exp;
                    _sliderRefreshTime = 0;
                    float start = ExpSlider.value;

                    if (recordValue >= targetValue)
                    {
                        return;
                    }
                  
                    // A full bar clamps the target to 100 and stops refreshing. It blocks further
                    // level-ups until LevelUpOver sets _isCanOpen again. It also fires a
                    // CanOpenPanel event, which this form receives in OpenPanel.
                    if (targetValue >= 100 && _isOpenPanel)
                    {
                        _isOpenPanel = false;
                        GameEntry.Event.Fire(this,CanOpenPanelEventArgs.Create(true,false));
                        targetValue = 100;
                        _isRefresh = false;
                        _isCanOpen = false;
                        DOTween.To(value => { ExpSlider.value = value;
                                recordValue = value;
                                SliderValue.text = Mathf.FloorToInt(value).ToString() + "%";},
                            ExpSlider.value, targetValue, 0.2f).OnComplete(()=>
                        {
                            // Carries the surplus over. For example, _exp 150 with ExpReq 120
                            // leaves 30 and raises the level by one. JumpLevelUp then pauses the
                            // game, and the bar restarts from 0.
                            _exp -= expReq;
                            _level++;
                            RefreshLevel();
                            JumpLevelUp();
                            recordValue = 0;
                            ExpSlider.value = 0;
                            SliderValue.text = "0%";
                        });

                        return;
                    }
                    

                    DOTween.To(value => { ExpSlider.value = value; 
                            recordValue = value;
                            SliderValue.text = Mathf.FloorToInt(value).ToString() + "%";},
                        ExpSlider.value ,targetValue , 0.2f).OnComplete(() =>
                    {
                        // More experience arrived during the tween, so another tween is needed;
                        // otherwise refreshing stops until AddExp sets the flag again.
                        if (dotweenStartExp < _exp)
                        {
                            _isRefresh = true;
                        }
                        else
                        {
                            _isRefresh = false;
                        }
                    });
                    
                }
            }
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            GameEntry.Event.Unsubscribe(AddPlayerEvent.EventId, OnAddPlayer);
            GameEntry.Event.Unsubscribe(GetWeaponAndEquipEventArgs.EventId, LevelUpOver);
            GameEntry.Event.Unsubscribe(AddPlayerGoldEventArgs.EventId, RefreshPlayerGold);
            GameEntry.Event.Unsubscribe(PlayerRaisedEventArgs.EventId, JumpSettle);
            GameEntry.Event.Unsubscribe(MeetDropItemEventArgs.EventId, GetProps);
            GameEntry.Event.Unsubscribe(MonsterDeathEvent.EventId, RefreshKill);
            GameEntry.Event.Unsubscribe(PlayerDeathEventArgs.EventId, JumpDeath);
            GameEntry.Event.Unsubscribe(CanOpenPanelEventArgs.EventId, OpenPanel);
            // Slots are destroyed before the base close, leaving _playerTool empty for the next
            // OnOpen.
            CleanEntity();
            base.OnClose(isShutdown, userData);
        }

      

        private void OnLoadSuccess(string assetName, object asset, float duration, object userData)
        {
            // userData is the LoadContent built in LoadImage, which names the target Image, its
            // scale and its cache key.
            LoadContent content = (LoadContent)userData;
            if (content == null)
            {
                Debug.LogError("GetToolPanel LoadContent is null ");
                return;
            }

             if (content.Node == null)
             {
            
                 Debug.LogError("GetToolPanel LoadContent Node is null");
                 return;
             }
             
             Sprite tempSprite = null;
             
             
 
             // The "as" result is tested through Unity's object-to-bool conversion, which is true
             // only for a live object of that type. A texture is wrapped in a sprite that covers
             // the whole texture with a centre pivot.
             if (asset as Texture2D)
             {
                 Texture2D texture = (Texture2D) asset;
                 tempSprite = Sprite.Create(texture , new Rect(0,0,texture.width,texture.height), new Vector2(0.5f,0.5f));
                 tempSprite.name = texture.name;
               
             }
             else if (asset as Sprite)
             {
                 tempSprite = (Sprite) asset;
            
             }
             
             if (tempSprite != null)
             {
                 content.Node.sprite = tempSprite;
                 content.Node.SetNativeSize();
                 content.Node.transform.localScale = content.Scale;
                 content.Node.gameObject.SetActive(true);
                 // The key check avoids a duplicate-key exception when two loads of the same name
                 // both finish. Later LoadImage calls for this name use the cached sprite without
                 // loading.
                 if (!Global.Instance.LoadedImage.ContainsKey(content.Name))
                 {
                     
                     Global.Instance.LoadedImage.Add(content.Name,tempSprite);
                 }
             }
             else
             {
                 Debug.LogError("GetToolPanel tempSprite is null");
             }
        }
        
        private void OnLoadFailed(string assetName, LoadResourceStatus status, string errorMessage,
            object userData)
        {
            Debug.LogError("加载失败+" + assetName);
        }
        
        
        
        /// <summary>
        /// 刷新等级
        /// </summary>
        private  void RefreshLevel( )
        {
          
            // Writes the new level to the shared game data and to the player, so _player must
            // already be set.
            NowGameData.Instance.Level = _level;
            _player.Level = _level;

            Level.text = _level.ToString();
        }

      



        private void OnClickStop()
        {
            // The pause panel opens only while no level-up is pending.
            if ( _isCanOpen)
            {
                Game.PlaySound("UI", 5, false);
                _game.Pause();
                GameEntry.UI.OpenUIForm(AssetUtility.GetUIFormAsset("PausePanel"), Constant.UIGroupNames.TipGroup);
            }
        }

   
 

        private void OnClickBoxBtn()
        {
            _game.Pause();
            // Pauses the game and opens BoxPanel, passing a fixed item id as a string.
            GameEntry.UI.OpenUIForm(AssetUtility.GetUIFormAsset("BoxPanel"), Constant.UIGroupNames.TipGroup,60013.ToString());
        }

        /// <summary>
        /// 刷新游戏时间
        /// </summary>
        void RefreshGameTime()
        {
            // Once at least one second has passed since opening, the clock text shows the scene's
            // own GameTime, formatted by TimeUtils.
            _inTime += Time.deltaTime;

            if (_inTime >= 1)
            {
                _gameTime = _game.GetScene().GameTime;
                GameTimeText.text = TimeUtils.FormatTime(_gameTime);
                
            }
        }
        
        /// <summary>
        /// 人物获得经验
        /// </summary>
        private void AddExp(float count)
        {
            // If the bar is idle, setting the timer to 0.21 makes the next RefreshSlider tween at
            // once. A tween already running picks up the new _exp through its snapshot check.
            _exp += count;
            if (!_isRefresh)
            {
                _isRefresh = true;
                _sliderRefreshTime = 0.21f;
            }
        }

        /// <summary>
        /// 增加杀敌数
        /// </summary>
        private void AddKill(int count)
        {
         
             
            // Tweens the text from the old count to the new count over 0.1 seconds, then stores
            // the new total.
            TextEffect(KillText,_kills,_kills+count,0.1f);
            _kills += count;
        }

        /// <summary>
        /// 刷新人物工具
        /// </summary>
        /// <param name="playerGetTools"></param>
        private void RefreshTools(List<ToolSendMessage> playerGetTools)
        {
            IDataTable<TBItemBase> itemTable = GameEntry.DataTable.GetDataTable<TBItemBase>();
            IDataTable<TBWeaponBase> weaponTable = GameEntry.DataTable.GetDataTable<TBWeaponBase>();
            IDataTable<TBEquipBase> equipTable = GameEntry.DataTable.GetDataTable<TBEquipBase>();
            
            // Dispatches on ToolClass. Class 1 weapons search slots 0 to 5 and class 2 equipment
            // searches slots 6 and up. Class 3 items grant gold from BonusValue unless the Tid is
            // 60004. Every other entry heals the player by the item's BonusValue.
            for (int i = 0; i < playerGetTools.Count; i++)
            {
                if (playerGetTools[i].ToolClass == 1)
                {
                    for (int j = 0; j < 6; j++)
                    {
                        // An evolution replaces the slot holding FromTid with the new Tid at level
                        // 1 and a new icon. Filled slots always sit before empty ones, so a match
                        // is met before the first empty slot. If FromTid is not shown, the new Tid
                        // goes into the first empty slot.
                        if (playerGetTools[i].IsEvo && playerGetTools[i].FromTid == _playerTool[j].Tid )
                        {
                            _playerTool[j].Tid = playerGetTools[i].Tid;
                            _playerTool[j].Level = 1;
                            _playerTool[j].Init();
                                
                            var iconName = weaponTable.GetDataRow(_playerTool[j].Tid).Icon;
                
                            var loadPath = "Public/" + iconName;
                
                            LoadImage(_playerTool[j].Icon,loadPath,iconName,new Vector3(0.5f,0.5f,0.5f));

                            break;
                        }
                        else if ( _playerTool[j].Tid == playerGetTools[i].Tid)
                        {
                            _playerTool[j].Level = NowGameData.Instance.GetWeaponLevel(_playerTool[j].Tid);
                            _playerTool[j].Init();
                            break;
                        }
                        else if (_playerTool[j].isAdd == true)
                        {
                            
                            _playerTool[j].LevelText.gameObject.SetActive(true);
                            _playerTool[j].Tid = playerGetTools[i].Tid;
                            _playerTool[j].Level = NowGameData.Instance.GetWeaponLevel(_playerTool[j].Tid);
                            _playerTool[j].isAdd = false;
                            _playerTool[j].Init();
                            
                            var iconName = weaponTable.GetDataRow(_playerTool[j].Tid).Icon;
                
                            var loadPath = "Public/" + iconName;
                
                            LoadImage(_playerTool[j].Icon,loadPath,iconName,new Vector3(0.5f,0.5f,0.5f));

                            break;
                        }
                    }
                }else if (playerGetTools[i].ToolClass == 2)
                {
                    for (int j = 6; j < _playerTool.Count; j++)
                    {
                        if (_playerTool[j].Tid == playerGetTools[i].Tid)
                        {
                            _playerTool[j].Level = NowGameData.Instance.GetEquipLevel(_playerTool[j].Tid);
                            _playerTool[j].Init();
                            break;
                        }
                        else if (_playerTool[j].isAdd == true)
                        {
                            
                            _playerTool[j].LevelText.gameObject.SetActive(true);
                            _playerTool[j].Tid = playerGetTools[i].Tid;
                            _playerTool[j].isAdd = false;
                            
                            var iconName = equipTable.GetDataRow(_playerTool[j].Tid).Icon;
                
                            var loadPath = "Public/" + iconName;
                
                            LoadImage(_playerTool[j].Icon,loadPath,iconName,new Vector3(0.5f,0.5f,0.5f));
                            
                            _playerTool[j].Level = NowGameData.Instance.GetEquipLevel(_playerTool[j].Tid);
                            _playerTool[j].Init();
                            break;
                        }
                    }
                }
                else if (playerGetTools[i].ToolClass == 3 && playerGetTools[i].Tid != 60004)
                {
                    TBItemBase item = itemTable.GetDataRow(playerGetTools[i].Tid);

                    // An unknown item Tid is logged and ends processing of the remaining entries.
                    if (item == null)
                    {
                        Debug.LogError(playerGetTools[i].Tid);
                        return;
                    }
                    
                    // BonusValue is a string; int.Parse throws FormatException if it is not an
                    // integer.
                    RefreshGoldCountEff(int.Parse(item.BonusValue));
                }
                else
                {
                    TBItemBase item = itemTable.GetDataRow(playerGetTools[i].Tid);
                    _player.Cure(int.Parse(item.BonusValue));
                    
                }
            }
        }

        private void RefreshGoldCountEff(float count)
        {
            // Shared GoldNum gets the floored amount, while _golds keeps the fraction for display.
            // For example, _golds 2.5 plus count 1.8 shows 2 to 4, adds 1 to GoldNum and leaves
            // _golds at 4.3.
            NowGameData.Instance.GoldNum += Mathf.FloorToInt(count);
            var duration = 1f;
            TextEffect(GoldText,Mathf.FloorToInt(_golds),Mathf.FloorToInt(_golds + count),duration);
       
            // Scales the icon to 1.5 over half the duration, then back to 1 over the other half.
            GoldIcon.transform.DOScale(new Vector3(1.5f, 1.5f, 1.5f), duration / 2).OnComplete(() =>
            {
                GoldIcon.transform.DOScale(new Vector3(1f, 1f, 1f), duration / 2);
            });
            
            _golds += count;
        }

        void BoxDirect(List<Vector3> v3List)
        {
            
        }
        
        private void TextEffect(Text coinText , int startValue, int endValue , float spaceTime)
        {
            // The text shows the floor of the tweened value, so it steps through whole numbers.
            DOTween.To(value => coinText.text = Mathf.Floor(value).ToString(), startValue, endValue, spaceTime);
        }

        private void LevelUpOver(object sender , GameEventArgs e)
        {
            GetWeaponAndEquipEventArgs eventArgs = (GetWeaponAndEquipEventArgs) e;
            // When IsOpen is true, only the slots are updated and the bar stays paused. Otherwise
            // the bar resumes at once and the pause button and level-ups are unblocked.
            if (eventArgs.IsOpen == true)
            {
                RefreshTools(eventArgs.Tools);
                return;
            }
            _isRefresh = true;
            _sliderRefreshTime = 0.21f;
            _isCanOpen = true;
            RefreshTools(eventArgs.Tools);
        }

        private void RefreshPlayerGold(object sender , GameEventArgs e)
        {
            AddPlayerGoldEventArgs eventArgs = (AddPlayerGoldEventArgs)e;
            // Gold is added only when the event's IsAdd flag is set.
            if (eventArgs.IsAdd == true)
            {
                RefreshGoldCountEff(eventArgs.GoldCount);
            }
        }

        private void JumpSettle(object sender , GameEventArgs e)
        {
            PlayerRaisedEventArgs eventArgs = (PlayerRaisedEventArgs) e;
            // Reacts only when IsRaised is false. It pauses the game, opens WinPanel when the
            // scene's GameTime exceeds 1800 and SettlePanel otherwise, then closes this form.
            if (eventArgs.IsRaised == false)
            {
                _game.Pause();
                

                if (_game.GetScene().GameTime > 1800)
                {
                     GameEntry.UI.OpenUIForm(AssetUtility.GetUIFormAsset("WinPanel"),Constant.UIGroupNames.TipGroup,true);
                    Close(true);
                    return;
                }
                
                
                ShiftSettle();
            }
            
        }

        private void ShiftSettle()
        {
            GameEntry.UI.OpenUIForm(AssetUtility.GetUIFormAsset("SettlePanel"),Constant.UIGroupNames.DefaultGroup,true);
            Close(true);
        }

        private void GetProps(object sender , GameEventArgs e)
        {
            MeetDropItemEventArgs eventArgs = (MeetDropItemEventArgs)e;
            if (eventArgs.IsMeet == true)
            {
                // Dispatches on the ItemClass string, and each kind plays its own UI sound.
                // Unmatched classes are ignored.
                if (eventArgs.Item.ItemClass == "AddXP")
                {
                    Game.PlaySound("UI", 4, false);
                    AddExp(eventArgs.Item.Count);
                } 
                else if (eventArgs.Item.ItemClass == "AddCurHp")
                {
                    Game.PlaySound("UI", 10, false);
                    _player.Cure(eventArgs.Item.Count);
                }
                else if (eventArgs.Item.ItemClass == "AddGold")
                {
                    // Also reports the current global gold with a gold-change event before the
                    // counter animates.
                    MelneTec.AdManager.Instance.SendGoldChangeEvent(Global.Instance.GetPlayerGold, 10003);
                    Game.PlaySound("UI", 8, false);
                    RefreshGoldCountEff(eventArgs.Item.Count);
                }
                else if (eventArgs.Item.ItemClass == "GetItem")
                {
                    Game.PlaySound("UI", 6, false);
                    // Pauses the game and opens BoxPanel with the item's Tid as its user data.
                    _game.Pause();
                    string itemStr = eventArgs.Item.Tid.ToString();
                    GameEntry.UI.OpenUIForm(AssetUtility.GetUIFormAsset("BoxPanel"),Constant.UIGroupNames.TipGroup,itemStr);
                }
            }
        }

        private void JumpDeath(object sender, GameEventArgs e)
        {
            _game.Pause();
            // With revives left, GameOverPanel opens and this form stays open. Otherwise the run
            // ends as in JumpSettle, with WinPanel above 1800 of scene GameTime or SettlePanel.
            if (NowGameData.Instance.PlayerRevive > 0)
            {
                GameEntry.UI.OpenUIForm(AssetUtility.GetUIFormAsset("GameOverPanel"),Constant.UIGroupNames.TipGroup,true);
            }
            else
            {
                if (_game.GetScene().GameTime > 1800)
                {
                    GameEntry.UI.OpenUIForm(AssetUtility.GetUIFormAsset("WinPanel"),Constant.UIGroupNames.TipGroup,true);
                    Close(true);
                    return;
                }
                ShiftSettle();
            }

        }

        private void RefreshKill(object sender , GameEventArgs e)
        {
            // Each monster death counts as one kill in the shared data and on the HUD.
            NowGameData.Instance.KillNum++;
            AddKill(1);
            
            
           
        }

        private void OpenPanel(object sender, GameEventArgs e)
        {
            // Also receives the event this form fires in RefreshSlider; it sets whether the
            // joystick moves the player and whether a full bar may start a level-up.
            CanOpenPanelEventArgs eventArgs = (CanOpenPanelEventArgs) e;
            _isMove = eventArgs.CanMove;
            _isOpenPanel = eventArgs.CanOpen;
        }
        
         void JumpLevelUp()
        {
            Game.PlaySound("UI", 3, false);
            // Pauses the game before opening LevelUpPanel and passes the new level as a string.
            _game.Pause();
            string levelStr = _level.ToString();
            GameEntry.UI.OpenUIForm(AssetUtility.GetUIFormAsset("LevelUpPanel"),Constant.UIGroupNames.TipGroup,levelStr);
        }

        /// <summary>
        /// Logs the stored weapons and equipment with their levels, then each slot's Tid.
        /// </summary>
        private void DebugMessage()
        {
            Dictionary<int, int> weapon = NowGameData.Instance.GetPlayerWeapon();
            Dictionary<int, int> equip = NowGameData.Instance.GetPlayerEquip();

            foreach (KeyValuePair<int,int> item in weapon)
            {
                Debug.Log("当前武器是：" + item.Key + ", 等级为：" + item.Value);
            }
            
            foreach (KeyValuePair<int,int> item in equip)
            {
                Debug.Log("当前装备是：" + item.Key + ", 等级为：" + item.Value);
            }

            for (int i = 0; i < _playerTool.Count; i++)
            {
                Debug.Log("道具：" + _playerTool[i].Tid);
            }

            
           
        }
        
         private void ShiftWeapon()
        {

        }
         
        void LoadImage(Image node,string loadPath, string resourceName,Vector3 iconScale)
        {
	        
	        Dictionary<string, Sprite> loadedImage = Global.Instance.LoadedImage;

	        Sprite sprite;
	        // On a cache hit the sprite is applied at once. On a miss the icon stays hidden until
	        // OnLoadSuccess applies the same steps. The cache key is resourceName, not loadPath.
	        if (loadedImage.ContainsKey(resourceName))
	        {
		        loadedImage.TryGetValue(resourceName, out sprite);
		        node.sprite = sprite;
		        node.SetNativeSize();
		        node.transform.localScale = iconScale;
		        node.gameObject.SetActive(true);
	        }
	        else
	        {
		        LoadContent content = new LoadContent();
		
		        content.Node = node;
		        content.Scale = iconScale;
		        content.Name = resourceName;
		        GameEntry.Resource.LoadAsset(AssetUtility.GetUIAtlas(loadPath),_loadAssetCallbacks,content);
	        }
	     
	        
        }

        /// <summary>
        /// One HUD slot: a tool Tid and level, plus the instantiated object, its level text and its
        /// icon Image.
        /// </summary>
        class MainToolData
        {
            public int Tid;
            public int Level;
            /// <summary>
            /// 是否新添加
            /// </summary>
            public bool isAdd;
            public GameObject ToolEntity;
            public Text LevelText;
            public Image Icon;

            /// <summary>
            /// Must be called after Level changes, because the text does not follow the field on
            /// its own.
            /// </summary>
            public void Init()
            {
                LevelText.text = "Lv" + Level.ToString();
            }

          
        }
    }
}
