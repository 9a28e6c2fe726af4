/*
 * Moves an object on a circle around the player, starting at the angle passed as userdata and
 * turning clockwise at a rate set by the weapon's Speed. During the weapon's Delay it glides out
 * from the player toward its point on the circle while scaling to full size. After that the
 * collider is on and the object stays on the orbit. It hits each monster once per turn and knocks
 * it away from the player. It is recycled when its time passes Duration times the player's
 * Duration attribute plus Delay.
 */
using System.Collections.Generic;
using DG.Tweening;
using TelroDor;
using UnityEngine;

/// <summary>
/// 神镜
/// </summary>
public class ShengJingCheck : Check
{
    public float baseRadius = 1;
    float progress;
    float radius;
    List<GameObject> hitObjs = new List<GameObject>();
    private float speed;
    private Transform playerTrans;
    float angle;
    
    float x1;
    float y1;
    public override void Init(AttackRound attackObj, object userdata = null)
    {
        base.Init(attackObj, userdata);
        hitObjs.Clear();
        speed = baseSpeed * attackObj.weapon.Speed*player.GetAttributeFieldValue("BulletSpeed");
        radius = baseRadius * attackObj.weapon.Area*player.GetAttributeFieldValue("Area");
        playerTrans = player.GetRoot();
        m_transform.position = playerTrans.position;
        m_transform.DOScale(Vector3.one, attackObj.weapon.Delay);
        angle = (float)userdata;
    }

    public override void OnUpdate(float elapseSeconds, float realElapseSeconds)
    {
        if (attackObj && isInit)
        {
            // Example: a speed of 1.5 turns 150 degrees per second, so one full turn takes 2.4 s.
            angle -= elapseSeconds * speed * 100;

            // After a full turn the angle wraps, keeping the overshoot, and the hit list is cleared,
            // so the same enemies can be hit again.
            if (angle <= -360)
            {
                angle += 360;
                hitObjs.Clear();
            }
            float x1 = playerTrans.position.x + radius * Mathf.Cos(angle * Mathf.Deg2Rad);
            float y1 = playerTrans.position.y + radius * Mathf.Sin(angle * Mathf.Deg2Rad);
            Vector3 orbitPoint = new Vector3(x1, y1, 0);
            if (elapseTime >= attackObj.weapon.Delay)
            {
                this.collider2D.enabled = true;
                m_transform.position = orbitPoint;
            }
            else
            {
                // Example: with Delay 0.5, at elapseTime 0.25 the object is halfway from the
                // player to the orbit point, which keeps moving as the angle advances.
                m_transform.position = Vector3.Lerp(playerTrans.position, orbitPoint, elapseTime / attackObj.weapon.Delay);
            }

            // Example: Duration 3, a Duration attribute of 1.2 and Delay 0.5 give a lifetime just
            // over 4.1 s.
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
        if (collider.gameObject!=null && collider.gameObject.CompareTag("Monster") && isInit && !hitObjs.Contains(collider.gameObject))
        {
            hitObjs.Add(collider.gameObject);
            HitEnemy(collider.gameObject);
        }
    }
    protected override void HitEnemy(GameObject gameObject)
    {
        Monster monster = gameObject.GetComponent<LinkMonster>().GetMonster();
        bool isCritical;
        int hitPoint = HitPoint(monster,out isCritical);
        //击飞敌人
        Vector3 dir = (monster.GetRoot().position - playerTrans.position).normalized;
        monster.OnHit(hitPoint,isCritical);
        monster.KnockBack(attackObj.weapon.Knockback*dir);
    }
}
