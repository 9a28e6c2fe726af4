/*
 * Throws a spinning object from the player along the direction given as userdata. Each update its
 * speed is pulled back along that direction by acceleration, so it slows, turns round and returns.
 * Each monster is hit once per leg, with knockback away from the player. The hit list is cleared
 * whenever the velocity changes sign on either axis. The object is recycled once elapseTime passes
 * the weapon's Duration.
 */
using System.Collections.Generic;
using TelroDor;
using UnityEngine;

public class ShiZiJiaCheck : Check
{
    List<GameObject> hitObjs = new List<GameObject>();
    private Vector3 speed;
    public float acceleration;//速度加成，为负
    private Transform playerTrans;

    public override void Init(AttackRound attackObj, object userdata = null)
    {
        base.Init(attackObj, userdata);
        hitObjs.Clear();
        playerTrans = player.GetRoot();
        m_transform.localScale = Vector3.one * attackObj.weapon.Area*player.GetAttributeFieldValue("Area");
        m_transform.position = playerTrans.position;
        m_transform.localEulerAngles = new Vector3(0, 0, Random.Range(-180, 180));
        //移动speed
        Vector3 dir = ((Vector3)userdata).normalized;
        speed = baseSpeed * dir * attackObj.weapon.Speed*player.GetAttributeFieldValue("BulletSpeed");
        // v is the throw direction; with a negative acceleration, v*acceleration points back.
        v = dir;
        this.collider2D.enabled = true;
    }
    //移动方向为初始方向和相反方向叠加    初始是正向的话就直线移动
    private Vector3 v;
    private Vector2 lastDir;//上一帧方向

    public override void OnUpdate(float elapseSeconds, float realElapseSeconds)
    {
        if (attackObj && isInit)
        {
            m_transform.position += speed * elapseSeconds;
            lastDir = speed;
            // Example: with direction (1,0), a starting speed of 4 and acceleration -8, the speed
            // reaches zero after 0.5 s; after that the x velocity is negative and the object comes
            // back.
            speed += v * acceleration*elapseSeconds;
            //正负换向时 重置击中目标
            if (Mathf.Sign(speed.x) != Mathf.Sign(lastDir.x) || Mathf.Sign(speed.y) != Mathf.Sign(lastDir.y))
            {
                hitObjs.Clear();
            }
            m_transform.localEulerAngles += Vector3.forward * 5;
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
