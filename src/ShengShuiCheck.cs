/*
 * Throws an object to the target position given as userdata, tweening its move and spin over the
 * weapon's Delay and playing a sound when it arrives. It then acts as an area that damages
 * monsters inside it. Once elapseTime passes Delay, the collider turns on, the thrown sprite hides
 * and the Shengshui1 child shows. A monster is hit on entry, then again each time it has stayed
 * for the weapon's Cooldown, tracked in a timer dictionary keyed by GameObject hash code. The
 * object is recycled once its time passes Duration times the player's Duration attribute plus
 * Delay.
 */
using System.Collections.Generic;
using DG.Tweening;
using TelroDor;
using UnityEngine;

public class ShengShuiCheck : Check
{
    /// <summary>
    /// Shared by all instances and raised by one on every Init; GetIndex returns Index % 12, which
    /// is 0 to 11 while Index stays positive.
    /// </summary>
    private static int Index = 1;
    /// <summary>
    /// 记录对象被命中的频率
    /// </summary>
    Dictionary<int, float> timeDic = new Dictionary<int, float>();
    private SpriteRenderer spriteRenderer;
    private Weapon weapon;
    private Transform Shengshui1;
    /// <summary>
    /// Caches the components in Awake so they exist before the first Init; Shengshui1 is a child
    /// found by name.
    /// </summary>
    private void Awake()
    {
        collider2D = GetComponent<Collider2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        Shengshui1 = transform.Find("Shengshui1");
        m_transform = GetComponent<Transform>();
    }

    public static int GetIndex()
    {
        return Index % 12;
    }

    public override void Init(AttackRound attackObj, object userdata = null)
    {
        base.Init(attackObj, userdata);
        weapon = attackObj.weapon;
        Index++;
        spriteRenderer.enabled = true;
        Vector3 targetPos = (Vector3)userdata;
        m_transform.DOMove(targetPos, attackObj.weapon.Delay).OnComplete(() =>
        {
            Game.PlaySound("UI",17);
        });
        // Random.Range with int arguments excludes the upper bound, so the spin runs from -1080 up
        // to 1079 degrees.
        m_transform.DOLocalRotate(Vector3.forward * Random.Range(-1080, 1080), attackObj.weapon.Delay);
        Shengshui1.gameObject.SetActive(false);
    }

    public override void OnUpdate(float elapseSeconds, float realElapseSeconds)
    {
        if (attackObj && isInit)
        {
            if (elapseTime > attackObj.weapon.Delay)
            {
                this.collider2D.enabled = true;
                spriteRenderer.enabled = false;
                Shengshui1.gameObject.SetActive(true);
                m_transform.localEulerAngles = Vector3.zero;
            }

            if (elapseTime > attackObj.weapon.Duration*player.GetAttributeFieldValue("Duration") + attackObj.weapon.Delay)
            {
                attackObj.RemoveCheck(this);
                Recycle();
            }
        }
        elapseTime += elapseSeconds;
    }
    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.gameObject!=null && collider.gameObject.CompareTag("Monster") && isInit)
        {
            int id = collider.gameObject.GetHashCode();
            if (!timeDic.ContainsKey(id))
            {
                // A monster already in the dictionary gets no extra hit on entry; it is hit only
                // by the stay timer until it exits.
                timeDic.Add(id, 0);
                HitEnemy(collider.gameObject);
            }
        }
    }
    private void OnTriggerStay2D(Collider2D collider)
    {
        if (collider.gameObject!=null && collider.gameObject.CompareTag("Monster") && isInit)
        {
            int id = collider.gameObject.GetHashCode();
            if (timeDic.ContainsKey(id))
            {
                timeDic[id] += Time.deltaTime;
                if (timeDic[id] >= weapon.Cooldown)
                {
                    HitEnemy(collider.gameObject);
                    timeDic[id] = 0;
                }
            }
        }
    }
    private void OnTriggerExit2D(Collider2D collider)
    {
        if (collider.gameObject!=null && collider.gameObject.CompareTag("Monster") && isInit)
        {
            int id = collider.gameObject.GetHashCode();
            if (timeDic.ContainsKey(id))
            {
                timeDic.Remove(id);
            }
        }
    }

    protected override void HitEnemy(GameObject gameObject)
    {
        if (gameObject!=null)
        {
            LinkMonster link = gameObject.GetComponent<LinkMonster>();
            Monster monster = link.GetMonster();
            Vector3 dir = (gameObject.transform.position - player.GetRoot().position).normalized;
            bool isCritical;
            int hitPoint = HitPoint(monster, out isCritical);
            monster.OnHit(hitPoint,isCritical);
        }
    }

    /// <summary>
    /// Clears the timers on recycle so a reused instance does not carry tracked monsters into its
    /// next throw, then turns the object off.
    /// </summary>
    protected override void Recycle()
    {
        base.Recycle();
        timeDic.Clear();
        gameObject.SetActive(false);
    }
}
