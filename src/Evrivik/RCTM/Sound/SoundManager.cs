/*
 * Plays sound effects and music through one object that lasts the whole game, made by the static
 * Instance the first time it is read. Three audio sources on that object carry one-shot effects, a
 * single looping effect and looping music. Positional sounds get objects of their own, and callers
 * can ask for extra sources. Each mute flag is loaded from PlayerPrefs in Awake and saved again by
 * its setter. ApplyMute pushes both flags to the manager's own sources, the extra sources and the
 * looping positional ones. Every play method goes through Play, which leaves the source untouched
 * when the clip is null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evrivik.RCTM.Sound
{
    /// <summary>
    /// Plays the game's sound effects and music through audio sources on one object that lives
    /// for the whole game. Sound effects and music can each be muted; the choice is kept in the
    /// player's preferences.
    /// </summary>
    public class SoundManager : MonoBehaviour
    {
        /// <summary>
        /// Both flags are stored as 1 for muted and 0 for not. A missing key reads as 0, so a new
        /// player starts with sound on.
        /// </summary>
        private const string SFX_MUTED_KEY = "SoundManager_SfxMuted";
        private const string MUSIC_MUTED_KEY = "SoundManager_MusicMuted";

        /// <summary>
        /// Assigned only by the Instance getter.
        /// </summary>
        private static SoundManager instance;

        /// <summary>
        /// The first read makes a GameObject named SoundManager and keeps it across scene loads.
        /// AddComponent runs Awake at once, so the audio sources and the saved mute choices are in
        /// place before the reference is returned. Unity's null check also treats a destroyed
        /// manager as missing, so a new one would be made.
        /// </summary>
        public static SoundManager Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject go = new GameObject("SoundManager");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<SoundManager>();
                }
                return instance;
            }
        }

        private SoundBank soundBank;
        /// <summary>
        /// One source shared by every one-shot effect, so starting a clip cuts off the one already
        /// playing on it.
        /// </summary>
        private AudioSource sfxSource;
        private AudioSource loopingSfxSource;
        private AudioSource musicSource;

        /// <summary>
        /// Sources handed out by AddSfxObject, kept so that mute changes reach them. Entries become
        /// null once their objects are destroyed.
        /// </summary>
        private readonly List<AudioSource> sfxObjects = new List<AudioSource>();
        private readonly Dictionary<int, AudioSource> loopingSounds3D = new Dictionary<int, AudioSource>();
        /// <summary>
        /// Ids start at 1 and only grow, so an id is not reused while the game runs and 0 is never
        /// returned.
        /// </summary>
        private int nextLoopingSoundId = 1;

        private bool isSfxMuted;
        private bool isMusicMuted;

        public SoundBank SoundBank
        {
            get
            {
                // First looks for a bank on the manager's own object. If there is none, it adds an
                // empty one whose clips are all null.
                if (soundBank == null)
                {
                    soundBank = GetComponent<SoundBank>();
                    if (soundBank == null)
                    {
                        soundBank = gameObject.AddComponent<SoundBank>();
                    }
                }
                return soundBank;
            }
        }

        public bool IsSfxMuted
        {
            get
            {
                return isSfxMuted;
            }
            set
            {
                // The field is set first, then saved, then applied. PlayerPrefs.Save writes to
                // disk now instead of waiting for the application to quit.
                isSfxMuted = value;
                PlayerPrefs.SetInt(SFX_MUTED_KEY, value ? 1 : 0);
                PlayerPrefs.Save();
                ApplyMute();
            }
        }

        public bool IsMusicMuted
        {
            get
            {
                return isMusicMuted;
            }
            set
            {
                isMusicMuted = value;
                PlayerPrefs.SetInt(MUSIC_MUTED_KEY, value ? 1 : 0);
                PlayerPrefs.Save();
                ApplyMute();
            }
        }

        private void Awake()
        {
            sfxSource = gameObject.AddComponent<AudioSource>();
            loopingSfxSource = gameObject.AddComponent<AudioSource>();
            // Only the looping effect and the music loop; the one-shot source keeps Unity's
            // default of playing once.
            loopingSfxSource.loop = true;
            musicSource = gameObject.AddComponent<AudioSource>();
            musicSource.loop = true;
            // Has to come after the sources exist, because ApplyMute writes to them.
            SetSettingsFromPrefs();
        }

        /// <summary>
        /// Reads the muting choices saved in the player's preferences.
        /// </summary>
        public void SetSettingsFromPrefs()
        {
            // Any stored value other than 1 reads as unmuted.
            isSfxMuted = PlayerPrefs.GetInt(SFX_MUTED_KEY, 0) == 1;
            isMusicMuted = PlayerPrefs.GetInt(MUSIC_MUTED_KEY, 0) == 1;
            ApplyMute();
        }

        public void PlaySoundFX(AudioClip clip, float volume = 1f)
        {
            Play(sfxSource, clip, volume);
        }

        /// <summary>
        /// Checks only the shared one-shot source. Looping, music, positional and extra sources are
        /// not looked at.
        /// </summary>
        public bool IsSoundFXPlaying()
        {
            return sfxSource.isPlaying;
        }

        public void PlayLoopingSoundFX(AudioClip clip, float volume = 1f)
        {
            Play(loopingSfxSource, clip, volume);
        }

        public void StopLoopingSoundFX()
        {
            loopingSfxSource.Stop();
        }

        public void PlayBGMusic(AudioClip clip)
        {
            // Music always plays at full volume, and a new clip replaces the current track.
            Play(musicSource, clip, 1f);
        }

        /// <summary>
        /// Plays a clip once at a place in the park, heard up to the given distance.
        /// </summary>
        public void PlaySound3D(AudioClip clip, Vector3 position, float maxDistance, float volume)
        {
            AudioSource source = MakeSource3D(position, maxDistance);
            Play(source, clip, volume);
            Destroy(source.gameObject);
        }

        /// <summary>
        /// Plays a clip in a loop at a place in the park; the returned id stops it.
        /// </summary>
        public int PlayLoopingSound3D(AudioClip clip, Vector3 position, float maxDistance, float volume)
        {
            AudioSource source = MakeSource3D(position, maxDistance);
            source.loop = true;
            Play(source, clip, volume);
            // The id is taken after Play, so even a null clip gets an id and a silent source that
            // needs stopping.
            int id = nextLoopingSoundId++;
            loopingSounds3D[id] = source;
            return id;
        }

        public void StopLoopingSound3D(int id)
        {
            AudioSource source;
            // An unknown or already stopped id does nothing.
            if (loopingSounds3D.TryGetValue(id, out source))
            {
                // Removed before the null check, so an entry whose object was destroyed elsewhere
                // is still dropped.
                loopingSounds3D.Remove(id);
                if (source != null)
                {
                    source.Stop();
                    Destroy(source.gameObject);
                }
            }
        }

        /// <summary>
        /// A new audio source for the caller to place and play; spatial ones are heard from where
        /// they are. It follows the sound effects' muting.
        /// </summary>
        public AudioSource AddSfxObject(bool spatial)
        {
            GameObject go = new GameObject("SfxObject");
            AudioSource source = go.AddComponent<AudioSource>();
            // A blend of 1 makes the source fully positional; 0 makes it a plain 2D source.
            source.spatialBlend = spatial ? 1f : 0f;
            source.mute = isSfxMuted;
            // Destroyed sources are swept out before adding, so the list does not fill with dead
            // entries. The new object belongs to the active scene, so a scene change destroys it
            // and a later sweep removes it.
            sfxObjects.RemoveAll(s => s == null);
            sfxObjects.Add(source);
            return source;
        }

        private AudioSource MakeSource3D(Vector3 position, float maxDistance)
        {
            GameObject go = new GameObject("Sound3D");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.spatialBlend = 1f;
            // With linear rolloff the volume falls evenly from full at minDistance (Unity's
            // default is 1) to silence at maxDistance. With maxDistance 20, a listener 20 units or
            // more away hears nothing.
            source.rolloffMode = AudioRolloffMode.Linear;
            source.maxDistance = maxDistance;
            source.mute = isSfxMuted;
            return source;
        }

        private static void Play(AudioSource source, AudioClip clip, float volume)
        {
            // A null clip leaves the source's previous clip, volume and playing state as they
            // were.
            if (clip == null)
            {
                return;
            }
            source.clip = clip;
            source.volume = volume;
            source.Play();
        }

        private void ApplyMute()
        {
            // Guards calls made before Awake created the sources. The three are made together, so
            // checking one covers all of them.
            if (sfxSource != null)
            {
                sfxSource.mute = isSfxMuted;
                loopingSfxSource.mute = isSfxMuted;
                musicSource.mute = isMusicMuted;
            }
            sfxObjects.RemoveAll(s => s == null);
            foreach (AudioSource source in sfxObjects)
            {
                source.mute = isSfxMuted;
            }
            // Looping sounds stay in the dictionary until StopLoopingSound3D, even if their
            // objects were destroyed, hence the null check.
            foreach (AudioSource source in loopingSounds3D.Values)
            {
                if (source != null)
                {
                    source.mute = isSfxMuted;
                }
            }
        }
    }
}
