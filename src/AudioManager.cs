/*
 * Plays music and sound effects through two AudioSources from one instance that is kept across
 * scene loads. Initialize loads the saved volumes and the menu tracks from Resources. Each music
 * method first stops whatever is playing and then sets a state. Update and the game-music
 * coroutine read that state to decide what plays next. Sound effects pass through PlaySFX, which
 * throttles rapid repeats of the same clip.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance { get; private set; }

    [SerializeField]
    private AudioSource musicSource;

    [SerializeField]
    private AudioSource sfxSource;

    [Header("Music Tracks")]
    private AudioClip[] mainMenuMusicTracks;

    [SerializeField]
    private GameConfig config;

    private Coroutine _musicCoroutine;
    /// <summary>
    /// Shared by Update, the game-music coroutine, PlayEndMusic and StopMusic. It is the only
    /// signal the coroutine has that something else took over the music.
    /// </summary>
    private MusicState _currentState = MusicState.None;
    private const string MusicVolumeKey = "MusicVolume";
    private const string SfxVolumeKey = "SfxVolume";

    private AudioClip[] _currentMenuPlaylist;

    public float MusicVolume => musicSource != null ? musicSource.volume : 0f;
    public float SfxVolume => sfxSource != null ? sfxSource.volume : 0f;

    private void Awake()
    {
        if (config == null)
        {
            Debug.LogWarning("The script AudioManager is missing a reference to config");
        }

        // The first instance becomes Instance and survives scene loads. Any later copy destroys
        // its own GameObject, so the persistent one keeps its state.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Update()
    {
        // Handle Menu music playlist
        if (_currentState == MusicState.Menu && musicSource != null && _currentMenuPlaylist != null && _currentMenuPlaylist.Length > 0)
        {
            // Menu tracks play without looping. Once the source stops in Menu state, the last
            // track has ended, so a new random track is started.
            if (!musicSource.isPlaying)
            {
                PlayNextMenuTrack();
            }
        }
    }

    public void Initialize()
    {
        LoadVolumeSettings();

        mainMenuMusicTracks = Resources.LoadAll<AudioClip>("Music_placeholder/Menu");
        
        if (mainMenuMusicTracks.Length == 0)
        {
            Debug.LogWarning("No main menu music tracks found in Resources/Music_placeholder/Menu.");
        }
    }

    private void LoadVolumeSettings()
    {
        // Both volumes default to 0.5 when nothing is stored. Passing them through the setters
        // writes the values back to PlayerPrefs.
        float musicVol = PlayerPrefs.GetFloat(MusicVolumeKey, 0.5f);
        float sfxVol = PlayerPrefs.GetFloat(SfxVolumeKey, 0.5f);

        SetMusicVolume(musicVol);
        SetSfxVolume(sfxVol);
    }

    public void SetMusicVolume(float volume)
    {
        // When the source is missing, the volume is neither applied nor stored.
        if (musicSource != null)
        {
            musicSource.volume = volume;
            PlayerPrefs.SetFloat(MusicVolumeKey, volume);
        }
    }

    public void SetSfxVolume(float volume)
    {
        if (sfxSource != null)
        {
            sfxSource.volume = volume;
            PlayerPrefs.SetFloat(SfxVolumeKey, volume);
        }
    }

    private void PlayNextMenuTrack()
    {
        if (musicSource == null || mainMenuMusicTracks == null || mainMenuMusicTracks.Length == 0) return;

        // Pick a random track
        int randomIndex = Random.Range(0, mainMenuMusicTracks.Length);
        musicSource.clip = mainMenuMusicTracks[randomIndex];
        musicSource.loop = false;
        musicSource.Play();
    }

    public void PlaySFX(AudioClip clip)
    {
        if (clip == null || sfxSource == null) return;

        // Check for throttling (avoid machine gun effect)
        if (_lastPlayTimes.TryGetValue(clip, out float lastPlay) && Time.unscaledTime - lastPlay < sfxThrottleDuration)
        {
            return;
        }

        _lastPlayTimes[clip] = Time.unscaledTime;
        sfxSource.PlayOneShot(clip);
    }

    public void PlayRandomSFX(AudioClip[] clips)
    {
        if (clips == null || clips.Length == 0) return;

        int randomIndex = Random.Range(0, clips.Length);
        PlaySFX(clips[randomIndex]);
    }

    public void PlayMainMenuMusic()
    {
        StopMusic();
        _currentState = MusicState.Menu;
        _currentMenuPlaylist = mainMenuMusicTracks;
        PlayNextMenuTrack();
    }

    public void PlayGameMusic()
    {
        StopMusic();
        // The coroutine handle is kept so that StopMusic can cancel the sequence.
        _musicCoroutine = StartCoroutine(GameMusicSequence());
    }

    private IEnumerator GameMusicSequence()
    {
        if (config == null)
        {
            Debug.LogError("AudioManager: GameConfig not assigned!");
            yield break;
        }

        _currentState = MusicState.GameStart;

        // Wait for Countdown
        if (config.musicStartDelay > 0)
        {
            yield return new WaitForSeconds(config.musicStartDelay);
        }

        // Play Start (Intro)
        if (config.gameMusicStart != null)
        {
            musicSource.clip = config.gameMusicStart;
            musicSource.loop = false;
            musicSource.Play();
            
            // Waits for the intro to end, but stops waiting early if the state leaves GameStart.
            yield return new WaitWhile(() => musicSource.isPlaying && _currentState == MusicState.GameStart);
        }

        // Play Loop
        if (_currentState == MusicState.GameStart)
        {
            _currentState = MusicState.GameLoop;
            if (config.gameMusicLoop != null)
            {
                musicSource.clip = config.gameMusicLoop;
                musicSource.loop = true;
                musicSource.Play();
            }
        }
    }

    public void PlayGameWinMusic()
    {
        // Without a config the clip is null. PlayEndMusic then still stops the music and sets
        // GameEnd, leaving silence.
        PlayEndMusic(config != null ? config.gameMusicWin : null);
    }

    public void PlayGameLossMusic()
    {
        PlayEndMusic(config != null ? config.gameMusicLoss : null);
    }

    public void PlayBricksImpactSFX()
    {
        if (config == null) return;
        
        // A config with no brick-impact clips logs a warning on every call, while a missing config
        // returns silently.
        if (config.bricksImpactSFX == null || config.bricksImpactSFX.Length == 0)
        {
            Debug.LogWarning("The script AudioManager is missing a reference to bricksImpactSFX in GameConfig");
            return;
        }
        
        PlayRandomSFX(config.bricksImpactSFX);
    }

    public void PlayUIButtonClickSFX()
    {
        if (config == null || config.uiButtonClickSFX == null || config.uiButtonClickSFX.Length == 0) return;
        PlayRandomSFX(config.uiButtonClickSFX);
    }

    public void PlayUISliderTickSFX()
    {
        if (config == null || config.uiSliderTickSFX == null || config.uiSliderTickSFX.Length == 0) return;
        PlayRandomSFX(config.uiSliderTickSFX);
    }

    private void PlayEndMusic(AudioClip clip)
    {
        StopMusic();
        _currentState = MusicState.GameEnd;
        if (clip != null)
        {
            musicSource.clip = clip;
            musicSource.loop = false;
            musicSource.Play();
        }
    }

    /// <summary>
    /// Clears the coroutine and source and resets the state to None. Callers set their own state
    /// afterwards.
    /// </summary>
    private void StopMusic()
    {
        if (_musicCoroutine != null)
        {
            StopCoroutine(_musicCoroutine);
            _musicCoroutine = null;
        }

        if (musicSource != null)
        {
            musicSource.Stop();
        }

        _currentState = MusicState.None;
    }

    /// <summary>
    /// Entries are keyed per clip, so different clips never throttle each other.
    /// </summary>
    private Dictionary<AudioClip, float> _lastPlayTimes = new Dictionary<AudioClip, float>();

    [SerializeField]
    private float sfxThrottleDuration = 0.05f;

    private enum MusicState
    {
        None,
        Menu,
        GameStart,
        GameLoop,
        GameEnd
    }
}
