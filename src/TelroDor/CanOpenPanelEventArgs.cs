/*
 * Pooled event carrying two flags: whether equipment may be dragged and whether a panel may be
 * opened. Create sets both on every reuse from the reference pool. DropItemTriggerArea copies
 * CanOpen into its pickup gate.
 */
using GameFramework;
using GameFramework.Event;

namespace TelroDor
{
    public class CanOpenPanelEventArgs:GameEventArgs
    {
        public override int Id
        {
            get { return EventId; }
        }

        /// <summary>是否能开始拖动装备</summary>
        public bool CanMove { get; private set;}
        /// <summary>是否能开始打开界面</summary>
        public bool CanOpen { get; private set;}
        public static readonly int EventId = typeof(CanOpenPanelEventArgs).GetHashCode();
        public static CanOpenPanelEventArgs Create(bool canMove,bool canOpen)
        {
            CanOpenPanelEventArgs canOpenPanel = ReferencePool.Acquire<CanOpenPanelEventArgs>();
            canOpenPanel.CanMove = canMove;
            canOpenPanel.CanOpen = canOpen;
            return canOpenPanel;
        }
        public override void Clear()
        {
        }
    }
}
