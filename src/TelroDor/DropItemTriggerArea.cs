/***********************************************
 * 功能：掉落物缩小触碰区域脚本
 **********************************************/
using UnityEngine;
using UnityGameFramework.Runtime;
using GameFramework.Event;
using UEventArgs = GameFramework.Event.GameEventArgs;

namespace TelroDor
{
    /// <summary>
    /// Trigger collider that starts drops flying to the player. Ordinary drops follow on contact.
    /// Drops whose ItemClass is "GetItem" follow only while _isPickUpBox is set, and one such
    /// pickup clears it until a CanOpenPanelEventArgs with CanOpen true arrives.
    /// </summary>
    public class DropItemTriggerArea : MonoBehaviour
    {
        /// <summary>
        /// Gate for "GetItem" drops. It is true at Start, cleared after one such drop is sent to
        /// the player, and overwritten with CanOpen by every CanOpenPanelEventArgs.
        /// </summary>
        private bool _isPickUpBox;
        private Game _game;
        private Scene currentScene;
        private Player _player;
        private void Start()
        {
            _isPickUpBox = true;
            // OnDestroy removes the subscription.
            GameEntry.Event.Subscribe(CanOpenPanelEventArgs.EventId,PickUpBox);
            // Caches the game, scene and player once. The cast requires ProcedureMain to be the
            // current procedure when this component starts.
            var procedure = (ProcedureMain)GameEntry.Procedure.CurrentProcedure;
            _game = procedure.GetGame();
            currentScene = _game.GetScene();
            _player = currentScene.GetPlayer();
        }

        private void OnDestroy()
        {
            GameEntry.Event.Unsubscribe(CanOpenPanelEventArgs.EventId,PickUpBox);
        }

        private void PickUpBox(object sender, UEventArgs e)
        {
            CanOpenPanelEventArgs canOpenPanel = (CanOpenPanelEventArgs)e;
            _isPickUpBox = canOpenPanel.CanOpen;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Only colliders on the "DropItem" layer that carry a DropItem component are handled;
            // anything else is ignored.
            if (other.gameObject.layer == LayerMask.NameToLayer("DropItem"))
            {

                var dropItem = other.gameObject.GetComponent<DropItem>();
                if (dropItem == null)
                {
                    return;
                }

                if (dropItem.ItemClass=="GetItem")
                {
                    if (_isPickUpBox)
                    {
                        // FollowTarget is pointed at the player's root with a 0.5 second duration,
                        // and IsStart is set after the other fields.
                        FollowTarget target = other.gameObject.GetOrAddComponent<FollowTarget>();
                        if (target!=null)
                        {
                            target.enabled = true;
                            target.Target = _player.GetRoot();
                            target.Owner = dropItem;
                            target.Duration = 0.5f;
                            target._game = _game;
                            target.IsStart = true;
                        }
                        // Closes the gate, so a second "GetItem" drop touched afterwards waits for
                        // the next event.
                        _isPickUpBox = false;
                    }

                    // Returning here keeps a "GetItem" drop out of the ungated branch below, so a
                    // closed gate leaves it where it lies.
                    return;
                }
                FollowTarget reward = other.gameObject.GetOrAddComponent<FollowTarget>();
                if (reward != null)
                {
                    reward.enabled = true;
                    reward.Target = _player.GetRoot();
                    reward.Owner = dropItem;
                    reward.Duration = 0.5f;
                    reward._game = _game;
                    reward.IsStart = true;
                }
            }
        }
    }
}
