using System.Collections;
using UnityEngine;

namespace Gameplay
{
    public class CameraShake : MonoBehaviour
    {
        public AnimationCurve AnimationCurve;

        /// <summary>
        /// Overlapping calls run separate coroutines, and each one restores its own captured start
        /// position.
        /// </summary>
        public void Shake(float duration)
        {
            StartCoroutine(StartShake(duration));
        }

        IEnumerator StartShake(float duration)
        {
            Vector3 startPosition = transform.position;
            float elapsedTime = 0f;

            while (elapsedTime < duration)
            {
                elapsedTime += Time.deltaTime;
                // The curve is sampled over normalized time 0 to 1, and the last frame can
                // overshoot 1 slightly.
                float strength = AnimationCurve.Evaluate(elapsedTime / duration);
                transform.position = startPosition + UnityEngine.Random.insideUnitSphere * strength;
                yield return null;
            }

            // Snaps back to the start position so that random offsets never accumulate.
            transform.position = startPosition;
        }
    }
}
