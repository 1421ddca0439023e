/*
 * Plays a tile's generation, selection or deselection clip as a one-shot on the assigned
 * AudioSource, so overlapping calls layer rather than cut each other off.
 */
using UnityEngine;

public class TileSounds : MonoBehaviour
{
    public AudioClip generationAudio;
    public AudioClip selectionAudio;
    public AudioClip deselectionAudio;

    [SerializeField]
    private AudioSource audioSource;

    private void Start()
    {
    }

    public void PlayGenerationSound()
    {
        audioSource.PlayOneShot(generationAudio);
    }

    public void PlaySelectionSound()
    {
        audioSource.PlayOneShot(selectionAudio);
    }

    public void PlayDeselectionSound()
    {
        audioSource.PlayOneShot(deselectionAudio);
    }

    private void Update()
    {
    }
}
