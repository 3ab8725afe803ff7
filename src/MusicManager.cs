/*
 * Plays one-shot effects through this object's AudioSource, chosen by SoundID. GameController
 * calls it through the static Instance set in Start.
 */
using UnityEngine;

public class MusicManager : MonoBehaviour
{
    public enum SoundID
    {
        fall,
        win,
        hit,
        sparkHit
    }

    [SerializeField] private AudioClip _soundWin;
    [SerializeField] private AudioClip _sounwFall;
    [SerializeField] private AudioClip _soundHit;
    [SerializeField] private AudioClip _soundSparkHit;
    
    public static MusicManager Instance = null;

    void Start()
    {
        Instance = this;
    }

    /// <summary>
    /// Each branch sets the source volume to volume (default 1) before PlayOneShot, so the last
    /// call decides the source's volume.
    /// </summary>
    public void PlaySound(SoundID soundID, float volume = 1)
    {
        if (SoundID.fall == soundID)
        {
            audio.volume = volume;
            audio.PlayOneShot(_sounwFall);
        }
        else if (SoundID.win == soundID)
        {
            audio.volume = volume;
            audio.PlayOneShot(_soundWin);
        }
        else if (SoundID.hit == soundID)
        {
            audio.volume = volume;
            audio.PlayOneShot(_soundHit);
        }
        else if (SoundID.sparkHit == soundID)
        {
            audio.volume = volume;
            audio.PlayOneShot(_soundSparkHit);
        }
    }
}
