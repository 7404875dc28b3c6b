/*
 * Holds the inspector references a spawned level exposes to LevelController: spawn points for the
 * boss and two charge bases, the boss and charge base prefabs, and the sounds for player death,
 * boss death and the boss fight.
 */
using UnityEngine;
using Architecture.MVC.View;
using UnityEngine.Serialization;

namespace Gameplay
{
    public class Level1View : BaseView
    {
        [SerializeField] private Transform _bossPosition;
        public Transform BossPosition => _bossPosition;

        [SerializeField] private Transform _chargePosition1;
        public Transform ChargePosition1 => _chargePosition1;

        [SerializeField] private Transform _chargePosition2;
        public Transform ChargePosition2 => _chargePosition2;


        /// <summary>
        /// LevelController instantiates this prefab under BossPosition, and ChargeBaseView twice,
        /// once under each charge position.
        /// </summary>
        [SerializeField] private BossView _bossView;
        public BossView BossView => _bossView;

        [SerializeField] private ChargeBaseView _chargeBaseView;
        public ChargeBaseView ChargeBaseView => _chargeBaseView;

        [SerializeField] private AudioSource _playerDeathSound;
        public AudioSource PlayerDeathSound => _playerDeathSound;

        [SerializeField] private AudioSource _bossDeathSound;
        public AudioSource BossDeathSound => _bossDeathSound;
        
        [SerializeField] private AudioSource _bossFightSound;
        public AudioSource BossFightSound => _bossFightSound;
    }
}
