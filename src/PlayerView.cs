/*
 * Inspector data for the player: speed, rotation, gravity, dash and hop tuning, plus the input,
 * physics, particle, renderer, aim, projectile and sound references that PlayerController reads
 * through the read-only properties. Nothing here runs logic. A changed value takes effect where
 * the controller reads it, which for dash speed is once, in its Awake.
 */
using Architecture.MVC.View;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Gameplay
{
    public class PlayerView : BaseView
    {
        [Header("General")] 
        [SerializeField] private float _playerSpeed;
        [SerializeField] private float _playerRotationSpeed;
        /// <summary>
        /// Positive magnitude. PlayerController's controller mode subtracts it per second in the
        /// air, and UpdateGravity uses it in full when airborne and at 30% when grounded.
        /// </summary>
        [SerializeField] private float _gravityValue = 9.81f;
        [SerializeField] private float _dashSpeed;
        /// <summary>
        /// Dash length in seconds. It is also added to DashCoolDownTime for the cooldown timer and
        /// used as the duration of the dash stretch tween.
        /// </summary>
        [SerializeField] private float _dashTime;
        [SerializeField] private float _dashCoolDownTime;
        [SerializeField] private Transform _jumpOffset;
        [SerializeField] private Transform _sphereGO;
        [SerializeField] private PlayerInput _playerInput;
        [SerializeField] private CharacterController _characterController;
        [SerializeField] private ParticleSystem _particleSystem;

        [SerializeField] private MeshRenderer _sphereMat;
        
        [SerializeField] private ProjectileView _bubbleView;
        [SerializeField] private Transform _aim;

        [SerializeField] private GameObject _deathPS;
        [SerializeField] private GameObject _bubbleAimGO;

        [SerializeField] private AudioSource _stepSound;
        [SerializeField] private AudioSource _shootSound;
        [SerializeField] private AudioSource _dashSound;
        [SerializeField] private AudioSource _fillSound;

        /// <summary>
        /// Hop tuning for the looping squash and stretch: HopDuration is split into quarter, half
        /// and quarter steps, SquashFactor widens or heightens the scale around BaseScale, and
        /// HopHeight is the peak local y.
        /// </summary>
        [SerializeField] private float _hopHeight = 2f;
        [SerializeField] private float _hopDuration = 0.5f;
        [SerializeField] private float _squashFactor = 0.5f;
        [SerializeField] private Vector3 _baseScale = new Vector3(1f, 1f, 1f);

        #region Properties

        public float PlayerSpeed => _playerSpeed;
        public float PlayerRotationSpeed => _playerRotationSpeed;
        public float GravityValue => _gravityValue;
        public float DashSpeed => _dashSpeed;
        public float DashTime => _dashTime;
        public float DashCoolDownTime => _dashCoolDownTime;
        public PlayerInput PlayerInput => _playerInput;
        public CharacterController CharacterController => _characterController;
        public Transform JumpOffset => _jumpOffset;
        public Transform SphereGo => _sphereGO;
        public float HopHeight => _hopHeight;
        public float HopDuration => _hopDuration;
        public float SquashFactor => _squashFactor;
        public Vector3 BaseScale => _baseScale;
        public ParticleSystem ParticleSystem => _particleSystem;
        public MeshRenderer SphereMat => _sphereMat;
        public ProjectileView BubbleView => _bubbleView;
        public Transform Aim => _aim;
        public GameObject DeathPS => _deathPS;
        public GameObject BubbleAimGO => _bubbleAimGO;
        public AudioSource StepSound => _stepSound;
        public AudioSource ShootSound => _shootSound;
        public AudioSource DashSound => _dashSound;
        public AudioSource FillSound => _fillSound;

        #endregion

        private void OnDrawGizmos()
        {
        }
    }
}
