/*
 * Detects the player being touched by a monster. On collision with an object tagged Monster that
 * has a LinkMonster, and whose monster is not frozen, it reports the monster's damage minus the
 * owner's Armor (never below zero) through Owner.OnHit. It then disables its collider for two
 * frames.
 */
using UnityEngine;
using System.Collections;

namespace TelroDor
{
    public class HurtChecker : MonoBehaviour
    {
        private Collider2D _collider;
        public Player Owner { get; set; }

        void Awake()
        {
            _collider = GetComponent<Collider2D>();
        }
        private void OnCollisionEnter2D(Collision2D collision)
        {
            if (collision.gameObject.CompareTag("Monster"))
            {
                LinkMonster target = collision.gameObject.GetComponent<LinkMonster>();

                if (target == null)
                    return;

                Monster targetMonster = target.GetMonster();
                if (targetMonster.FrozenTime > 0)
                {
                    return;
                }

                _collider.enabled = false;
                StartCoroutine(DoProtect());

                // Example: damage 10 against armor 12 gives -2, which the next line raises to 0.
                float damage = targetMonster.Damage - Owner.GetAttributeFieldValue("Armor");
                damage = Mathf.Max(0, damage);
                Owner.OnHit(damage, target.GetMonster().Tid);
            }
        }

        /// <summary>
        /// StartCoroutine runs the body up to the first yield, then it resumes on each of the next
        /// two frames. Re-enabling the collider can raise a fresh OnCollisionEnter2D if the monster
        /// is still touching.
        /// </summary>
        IEnumerator DoProtect()
        {
            yield return null;
            yield return null;
            _collider.enabled = true;
        }
    }
}
