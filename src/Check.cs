using System.Collections.Generic;
using TelroDor;
using UnityEngine;

/// <summary>
/// 武器碰撞检测基类。AttackRound 调 Init 启动它、每帧调 OnUpdate，结束时子类调 RemoveCheck 和
/// Recycle。
/// The base behaviour (used by checks that do not override it, such as WhipCheck): the collider
/// turns on at the first update, the check stays on the player for Duration × the player's
/// "Duration", and each monster that enters is hit once per activation.
/// </summary>
public class Check : MonoBehaviour
{
    protected Player player;
    protected AttackRound attackObj;
    protected Transform m_transform;
    protected Collider2D collider2D;
    /// <summary>
    /// 基础速度，预制体上设置；子类乘上武器和玩家的速度。
    /// </summary>
    public float baseSpeed = 1f;
    /// <summary>
    /// Time since Init, added by the subclasses' OnUpdate.
    /// </summary>
    protected float elapseTime;
    protected bool isInit;

    private readonly List<GameObject> m_HitObjs = new List<GameObject>();

    /// <summary>
    /// Puts the check on the player, scaled by weapon Area × player "Area", with its collider
    /// off; subclasses turn the collider on when they are ready to hit.
    /// </summary>
    public virtual void Init(AttackRound attackObj, object userdata = null)
    {
        this.attackObj = attackObj;
        player = attackObj.GetPlayer();
        m_transform = transform;
        if (collider2D == null)
        {
            collider2D = GetComponent<Collider2D>();
        }
        collider2D.enabled = false;
        m_HitObjs.Clear();
        elapseTime = 0f;
        Transform root = player.GetRoot();
        if (root != null)
        {
            m_transform.position = root.position;
        }
        m_transform.localScale = Vector3.one * attackObj.weapon.Area * player.GetAttributeFieldValue("Area");
        isInit = true;
    }

    public virtual void OnUpdate(float elapseSeconds, float realElapseSeconds)
    {
        if (attackObj && isInit)
        {
            collider2D.enabled = true;
            // 跟随英雄
            Transform root = player.GetRoot();
            if (root != null)
            {
                m_transform.position = root.position;
            }
            if (elapseTime > attackObj.weapon.Duration * player.GetAttributeFieldValue("Duration"))
            {
                attackObj.RemoveCheck(this);
                Recycle();
            }
        }
        elapseTime += elapseSeconds;
    }

    /// <summary>
    /// 每次启动后每个怪物只打一次。
    /// </summary>
    protected virtual void OnTriggerEnter2D(Collider2D collider)
    {
        if (isInit && collider.gameObject != null && collider.gameObject.CompareTag("Monster") && !m_HitObjs.Contains(collider.gameObject))
        {
            m_HitObjs.Add(collider.gameObject);
            HitEnemy(collider.gameObject);
        }
    }

    /// <summary>
    /// Damages the monster and knocks it away from the player.
    /// </summary>
    protected virtual void HitEnemy(GameObject gameObject)
    {
        LinkMonster link = gameObject.GetComponent<LinkMonster>();
        if (link == null || link.GetMonster() == null)
        {
            return;
        }
        Monster monster = link.GetMonster();
        bool isCritical;
        int hitPoint = HitPoint(monster, out isCritical);
        monster.OnHit(hitPoint, isCritical);
        Vector3 dir = (gameObject.transform.position - player.GetRoot().position).normalized;
        monster.KnockBack(attackObj.weapon.Knockback * dir);
    }

    /// <summary>
    /// 伤害 = 武器 BaseDamage × 玩家 "Power"，四舍五入，至少 1。A crit happens when a roll in
    /// [0,1) is below weapon Critical × player "Luck"; it multiplies the damage by CritRatio.
    /// </summary>
    protected int HitPoint(Monster monster, out bool isCritical)
    {
        Weapon weapon = attackObj.weapon;
        float damage = weapon.BaseDamage * player.GetAttributeFieldValue("Power");
        isCritical = Random.Range(0f, 1f) < weapon.Critical * player.GetAttributeFieldValue("Luck");
        if (isCritical)
        {
            damage *= weapon.CritRatio;
        }
        return Mathf.Max(1, Mathf.RoundToInt(damage));
    }

    /// <summary>
    /// 回收：关闭碰撞并隐藏。attackObj and player are kept, so a hit right after it still works.
    /// </summary>
    protected virtual void Recycle()
    {
        isInit = false;
        if (collider2D != null)
        {
            collider2D.enabled = false;
        }
        gameObject.SetActive(false);
    }

    /// <summary>
    /// AttackRound 强制结束一个还在工作的检测。
    /// </summary>
    public void Finish()
    {
        if (isInit)
        {
            Recycle();
        }
    }
}
