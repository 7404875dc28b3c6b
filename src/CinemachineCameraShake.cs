using Cinemachine;
using UnityEngine;

namespace Gameplay
{
    /// <summary>
    /// Shakes the virtual camera through its noise amplitude, which fades back to 0 over the
    /// shake's time; a new shake replaces the running one.
    /// </summary>
    public class CinemachineCameraShake : MonoBehaviour
    {
        private CinemachineBasicMultiChannelPerlin _noise;
        private float _intensity;
        private float _shakeTime;
        private float _shakeTimer;

        private void Awake()
        {
            _noise = GetComponent<CinemachineVirtualCamera>()
                .GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
        }

        public void ShakeCamera(float intensity, float time)
        {
            _noise.m_AmplitudeGain = intensity;
            _intensity = intensity;
            _shakeTime = time;
            _shakeTimer = time;
        }

        private void Update()
        {
            if (_shakeTimer <= 0) return;
            _shakeTimer -= Time.deltaTime;
            _noise.m_AmplitudeGain = Mathf.Lerp(_intensity, 0f, 1 - _shakeTimer / _shakeTime);
        }
    }
}
