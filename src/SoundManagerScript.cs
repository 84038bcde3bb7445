/*
 * On Awake, publishes the scene's audio sources as public statics mapped from indexes 0 to 6. An
 * array shorter than seven throws there, and a later scene's Awake replaces them.
 */
using UnityEngine;

public class SoundManagerScript : MonoBehaviour {
    public static AudioSource diceAudioSource, rolledSixAudioSource, playerAudioSource, safeHouseAudioSource,
        dismissalAudioSource, winAudioSource, buttonAudioSource;

    // The scene's sources, in the order of the statics above.
    public AudioSource[] sources;

    void Awake() {
        diceAudioSource = sources[0];
        rolledSixAudioSource = sources[1];
        playerAudioSource = sources[2];
        safeHouseAudioSource = sources[3];
        dismissalAudioSource = sources[4];
        winAudioSource = sources[5];
        buttonAudioSource = sources[6];
    }
}
