/*
 * Moves a blade in a straight line from the player's position at the angle given as userdata,
 * spinning it as it flies. It damages each monster it touches once. Speed and scale come from the
 * weapon multiplied by the player's BulletSpeed and Area attributes. Every hit knocks the monster
 * along the flight direction, and the blade is removed and recycled after Penetration distinct
 * monsters.
 */
using System.Collections.Generic;
using TelroDor;
using UnityEngine;

/// <summary>
/// 镰刀检测
/// </summary>
public class LianDaoCheck : Check
{
    private Vector3 dir;
    private int count;
    List<GameObject> hitObjs = new List<GameObject>();
    private float speed;
    public override void Init(AttackRound attackObj, object userdata = null)
    {
        base.Init(attackObj, userdata);
        hitObjs.Clear();
        m_transform.position = player.GetRoot().position;
        //计算方向
        float angle = (float)userdata;
        // The angle is in degrees, measured from up toward +x: 0 gives (0,1,0) and 90 gives
        // (1,0,0). userdata must be a boxed float.
        dir = new Vector3(Mathf.Sin(angle * Mathf.Deg2Rad), Mathf.Cos(angle * Mathf.Deg2Rad), 0);
        count = attackObj.weapon.Penetration;
        this.collider2D.enabled = true;
        speed = baseSpeed * attackObj.weapon.Speed*player.GetAttributeFieldValue("BulletSpeed");
        m_transform.localScale = Vector3.one * attackObj.weapon.Area*player.GetAttributeFieldValue("Area");
    }

    public override void OnUpdate(float elapseSeconds, float realElapseSeconds)
    {
        // No lifetime check here: the blade is recycled when it runs out of penetration, or by
        // its AttackRound when the round's lifetime ends.
        if (isInit)
        {
            m_transform.position += dir * speed * elapseSeconds;
            // Spins 3 degrees per update, whatever time has passed.
            m_transform.localEulerAngles += Vector3.forward * 3;
        }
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
        monster.KnockBack(attackObj.weapon.Knockback * dir);
    }
}
