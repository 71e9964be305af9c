/*
 * Plays one-shot sound effects at a position, cycling round-robin through the serialized audio
 * sources so clips can overlap.
 */
using UnityEngine;

namespace Elbevo.Game
{
    public class AudioPlayer : MonoBehaviour
    {
        [SerializeField]
        private AudioSource[] sfxSources;

        private int _nextSource = 0;

        public void PlaySFX(AudioClip clip, Vector3 position, float volume = 1f)
        {
            if (!clip) return;
            AudioSource source = sfxSources[_nextSource];
            // Wraps the cursor: with three sources, calls use 0, 1, 2, then 0 again.
            _nextSource = (_nextSource + 1) % sfxSources.Length;

            source.transform.position = position;
            source.volume = volume;
            source.PlayOneShot(clip);
        }
    }
}
