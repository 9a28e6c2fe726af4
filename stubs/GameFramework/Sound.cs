// Small replacement of GameFramework: PlaySoundParams.
namespace GameFramework.Sound
{
    public sealed class PlaySoundParams
    {
        public PlaySoundParams()
        {
            VolumeInSoundGroup = 1f;
        }

        public bool Loop
        {
            get;
            set;
        }

        public float FadeInSeconds
        {
            get;
            set;
        }

        public float VolumeInSoundGroup
        {
            get;
            set;
        }

        /// <summary>
        /// Uses new, not ReferencePool as GameFramework does.
        /// </summary>
        public static PlaySoundParams Create()
        {
            return new PlaySoundParams();
        }
    }
}
