/*
 * Plays background music that switches track when a clip ends, and plays one-off effects on
 * temporary objects. Start must run before the static music methods, because they use the
 * AudioSource it caches from Scene Controller.
 */
using System.Collections;
using UnityEngine;

public class SoundController : MonoBehaviour
{
    public static AudioListener Listener = null;
    public static AudioSource MusicSource = null;

    public static int PrevTrack = 0;

    void Start()
    {
        MusicSource = GameObject.Find("Scene Controller").GetComponent<AudioSource>();
    }

    void FixedUpdate()
    {
        if (MusicSource.clip != null && !MusicSource.isPlaying)
        {
            PlayMusic();
        }
    }

    public static void OnOffSound()
    {
        // Flips the saved mute flag and the global listener volume together, then persists the
        // flag.
        if (SceneController.SoundMuted == 0)
        {
            SceneController.SoundMuted = 1;
            AudioListener.volume = 0;
        }
        else
        {
            SceneController.SoundMuted = 0;
            AudioListener.volume = 1;
        }
        SceneController.SavePrefs();
    }

    public static void PlayMusic()
    {
        // Tracks are 1 or 2 and never repeat PrevTrack, so after the first pick the music
        // alternates between loop1 and loop2.
        int track = Utility.RandomRangeExcept(1, 3, PrevTrack);
        MusicSource.clip = Resources.Load("Sound/loop" + track) as AudioClip;
        PrevTrack = track;
        MusicSource.Play();
    }

    public static void StopMusic()
    {
        MusicSource.Stop();
        MusicSource.clip = null;
    }

    public void PlaySound(string soundName)
    {
        GameObject soundObj = Instantiate(Resources.Load("AudioSource")) as GameObject;

        soundObj.GetComponent<AudioSource>().clip = Resources.Load("Sound/" + soundName) as AudioClip;
        soundObj.GetComponent<AudioSource>().Play();
        StartCoroutine(DestroySound(soundObj.GetComponent<AudioSource>().clip.length, soundObj));
    }

    IEnumerator DestroySound(float delay, GameObject obj)
    {
        // Waits in real time, so the object is destroyed after the clip's length even when the
        // time scale changes.
        yield return new WaitForSecondsRealtime(delay);
        Destroy(obj);
    }
}
