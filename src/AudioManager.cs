/*
 * Keeps one persistent audio manager that maps 0–1 volume values onto decibel parameters of an
 * AudioMixer. Awake keeps the first instance across scene loads and destroys later copies, and the
 * three public setters all route through SetVolumeParam with their parameter name.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance { get; private set; }
    
    [SerializeField] private AudioMixer audioMixer;
    
    // Exposed parameter names in your AudioMixer
    private const string MIXER_MASTER = "MasterVolume";
    private const string MIXER_MUSIC = "MusicVolume";
    private const string MIXER_SFX = "SFXVolume";
    
    private void Awake()
    {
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
    
    public void SetMasterVolume(float volume)
    {
        SetVolumeParam(MIXER_MASTER, volume);
    }
    
    public void SetMusicVolume(float volume)
    {
        SetVolumeParam(MIXER_MUSIC, volume);
    }
    
    public void SetSFXVolume(float volume)
    {
        SetVolumeParam(MIXER_SFX, volume);
    }
    
    private void SetVolumeParam(string paramName, float normalizedVolume)
    {
        // With no mixer assigned, every setter silently does nothing.
        if (audioMixer == null) return;
        
        // Convert from 0-1 range to decibel range
        float dbVolume;
        
        // Values at or below 0.001 map straight to -80 dB instead of taking Log10, which is
        // negative infinity at 0. For example, 0.5 gives about -6 dB and 0.01 gives -40 dB.
        if (normalizedVolume > 0.001f)
        {
            // Convert linear volume (0-1) to decibel (-80 to 0)
            dbVolume = 20f * Mathf.Log10(normalizedVolume);
        }
        else
        {
            // Mute
            dbVolume = -80f;
        }
        
        audioMixer.SetFloat(paramName, dbVolume);
    }
}
