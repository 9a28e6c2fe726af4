/*
 * Drives one spawned enemy. The constructor reads its stage info and base stats from data tables,
 * fetches the Animator, SpriteRenderer, collider and rigidbody from its GameObject, and sets its
 * mass, Hp and speed. Each frame, Update counts down any freeze, chooses a heading from the kind
 * of spawn ruler, and hands it to Move, which pushes the rigidbody unless a knockback window is
 * running. Derived stats combine the base attribute, the stage attribute and the player's Curse or
 * Luck through property lookups by name. OnHit subtracts damage and either plays a hit flash or
 * calls Death, whose dissolve tween ends in Destroy, which unregisters the monster from its spawn
 * ruler.
 */
using UnityEngine;
using DG.Tweening;

namespace TelroDor
{
    public class Monster
    {
        /// <summary>
        /// Set only once, in InitAttribute, so MoveSpeed is a snapshot and does not follow later
        /// changes to Curse.
        /// </summary>
        float _moveSpeed = 0f;
        /// <summary>
        /// Holds the base stats from the TBMonsterBase row, while _stageAttribute is the stage
        /// modifier passed to the constructor. Destroy sets both to null, and Level and IsFly read
        /// _attribute directly, so they only work before Destroy.
        /// </summary>
        protected MonsterAttribute _attribute = null;
        protected MonsterAttribute _stageAttribute = null;
        protected GameObject _gameObject = null;
        protected Animator _animator = null;
        protected float _accumTime = 0f;
        const float SEARCHTIME = 1f;
        /// <summary>
        /// For a SwarmSpawnRuler, Update never changes this, so the monster keeps its spawn
        /// direction.
        /// </summary>
        protected Vector2 _direction;
        public int StageInfoId { get; private set; }
        public int Tid { get; private set; }
        protected Player _player = null;
        protected SpriteRenderer _render = null;
        protected MaterialPropertyBlock _block = null;
        protected CircleCollider2D _collider = null;
        protected Rigidbody2D _rigidbody = null;
        protected Transform _hpPoint = null;
        protected SpawnRuler _spawnRuler = null;
        private Scene _scene = null;
        public int Level => _attribute.Level;
        public float Hp { get; set; }
        /// <summary>
        /// Calculated as base * Curse * stage. For example, base 100, stage 1.5 and Curse 1.2 give
        /// 180.
        /// </summary>
        public float MaxHp => Calculate1("MaxHp");
        public float MoveSpeed => _moveSpeed;
        public float MaxMoveSpeed => Calculate1("MaxMoveSpeed");
        /// <summary>
        /// Damage ignores Curse: it is base * stage only.
        /// </summary>
        public float Damage => Calculate2("Damage");
        /// <summary>
        /// Armor adds the stage value to the base value instead of multiplying.
        /// </summary>
        public float Armor => Calculate3("Armor");
        /// <summary>
        /// Resistances are calculated as 1 + Luck - base resist. For example, Luck 0.2 and
        /// ResistFreeze 0.5 give 0.7. With no player, Luck counts as 1, giving 1.5.
        /// </summary>
        public float ResistFreeze => Calculate4("ResistFreeze");
        public float ResistKnockBack => Calculate4("ResistKnockBack");
        public float ResistDebuff => Calculate4("ResistDebuff");
        public float ResistKill => Calculate4("ResistKill");
        public int IsFly => _attribute.isFly;
        public bool IsDead
        {
            get;
            private set;
        }
        float _frozenTime;
        protected int MonsterType { get; set; }
        public float FrozenTime
        {
            get
            {
                return _frozenTime;
            }
            // Whenever an Animator exists, every assignment zeroes the velocity, including the
            // countdown in Update. A frozen monster therefore stands still, its animation is
            // paused and it is tinted blue until the value reaches 0 or below.
            set
            {
                _frozenTime = value;
                if (_animator != null)
                {
                    _animator.enabled = _frozenTime <= 0f;
                    _rigidbody.velocity = Vector2.zero;
                    _render.color = _frozenTime <= 0f ? Color.white : Color.blue;
                }
            }
        }
        public int Wave { get; set; }
        /// <summary>
        /// The attribute argument becomes the stage modifier, while tid selects the base-stats row.
        /// The Target text of the stage-info row is parsed with int.Parse into MonsterType, so it
        /// must be numeric.
        /// </summary>
        public Monster(int tid, int stageInfoId, GameObject go,MonsterAttribute attribute,SpawnRuler ruler, Vector2 direction, int wave = 0)
        {
            _attribute = new MonsterAttribute();
            _stageAttribute = attribute;
            _direction = direction;
            Wave = wave;
            Tid = tid;
            StageInfoId = stageInfoId;
            _gameObject = go;
            _spawnRuler = ruler;
            TBStageInfo stageInfoTableData = GameEntry.DataTable.GetDataTable<TBStageInfo>().GetDataRow(StageInfoId);
            MonsterType = int.Parse(stageInfoTableData.Target);
            _animator = go.GetComponentInChildren<Animator>();
            if (_animator != null)
            {
                _animator.Play("Walk", 0, 0);
                // Type 9 has its animation stopped, and Update, KnockBack and Death also treat it
                // as stationary.
                _animator.speed = MonsterType == 9 ? 0 : 1;
            }
            _render = go.GetComponentInChildren<SpriteRenderer>();
            _block = new MaterialPropertyBlock();
            _collider = go.GetComponent<CircleCollider2D>();
            _rigidbody = go.GetComponent<Rigidbody2D>();
            // The collider and rigidbody are used here without a null check, so the prefab needs
            // both components.
            _collider.enabled = true;
            _hpPoint = _gameObject.transform.Find("HpPoint");
            // Swarm monsters get mass 2 and all others mass 1. Type 3 is later raised to 15.
            if(_spawnRuler is SwarmSpawnRuler)
            {
                _rigidbody.mass = 2;
            }
            else
            {
                _rigidbody.mass = 1;
            }
            ProcedureMain procedureMain = (ProcedureMain)GameEntry.Procedure.CurrentProcedure;
            // _scene has to be set before InitAttribute, because the starting Hp depends on
            // _scene.GameTime.
            _scene = procedureMain.GetGame().GetScene();
            // _player is still null here, so the Hp and _moveSpeed computed in InitAttribute use a
            // Curse factor of 1.
            InitAttribute();
            // Goes through the setter, so the animator is enabled, velocity is zeroed and the
            // colour reset to white.
            FrozenTime = 0f;
            if(MonsterType == 3)
            {
                _rigidbody.mass = 15;
            }
            _player = procedureMain.GetGame().GetScene().GetPlayer();
            if(_rigidbody != null)
            {
                // The body starts asleep until SetRigidbodySleep(false) or the physics engine
                // wakes it.
                _rigidbody.sleepMode = RigidbodySleepMode2D.StartAsleep;
            }
        }
        public Transform GetRoot()
        {
            return _gameObject.transform;
        }
        void InitAttribute()
        {
            TBMonsterBase monsterBaseTableData = GameEntry.DataTable.GetDataTable<TBMonsterBase>().GetDataRow(Tid);
            _attribute.Level = monsterBaseTableData.Level;
            _attribute.MaxHp = monsterBaseTableData.MaxHP;
            _attribute.MaxMoveSpeed = monsterBaseTableData.MaxSpd;
            _attribute.MoveSpeed = monsterBaseTableData.MoveSpd;
            _attribute.Damage = monsterBaseTableData.BaseDamage;
            _attribute.Armor = monsterBaseTableData.Armor;
            _attribute.ResistFreeze = monsterBaseTableData.ResistCold;
            _attribute.ResistKnockBack = monsterBaseTableData.ResistKnockBack;
            _attribute.ResistDebuff = monsterBaseTableData.ResistDebuff;
            _attribute.ResistKill = monsterBaseTableData.ResistKill;
            // With a nonzero HpScale, Hp grows with elapsed whole minutes, rounded up, at least 1.
            // For example, at 90 seconds Hp is MaxHp * 2.
            Hp = monsterBaseTableData.HpScale == 0 ? MaxHp : MaxHp * Mathf.Max(1, Mathf.CeilToInt(_scene.GameTime / 60));
            _moveSpeed = Calculate1("MoveSpeed");
        }

        public void SetRigidbodySleep(bool isSleep)
        {
            if(_rigidbody != null)
            {
                if (isSleep)
                {
                    _rigidbody.Sleep();
                }
                else
                {
                    _rigidbody.WakeUp();
                }
            }
        }

        /// <summary>
        /// Steps run in order: a dead monster does nothing. A frozen one only counts down its
        /// freeze. Type 9 and a missing or dead player stop movement. Otherwise the heading depends
        /// on the spawn ruler.
        /// </summary>
        public void Update(float elapseSeconds)
        {
            if(IsDead)
            {
                return;
            }
            _accumTime += elapseSeconds;
            if (FrozenTime > 0f)
            {
                FrozenTime -= elapseSeconds;
                return;
            }
            if(MonsterType == 9)
            {
                return;
            }
            if(_player == null || _player.IsDead)
            {
                return;
            }
            if(_spawnRuler is MonsterSpawnRuler)
            {
                if (_player.GetRoot() == null || GetRoot() == null)
                {
                    return;
                }
                // The heading is recomputed every frame toward the player, and converting the
                // Vector3 to a Vector2 drops z.
                _direction = _player.GetRoot().position - GetRoot().position;
            }
            else if(_spawnRuler is SwarmSpawnRuler)
            {
            }
            else if(_spawnRuler is ChomperSpawnRuler)
            {
                if (GetRoot() == null)
                {
                    return;
                }
                Vector3 center = ((ChomperSpawnRuler)_spawnRuler).GetCenter();
                // Chomper monsters head toward the centre reported by their ruler instead of
                // toward the player.
                _direction = center - GetRoot().transform.position;
            }
            Move(_direction, elapseSeconds);
        }

        /// <summary>
        /// A missing property or a null attribute reads as 0 in GetPropertyValue, which makes the
        /// whole product 0.
        /// </summary>
        float Calculate1(string propertyName)
        {
            GetPropertyValue(_attribute, propertyName, out var value1);
            GetPropertyValue(_stageAttribute, propertyName, out var value2);
            var value3 = 1f;
            if (_player != null)
            {
                value3 = _player.GetAttributeFieldValue("Curse");
            }
            return value1 * value3 * value2;
        }
        float Calculate2(string propertyName)
        {
            GetPropertyValue(_attribute, propertyName, out var value1);
            GetPropertyValue(_stageAttribute, propertyName, out var value2);
            return value1 * value2;
        }
        float Calculate3(string propertyName)
        {
            GetPropertyValue(_attribute, propertyName, out var value1);
            GetPropertyValue(_stageAttribute, propertyName, out var value2);
            return value1 + value2;
        }
        /// <summary>
        /// Only the base attribute is used here: the stage attribute has no effect on resistances.
        /// </summary>
        float Calculate4(string propertyName)
        {
            GetPropertyValue(_attribute, propertyName, out var value);
            var value2 = 1f;
            if (_player != null)
            {
                value2 = _player.GetAttributeFieldValue("Luck");
            }
            return 1f + value2 - value ;
        }
        /// <summary>
        /// Looks up a public property by name through reflection. The cast unboxes, so the named
        /// property must be declared as float.
        /// </summary>
        bool GetPropertyValue(MonsterAttribute attribute, string propertyName, out float value)
        {
            if (attribute == null)
            {
                value = 0f;
                return false;
            }
            var property = attribute.GetType().GetProperty(propertyName);
            if (property == null)
            {
                value = 0f;
                return false;
            }
            value = (float)property.GetValue(attribute, null);
            return true;
        }
        void SetPropertyValue(MonsterAttribute attribute, string propertyName, float value)
        {
            if (attribute == null)
            {
                return;
            }
            var property = attribute.GetType().GetProperty(propertyName);
            if (property == null)
            {
                return;
            }
            property.SetValue(attribute, value);

        }
        
        /// <summary>
        /// While knockBackTime is positive, it only counts down and the rigidbody keeps its pushed
        /// motion. Distance uses Time.deltaTime rather than elapseSeconds.
        /// </summary>
        public void Move(Vector2 dir, float elapseSeconds)
        {
            if(knockBackTime > 0f)
            {
                knockBackTime -= elapseSeconds;
                return;
            }
            var transform = _gameObject.transform;
            // For example, dir (-3, 4), MoveSpeed 2 and deltaTime 0.02 give (-0.024, 0.032).
            Vector3 move = dir.normalized *  Time.deltaTime  * MoveSpeed;

            if(_rigidbody != null)
            {
                _rigidbody.MovePosition(transform.position + move);
            }
            
            // Facing flips the x scale. Because dir.x of 0 counts as negative, it flips, and the x
            // scale is rebuilt from y, so the sprite keeps equal x and y magnitudes.
            int scaleX = dir.x > 0 ? 1 : -1;
            var y = transform.localScale.y ;
            transform.localScale = new Vector3(y * scaleX, y, y);
        }

        float knockBackTime;
        /// <summary>
        /// IsDead is set first so that Update, OnHit and the hit-flash tweens stop at once. Passing
        /// isKilled false removes the monster without dropping an item.
        /// </summary>
        public void Death(bool isKilled = true)
        {
            IsDead = true;
            FrozenTime = 0f;
            if(MonsterType != 9)
            {
                if(_render != null)
                {
                    _render.GetPropertyBlock(_block);
		            _block.SetFloat("_DeathEffectEnabled", 1f);
                    _block.SetFloat("_DissolveProgress", 0f);
                    _render.SetPropertyBlock(_block);
                    float value = 0f;
                    // Drives _DissolveProgress from 0 to 1 over 0.4 seconds.
                    var tweener = DOTween.To(() => value, (v) =>
                    {
                        value = v;
                        if (_render != null && IsDead)
                        {
                            _render.GetPropertyBlock(_block);
                            _block.SetFloat("_DissolveProgress", v);
                            _render.SetPropertyBlock(_block);
                        }
                    }, 1f, 0.4f);
                    // Once the dissolve ends, the shader flags are reset and Destroy unregisters
                    // the monster. On this branch, Destroy is reached only through this callback.
                    tweener.OnComplete(() =>
                    {
                        tweener.SetAutoKill();
                        if (_render != null && IsDead)
                        {
                            _render.GetPropertyBlock(_block);
		                    _block.SetFloat("_DeathEffectEnabled", 0f);
                            _block.SetFloat("_DissolveProgress", 0f);
                            _render.SetPropertyBlock(_block);
                        }
                        Destroy();
                    });
                    if(isKilled)
                    {
                        DropItemFactory.CreateDropItem(StageInfoId, _gameObject.transform.position);
                    }
                }
                if(_collider != null)
                {
                    _collider.enabled = false;
                }
                // Only this branch fires MonsterDeathEvent, so a type 9 death fires no event.
                GameEntry.Event.Fire(this, MonsterDeathEvent.Create());
            }
            else
            {
                // Type 9 skips the dissolve and the death event and is removed at once.
                if(isKilled)
                {
                    DropItemFactory.CreateDropItem(StageInfoId, _gameObject.transform.position);
                }
                Destroy();
            }
        }
        public void OnHit(float damage, bool isCrit)
        {
            // A dying monster takes no more hits, so it dies and drops its loot once.
            if (IsDead)
            {
                return;
            }
            Hp -= damage;
            var pos = _hpPoint != null ? _hpPoint.position : GetRoot().position;
            // Reports the damage as a negative rounded number at the HpPoint child, or at the root
            // if there is none. For example, 12.6 damage is shown as -13.
            GameEntry.Event.Fire(this, HpChangeEvent.Create(pos, Mathf.RoundToInt(-damage), isCrit, false));
            if (Hp <= 0f)
            {
                // Hp is clamped at 0.
                Hp = 0f;
                Death();
            }
            else
            {
                if(_render != null)
                {
                    _render.GetPropertyBlock(_block);
                    _block.SetFloat("_HitEffectEnabled", 1f);
		            _block.SetFloat("_HitEffectProgress", 0f);
                    _render.SetPropertyBlock(_block);
                    float value = 0f;   
                    // Runs a 0.3-second hit flash. Each step checks IsDead, so a death during the
                    // flash cannot overwrite the dissolve values.
                    var tweener = DOTween.To(() => value, (v) =>
                    {
                        if (IsDead == false && _render != null)
                        {
                            _render.GetPropertyBlock(_block);
                            _block.SetFloat("_HitEffectProgress", v);
                            _render.SetPropertyBlock(_block);
                        }
                    }, 1f, 0.3f);
                    tweener.OnComplete(() =>
                    {
                        tweener.SetAutoKill();
                        if (IsDead == false && _render != null)
                        {
                            _render.GetPropertyBlock(_block);
                            _block.SetFloat("_HitEffectEnabled", 0f);
                            _block.SetFloat("_HitEffectProgress", 0f);
                            _render.SetPropertyBlock(_block);
                        }
                    });
                }
            }
        }
        /// <summary>
        /// The force is scaled by 30 and by ResistKnockBack. For example, force (1, 0, 0) with
        /// ResistKnockBack 0.5 gives (15, 0). Velocity is cleared first so earlier motion does not
        /// add to the push, and Move pauses for 0.2 seconds.
        /// </summary>
        public void KnockBack(Vector3 force)
        {
            if(MonsterType == 9)
            {
                return;
            }
            if(_rigidbody != null)
            {
                knockBackTime = 0.2f;
                _rigidbody.velocity = Vector2.zero;
                _rigidbody.AddForce(force * 30 * ResistKnockBack);
            }
        }
        /// <summary>
        /// A new freeze replaces the remaining time rather than adding to it.
        /// </summary>
        public void OnFrozen(float time)
        {
            FrozenTime = time;
        }
        /// <summary>
        /// After this, Calculate1, Calculate2 and Calculate3 read 0 from both attributes, and
        /// Calculate4 gives 1 + Luck.
        /// </summary>
        public void Destroy()
        {
            _attribute = null;
            _stageAttribute = null;
            if(_render != null)
            {
                _render.GetPropertyBlock(_block);
                _block.SetFloat("_HitEffectEnabled", 0f);
                _block.SetFloat("_DeathEffectEnabled", 0f);
                _render.SetPropertyBlock(_block);
            }
            if(_spawnRuler != null)
            {
                _spawnRuler.RemoveMonster(this);
            }
        }
    }
}
