using System.Collections;
using UnityEngine;

namespace Elbevo.DALVAREX.common.Scripts
{
    public class CameraShake : MonoBehaviour
    {
        public IEnumerator Shake(float duration, float magnitude)
        {
            Vector3 originalPos = transform.localPosition;
            // Starting at -0.15 lengthens every shake by 0.15 s. A duration of 0.1 shakes for
            // about 0.25 s.
            float elapsed = -0.15f;
            while (elapsed < duration)
            {
                float x = Random.Range(-0.7f, 0.7f) * magnitude;
                float y = Random.Range(-0.7f, 0.7f) * magnitude;
                transform.localPosition = new Vector3(x, y, originalPos.z);
                elapsed += Time.deltaTime;
                yield return null;
            }
            // Restores the position captured when the shake began.
            transform.localPosition = originalPos;
        }
    }
}
