/*
 * Plays sound effects at a world position through the AudioPlayer given to SetAudioPlayer.
 */
using Elbevo.Game;
using UnityEngine;

namespace Elbevo.Services.Interfaces
{
    public interface IAudioManager
    {
        void SetAudioPlayer(AudioPlayer audioPlayer);
        void PlaySFX(AudioClip clip, Vector3 position, float volume = 1f);
    }
}
