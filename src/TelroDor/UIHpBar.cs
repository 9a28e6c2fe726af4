/*
 * Keeps a health slider pinned over the player on screen and shows a floating number for each
 * health change. OnOpen subscribes to the health-change and add-player events. OnAddPlayer then
 * supplies the player, the scene camera and a pool of damage-text objects, and the other methods
 * depend on these. OnUpdate reads the player's health every 0.2 seconds and moves the slider every
 * frame, mapping the player's world point to screen space and then to this form's local space.
 * OnHpChanged spawns, colors and tweens a pooled text, which is recycled when its rise finishes.
 * OnClose unsubscribes both handlers and destroys the pool.
 */
namespace TelroDor
{
    using System;
    using UnityEngine;
    using UnityEngine.UI;
    using DG.Tweening;
    using TMPro;

    public class UIHpBar : UGuiForm
    {
        /// <summary>
        /// Prefab the damage pool is built from; each spawned copy is expected to have a
        /// RectTransform and may carry a TextMeshProUGUI.
        /// </summary>
        public UnityEngine.GameObject _damageGo;
        public Slider HpSlider;
        public Text HpText;
        private float _maxHp;
        private float _curHp;
        private SPool _pool;
        private Camera _mainCamera;
        private Camera _uiCamera;
        private RectTransform _rt;
        private Player _player;
        /// <summary>
        /// Seconds built up since the last slider and text refresh; reset to 0 on open and after
        /// each refresh.
        /// </summary>
        private float _refreshTime;
        private RectTransform _hpRt;

        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            // This rect is the space that local positions are computed in, for both the slider and
            // the damage text.
            _rt = this.gameObject.GetComponent<RectTransform>();
            _hpRt = HpSlider.gameObject.GetComponent<RectTransform>();
        }
        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            _refreshTime = 0f;
            GameEntry.Event.Subscribe(HpChangeEvent.EventId, OnHpChanged);
            GameEntry.Event.Subscribe(AddPlayerEvent.EventId, OnAddPlayer);
            // Passed to ScreenPointToLocalPointInRectangle so that screen points map into this
            // form's canvas.
            _uiCamera = GameObject.Find("UICamera").GetComponent<Camera>();
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
            if (_player != null)
            {
                if (_player.GetHpSlider() != null)
                {
                    _refreshTime += Time.deltaTime;
                    // The check is strictly greater than 0.2, so at 60 fps the values refresh
                    // about every 13th frame.
                    if (_refreshTime > 0.2f)
                    {
                        _maxHp = _player.GetAttributeFieldValue("MaxHp");
                        _curHp = _player.CurHp;

                        // For example, 75 current out of 100 max gives a fill of 0.75 and the text
                        // "75:100".
                        HpSlider.value = _curHp / _maxHp;
                        HpText.text = _curHp.ToString() + ":" + _maxHp.ToString();
                        _refreshTime = 0f;
                    }
                    // This runs outside the throttled block, so the bar follows the moving player
                    // every frame.
                    var screenpos = _mainCamera.WorldToScreenPoint(_player.GetHpSlider().position);
                    Vector2 localpos;
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(_rt, screenpos, _uiCamera, out localpos);
                    _hpRt.anchoredPosition = localpos;
                }
            }
        }
        protected override void OnClose(bool isShutdown, object userData)
        {
            GameEntry.Event.Unsubscribe(HpChangeEvent.EventId, OnHpChanged);
            GameEntry.Event.Unsubscribe(AddPlayerEvent.EventId, OnAddPlayer);
            // The pool exists only once a player was added, so closing before that event has no
            // pool to destroy.
            if (_pool != null)
            {
                _pool.Destroy();
            }
            base.OnClose(isShutdown, userData);
        }
        private void OnAddPlayer(object sender, GameFramework.Event.GameEventArgs e)
        {
            // The cast assumes the current procedure is ProcedureMain when the event arrives.
            var proc = (ProcedureMain)GameEntry.Procedure.CurrentProcedure;
            var scene = proc.GetGame().GetScene();
            this._player = scene.GetPlayer();
            Transform t = scene.GetPool();
            // Every AddPlayerEvent creates another pool from the damage prefab, with limits 0 and
            // 100. A pool made by an earlier event is destroyed first.
            if (_pool != null)
            {
                _pool.Destroy();
            }
            _pool = SimplePool.Instance.CreatePool(_damageGo, 0, 100, t, false);
            _mainCamera = scene.GetCamera();
        }
        private void OnHpChanged(object sender, GameFramework.Event.GameEventArgs e)
        {
            // Until OnAddPlayer sets the camera, and with it the pool, health events are dropped.
            if (_mainCamera == null)
            {
                return;
            }
            HpChangeEvent hp = e as HpChangeEvent;
            float damage = hp.Damage;
            Vector3 worldPos = hp.WorldPos;
            Vector2 screenpos = RectTransformUtility.WorldToScreenPoint(_mainCamera, worldPos);
            Vector2 localpos;
            // When the screen point cannot be projected onto this form's plane, no text is shown.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(_rt, screenpos, _uiCamera, out localpos))
            {
                return;
            }
            var textcolor = Color.white;
            // The thresholds use magnitude, so heals and hits match alike: -45 gives 45 and the
            // 30–59 color, 60 or more gets the first color, and anything below 30 stays white.
            if (Mathf.Abs(damage) >= 60)
            {
                textcolor = new Color(0.92f, 0.79f, 0.098f, 1f);

            }
            else if (Mathf.Abs(damage) >= 30)
            {
                textcolor = new Color(1f, 0.039f, 0.098f, 1f);
            }
            // A true IsCure flag overrides the size color.
            if (hp.IsCure)
            {
                textcolor = new Color(0.66f, 1f, 0.46f, 1f);
            }
            //特效预制。
            var effectGo = _pool.Spawn();
            // It is parented to this form so that localpos, computed in this rect's space, is a
            // correct anchored position.
            effectGo.transform.SetParent(transform);
            effectGo.transform.localScale = Vector3.one;
            effectGo.transform.localRotation = Quaternion.identity;
            var rt = effectGo.GetComponent<RectTransform>();
            //设置屏幕点为锚点。
            rt.anchoredPosition3D = new Vector3(localpos.x, localpos.y, 0);
            var dTxt = effectGo.GetComponent<TextMeshProUGUI>();
            if (dTxt != null)
            {
                dTxt.text = damage.ToString();
                dTxt.color = textcolor;
            }

            // Crits grow to 1.8 over 0.4 s and other hits to 1.2.
            float endScale = hp.IsCrit ? 1.8f : 1.2f;
            effectGo.transform.DOScale(endScale, 0.4f);

            // The 0.5 s rise outlasts the 0.4 s scale tween, so recycling on its completion
            // returns the object after both tweens have ended.
            rt.DOLocalMoveY(localpos.y + 10f, 0.5f).SetEase(Ease.OutCubic).OnComplete(delegate
            {
                _pool.Recycle(effectGo);
            });
        }
        private void RefreshHp(object sender, GameFramework.Event.GameEventArgs e)
        {
        }
    }
}
