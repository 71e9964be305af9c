/*
 * Forwards sound-effect requests to an AudioPlayer supplied through SetAudioPlayer; PlaySFX must
 * only run after that call, because the field starts unset.
 */
using Elbevo.Services.Interfaces;
using UnityEngine;

namespace Elbevo.Services.Implementations
{
    using Elbevo.Game;

    public class AudioManager : IAudioManager
    {
        private AudioPlayer _audioPlayer;

        public void SetAudioPlayer(AudioPlayer audioPlayer)
        {
            _audioPlayer = audioPlayer;
        }
        
        public void PlaySFX(AudioClip clip, Vector3 position, float volume = 1f)
        {
            _audioPlayer.PlaySFX(clip, position, volume);
        }
    }
}
