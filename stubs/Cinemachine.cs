// Stand-in for Cinemachine, the camera package: a virtual camera holds what it follows and looks
// at, and its noise stage holds its amplitude; no camera is moved here. Not the real package.
namespace Cinemachine
{
    public class CinemachineVirtualCamera : UnityEngine.MonoBehaviour
    {
        public UnityEngine.Transform Follow { get; set; }
        public UnityEngine.Transform LookAt { get; set; }

        /// <summary>
        /// The pipeline stages are components on the camera's own object here.
        /// </summary>
        public T GetCinemachineComponent<T>() => GetComponent<T>();
    }

    public class CinemachineBasicMultiChannelPerlin : UnityEngine.MonoBehaviour
    {
        public float m_AmplitudeGain;
    }
}
