/*
 * Refills the player's bullets while the player stands in the view's trigger. Entering starts
 * charging only if the player needs it, exiting stops charging and resets the timer, and Update
 * adds one bullet each time the timer reaches MinChargingTime.
 */
using Architecture.MVC.Controller;
using UnityEngine;

namespace Gameplay
{
    public class ChargeBaseController : BaseController
    {
        private readonly ChargeBaseView _view;
        private readonly PlayerController _playerController;
        private bool _isPlayerCharging;
        private float _chargingTimer;

        public ChargeBaseController(ChargeBaseView view, PlayerController playerController)
        {
            _view = view;
            _playerController = playerController;
        }

        public override void Awake()
        {
            base.Awake();
            _view.AddOnTriggerEnterListener(OnPlayerCharging);
            _view.AddOnTriggerExitListener(OnPlayerStoppedCharging);
        }

        private void OnPlayerCharging(Collider obj)
        {
            if (!obj.CompareTag("Player"))
                return;

            // Need is checked only on entry; once charging, bullets keep being added for as long
            // as the player stays inside.
            if (!_playerController.NeedCharging())
                return;

            _isPlayerCharging = true;
            _view.InflateSound.Play();
        }

        private void OnPlayerStoppedCharging(Collider obj)
        {
            if (!obj.CompareTag("Player"))
                return;

            // Leaving discards any partial charge, so the next entry starts again from zero.
            _isPlayerCharging = false;
            _chargingTimer = 0;
            _view.InflateSound.Stop();
        }

        public override void Update()
        {
            base.Update();
            if (!_isPlayerCharging)
                return;

            _chargingTimer += Time.deltaTime;

            // The timer resets to 0 rather than subtracting the threshold, so any overshoot is
            // lost. With MinChargingTime 0.5, a 1.6 s stay adds 3 bullets.
            if (_chargingTimer >= _view.MinChargingTime)
            {
                _playerController.AddBullet();
                _chargingTimer = 0;
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            _view.RemoveOnTriggerEnterListener(OnPlayerCharging);
            _view.RemoveOnTriggerExitListener(OnPlayerStoppedCharging);
        }
    }
}
