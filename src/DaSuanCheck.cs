/*
 * Keeps a hit box scaled by the weapon's Area and the player's Area attribute, and damages
 * monsters that touch it. A monster is hit on entry, then again each time it has stayed inside for
 * the weapon's Cooldown. Init sets the scale and turns on the collider. OnUpdate rescales only
 * when the weapon's Level has changed. A per-monster timer dictionary, keyed by the GameObject's
 * hash code, ties the enter, stay and exit callbacks together.
 */
using System.Collections.Generic;
using DG.Tweening;
using GameFramework.ObjectPool;
using TelroDor;
using UnityEngine;

public class DaSuanCheck : Check
{
    /// <summary>
    /// 记录对象被命中的频率
    /// </summary>
    Dictionary<int, float> timeDic = new Dictionary<int, float>();
    Weapon weapon;
    /// <summary>
    /// Level cached at Init so that OnUpdate can spot an upgrade and rescale once; Area is read
    /// from the weapon again at that point.
    /// </summary>
    private int lv;

    public override void Init(AttackRound attackObj, object userdata = null)
    {
        base.Init(attackObj, userdata);
        weapon = attackObj.weapon;
        lv = attackObj.weapon.Level;
        m_transform.localScale = Vector3.one * weapon.Area*player.GetAttributeFieldValue("Area");
        this.collider2D.enabled = true;
    }

    public override void OnUpdate(float elapseSeconds, float realElapseSeconds)
    {
        if (isInit && lv!=weapon.Level)
        {
            lv = weapon.Level;
            m_transform.localScale = Vector3.one * weapon.Area*player.GetAttributeFieldValue("Area");
        }
    }
    //一个敌人碰撞时间无法保证持续碰撞时结束碰撞调用
    //用一个字典记录碰撞对象
    
    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.gameObject!=null && collider.gameObject.CompareTag("Monster"))
        {
            int id = collider.gameObject.GetHashCode();
            if (!timeDic.ContainsKey(id))
            {
                timeDic.Add(id, 0);
            }
            HitEnemy(collider.gameObject);
        }
    }
    private void OnTriggerStay2D(Collider2D collider)
    {
        if (collider.gameObject!=null && collider.gameObject.CompareTag("Monster"))
        {
            int id = collider.gameObject.GetHashCode();
            if (timeDic.ContainsKey(id))
            {
                // Example: with Cooldown 0.5, a monster that stays inside is hit on entry and then
                // about every 0.5 s; the timer is set back to 0, so any overshoot past the
                // Cooldown is dropped.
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
        if (collider.gameObject!=null && collider.gameObject.CompareTag("Monster"))
        {
            int id = collider.gameObject.GetHashCode();
            if (timeDic.ContainsKey(id))
            {
                // Removing the entry on exit means a monster that leaves and comes back starts a
                // fresh timer and is hit again at once on entry.
                timeDic.Remove(id);
            }
        }
    }

    protected override void HitEnemy(GameObject gameObject)
    {
        if (gameObject!=null)
        {
            LinkMonster link = gameObject.GetComponent<LinkMonster>();
            if (link != null)
            {
                Monster monster = link.GetMonster();
                Vector3 dir = (gameObject.transform.position - player.GetRoot().position).normalized;
                bool isCritical;
                int hitPoint = HitPoint(monster, out isCritical);
                monster.OnHit(hitPoint,isCritical);
            }
        }
    }
}
