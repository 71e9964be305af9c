using UnityEngine;

namespace Elbevo.Game
{
    public class BoxRotator : MonoBehaviour
    {
        private Vector3 _angularVelocity = Vector3.zero;

        /// <summary>
        /// True while a non-zero angular velocity is set.
        /// </summary>
        public bool IsRotating => _angularVelocity != Vector3.zero;

        private void Update()
        {
            if (_angularVelocity != Vector3.zero)
            {
                // Rotiert das Objekt im Weltraum anhand der angularVelocity
                transform.Rotate(_angularVelocity * Time.deltaTime, Space.World);
            }
        }

        /// <summary>
        /// Startet die Rotation mit einer zufälligen Achse und Geschwindigkeit in Grad pro Sekunde.
        /// </summary>
        public void Rotate(float minSpeed = 180f, float maxSpeed = 360f)
        {
            // Angular velocity is the axis times degrees per second. For example, speed 270 spins
            // 270° around the axis each second in world space.
            Vector3 randomAxis = Random.onUnitSphere; // Zufällige Rotationsachse
            float speed = Random.Range(minSpeed, maxSpeed); // Zufällige Geschwindigkeit
            _angularVelocity = randomAxis * speed;
        }

        /// <summary>
        /// Stoppt die Rotation und setzt die Box optional auf eine definierte Ausrichtung zurück.
        /// </summary>
        public void StopRotation(bool resetToLocalZero = false)
        {
            _angularVelocity = Vector3.zero;

            if (resetToLocalZero)
            {
                transform.localRotation = Quaternion.identity; // Setzt Rotation auf 0,0,0 im lokalen Raum
            }
        }
    }
}
