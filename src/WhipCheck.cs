/*
 * Damages a monster through HitPoint and knocks it back along the line from the player to the
 * monster, skipping objects that have no LinkMonster component.
 */
using TelroDor;
using UnityEngine;

/// <summary>
/// 鞭子碰撞检测
/// </summary>
public class WhipCheck:Check
{
    protected override void HitEnemy(GameObject gameObject)
    {
        LinkMonster monsterComponent =  gameObject.GetComponent<LinkMonster>();
        if (monsterComponent == null)
        {
            return;
        }
        Monster monster = monsterComponent.GetMonster();
        Vector3 dir = (gameObject.transform.position - player.GetRoot().position).normalized;
        bool isCritical;
        int hitPoint = HitPoint(monster,out isCritical);
        monster.OnHit(hitPoint,isCritical);
        monster.KnockBack(attackObj.weapon.Knockback*dir);
        // For weapon ID 20002, the round's hitEffect flag is set after a hit lands.
        if (attackObj.weapon.ID == 20002)
        {
            attackObj.hitEffect = true;
        }
    }
}
