using GameFramework;
using GameFramework.Event;

namespace TelroDor
{
    /// <summary>
    /// Pooled event telling whether the player has been revived, via IsRaised.
    /// </summary>
    public class PlayerRaisedEventArgs : GameEventArgs
    {
        public override int Id
        {
            get { return EventId; }
        }

        public bool IsRaised { get; private set; }
        public static readonly int EventId = typeof(PlayerRaisedEventArgs).GetHashCode();
        public static PlayerRaisedEventArgs Create(bool isRaised)
        {
            // Clear is empty, but Create always sets IsRaised, so no stale value survives reuse.
            PlayerRaisedEventArgs playerRaised = ReferencePool.Acquire<PlayerRaisedEventArgs>();
            playerRaised.IsRaised = isRaised;
            return playerRaised;
        }
        public override void Clear()
        {
        }
    }
}
