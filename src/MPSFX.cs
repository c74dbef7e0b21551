/*
 * Plays the audio source at the given index in Sounds; the index must be in range.
 */
using UnityEngine;

public class MPSFX : MonoBehaviour
{
    public AudioSource[] Sounds;

    public void PlaySoundId(int id)
    {
        Sounds[id].Play();
    }
}
