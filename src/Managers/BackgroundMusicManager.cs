/*
 * Plays two assigned clips one after the other, in a loop, through an AudioSource that Awake adds
 * with its own looping turned off. Update starts the other clip once the current one ends, unless
 * isHalted is set. StopMusic and PauseMusic set that flag so a deliberate stop is not taken as the
 * end of a track. PlayNextTrack, PlayMusic and UnpauseMusic clear the flag. The public controls do
 * nothing until Awake has created the source.
 */
using UnityEngine;

namespace Managers
{
    /// <summary>
    /// Singleton manager for background music playback.
    /// Plays two tracks on repeat indefinitely.
    /// </summary>
    public class BackgroundMusicManager : Singleton<BackgroundMusicManager>
    {
        [Header("Music Tracks")]
        [SerializeField] private AudioClip track1;
        [SerializeField] private AudioClip track2;
        
        [Header("Settings")]
        [SerializeField][Range(0f, 1f)] private float volume = 0.5f;

        private AudioSource audioSource;
        /// <summary>
        /// Holds the clip to play next, not the one playing: 0 means track1 comes next and 1 means
        /// track2. It starts at 0, so the first call plays track1 and sets it to 1.
        /// </summary>
        private int currentTrackIndex = 0;
        /// <summary>
        /// A stopped or paused source also reports isPlaying as false, so this flag is what keeps
        /// Update from restarting music that was halted on purpose.
        /// </summary>
        private bool isHalted;

        protected override void Awake()
        {
            base.Awake();
            
            // Create AudioSource component
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.loop = false; // We manually handle looping between tracks
            audioSource.playOnAwake = false;
            // The inspector volume is applied once here, and later changes go through SetVolume.
            // If SetVolume runs before Awake, its clamped value is the one used here.
            audioSource.volume = volume;
        }

        private void Start()
        {
            // Start playing the first track
            PlayNextTrack();
        }

        private void Update()
        {
            // Check if current track finished
            if (audioSource != null && !isHalted && !audioSource.isPlaying && audioSource.clip != null)
            {
                PlayNextTrack();
            }
        }

        private void PlayNextTrack()
        {
            // Both tracks must be assigned. If either is missing, nothing plays, and the index and
            // clip stay unchanged.
            if (track1 == null || track2 == null)
            {
                Debug.LogWarning("[BackgroundMusicManager] Music tracks not assigned!");
                return;
            }

            // Alternate between tracks
            if (currentTrackIndex == 0)
            {
                audioSource.clip = track1;
                currentTrackIndex = 1;
            }
            else
            {
                audioSource.clip = track2;
                currentTrackIndex = 0;
            }

            // Clearing the flag turns automatic advancing back on after a stop or pause.
            isHalted = false;
            audioSource.Play();
        }

        /// <summary>
        /// Sets the music volume.
        /// </summary>
        public void SetVolume(float newVolume)
        {
            volume = Mathf.Clamp01(newVolume);
            if (audioSource != null)
            {
                audioSource.volume = volume;
            }
        }

        /// <summary>
        /// Stops the music.
        /// </summary>
        public void StopMusic()
        {
            if (audioSource != null)
            {
                isHalted = true;
                audioSource.Stop();
            }
        }

        /// <summary>
        /// Plays the music (resumes if paused).
        /// </summary>
        public void PlayMusic()
        {
            if (audioSource != null && !audioSource.isPlaying)
            {
                // With no clip yet, the first track starts. Otherwise the current clip is played
                // again.
                if (audioSource.clip == null)
                {
                    PlayNextTrack();
                }
                else
                {
                    isHalted = false;
                    audioSource.Play();
                }
            }
        }

        /// <summary>
        /// Pauses the music.
        /// </summary>
        public void PauseMusic()
        {
            if (audioSource != null)
            {
                isHalted = true;
                // Pause keeps the playback position for UnpauseMusic.
                audioSource.Pause();
            }
        }

        /// <summary>
        /// Unpauses the music.
        /// </summary>
        public void UnpauseMusic()
        {
            if (audioSource != null)
            {
                isHalted = false;
                audioSource.UnPause();
            }
        }
    }
}
