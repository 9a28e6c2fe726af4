// Small replacement of UnityGameFramework.Runtime: SoundComponent (no audio device: keeps the list of what plays; a one-shot ends after 1 s of game time, a loop at StopSound).
using System.Collections.Generic;
using GameFramework;
using GameFramework.Sound;
using UnityEngine;

namespace UnityGameFramework.Runtime
{
    public sealed class SoundComponent : GameFrameworkComponent
    {
        public const float OneShotSeconds = 1f;

        /// <summary>
        /// One sound that is playing.
        /// </summary>
        public sealed class PlayingSound
        {
            public int SerialId;
            public string SoundAssetName;
            public string SoundGroupName;
            public bool Loop;
            public float StartTime;
        }

        private readonly List<PlayingSound> m_PlayingSounds = new List<PlayingSound>();
        private int m_Serial = 0;

        /// <summary>
        /// What is playing, in the order it started.
        /// </summary>
        public IList<PlayingSound> PlayingSounds
        {
            get
            {
                return m_PlayingSounds.AsReadOnly();
            }
        }

        public IEnumerable<string> GetPlayingSoundAssetNames()
        {
            List<string> names = new List<string>();
            foreach (PlayingSound sound in m_PlayingSounds)
            {
                names.Add(sound.SoundAssetName);
            }

            return names;
        }

        /// <summary>
        /// Returns the sound's serial id (1, 2, ...).
        /// </summary>
        public int PlaySound(string soundAssetName, string soundGroupName, PlaySoundParams playSoundParams)
        {
            if (string.IsNullOrEmpty(soundAssetName))
            {
                throw new GameFrameworkException("Sound asset name is invalid.");
            }

            PlayingSound sound = new PlayingSound
            {
                SerialId = ++m_Serial,
                SoundAssetName = soundAssetName,
                SoundGroupName = soundGroupName,
                Loop = playSoundParams != null && playSoundParams.Loop,
                StartTime = Time.time
            };
            m_PlayingSounds.Add(sound);
            return sound.SerialId;
        }

        /// <summary>
        /// False when no sound with this serial id plays.
        /// </summary>
        public bool StopSound(int serialId)
        {
            return m_PlayingSounds.RemoveAll(s => s.SerialId == serialId) > 0;
        }

        private void Update()
        {
            m_PlayingSounds.RemoveAll(s => !s.Loop && Time.time - s.StartTime >= OneShotSeconds);
        }
    }
}
