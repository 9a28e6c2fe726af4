/*
 * Afterimage that copies the player's current sprite, position, scale and rotation in Init, fades
 * a little each frame, and hands its GameObject back to the SPool once activeTime seconds have
 * passed since Init. SetPlayer must be called before Init, because Init reads player. SetPool must
 * be called before the fade ends, because Update recycles through _pool.
 */
using UnityEngine;

namespace TelroDor
{
    public class GhostSprite : MonoBehaviour
    {
        private Transform player;
        private SpriteRenderer thisSprite;
        private SpriteRenderer playerSprite;
        private SPool _pool;
        private Color color;

        [Header("时间控制参数")]
        public float activeTime;
        public float activeStart;

        [Header("不透明度控制")]
        public float alphaOriginal;
        public float alphaMultiplier;
        private float alpha;

        public void Init()
        {
            activeTime = 0.6f;
            activeStart = 0.2f;
            alphaOriginal = 0.8f;
            alphaMultiplier = 0.8f;

            thisSprite = GetComponent<SpriteRenderer>();
            playerSprite = player.GetComponentInChildren<SpriteRenderer>();
            alpha = alphaOriginal;
            thisSprite.sprite = playerSprite.sprite;
            transform.position = player.position;
            transform.localScale = player.localScale;
            transform.rotation = player.rotation;

            // Stamps the start time, so expiry is measured from this Init call (0.6 s later with
            // the value above).
            activeStart = Time.time;
        }

        public void SetPool(SPool pool)
        {
            _pool = pool;
        }

        public void SetPlayer(Transform playerRoot)
        {
            player = playerRoot;
        }


        void Update()
        {
            // The fade is applied per frame, not per second, so its speed depends on frame rate:
            // 0.8, then 0.64, 0.512, 0.41 over three frames.
            alpha *= alphaMultiplier;
            color = new Color(1f, 1f, 1f, alpha);
            thisSprite.color = color;

            if (Time.time >= activeStart + activeTime)
            {
                //将残影放回对象池中以待复用
                Destroy(this);
                _pool.Recycle(gameObject);
            }
        }
    }
}
