/*
 * Schedules destruction of its own GameObject _timeToDestroy seconds after Awake, through
 * MonoBehaviour.Invoke.
 */
using UnityEngine;

namespace Elbevo.Game
{
    public class SelfDestruct : MonoBehaviour
    {
        [SerializeField] private float _timeToDestroy = 5f;

        private void Awake()
        {
            Invoke(nameof(DoDestroy), _timeToDestroy);
        }

        private void DoDestroy()
        {
            if (gameObject)
                Destroy(gameObject);
        }
    }
}
