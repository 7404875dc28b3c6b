/*
 * Shows the boss as a box that tips over its bottom edge one roll at a time and fires torches from
 * an aim point. Rolls and shots run as coroutines that hold _isMoving while they run and signal
 * completion through OnRollDone and OnRayShootDone. A spawned torch that touches a Player raises
 * OnRayShootHit. While a shot runs, the body collider is swapped for the core collider, which
 * exposes the core.
 */
using System;
using System.Collections;
using Architecture.MVC.View;
using UnityEngine;

namespace Gameplay
{
    public class BossView : BaseView
    {
        /// <summary>
        /// Roll speed in degrees per second.
        /// </summary>
        [SerializeField] private float _speed;
        /// <summary>
        /// Pause after each landing before the roll is reported as done.
        /// </summary>
        [SerializeField] private float _stepDelay;
        /// <summary>
        /// The torch spawns after half of this value and the shot ends after a further full value.
        /// </summary>
        [SerializeField] private float _shootDelay;
        [SerializeField] private int _rollCountMin;
        [SerializeField] private int _rollCountMax;
        [SerializeField] private Transform _root;
        [SerializeField] private CoreView _coreView;
        [SerializeField] private GameObject _blackSmokePS;
        [SerializeField] private ProjectileView _torch;
        [SerializeField] private Transform _aim;
        [SerializeField] private AudioSource _stepSound;
        [SerializeField] private AudioSource _shootSound;
        [SerializeField] private GameObject _psDeath;
        private BoxCollider _rootCollider;
        private SphereCollider _coreCollider;
        /// <summary>
        /// Written by the coroutines and read directly by the controller to decide when to start
        /// the next roll.
        /// </summary>
        public bool _isMoving = true;
        public bool IsMoving => _isMoving;
        public Transform Root => _root;
        public CoreView CoreView => _coreView;
        public int RollCountMin => _rollCountMin;
        public int RollCountMax => _rollCountMax;
        private event Action OnRollDone;
        private event Action OnRayShootDone;
        private event Action OnRayShootHit;

        private void Awake()
        {
            _rootCollider = _root.GetComponent<BoxCollider>();
            _coreCollider = _coreView.GetComponent<SphereCollider>();
            // The core starts out unhittable; only Shoot enables its collider.
            _coreCollider.enabled = false;
        }

        public void StartRolling(Vector3 direction, CinemachineCameraShake playerControllerCameraShake)
        {
            // Callers start a roll only while _isMoving is false, which keeps two rolls from
            // rotating the root at once.
            StartCoroutine(Roll(direction, playerControllerCameraShake));
        }

        private IEnumerator Roll(Vector3 direction, CinemachineCameraShake playerControllerCameraShake)
        {
            _isMoving = true;
            // Pivot on the bottom edge, half a unit ahead in the roll direction and half a unit
            // below the root.
            Vector3 rotationCenter = _root.position + direction / 2f + Vector3.down / 2;
            // A horizontal axis perpendicular to the travel direction, so rotating about it tips
            // the box toward that direction.
            Vector3 rotationAxis = Vector3.Cross(Vector3.up, direction);

            float remainingAngle = 90;
            while (remainingAngle > 0)
            {
                // Clamping to the remaining angle makes the total exactly 90 degrees; for example,
                // with _speed 180 and a 0.02 s step, each frame turns 3.6 degrees and the roll
                // takes 25 frames.
                float rotationAngle = Mathf.Min(Time.deltaTime * _speed, remainingAngle);
                _root.RotateAround(rotationCenter, rotationAxis, rotationAngle);
                remainingAngle -= rotationAngle;

                yield return null;
            }

            // The smoke spawns at ground height (y 0) under the landing point and is destroyed
            // after 2 seconds.
            GameObject smoke = Instantiate(_blackSmokePS,
                new Vector3(_root.position.x, 0, _root.position.z), Quaternion.identity);
            playerControllerCameraShake.ShakeCamera(2f, 0.3f);
            _stepSound.Play();
            Destroy(smoke, 2f);
            yield return new WaitForSeconds(_stepDelay);
            // OnRollDone fires while _isMoving is still true, so the controller's handlers run
            // before the view reports itself idle.
            OnRollDone?.Invoke();
            _isMoving = false;
        }

        public void ShootRay(CinemachineCameraShake playerControllerCameraShake)
        {
            Animator.SetTrigger("ShootRay");
            StartCoroutine(Shoot(playerControllerCameraShake));
        }

        private IEnumerator Shoot(CinemachineCameraShake playerControllerCameraShake)
        {
            // With _shootDelay 2, the torch spawns at 1 s and the core closes and OnRayShootDone
            // fires at 3 s.
            _isMoving = true;
            _shootSound.Play();
            _coreCollider.enabled = true;
            _rootCollider.enabled = false;
            yield return new WaitForSeconds(_shootDelay / 2);
            Instantiate(_torch, _aim.position,
                    Quaternion.LookRotation(_aim.forward, _aim.up))
                .AddOnTriggerEnterListener(OnPlayerHit);
            playerControllerCameraShake.ShakeCamera(2f, 0.7f);

            yield return new WaitForSeconds(_shootDelay);

            _coreCollider.enabled = false;
            _rootCollider.enabled = true;
            OnRayShootDone?.Invoke();
        }


        private void OnPlayerHit(Collider obj)
        {
            if (obj.CompareTag("Player"))
            {
                OnRayShootHit?.Invoke();
            }
        }

        /// <summary>
        /// Stops a running ray, so that no torch spawns and the body stays closed after death.
        /// </summary>
        public void Die(CinemachineCameraShake playerControllerCameraShake)
        {
            StopAllCoroutines();
            // _isMoving stays true after death, so the view is never reported idle again.
            _isMoving = true;
            Animator.SetTrigger("Die");
            _psDeath.SetActive(true);
            playerControllerCameraShake.ShakeCamera(2f, 3);
        }

        /// <summary>
        /// Each Remove method must receive the same delegate that was added for the listener to be
        /// detached.
        /// </summary>
        public void AddOnRollDoneListener(Action action)
        {
            OnRollDone += action;
        }

        public void RemoveRollDoneListener(Action action)
        {
            OnRollDone -= action;
        }

        public void AddOnRayDoneListener(Action action)
        {
            OnRayShootDone += action;
        }

        public void RemoveRayDoneListener(Action action)
        {
            OnRayShootDone -= action;
        }

        public void AddOnRayHitListener(Action action)
        {
            OnRayShootHit += action;
        }

        public void RemoveRayHitListener(Action action)
        {
            OnRayShootHit -= action;
        }
    }
}
