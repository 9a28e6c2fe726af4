/*
 * Places a circle at the player, scaled by the weapon's Area and the player's Area attribute and
 * rotated by a step that advances with each Init, then restarts its animation from the start. A
 * monster entering it has OnFrozen called with the weapon's BaseDamage times the player's Duration
 * attribute.
 */
using TelroDor;
using UnityEngine;

public class ShiZhenCheck : Check
{
    public static int index = 0;
    private Animator animator;
    public override void Init(AttackRound attackObj, object userdata = null)
    {
        base.Init(attackObj, userdata);
        //根据index计算角度，就能让飞刀均匀
        float angle = -30 * index;
        if (angle <= -360)
        {
            angle += 360;
        }
        transform.position = player.GetRoot().position;
        transform.localScale = Vector3.one*attackObj.weapon.Area*player.GetAttributeFieldValue("Area");
        transform.localEulerAngles = Vector3.forward * angle;
        index++;
        if (animator == null)
        {
            animator = GetComponentInChildren<Animator>(true);
        }
        animator.Play("shizhen",0,0);
    }
    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.gameObject!=null && collider.gameObject.CompareTag("Monster") && isInit)
        {
            LinkMonster link = collider.gameObject.GetComponent<LinkMonster>();
            if (link == null)
            {
                return;
            }
            link.GetMonster().OnFrozen(attackObj.weapon.BaseDamage*player.GetAttributeFieldValue("Duration"));
        }
    }
}
