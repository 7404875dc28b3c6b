/*
 * Runs the boss fight loop. After an entry delay the boss chases: each FixedUpdate, whenever the
 * view is idle, it starts a 90-degree roll along the player's dominant axis. After a random number
 * of rolls it fires a ray, and when the ray finishes a new roll cycle begins. The view reports
 * finished rolls, finished rays and torch hits through events, which Awake subscribes and
 * OnDestroy unsubscribes. Body contact calls the player's Die, and a Bubble reaching the core
 * kills the boss and raises OnBossDeath.
 */
using System;
using Architecture.Interfaces;
using Architecture.MVC.Controller;
using Architecture.MVC.View;
using Architecture.Services;
using UnityEngine;

namespace Gameplay
{
    public class BossController : BaseController, IFixedUpdatable
    {
        private readonly BossView _bossView;
        private readonly PlayerController _playerController;
        private BossState _bossState;
        /// <summary>
        /// Rolls finished in the current cycle, reset by StartRollCycle.
        /// </summary>
        private int _rollCount;
        /// <summary>
        /// Roll target for this cycle, drawn once per cycle; reaching it triggers a ray.
        /// </summary>
        private int _currentCycleRollCount;
        private event Action OnBossDeath;

        /// <summary>
        /// Latched on the first player contact with the body, so later contacts do not call Die on
        /// the player again.
        /// </summary>
        private bool _fightEnded;

        /// <summary>
        /// Seconds spent in EnterLevel before the first roll cycle, counted down in FixedUpdate.
        /// </summary>
        private float _awakeTimer = 2;

        public BossController(BossView bossView, PlayerController playerController)
        {
            _bossView = bossView;
            _playerController = playerController;
        }

        public override void Awake()
        {
            base.Awake();
            // The body trigger lives on the BaseView under Root, separate from the core trigger
            // that only Die listens to.
            _bossView.Root.GetComponent<BaseView>().AddOnTriggerEnterListener(OnTriggerEntering);
            _bossView.AddOnRollDoneListener(OnRollDone);
            _bossView.AddOnRayDoneListener(OnRayDone);
            _bossView.AddOnRayHitListener(KillPlayer);

            _bossView.CoreView.AddOnTriggerEnterListener(Die);
        }

        

        private void OnTriggerEntering(Collider obj)
        {
            if (_fightEnded)
                return;
            if (obj.CompareTag("Player"))
            {
                _fightEnded = true;
                KillPlayer();
            }
        }
        
        private void OnRayDone()
        {
            StartRollCycle();
            SetBossState(BossState.Chase);
        }

        private void StartRollCycle()
        {
            _rollCount = 0;
            // Unity's integer Random.Range excludes the maximum, so min 2 and max 5 give 2, 3 or 4
            // rolls, and equal bounds give that one value.
            _currentCycleRollCount = UnityEngine.Random.Range(_bossView.RollCountMin, _bossView.RollCountMax);
            SetBossState(BossState.Chase);
        }

        /// <summary>
        /// A roll is always finished before the count is checked, so each cycle has at least one
        /// roll, even with a target of 0.
        /// </summary>
        private void OnRollDone()
        {
            _rollCount++;

            if (_rollCount < _currentCycleRollCount)
                return;

            ShootRay();
            SetBossState(BossState.ShootRay);
        }


        /// <summary>
        /// Only Bubble-tagged colliders count, and the core trigger is enabled only while the ray
        /// is firing; the boss dies once.
        /// </summary>
        private void Die(Collider obj)
        {
            if (_bossState == BossState.Death || !obj.CompareTag("Bubble"))
                return;

            // The view stops its coroutines before the state becomes Death, and from then on both
            // KillPlayer and repeated Die calls return early.
            _bossView.Die(_playerController.CameraShake);
            SetBossState(BossState.Death);
            OnBossDeath?.Invoke();
        }

        /// <summary>
        /// A torch still in flight when the boss dies no longer kills the player.
        /// </summary>
        private void KillPlayer()
        {
            if (_bossState == BossState.Death)
                return;
            _playerController.Die();
        }

        private void SetBossState(BossState state)
        {
            _bossState = state;
        }

        private void ShootRay()
        {
            _bossView.ShootRay(_playerController.CameraShake);
        }

        public void FixedUpdate()
        {
            if (_bossState == BossState.EnterLevel)
            {
                // Inside FixedUpdate, Time.deltaTime returns the fixed step, so the countdown runs
                // in physics time.
                _awakeTimer -= Time.deltaTime;
                // Once the timer drops below zero, StartRollCycle leaves EnterLevel, so the
                // countdown stops; the same call then falls through to the chase check.
                if (_awakeTimer < 0)
                    StartRollCycle();
            }
                

            if (_bossState != BossState.Chase)
                return;

            // A roll or shot is still running; a new roll starts only once the view reports it is
            // idle.
            if (_bossView._isMoving)
                return;

            _bossView.StartRolling(CheckPlayerPosition(), _playerController.CameraShake);
        }

        /// <summary>
        /// Snaps the flat offset to the larger of its x and z parts: an offset of (3, y, -5) has
        /// |z| &gt; |x| and negative z, so it returns back. Ties go to the z axis, and a zero
        /// offset returns back.
        /// </summary>
        private Vector3 CheckPlayerPosition()
        {
            Vector3 directionToPlayer = _playerController.GetPlayerTransform().position - _bossView.Root.position;
            directionToPlayer.y = 0;

            if (Mathf.Abs(directionToPlayer.x) > Mathf.Abs(directionToPlayer.z))
            {
                if (directionToPlayer.x > 0)
                {
                    return Vector3.right;
                }

                return Vector3.left;
            }

            if (directionToPlayer.z > 0)
            {
                return Vector3.forward;
            }

            return Vector3.back;
        }


        public override void OnDestroy()
        {
            base.OnDestroy();
            _bossView.Root.GetComponent<BaseView>().RemoveOnTriggerEnterListener(OnTriggerEntering);
            _bossView.RemoveRollDoneListener(OnRollDone);
            _bossView.RemoveRayDoneListener(OnRayDone);
            _bossView.RemoveRayHitListener(KillPlayer);
            _bossView.CoreView.RemoveOnTriggerEnterListener(Die);
        }

        public void AddOnBossDeathListener(Action action)
        {
            OnBossDeath += action;
        }

        public void RemoveBossDeathListener(Action action)
        {
            OnBossDeath -= action;
        }
    }
}
