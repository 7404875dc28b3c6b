/*
 * Shakes this object's transform by random offsets scaled by AnimationCurve over the shake's
 * duration, then puts it back. _runningShakes counts active shakes, so only the first of several
 * overlapping shakes records the resting position.
 */
using System.Collections;
using UnityEngine;

namespace Gameplay
{
    public class CameraShake : MonoBehaviour
    {
        public AnimationCurve AnimationCurve;
        private Vector3 _startPosition;
        private int _runningShakes;

        /// <summary>
        /// Overlapping calls run separate coroutines, and each one restores the position from
        /// before the first of them.
        /// </summary>
        public void Shake(float duration)
        {
            StartCoroutine(StartShake(duration));
        }

        IEnumerator StartShake(float duration)
        {
            if (_runningShakes++ == 0)
                _startPosition = transform.position;
            float elapsedTime = 0f;

            while (elapsedTime < duration)
            {
                elapsedTime += Time.deltaTime;
                // The curve is sampled on normalised time from 0 to 1. A duration of 0 skips the
                // loop, so the position is restored at once.
                float strength = AnimationCurve.Evaluate(elapsedTime / duration);
                transform.position = _startPosition + UnityEngine.Random.insideUnitSphere * strength;
                yield return null;
            }

            // When overlapping shakes run, the first one to finish snaps back to the rest
            // position, and the others keep offsetting from that same point until they end.
            _runningShakes--;
            transform.position = _startPosition;
        }
    }
}
