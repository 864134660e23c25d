/*
 * Plays the game's sound effects through one AudioSource held by a scene-persistent singleton.
 * Short effects go through PlaySound as one-shots, which overlay the looping spinner instead of
 * replacing its clip. The spinner methods assign a clip to the source and loop it, and they stop
 * it only while that same clip is still the one playing. The named Play methods each pass one
 * serialized clip to PlaySound, with a per-frame guard on the generic click. StopAllSounds
 * silences every AudioSource in the loaded scenes.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ElroDex.Managers
{
    public class SoundManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first SoundManager to wake and cleared by the domain-reload reset; later
        /// copies destroy themselves.
        /// </summary>
        public static SoundManager instance;

        /// <summary>
        /// Frame number of the last accepted PlayClick; starting at -1 lets a click on frame 0
        /// play.
        /// </summary>
        private int lastPlayClickFrame = -1;

        [Header("Audio Source")]
        [SerializeField] [FormerlySerializedAs("sfxSource")] private AudioSource _sfxSource;

        [Header("Game Sounds")]
        [SerializeField] [FormerlySerializedAs("click")] private AudioClip _click;
        [SerializeField] [FormerlySerializedAs("newRound")] private AudioClip _newRound;
        [SerializeField] [FormerlySerializedAs("second")] private AudioClip _second;
        [SerializeField] [FormerlySerializedAs("spinner")] private AudioClip _spinner;
        [SerializeField] [FormerlySerializedAs("roundOverWithWin")] private AudioClip _roundOverWithWin;
        [SerializeField] [FormerlySerializedAs("roundOverWithoutWin")] private AudioClip _roundOverWithoutWin;
        [SerializeField] [FormerlySerializedAs("take")] private AudioClip _take;

        [Header("Betting")]
        [Tooltip("Played when a stake is placed on the board. Shared by Fun Roulette and Lucky Target so betting feels the same across games.")]
        [SerializeField] private AudioClip _betClick;

        [Header("Fun Roller Specific")]
        [SerializeField] [FormerlySerializedAs("funRollerClick")] private AudioClip _funRollerClick;

        [Header("JalveLin Specific")]
        [SerializeField] [FormerlySerializedAs("jalveLinClick")] private AudioClip _jalveLinClick;

        public AudioClip FunRollerClick { get => _funRollerClick; set => _funRollerClick = value; }
        public AudioClip JalveLinClick { get => _jalveLinClick; set => _jalveLinClick = value; }


        void Awake()
        {
            if (instance == null)
            {
                instance = this;

                // DontDestroyOnLoad applies only to root objects, so a manager nested under a
                // parent stays tied to its scene.
                if (transform.parent == null)
                {
                    DontDestroyOnLoad(gameObject);
                }

                if (_sfxSource == null)
                {
                    // With no source assigned, an AudioSource on the same GameObject is used; if
                    // there is none, PlaySound logs an error and the spinner calls do nothing.
                    _sfxSource = GetComponent<AudioSource>();
                }
            }
            else
            {
                Destroy(gameObject);
            }
        }

        // ===== Core race-safe function =====
        public void PlaySound(AudioClip clip)
        {
            if (clip != null && _sfxSource != null)
            {
                _sfxSource.PlayOneShot(clip);  // no Stop() → no race
            }
            else
            {
                Debug.LogError("AudioSource ya Clip missing!");
            }
        }

        public void PlaySpinner()
        {
            if (_spinner != null && _sfxSource != null)
            {
                // Unlike PlaySound, this replaces the source's clip, so the loop keeps going until
                // StopSpinner or another clip-assigning call on the source.
                _sfxSource.clip = _spinner;
                _sfxSource.loop = true;
                _sfxSource.Play();
            }
        }

        public void StopSpinner()
        {
            // Checking the clip avoids cutting a custom spinner that has since taken over the
            // source; Stop also silences any one-shots still playing on it.
            if (_sfxSource != null && _sfxSource.clip == _spinner && _sfxSource.isPlaying)
            {
                _sfxSource.Stop();
                _sfxSource.loop = false;
            }
        }

        public void PlayCustomSpinner(AudioClip clip)
        {
            if (clip != null && _sfxSource != null)
            {
                _sfxSource.clip = clip;
                _sfxSource.loop = true;
                _sfxSource.Play();
            }
        }

        public void StopCustomSpinner(AudioClip clip)
        {
            if (_sfxSource != null && _sfxSource.clip == clip && _sfxSource.isPlaying)
            {
                _sfxSource.Stop();
                _sfxSource.loop = false;
            }
        }
        public void PlayClick()
        {
            // A second PlayClick in the same frame returns here, so two calls in one frame produce
            // a single sound.
            if (lastPlayClickFrame == Time.frameCount)
            {
                return;
            }

            lastPlayClickFrame = Time.frameCount;
            PlaySound(_click);
        }

        /// <summary>
        /// Plays the unified bet-placement sound. Shared by Fun Roulette and
        /// Lucky Target so bet interactions feel identical across games.
        /// Falls back to the generic click when no dedicated bet clip is
        /// assigned, so the wiring stays non-destructive.
        /// </summary>
        public void PlayBetClick()
        {
            // An assigned bet clip bypasses the per-frame guard in PlayClick; only the fallback
            // path is deduplicated.
            if (_betClick != null)
            {
                PlaySound(_betClick);
                return;
            }

            PlayClick();
        }

        public void PlayNewRound()
        {
            PlaySound(_newRound);
        }

        public void PlaySecond()
        {
            PlaySound(_second);
        }

        public void PlayRoundOverWithWin()
        {
            PlaySound(_roundOverWithWin);
        }

        public void PlayRoundOverWithoutWin()
        {
            PlaySound(_roundOverWithoutWin);
        }

        public void PlayTake()
        {
            PlaySound(_take);
        }

        // ===== Universal bulletproof stop (call it EVERY time any sound could linger) =====
        public void StopAllSounds()
        {
            // Stop wala main source
            if (_sfxSource != null)
                _sfxSource.Stop();

            // 100% bulletproof (3D sounds, extra sources) ke liye
            AudioSource[] allSources = Object.FindObjectsByType<AudioSource>(
                        FindObjectsInactive.Include
                    );
            // The search includes inactive objects and this manager's own source, so every source
            // in the loaded scenes is stopped, including loops started elsewhere.
            foreach (var source in allSources)
            {
                source.Stop();
            }
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStaticsForDomainReload()
        {
            instance = null;
        }
    }
}
