/*
 * Moves a projectile in a straight line from the player. It damages each monster it touches once
 * per straight run and bounces off walls. Init must run before updates: it resets the hit list,
 * places the object at the player, and sets scale, direction and speed from the weapon and the
 * player's attributes. Once the weapon's Duration has passed, the check removes itself from its
 * attack and recycles.
 */
using System.Collections.Generic;
using TelroDor;
using UnityEngine;

public class ZhuiZongQiCheck : Check
{
    List<GameObject> hitObjs = new List<GameObject>();

    private Vector3 dir;
    private Transform playerTrans;

    float speed;
    TrailRenderer trailRenderer;

    public override void Init(AttackRound attackObj, object userdata = null)
    {
        base.Init(attackObj, userdata);
        if (trailRenderer == null)
        {
            trailRenderer = GetComponent<TrailRenderer>();
        }
        hitObjs.Clear();
        playerTrans = player.GetRoot();
        // Scale is the weapon's Area times the player's Area attribute, so 1.5 × 1.2 gives 1.8.
        // Speed below is built the same way from baseSpeed.
        m_transform.localScale = Vector3.one * attackObj.weapon.Area * player.GetAttributeFieldValue("Area");
        m_transform.position = playerTrans.position;
        trailRenderer.Clear();
        trailRenderer.enabled = true;
        // userdata must be a boxed Vector3; anything else makes the cast throw.
        dir = ((Vector3)userdata).normalized;
        collider2D.enabled = true;
        speed = baseSpeed * attackObj.weapon.Speed * player.GetAttributeFieldValue("BulletSpeed");
    }

    public override void OnUpdate(float elapseSeconds, float realElapseSeconds)
    {
        if (attackObj && isInit)
        {
            m_transform.position += (dir * elapseSeconds * speed);
            // The time check runs before elapseTime is advanced, so removal happens on the first
            // update after Duration has been exceeded.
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
        if (isInit && collider.gameObject.CompareTag("Monster") && !hitObjs.Contains(collider.gameObject))
        {
            hitObjs.Add(collider.gameObject);
            HitEnemy(collider.gameObject);
        }

        if (collider.gameObject.layer == LayerMask.NameToLayer("Wall"))
        {
            // Casts 0.3 units ahead against the Wall layer only, to get a surface normal. A
            // direction of (1,0) meeting a wall with normal (-1,0) reflects to (-1,0). Clearing
            // hitObjs lets the bounced shot hit the same monsters again.
            var hit = Physics2D.Raycast(m_transform.position, dir, 0.3f, 1 << LayerMask.NameToLayer("Wall"));

            if (hit.collider != null)
            {
                dir = Vector3.Reflect(dir, hit.normal).normalized;
                hitObjs.Clear();
            }
        }
    }
    protected override void HitEnemy(GameObject gameObject)
    {
        var monster = gameObject.GetComponent<LinkMonster>().GetMonster();
        bool isCritical = false;
        int hitPoint = HitPoint(monster, out isCritical);
        monster.OnHit(hitPoint, isCritical);
        // The offset gives a direction from the player toward the monster, pushing it away.
        var dir = (monster.GetRoot().position - playerTrans.position).normalized;
        monster.KnockBack(attackObj.weapon.Knockback * dir);
    }

    protected override void Recycle()
    {
        trailRenderer.enabled = false;
        base.Recycle();
    }
}
