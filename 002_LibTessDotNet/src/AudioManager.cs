using System.Collections;
using UnityEngine;

/// <summary>
/// Plays the game's sounds (Resources/Sounds/&lt;name&gt;) at UserData.SoundVolume and loops the
/// music (Resources/Sounds/music) at UserData.MusicVolume; volumes are 0..100.
/// </summary>
public class AudioManager : IWSingletonMonoBehaviour<AudioManager>
{
    #region Fields
    private const string SOUNDS_RESOURCE_FOLDER = "Sounds/";
    private const string MUSIC_CLIP_NAME = "music";

    private AudioSource soundSource;
    private AudioSource musicSource;
    #endregion

    #region Properties
    private AudioSource SoundSource
    {
        get { return soundSource ?? (soundSource = gameObject.AddComponent<AudioSource>()); }
    }

    private AudioSource MusicSource
    {
        get
        {
            if (musicSource == null)
            {
                musicSource = gameObject.AddComponent<AudioSource>();
                musicSource.loop = true;
                musicSource.clip = LoadClip(MUSIC_CLIP_NAME);
            }
            return musicSource;
        }
    }
    #endregion

    #region Methods
    private void Start()
    {
        UpdateMusic();
    }

    /// <summary>
    /// Plays the sound once after the delay (seconds); nothing when sound is off or the clip is
    /// missing.
    /// </summary>
    public void PlaySound(string name, float delay = 0f)
    {
        if (UserData.Instance.IsMuteSound)
            return;
        AudioClip clip = LoadClip(name);
        if (clip == null)
            return;
        if (delay > 0f && gameObject.activeInHierarchy)
            StartCoroutine(PlayingSoundDelayed(clip, delay));
        else
            PlayClip(clip);
    }

    private IEnumerator PlayingSoundDelayed(AudioClip clip, float delay)
    {
        yield return new WaitForSeconds(delay);
        if (!UserData.Instance.IsMuteSound)
            PlayClip(clip);
    }

    private void PlayClip(AudioClip clip)
    {
        SoundSource.volume = UserData.Instance.SoundVolume / 100f;
        SoundSource.PlayOneShot(clip);
    }

    /// <summary>
    /// Applies the music volume: stops the music at 0, otherwise keeps it looping at that volume.
    /// </summary>
    public void UpdateMusic()
    {
        int volume = UserData.Instance.MusicVolume;
        if (volume == 0 || MusicSource.clip == null)
        {
            if (musicSource != null && musicSource.isPlaying)
                musicSource.Stop();
            return;
        }
        MusicSource.volume = volume / 100f;
        if (!MusicSource.isPlaying)
            MusicSource.Play();
    }

    private static AudioClip LoadClip(string name)
    {
        AudioClip clip = Resources.Load<AudioClip>(SOUNDS_RESOURCE_FOLDER + name);
        if (clip == null)
            Debug.Log("Sound not found: " + SOUNDS_RESOURCE_FOLDER + name);
        return clip;
    }
    #endregion
}
