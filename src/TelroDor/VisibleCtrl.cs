/*
 * Calls the Owner's SetRigidbodySleep with false when the renderer becomes visible to a camera and
 * with true when it becomes invisible; a null Owner is ignored.
 */
using UnityEngine;

namespace TelroDor
{
    public class VisibleCtrl:MonoBehaviour
    {
        public Monster Owner { get; set; }

        public void OnBecameVisible()
        {
            if (Owner != null)
            {
                Owner.SetRigidbodySleep(false);
            }
            
        }
        public void OnBecameInvisible()
        {
            if (Owner != null)
            {
                Owner.SetRigidbodySleep(true);
            }
        }
    }
}
