using System.Collections;
using UnityEngine;

namespace Elbevo.DALVAREX.common.Scripts
{
    public class CameraShake : MonoBehaviour
    {
        /// <summary>
        /// Shakes still running, and the position captured when the first of them began.
        /// </summary>
        private int _running;
        private Vector3 _originalPos;

        public IEnumerator Shake(float duration, float magnitude)
        {
            // An overlapping shake keeps the position the first one captured.
            if (_running++ == 0)
                _originalPos = transform.localPosition;
            Vector3 originalPos = _originalPos;
            // Starting at -0.15 lengthens every shake by 0.15 s. A duration of 0.1 shakes for
            // about 0.25 s.
            float elapsed = -0.15f;
            while (elapsed < duration)
            {
                float x = Random.Range(-0.7f, 0.7f) * magnitude;
                float y = Random.Range(-0.7f, 0.7f) * magnitude;
                transform.localPosition = new Vector3(originalPos.x + x, originalPos.y + y, originalPos.z);
                elapsed += Time.deltaTime;
                yield return null;
            }
            // The last shake to end restores the position captured when the first began.
            if (--_running == 0)
                transform.localPosition = originalPos;
        }
    }
}
