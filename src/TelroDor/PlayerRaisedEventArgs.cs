using GameFramework;
using GameFramework.Event;

namespace TelroDor
{
    /// <summary>
    /// Pooled event telling whether the player has been revived, via IsRaies.
    /// </summary>
    public class PlayerRaisedEventArgs : GameEventArgs
    {
        public override int Id
        {
            get { return EventId; }
        }

        public bool IsRaies { get; private set; }
        public static readonly int EventId = typeof(PlayerRaisedEventArgs).GetHashCode();
        public static PlayerRaisedEventArgs Create(bool isRaised)
        {
            // Clear is empty, but Create always sets IsRaies, so no stale value survives reuse.
            PlayerRaisedEventArgs playerRaised = ReferencePool.Acquire<PlayerRaisedEventArgs>();
            playerRaised.IsRaies = isRaised;
            return playerRaised;
        }
        public override void Clear()
        {
        }
    }
}
