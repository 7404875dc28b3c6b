/*
 * Drives the player ball from Input System actions: movement, a timed dash with cooldown, aiming
 * and shooting bubbles, and death with a restart request to LevelController. Input callbacks only
 * record state such as the input vector and the aim and dash flags. FixedUpdate moves the
 * CharacterController and rotates the body and sphere in keyboard-and-mouse or controller mode,
 * and Update counts down the dash and cooldown timers. Ammo is two bubbles: each shot shrinks the
 * player, and each refill through AddBullet grows it back. A looping DOTween sequence plays the
 * hopping squash and stretch on the sphere from Awake on.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Architecture.Client;
using Architecture.Interfaces;
using Architecture.MVC.Controller;
using DG.Tweening;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Gameplay
{
    public class PlayerController : BaseController, IFixedUpdatable
    {
        private CharacterController _characterController;

        private Vector3 _movementVelocity;
        private Vector3 _rotationVelocity;
        private float _verticalVelocity;

        private Vector3 _playerInputVector;
        
        private PlayerView _view;

        /// <summary>
        /// Hashed once so SetAnimatorFloat can pass an id instead of the string on each step.
        /// </summary>
        private readonly int _animatorSpeedFloat = Animator.StringToHash("Speed");
        
        private readonly CinemachineCameraShake _cameraShake;
        private readonly LevelController _levelController;
        public CinemachineCameraShake CameraShake => _cameraShake;
        
        private readonly bool _usingKeyboard;

        private float _dashSpeed;
        private float _dashTimer;
        private float _dashCooldownTimer;

        private bool _startDash;
        private bool _startDashCooldown;
        private bool _isPlayerAiming;
        private bool _isPlayerDead;

        private bool _canMove = true;
        private bool _canInteract = true;

        private InputAction _moveInputAction;
        private InputAction _interactInputAction;
        private InputAction _aimInputAction;
        private InputAction _restartInputAction;

        private ParticleSystem.EmissionModule _emission;

        /// <summary>
        /// Ammo count, kept between 0 and 2 by Shoot and AddBullet. Each bubble is worth
        /// _playerSizeOffset of scale, so a full player at scale 1 drops to 0.8 after two shots.
        /// </summary>
        private int _bullets = 2;
        private Vector3 _playerSizeOffset = new Vector3(0.1f, 0.1f, 0.1f);

        public PlayerController(PlayerView playerView, CinemachineCameraShake cameraShake,
            LevelController levelController, bool usingKeyboard)
        {
            _view = playerView;
            _cameraShake = cameraShake;
            _levelController = levelController;
            _usingKeyboard = usingKeyboard;
        }

        /// <summary>
        /// Reads dash tuning from the view and starts the cooldown timer at cooldown plus dash time
        /// so it covers the dash itself. Then it subscribes to input and starts the hop loop.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            _characterController = _view.CharacterController;
            _view.SphereMat.material.SetShaderPassEnabled("ShadowCaster", true);
            _dashSpeed = _view.DashSpeed;
            _dashTimer = _view.DashTime;
            _dashCooldownTimer = _view.DashCoolDownTime + _view.DashTime;
            _emission = _view.ParticleSystem.emission;
            SetupInputActions();
            SquashAndStretch();
        }

        /// <summary>
        /// One hop takes HopDuration split into 1/4, 1/2 and 1/4. First it squashes wider and
        /// flatter while dropping to local y 0.5, then it stretches taller and thinner while rising
        /// to HopHeight, then it returns to BaseScale at y 0. With defaults of 0.5 s, factor 0.5
        /// and base 1, that is 0.125 s to (1.5, 0.5, 1.5), 0.25 s to (0.75, 1.5, 0.75) and 0.125 s
        /// back. SetLoops(-1) repeats it forever.
        /// </summary>
        private void SquashAndStretch()
        {
            Sequence sequence = DOTween.Sequence();
            sequence.Append(_view.SphereGo.DOScale(
                    new Vector3(_view.BaseScale.x + _view.SquashFactor, _view.BaseScale.y - _view.SquashFactor,
                        _view.BaseScale.z + _view.SquashFactor), _view.HopDuration / 4f))
                .Join(_view.SphereGo.DOLocalMoveY(0.5f, _view.HopDuration / 4f).SetEase(Ease.InQuad));
            sequence.Append(_view.SphereGo.DOScale(
                    new Vector3(_view.BaseScale.x - _view.SquashFactor / 2f, _view.BaseScale.y + _view.SquashFactor,
                        _view.BaseScale.z - _view.SquashFactor / 2f), _view.HopDuration / 2f))
                .Join(_view.SphereGo.DOLocalMoveY(_view.HopHeight, _view.HopDuration / 2f).SetEase(Ease.OutQuad));
            sequence.Append(_view.SphereGo.DOScale(_view.BaseScale, _view.HopDuration / 4f))
                .Join(_view.SphereGo.DOLocalMoveY(0, _view.HopDuration / 4f).SetEase(Ease.InQuad));
            sequence.SetLoops(-1);
        }

        /// <summary>
        /// Looks up actions named Move, Interact, Aim and Restart on the view's PlayerInput;
        /// OnDestroy unsubscribes the same handlers. Move also listens to canceled, so releasing
        /// the stick or keys reads a zero vector and stops the player.
        /// </summary>
        private void SetupInputActions()
        {
            _view.PlayerInput.actions.Enable();
            _moveInputAction = _view.PlayerInput.actions["Move"];
            _moveInputAction.Enable();
            _moveInputAction.performed += Move;
            _moveInputAction.canceled += Move;
            
            _interactInputAction = _view.PlayerInput.actions["Interact"];
            _interactInputAction.Enable();
            _interactInputAction.performed += Interact;
            _interactInputAction.canceled += InteractCanceled;

            _aimInputAction = _view.PlayerInput.actions["Aim"];
            _aimInputAction.Enable();
            _aimInputAction.performed += Aim;
            _aimInputAction.canceled += AimCanceled;
            
            _restartInputAction = _view.PlayerInput.actions["Restart"];
            _restartInputAction.Enable();
            // The action is always listened to, but Restart ignores it until the player is dead.
            _restartInputAction.performed += Restart;
        }

        private void Restart(InputAction.CallbackContext obj)
        {
            if (!_isPlayerDead) return;
            _levelController.Replay();
        }

        /// <summary>
        /// Releasing aim always fires. Shoot hides the aim indicator even when out of ammo, and
        /// only then checks the count.
        /// </summary>
        private void AimCanceled(InputAction.CallbackContext obj)
        {
            Shoot();
        }

        /// <summary>
        /// The indicator appears only with ammo left, but the aiming flag is set either way. That
        /// flag freezes MovePlayer and switches keyboard rotation to smoothing.
        /// </summary>
        private void Aim(InputAction.CallbackContext obj)
        {
            _isPlayerAiming = true;
            if (_bullets > 0)
            {
                _view.BubbleAimGO.SetActive(true);
            }
        }

        private void Shoot()
        {
            _isPlayerAiming = false;
            _view.BubbleAimGO.SetActive(false);
            if (_bullets <= 0) return;
            _view.transform.localScale -= _playerSizeOffset;
            _bullets--;
            _view.ShootSound.Play();
            // The bubble spawns at the Aim transform facing its forward, and ProjectileView
            // carries it from there.
            UnityEngine.Object.Instantiate(_view.BubbleView, _view.Aim.position,
                Quaternion.LookRotation(_view.Aim.forward, _view.Aim.up));
        }

        /// <summary>
        /// After death _canMove is false and the player stops entirely. MovePlayer applies the
        /// velocity stored by the previous step, the mode update rebuilds it, and UpdateGravity
        /// adds the vertical part for the next step.
        /// </summary>
        public void FixedUpdate()
        {
            if (!_canMove) return;
            MovePlayer();
            if (_usingKeyboard)
            {
                UpdatePlayerMovementVelocityValueByKeyboardAndMouse();
            }
            else
            {
                UpdatePlayerMovementVelocityValueByController();
            }
            UpdateGravity();
        }

        /// <summary>
        /// Each timer counts down only while its flag is set; when it runs out or the flag is off,
        /// the flag clears and the timer resets. With DashTime 0.2 and cooldown 1, a dash boosts
        /// speed for about 0.2 s, and Interact is refused until about 1.2 s after it began. The
        /// dash branch also sets particle emission back to 2 on every frame without a dash.
        /// </summary>
        public override void Update()
        {
            base.Update();
            if (_startDash && _dashTimer > 0)
            {
                _dashTimer -= Time.deltaTime;
            }
            else
            {
                _emission.rateOverDistanceMultiplier = 2;
                _startDash = false;
                _dashTimer = _view.DashTime;
            }

            if (_startDashCooldown && _dashCooldownTimer > 0)
            {
                _dashCooldownTimer -= Time.deltaTime;
            }
            else
            {
                _startDashCooldown = false;
                _dashCooldownTimer = _view.DashCoolDownTime + _view.DashTime;
            }
        }
        
        /// <summary>
        /// Unsubscribes the handlers SetupInputActions added, then destroys the player GameObject.
        /// </summary>
        public override void OnDestroy()
        {
            _moveInputAction.performed -= Move;
            _moveInputAction.canceled -= Move;
            
            _interactInputAction.performed -= Interact;
            _interactInputAction.canceled -= InteractCanceled;

            _aimInputAction.performed -= Aim;
            _aimInputAction.canceled -= AimCanceled;
            
            _restartInputAction.performed -= Restart;
            
            UnityEngine.Object.Destroy(_view.gameObject);
        }

        public Transform GetPlayerTransform()
        {
            return _view.transform;
        }

        private void Move(InputAction.CallbackContext obj)
        {
            _playerInputVector = obj.ReadValue<Vector2>();
        }

        /// <summary>
        /// A dash starts only when neither the dash nor its cooldown is running. It raises trail
        /// emission, stretches the sphere along its forward over DashTime, then tweens back to the
        /// scale it had before; Update ends the dash and the cooldown.
        /// </summary>
        private void Interact(InputAction.CallbackContext obj)
        {
            if (!_canInteract) return;

            if (_startDash || _startDashCooldown) return;

            _emission.rateOverDistanceMultiplier = 50;
            _view.DashSound.Play();
            Vector3 originalScale = _view.SphereGo.localScale;
            Vector3 targetScale = originalScale + _view.SphereGo.forward * _view.SquashFactor * 2;

            _view.SphereGo.DOScale(targetScale, _view.DashTime).OnComplete(() =>
            {
                _view.SphereGo.DOScale(originalScale, _view.SquashFactor);
            });
            _startDash = true;
            _startDashCooldown = true;
        }

        private void HoldInteract(InputAction.CallbackContext obj)
        {
            if (!_canInteract) return;
        }

        private void InteractCanceled(InputAction.CallbackContext obj)
        {
            if (!_canInteract) return;
        }


        /// <summary>
        /// While aiming, the stored velocity is not applied, so in controller mode the player
        /// stands still to aim.
        /// </summary>
        private void MovePlayer()
        {
            if (!_canMove || _isPlayerAiming) return;
            _characterController.Move(_movementVelocity);
        }

        private void UpdatePlayerMovementVelocityValueByController()
        {
            if (!_characterController.isGrounded)
            {
                _verticalVelocity -= _view.GravityValue * Time.deltaTime;
            }
            else
            {
                _verticalVelocity = 0f;
            }

            // Stick input is used unnormalized, so a half push moves at half speed. With input (1,
            // 0), speed 5 and a 0.02 s step, this gives (0.1, 0, 0) and an animator Speed of 1.
            _movementVelocity.Set(_playerInputVector.x, 0, _playerInputVector.y);
            _movementVelocity *= _startDash
                ? _dashSpeed * Time.deltaTime
                : _view.PlayerSpeed * Time.deltaTime;
            _rotationVelocity.x = _movementVelocity.x;
            _rotationVelocity.z = _movementVelocity.z;

            _view.SetAnimatorFloat(_animatorSpeedFloat, _movementVelocity.magnitude * 10);

            // LookRotation needs a nonzero direction, so with no input the facing is kept.
            if (_movementVelocity == Vector3.zero || _rotationVelocity == Vector3.zero) return;
            Quaternion lookRotation = Quaternion.LookRotation(_rotationVelocity);
            _view.transform.rotation = Quaternion.Slerp(_view.transform.rotation, lookRotation,
                _view.PlayerRotationSpeed * Time.deltaTime);
            
            Quaternion sphereLookRotation = new Quaternion(lookRotation.y, lookRotation.x, lookRotation.y, lookRotation.w);
            _view.SphereGo.rotation = Quaternion.Slerp(_view.SphereGo.rotation, sphereLookRotation,
                _view.PlayerRotationSpeed * Time.deltaTime);
        }

        private void UpdatePlayerMovementVelocityValueByKeyboardAndMouse()
        {
            // Mouse aiming casts onto the y=0 plane; a ray parallel to it misses, and the frame
            // then does no movement or rotation. Movement has its own Move call, so
            // _movementVelocity carries only this step's gravity.
            _movementVelocity = Vector3.zero;
            Plane plane = new Plane(Vector3.up, Vector3.zero);

            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            if (plane.Raycast(ray, out float distance))
            {
                Vector3 targetPoint = ray.GetPoint(distance);
                Vector3 directionToLook = (targetPoint - _view.transform.position).normalized;
                directionToLook.y = 0f;

                // Keys move the player at full speed in any direction, since the input is
                // normalized, while facing follows the mouse point independent of movement.
                if (_playerInputVector.magnitude > 0)
                {
                    Vector3 moveDirection = new Vector3(_playerInputVector.x, 0f, _playerInputVector.y).normalized;
                    Vector3 movement = moveDirection * (_startDash
                        ? _dashSpeed * Time.deltaTime
                        : _view.PlayerSpeed * Time.deltaTime);
                    _characterController.Move(movement);
                }

                if (directionToLook != Vector3.zero)
                {
                    Quaternion targetRotation = Quaternion.LookRotation(directionToLook);
                    // Aiming turns smoothly toward the cursor; otherwise body and sphere snap to
                    // it at once.
                    if (_isPlayerAiming)
                    {
                        _view.transform.rotation = Quaternion.Slerp(_view.transform.rotation, targetRotation,
                            _view.PlayerRotationSpeed * Time.deltaTime);
                        _view.SphereGo.rotation = Quaternion.Slerp(_view.SphereGo.rotation, targetRotation,
                            _view.PlayerRotationSpeed * Time.deltaTime);
                    }
                    else
                    {
                        _view.transform.rotation = targetRotation;
                        _view.SphereGo.rotation = targetRotation;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the full GravityValue in the air and 30% of it on the ground, scaled by the step
        /// and added to the y of _movementVelocity.
        /// </summary>
        private void UpdateGravity()
        {
            if (!_characterController.isGrounded)
            {
                _verticalVelocity = _view.GravityValue;
            }
            else
            {
                _verticalVelocity = _view.GravityValue * 0.3f;
            }

            _movementVelocity += Vector3.up * (_verticalVelocity * Time.deltaTime);
        }


        private event Action OnPlayerDeath;

        /// <summary>
        /// Hides the sphere, shows the death effect, stops movement and enables the restart input
        /// before listeners run; a dead player dies only once.
        /// </summary>
        public void Die()
        {
            if (_isPlayerDead) return;
            _view.SphereGo.gameObject.SetActive(false);
            _view.DeathPS.SetActive(true);
            _canMove = false;
            _isPlayerDead = true;
            OnPlayerDeath?.Invoke();
        }
        
        /// <summary>
        /// Ignored at the cap; otherwise plays the fill sound and undoes one shot's shrink.
        /// </summary>
        public void AddBullet()
        {
            if (_bullets >= 2)
            {
                return;
            }
            _view.FillSound.Play();
            _view.transform.localScale += _playerSizeOffset;
            _bullets++;
        }
        
        /// <summary>
        /// True while below the two-bubble maximum, matching the cap AddBullet enforces.
        /// </summary>
        public bool NeedCharging()
        {
            return !(_bullets >= 2);
        }

        public void AddOnPlayerDeathListener(Action action)
        {
            OnPlayerDeath += action;
        }

        public void RemovePlayerDeathListener(Action action)
        {
            OnPlayerDeath -= action;
        }
    }
}
