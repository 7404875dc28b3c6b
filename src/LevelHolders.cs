using Cinemachine;
using UnityEngine;

namespace Gameplay
{
    /// <summary>
    /// Scene anchors: where the level and the player spawn, and the virtual camera that follows
    /// the player.
    /// </summary>
    public class LevelHolders : MonoBehaviour
    {
        [SerializeField] private Transform _levelHolder;
        [SerializeField] private Transform _playerHolder;
        [SerializeField] private CinemachineVirtualCamera _virtualCamera;

        public Transform LevelHolder => _levelHolder;
        public Transform PlayerHolder => _playerHolder;
        public CinemachineVirtualCamera VirtualCamera => _virtualCamera;
    }
}
