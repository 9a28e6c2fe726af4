/*
 * Drives a thrown projectile that starts at the player and launches with the userdata vector
 * scaled by baseSpeed, the weapon's Speed and the player's BulletSpeed attribute. It then falls
 * under a constant downward pull while spinning. Each monster is hit at most once per throw, and
 * every hit knocks it away from the player. The projectile is removed from its AttackRound and
 * recycled once its Penetration count is used up or its time passes the weapon's Duration.
 */
using System.Collections.Generic;
using DG.Tweening;
using TelroDor;
using UnityEngine;

public class FuTouCheck : Check
{
    Vector3 speed;
    /// <summary>
    /// Downward acceleration in units per second squared, taken off the velocity on every update.
    /// </summary>
    float g = 10;
    float angleSpeed;
    List<GameObject> hitObjs = new List<GameObject>();
    private int count;
    Transform playerTrans;
    public override void Init(AttackRound attackObj, object userdata = null)
    {
        base.Init(attackObj, userdata);
        hitObjs.Clear();
        count = attackObj.weapon.Penetration;
        playerTrans = player.GetRoot();
        m_transform.localScale = Vector3.one * attackObj.weapon.Area*player.GetAttributeFieldValue("Area");
        m_transform.position = playerTrans.position;
        m_transform.localEulerAngles = new Vector3(0, 0, Random.Range(-180, 180));
        angleSpeed = Random.Range(1f, 5f);
        // userdata must be a boxed Vector3; any other type throws InvalidCastException at this
        // cast.
        speed = baseSpeed * (Vector3)userdata * attackObj.weapon.Speed*player.GetAttributeFieldValue("BulletSpeed");
        this.collider2D.enabled = true;

    }

    public override void OnUpdate(float elapseSeconds, float realElapseSeconds)
    {
        if (attackObj && isInit)
        {
            m_transform.position += speed * elapseSeconds;
            speed += Vector3.down * g * elapseSeconds;
            // Spin is added per update and not scaled by elapseSeconds, so the turn rate follows
            // the update rate.
            m_transform.localEulerAngles += Vector3.forward * angleSpeed;
            if (elapseTime > attackObj.weapon.Duration)
            {
                attackObj.RemoveCheck(this);
                Recycle();
            }
        }
        elapseTime += elapseSeconds;
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.gameObject.CompareTag("Monster") && isInit && !hitObjs.Contains(collider.gameObject))
        {
            hitObjs.Add(collider.gameObject);
            count--;
            if (count == 0)
            {
                attackObj.RemoveCheck(this);
                Recycle();
            }
            HitEnemy(collider.gameObject);
        }
    }
    protected override void HitEnemy(GameObject gameObject)
    {
        Monster monster = gameObject.GetComponent<LinkMonster>().GetMonster();
        bool isCritical;
        int hitPoint = HitPoint(monster,out isCritical);
        monster.OnHit(hitPoint,isCritical);
        
        //击飞敌人
        Vector3 dir = (monster.GetRoot().position - playerTrans.position).normalized;
        monster.KnockBack(attackObj.weapon.Knockback*dir);
    }
}
