using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lazily created singleton that plays sound effects and music (AudioClips from Resources
/// "Sounds/&lt;name&gt;", loaded through AssetManager) through AudioSources on its persistent
/// GameObject, with the volumes kept in the save.
/// </summary>
public sealed class SoundManager
{
    private static volatile SoundManager m_Instance;
    private static object syncLock = new object();
    public static SoundManager Instance
    {
        get
        {
            lock ( syncLock )
            {
                if ( m_Instance == null )
                {
                    m_Instance = new SoundManager();
                }
                return m_Instance;
            }
        }
    }

    public delegate void SoundLoadedCallback( AudioSource source );
    public delegate void MusicFadeOutCompleteCallback();
    // Raised by every FadeOutMusic, a frame or more later, whether or not music was playing.
    public static MusicFadeOutCompleteCallback musicFadeOutCompleteCb;

    private const float MUSIC_FADE_TIME = 0.5f;
    private GameObject soundObject;
    private SoundManagerComponent smc;
    private AudioSource musicSource;
    private string musicName;
    // Sources for sounds played without a callback; a source handed to a caller is not reused.
    private List<AudioSource> soundSources = new List<AudioSource>();
    private float soundVolume = 1f;
    private float musicVolume = 1f;
    private bool muted = false;

    private SoundManager()
    {
        soundObject = new GameObject( "SoundManager" );
        smc = soundObject.AddComponent<SoundManagerComponent>();
        musicSource = soundObject.AddComponent<AudioSource>();
        GameObject.DontDestroyOnLoad( soundObject );
        SyncVolumeFromSaveSystem();
    }

    /// <summary>
    /// useMusicVolume plays the sound at the music volume (a jingle standing in for the music).
    /// </summary>
    public void PlaySound( string name, bool loop = false, SoundLoadedCallback cb = null, bool useMusicVolume = false )
    {
        AssetManager.Instance.LoadAsset( "Sounds/" + name, delegate( Object o, string identifier ) {
            AudioClip clip = o as AudioClip;
            if ( clip == null )
                return;
            AudioSource source = cb == null ? soundSources.Find( s => !s.isPlaying ) : null;
            if ( source == null )
            {
                source = soundObject.AddComponent<AudioSource>();
                if ( cb == null )
                    soundSources.Add( source );
            }
            source.clip = clip;
            source.loop = loop;
            source.volume = useMusicVolume ? musicVolume : soundVolume;
            source.mute = muted;
            source.Play();
            if ( cb != null )
                cb( source );
        }, name );
    }

    /// <summary>
    /// The music already playing under this name goes on; any other music is replaced.
    /// </summary>
    public void PlayMusic( string name, bool loop = true )
    {
        if ( name == musicName && musicSource.isPlaying )
            return;
        musicName = name;
        AssetManager.Instance.LoadAsset( "Sounds/" + name, delegate( Object o, string identifier ) {
            AudioClip clip = o as AudioClip;
            // A StopMusic or another PlayMusic before the clip arrived wins.
            if ( clip == null || identifier != musicName )
                return;
            musicSource.Stop();
            musicSource.clip = clip;
            musicSource.loop = loop;
            musicSource.volume = musicVolume;
            musicSource.mute = muted;
            musicSource.Play();
        }, name );
    }

    public void StopMusic()
    {
        musicName = null;
        musicSource.Stop();
    }

    public void FadeOutMusic()
    {
        smc.StartCoroutine( FadeOut() );
    }

    private IEnumerator FadeOut()
    {
        yield return null;
        float startVolume = musicSource.volume;
        for ( float t = 0f; musicSource.isPlaying && t < MUSIC_FADE_TIME; t += Time.deltaTime )
        {
            musicSource.volume = startVolume * ( 1f - t / MUSIC_FADE_TIME );
            yield return null;
        }
        StopMusic();
        musicSource.volume = musicVolume;
        if ( musicFadeOutCompleteCb != null )
            musicFadeOutCompleteCb();
    }

    public void Mute()
    {
        SetMute( true );
    }

    public void Unmute()
    {
        SetMute( false );
    }

    private void SetMute( bool mute )
    {
        muted = mute;
        foreach ( AudioSource source in soundObject.GetComponents<AudioSource>() )
            source.mute = mute;
    }

    public float GetSoundVolume()
    {
        return soundVolume;
    }

    public float GetMusicVolume()
    {
        return musicVolume;
    }

    public void SyncVolumeFromSaveSystem()
    {
        soundVolume = SaveSystem.Instance.soundVolume;
        musicVolume = SaveSystem.Instance.musicVolume;
        musicSource.volume = musicVolume;
    }

    /// <summary>
    /// Called from OnGUI while the Options panel shows: its sliders set the volumes, kept in the
    /// save (Options saves when it hides).
    /// </summary>
    public void Draw()
    {
        UIHorizontalSlider slider = UIManager.Instance.GetUIHorizontalSlider( "SoundVolumeSlider" );
        if ( slider != null )
            soundVolume = SaveSystem.Instance.soundVolume = slider.sliderValue;
        slider = UIManager.Instance.GetUIHorizontalSlider( "MusicVolumeSlider" );
        if ( slider != null )
            musicVolume = SaveSystem.Instance.musicVolume = slider.sliderValue;
        musicSource.volume = musicVolume;
    }
}
