/*
 * Represents the playable character: its stats, model, movement and health. Stats sit in four
 * PlayerAttribute layers: table values plus passive bonuses, talents, equipment and stage. These
 * layers are read and written by property name through reflection and merged by
 * GetAttributeFieldValue. The constructor reads the character row, applies talents and starts a
 * recovery timer. OnLoadSuccess then builds the model, weapons, hit checker, pickup trigger and
 * screen walls, using the Parent and camera given to Init. OnHit, Cure, Death and Revive change
 * CurHp and shader effects, and Destroy cancels the timer and the event subscription.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using DG.Tweening;
using GameFramework.DataTable;
using GameFramework.Event;
using GameFramework.Resource;
using Newtonsoft.Json;
using UnityEngine;
using UnityGameFramework.Runtime;

namespace TelroDor
{
    public class Player
    {
        /// <summary>
        /// 角色基础属性
        /// </summary>
        private PlayerAttribute _attribute;

        /// <summary>
        /// 天赋加成属性
        /// </summary>
        private PlayerAttribute _talentAttribute;

        /// <summary>
        /// 武器装备加成属性
        /// </summary>
        private PlayerAttribute _equipAttribute;

        /// <summary>
        /// Supplied by the caller and may be null; reads then yield 0, which GetAttributeFieldValue
        /// treats as neutral.
        /// </summary>
        private PlayerAttribute _stageAttribute;

        /// <summary>
        /// 资源加载状态
        /// </summary>
        private LoadAssetCallbacks _loadAssetCallbacks;

        /// <summary>
        /// 游戏物体
        /// </summary>
        private GameObject _gameObject;

        /// <summary>
        /// Player的相机
        /// </summary>
        private Transform _camera;

        /// <summary>
        /// Pickup trigger on the Model child; RefreshArea resizes its radius.
        /// </summary>
        private CircleCollider2D _circleCollider2D;
        private float _areaBase;

        private Animator _animator;
        /// <summary>
        /// Character table row id, also returned by GetPlayerID.
        /// </summary>
        private int _tid;

        /// <summary>
        /// True while the walk animation is frozen; it is set on load so that the first Move
        /// restarts the animation.
        /// </summary>
        private bool _isStop;
        private SPool _ghostPool;

        /// <summary>
        /// 是否模型加载完毕
        /// </summary>
        public bool IsLoaded { get; set; }

        /// <summary>
        /// 是否已经死亡
        /// </summary>
        public bool IsDead { get; private set; }

        /// <summary>
        /// Transform the model is parented to when it loads; set by Init.
        /// </summary>
        public Transform Parent { get; set; }
        public string Name { get; private set; }

        private int _level;
        private List<TBPassiveBase> _passiveList;
        /// <summary>
        /// Keyed by index into _passiveList, it holds each passive's last applied bonus so
        /// CalcTalent can swap it for the new one.
        /// </summary>
        private readonly Dictionary<int, float> _passiveBonus = new Dictionary<int, float>();

        /// <summary>
        /// The setter ignores values not above the current level, so levels only rise: starting
        /// from 0, setting 3 runs LevelUp once and a later 2 is dropped.
        /// </summary>
        public int Level
        {
            get { return _level; }
            set
            {
                if (value > Level)
                {
                    _level = value;
                    LevelUp();
                }
            }
        }

        public float CurHp { get; set; }

        /// <summary>
        /// Static, so it holds the last direction passed to Move by any Player.
        /// </summary>
        public static Vector2 MoveDirection;
        private HeroWeapons heroWeapons;
        private SpriteRenderer _render;
        private MaterialPropertyBlock _block;
        /// <summary>
        /// Set after a hit until the flash tween ends, and during the timed window after Revive;
        /// OnHit does nothing while it is true.
        /// </summary>
        private bool _invincible;
        private Transform _hpPoint;
        private Transform _hpSlider;
        /// <summary>
        /// Monster id from the hit that brought HP to 0; it stays 0 until then.
        /// </summary>
        private int _killPlayerID;

        public void LevelUp()
        {
            CalcTalent();
        }

        private TBCharacterBase _playerRow;
        private int _recoveryTimerId;

        public Player(int tid, PlayerAttribute stageAttribute)
        {
            _tid = tid;
            _attribute = new PlayerAttribute();
            _equipAttribute = new PlayerAttribute();
            _stageAttribute = stageAttribute;
            _talentAttribute = new PlayerAttribute();
            InitAttribute();
            _loadAssetCallbacks =
                new LoadAssetCallbacks(OnLoadSuccess, OnLoadFailure);
        }

        /// <summary>
        /// Copies the character row into the base layer and reads its passives; the row is kept for
        /// LoadModel's prefab and the initial weapon.
        /// </summary>
        private void InitAttribute()
        {
            TBCharacterBase row = GameEntry.DataTable.GetDataTable<TBCharacterBase>().GetDataRow(_tid);
            _playerRow = row;
            _attribute.MaxHp = row.MaxHP; //最大生命倍率
            _attribute.Armor = row.Armor; //护甲	每秒减少受到的伤害
            _attribute.Recovery = row.Recover; //回复	每秒回复生命值
            _attribute.MoveSpeed = row.MoveSpd; //移动速度
            _attribute.Power = row.Power; //伤害	武器伤害的倍率
            _attribute.Area = row.Area; //攻击范围	所有武器表所有带有面积范围属性的武器的攻击范围的倍率
            _attribute.BulletSpeed = row.BulletSpeed; //弹丸速度	武器弹丸的飞行速度的倍率
            _attribute.Duration = row.Duration; //持续时间	武器的持续时间（如旋转剑举起手的时间）的倍率
            _attribute.Amount = row.Amount; //抽选数量	商店或补给箱选项格子的数量
            _attribute.Cooldown = row.Cooldown; //冷却	武器攻击间隔的倍率
            _attribute.Luck = row.Luck; //幸运值	稀有物品的刷新率的倍率
            _attribute.Growth = row.Growth; //成长	获得经验的倍率
            _attribute.Curse = row.Curse; //诅咒值	敌人的生命值与刷新频率的倍率
            _attribute.Greed = row.Greed; //贪婪	金币掉落概率与数量的倍率
            _attribute.Magnitue = row.Magnitude; //磁力	拾取物的拾取范围距离的倍率
            _attribute.Revive = row.Revive; //复活次数
            _attribute.Reroll = row.Reroll; //重随次数
            _attribute.Skip = row.Skip; //跳过次数
            _passiveList = new List<TBPassiveBase>();
            IDataTable<TBPassiveBase> passiveTable = GameEntry.DataTable.GetDataTable<TBPassiveBase>();
            // Passive must be a list of integer ids separated by '|'; int.Parse throws on anything
            // else, including an empty entry.
            string[] passiveArr = row.Passive.Split('|');
            foreach (var passiveIdStr in passiveArr)
            {
                int passiveId = int.Parse(passiveIdStr);
                TBPassiveBase passiveRow = passiveTable.GetDataRow(passiveId);
                _passiveList.Add(passiveRow);
            }

            // Talents are applied before CurHp is set so the starting HP includes them: table
            // MaxHP 20 with a talent MaxHp of 1.1 and zero equipment and stage gives (100+20)*1.1
            // = 132.
            AddTalent();
            CurHp = GetAttributeFieldValue("MaxHp");
            // The timer id is kept so that Destroy can cancel it.
            _recoveryTimerId = TimerManager.Instance.AddTimer(1, 0, 1, Recovery);
        }

        /// <summary>
        /// Heals by the merged Recovery value and clamps at max HP: max 120, current 118 and
        /// Recovery 5 give 123, which is clamped to 120. At or above max nothing is added.
        /// </summary>
        private void Recovery()
        {
            float recover = GetAttributeFieldValue("Recovery");
            float maxHp = GetAttributeFieldValue("MaxHp");
            if (CurHp >= maxHp)
            {
                return;
            }

            CurHp += recover;
            if (CurHp > maxHp)
            {
                CurHp = maxHp;
            }
        }

        /// <summary>
        /// heroWeapons is created in OnLoadSuccess, so weapons can only be added after the model
        /// loads; earlier calls just log an error.
        /// </summary>
        public void AddWeapon(int id, int lv = 1)
        {
            if (heroWeapons != null)
            {
                heroWeapons.AddWeapon(id, lv);
            }
            else
            {
                Debug.LogError("heroWeapons尚未初始化");
            }
        }

        public void SetPause(bool isPause)
        {
            if (heroWeapons != null)
            {
                heroWeapons.SetPause(isPause);
            }
        }

        /// <summary>
        /// Only valid after the model loads, as heroWeapons is not null-checked here.
        /// </summary>
        public List<Weapon> GetAllWeapons()
        {
            return heroWeapons.GetAllWeapons();
        }

        /// <summary>
        /// 计算天赋影响到的属性值
        /// </summary>
        private void CalcTalent()
        {
            // Passive bonuses are added to the base value in _attribute; on each level-up a
            // passive's new bonus replaces its earlier one.
            for (int i = 0; i < _passiveList.Count; i++)
            {
                TBPassiveBase row = _passiveList[i];
                int lvDetail = Level - row.StartLevel;
                // A passive contributes only above its StartLevel. Example: Level 8, StartLevel 2,
                // LevelInterval 3, AttributeNum 0.1 and MaxNum 0.5 give 6/3*0.1 = 0.2. If the last
                // bonus was 0.1 and the property holds 0.1, the property becomes 0.1-0.1+0.2 =
                // 0.2.
                if (lvDetail > 0)
                {
                    //计算当前属性所得到的加成
                    float bonus = Math.Min(lvDetail / row.LevelInterval * row.AttributeNum, row.MaxNum);
                    float value, last;
                    GetPropertyValue(_attribute, row.AttributeMod, out value);
                    _passiveBonus.TryGetValue(i, out last);
                    SetPropertyValue(_attribute, row.AttributeMod, value - last + bonus);
                    _passiveBonus[i] = bonus;
                }
            }
        }

        public Transform GetHpSlider()
        {
            return _hpSlider;
        }

        /// <summary>
        /// OnLoadSuccess calls _camera.SetParent, so a null camera here makes the load callback
        /// throw.
        /// </summary>
        public void Init(Transform parent, Transform camera)
        {
            Parent = parent;
            _camera = camera;
        }

        /// <summary>
        /// 返回Player根节点Transform
        /// </summary>
        /// <returns></returns>
        public Transform GetRoot()
        {
            // Null before the model loads and after Destroy.
            if (_gameObject == null)
            {
                return null;
            }

            return _gameObject.transform;
        }

        /// <summary>
        /// 设置天赋加成
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="value"></param>
        public void SetTalentAttribute(string propertyName, float value)
        {
            // Overwrites the property rather than adding to it, so when two talents target one
            // property the later one wins.
            SetPropertyValue(_talentAttribute, propertyName, value);
        }

        public void SetEquipmentAttribute(string propertyName, float value)
        {
            // Also overwrites the previous equipment value.
            SetPropertyValue(_equipAttribute, propertyName, value);
        }

        /// <summary>
        /// Merges the four layers by property name. For MaxHp, layers of 0 count as 1, so table 20,
        /// talent 1.1, equipment 0 and stage 1.2 give (100+20)*1.1*1*1.2 = 158.4.
        /// </summary>
        public float GetAttributeFieldValue(string propertyName)
        {
            float value;
            GetPropertyValue(_attribute, propertyName, out value);

            float talent;
            GetPropertyValue(_talentAttribute, propertyName, out talent);

            float equip;
            GetPropertyValue(_equipAttribute, propertyName, out equip);

            float stage;
            GetPropertyValue(_stageAttribute, propertyName, out stage);
            if ("MaxHp" == propertyName)
            {
                talent = talent == 0 ? 1 : talent;
                equip = equip == 0 ? 1 : equip;
                stage = stage == 0 ? 1 : stage;
                return (100.0f + value) * talent * equip * stage;
            }
            else if ("Armor" == propertyName || "Recovery" == propertyName || "Amount" == propertyName ||
                     "Revive" == propertyName || "Reroll" == propertyName || "Skip" == propertyName)
            {
                // Counts and flat amounts are a plain sum, so Armor 1 plus talent 2 gives 3.
                return value + talent + equip + stage;
            }
            else
            {
                // Everything else is a multiplier around 1: Power 0 with talent 0.1 and equipment
                // 0.2 gives 1.3. An unknown name also lands here and gives 1.
                return 1.0f + value + talent + equip + stage;
            }
        }

        private bool GetPropertyValue(PlayerAttribute attribute, string propertyName, out float value)
        {
            if (attribute == null)
            {
                value = 0;
                return false;
            }

            Type type = attribute.GetType();
            // Looks up a public property by exact name. A null layer or an unknown name yields 0
            // and false, and Convert.ToSingle lets the property be any numeric type.
            PropertyInfo propertyInfo = type.GetProperty(propertyName);
            if (propertyInfo == null)
            {
                value = 0;
                return false;
            }

            value = Convert.ToSingle(propertyInfo.GetValue(attribute, null));
            return true;
        }

        private void SetPropertyValue(PlayerAttribute attribute, string propertyName, float value)
        {
            if (attribute == null)
            {
                return;
            }

            Type type = attribute.GetType();
            PropertyInfo propertyInfo = type.GetProperty(propertyName);
            if (propertyInfo == null)
            {
                return;
            }

            // The boxed float must fit the property's type or reflection throws; unknown names and
            // a null layer are ignored.
            propertyInfo.SetValue(attribute, value);
        }

        public string PlayerAttributeToJson()
        {
            // Names come from the base layer, but each value is the merged one from
            // GetAttributeFieldValue.
            PropertyInfo[] properties = _attribute.GetType().GetProperties();
            if (properties == null)
            {
                return string.Empty;
            }

            Dictionary<string, float> propertyValues = new Dictionary<string, float>();
            foreach (PropertyInfo property in properties)
            {
                float curValue = GetAttributeFieldValue(property.Name);
                propertyValues.Add(property.Name, curValue);
            }

            return JsonConvert.SerializeObject(propertyValues);
        }

        public void LoadModel()
        {
            string model = _playerRow.Prefab;
            // Asynchronous; the model only exists once OnLoadSuccess runs.
            GameEntry.Resource.LoadAsset(AssetUtility.GetPlayerAsset(model), _loadAssetCallbacks);
        }

        private void OnLoadSuccess(string assetName, object asset, float duration, object userData)
        {
            IsLoaded = true;
            _isStop = true;
            _gameObject = UnityEngine.Object.Instantiate(asset as GameObject);
            _gameObject.transform.SetParent(Parent);
            _gameObject.transform.localPosition = Vector3.zero;
            _gameObject.transform.localRotation = Quaternion.identity;
            _gameObject.transform.localScale = Vector3.one;
            _animator = _gameObject.GetComponentInChildren<Animator>();
            // Walk is shown frozen on its first frame until Move sets the speed to 1.
            _animator.Play("Walk", 0, 0);
            _animator.speed = 0;

            Transform cam = _gameObject.transform.Find("CamAttach");
            // The camera follows the player because it is parented under CamAttach.
            _camera.SetParent(cam);

            GameEntry.Event.Fire(this, AddPlayerEvent.Create());
            _render = _gameObject.GetComponentInChildren<SpriteRenderer>();
            _block = new MaterialPropertyBlock();
            // heroWeapons is created only once; a repeat load reuses it and only runs Init again.
            if (heroWeapons == null)
            {
                heroWeapons = _gameObject.AddComponent<HeroWeapons>();
                heroWeapons.attackRound = ProcedurePreload.attackRound;
            }

            heroWeapons.Init(this);
            HurtChecker hurtChecker = UnityExtension.GetOrAddComponent<HurtChecker>(_gameObject);
            hurtChecker.Owner = this;
            // Subscribed only here, which is why Destroy unsubscribes only when IsLoaded.
            GameEntry.Event.Subscribe(RefreshAreaRadiusEventArgs.EventId, RefreshArea);
            // Base radius that RefreshArea scales by the event's bonus, on Model's pickup trigger.
            _areaBase = 0.16f;
            _circleCollider2D = _gameObject.transform.Find("Model").GetComponent<CircleCollider2D>();
            _gameObject.transform.Find("Model").gameObject.AddComponent<DropItemTriggerArea>();
            NowGameData.Instance.Init(_playerRow.InitialWeapon);
            _hpSlider = _gameObject.transform.Find("HP");
            _hpPoint = _gameObject.transform.Find("HpPoint");
            // Runs last because it parents the walls under GetRoot, which needs _gameObject to be
            // set.
            AddScreenWall();
        }

        private void OnLoadFailure(string assetName, LoadResourceStatus status, string errorMessage, object userData)
        {
            // Leaves Move a no-op, since Move requires IsLoaded.
            IsLoaded = false;
        }

        public void StopMove()
        {
            // Needs _animator, so call it only after load; before load _isStop is still false.
            if (!_isStop)
            {
                _isStop = true;
                _animator.speed = 0;
            }
        }

        public void Move(Vector2 dir)
        {
            if (!IsLoaded || _gameObject == null)
            {
                return;
            }

            MoveDirection = dir;
            // Any x not above 0 faces -1, so purely vertical input turns the sprite to -1.
            int flipX = dir.x > 0 ? 1 : -1;
            _gameObject.transform.localScale = new Vector3(flipX, 1, 1);
            Vector3 v3 = new Vector3(dir.x, dir.y);
            v3.Normalize();
            // MoveSpeed is a multiplier around 1: table 0.5 gives 1.5, so at deltaTime 0.02 the
            // step is 0.03 units.
            float playerSpeed = GetAttributeFieldValue("MoveSpeed");
            v3 = v3 * Time.deltaTime * playerSpeed;
            _gameObject.transform.Translate(v3);

            // Unfreezes the walk animation on the first Move after a stop.
            if (_isStop)
            {
                _isStop = false;
                _animator.speed = 1;
            }
        }

        public void Death()
        {
            IsDead = true;
            if (_render != null)
            {
                _render.GetPropertyBlock(_block);
                _block.SetFloat("_DeathEffectEnabled", 1.0f);
                _render.SetPropertyBlock(_block);
                _render.material.SetFloat("_DissolveProgress", 0.0f);
                // Dissolves from 0 to 1 over 0.5 seconds, and the death flag is cleared when the
                // tween completes.
                Tweener t = _render.material.DOFloat(1.0f, "_DissolveProgress", 0.5f);
                t.OnComplete(() =>
                {
                    t.SetAutoKill();
                    _render.GetPropertyBlock(_block);
                    _block.SetFloat("_DeathEffectEnabled", 0f);
                    _render.SetPropertyBlock(_block);
                });
            }

            Game.PlaySound("UI", 11, false);
            GameEntry.Event.Fire(this, PlayerDeathEventArgs.Create());
        }

        /// <summary>
        /// 治疗,不能超过血量上限
        /// </summary>
        /// <param name="hp"></param>
        public void Cure(float hp)
        {
            CurHp += hp;
            float mHp = GetAttributeFieldValue("MaxHp");
            if (CurHp > mHp)
            {
                CurHp = mHp;
            }

            // HpPoint is preferred as the popup position, with the root as fallback.
            Vector3 worldPos = _hpPoint != null ? _hpPoint.position : GetRoot().position;
            // The event carries the requested amount rounded, not the clamped gain: current 115,
            // max 120 and cure 10 end at 120 but report 10.
            GameEntry.Event.Fire(this, HpChangeEvent.Create(worldPos, Mathf.RoundToInt(hp), false, true));
        }

        public void Revive()
        {
            // Revives at half of the merged max HP, so 132 gives 66.
            CurHp = GetAttributeFieldValue("MaxHp") / 2.0f;
            IsDead = false;
            if (_render != null)
            {
                // The color is captured before the alpha change so the timer restores the same RGB
                // at full alpha.
                Color color = _render.color;
                _render.color = new Color(color.r, color.g, color.b, 0.5f);
                // The player stays half-transparent and invincible until the timer callback
                // restores alpha 1.
                _invincible = true;
                TimerManager.Instance.AddTimer(3, 1, 3, () =>
                {
                    _render.color = new Color(color.r, color.g, color.b, 1);
                    _invincible = false;
                });
            }
        }

        public void OnHit(float damage, int monster)
        {
            if (_invincible)
            {
                return;
            }

            Game.PlaySound("UI", 9, false);
            CurHp -= damage;
            // Set before either branch runs. A lethal hit leaves it set; the flash completion and
            // Revive's timer are what clear it.
            _invincible = true;
            Vector3 worldPos = _hpPoint != null ? _hpPoint.position : GetRoot().position;
            // Damage is shown negative and rounded, so 7.6 shows as -8.
            GameEntry.Event.Fire(this, HpChangeEvent.Create(worldPos, Mathf.RoundToInt(-damage), false, false));
            // HP is clamped at 0 and the killer id is recorded before Death fires its event.
            if (CurHp <= 0)
            {
                CurHp = 0;
                _killPlayerID = monster;
                Death();
            }
            else
            {
                if (_render != null)
                {
                    _render.GetPropertyBlock(_block);
                    _block.SetFloat("_HitEffectEnabled", 1.0f);
                    _block.SetFloat("_HitEffectProgress", 0.0f);
                    _render.SetPropertyBlock(_block);
                    float tmpf = 0.0f;
                    // A 0.3-second tween drives _HitEffectProgress from 0 to 1; the setter skips
                    // updates once the player is dead or has no renderer.
                    Tweener t = DOTween.To(() => tmpf, v =>
                    {
                        if (!IsDead && _render != null)
                        {
                            _render.GetPropertyBlock(_block);
                            _block.SetFloat("_HitEffectProgress", v);
                            _render.SetPropertyBlock(_block);
                        }
                    }, 1.0f, 0.3f);
                    // Completion ends the invincibility window and turns the hit effect off.
                    t.OnComplete(() =>
                    {
                        t.SetAutoKill();
                        _invincible = false;
                        if (!IsDead && _render != null)
                        {
                            _render.GetPropertyBlock(_block);
                            _block.SetFloat("_HitEffectEnabled", 0f);
                            _block.SetFloat("_HitEffectProgress", 0.0f);
                            _render.SetPropertyBlock(_block);
                        }
                    });
                }
            }
        }

        public void Destroy()
        {
            UnityEngine.Object.Destroy(_gameObject);
            _gameObject = null;
            // The attribute layers are dropped here, so merged reads afterwards fall back through
            // the null checks; MaxHp then reads as 100.
            _attribute = null;
            _talentAttribute = null;
            _equipAttribute = null;
            _stageAttribute = null;
            TimerManager.Instance.CancelTimer(_recoveryTimerId);
            if (IsLoaded)
            {
                GameEntry.Event.Unsubscribe(RefreshAreaRadiusEventArgs.EventId, RefreshArea);
            }
        }

        private void RefreshArea(object sender, GameEventArgs e)
        {
            RefreshAreaRadiusEventArgs args = (RefreshAreaRadiusEventArgs)e;
            // Radius = 0.16 * RadiusBonus; for example a bonus of 1.5 gives 0.24.
            _circleCollider2D.radius = _areaBase * args.RadiusBonus;
        }

        private void AddScreenWall()
        {
            // Finds the world point at the viewport's top-right corner, at a distance equal to the
            // camera's absolute z.
            Vector3 screen2WorldVec =
                Camera.main.ViewportToWorldPoint(new Vector3(1f, 1f, Mathf.Abs(Camera.main.transform.position.z)));
            // The left and bottom edges mirror the right and top edges about the camera's
            // position.
            float left = Camera.main.transform.position.x -
                         (screen2WorldVec.x - Camera.main.transform.position.x);
            float screenMaxX = screen2WorldVec.x;
            float top = screen2WorldVec.y;
            float screenMinY = Camera.main.transform.position.y -
                               (screen2WorldVec.y - Camera.main.transform.position.y);
            // Example: a camera at x 0 and a right edge at 5 give left -5 and width 10 - 0.2 =
            // 9.8, so the side walls sit at ±4.9.
            float width = screenMaxX - left - 0.2f;
            float height = top - screenMinY - 0.2f;

            // The walls are parented to the player root so they move with it; each one is a
            // 0.2-thick trigger on the Wall layer.
            GameObject borderColliders = new GameObject("ScreenWall");
            borderColliders.transform.SetParent(GetRoot());
            borderColliders.transform.localPosition = Vector3.zero;
            for (int i = 0; i < 4; i++)
            {
                GameObject go = new GameObject();
                go.transform.SetParent(borderColliders.transform);
                go.layer = LayerMask.NameToLayer("Wall");
                BoxCollider2D col2d = go.AddComponent<BoxCollider2D>();
                col2d.isTrigger = true;
                if (i == (int)BorderBox.Top)
                {
                    go.name = "top";
                    go.transform.localPosition = new Vector3(0, height / 2, 0);
                    col2d.size = new Vector2(width, 0.2f);
                }
                else if (i == (int)BorderBox.Bottom)
                {
                    go.name = "bottom";
                    go.transform.localPosition = new Vector3(0, -height / 2, 0);
                    col2d.size = new Vector2(width, 0.2f);
                }
                else if (i == (int)BorderBox.Left)
                {
                    go.name = "left";
                    go.transform.localPosition = new Vector3(-width / 2, 0, 0);
                    col2d.size = new Vector2(0.2f, height);
                }
                else if (i == (int)BorderBox.Right)
                {
                    go.name = "right";
                    go.transform.localPosition = new Vector3(width / 2, 0, 0);
                    col2d.size = new Vector2(0.2f, height);
                }
            }
        }

        public int GetPlayerID()
        {
            return _tid;
        }

        public int GetKillPlayerId()
        {
            return _killPlayerID;
        }

        private void AddTalent()
        {
            Dictionary<int, int> talentData = Global.Instance.GetTalents();
            IDataTable<TBTalent> talentTable = GameEntry.DataTable.GetDataTable<TBTalent>();
            foreach (KeyValuePair<int, int> kv in talentData)
            {
                int talentId = kv.Key;
                int talentLv = kv.Value;
                // BonusValue holds one value per level, separated by '|' and read at talentLv - 1:
                // '0.05|0.1|0.15' at level 2 gives 0.1. Levels outside that range throw.
                TBTalent talentRow = talentTable.GetDataRow(talentId);
                string bonusStr = talentRow.BonusValue;
                string[] bonusArr = bonusStr.Split('|');
                // Invariant culture keeps '.' as the decimal separator whatever the device locale.
                float value = float.Parse(bonusArr[talentLv - 1], CultureInfo.InvariantCulture);
                string prop = talentRow.BonusProp;
                SetTalentAttribute(prop, value);
            }
        }
    }
}
