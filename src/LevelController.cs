/*
 * Runs the game session: it shows the start menu, builds a level once the player picks keyboard or
 * joystick input, and tears the level down for a replay. LoadGame spawns the player first, then
 * the level and boss, then two charge bases. Each view is paired with a new controller registered
 * in the shared ControllerList, and the boss and charge controllers receive the player controller.
 * The player and boss death listeners play a sound, stop the fight music and ask LevelView to show
 * the win or lose screen, which re-enables restarting.
 */
using System;
using System.Collections.Generic;
using Architecture.Client;
using Architecture.InjectionContainer;
using Architecture.Interfaces;
using Architecture.MVC.Controller;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Gameplay
{
    public class LevelController : BaseController
    {
        private readonly LevelView _view;
        private readonly ControllerList _parentController;

        private PlayerView _playerView;
        private PlayerController _playerController;

        private Level1View _levelView;

        private LevelHolders _levelHolders;

        private float _combatPhaseTimer;
        private float _wavePhaseTimer;
        
        private bool _shouldCountDownCombatPhase;

        private int _waveIndex;
        private int _phaseIndex;

        private BossController _bossController;
        private BossView _bossView;

        private ChargeBaseView _chargeBaseView1;
        private ChargeBaseView _chargeBaseView2;

        private ChargeBaseController _chargeBaseController1;
        private ChargeBaseController _chargeBaseController2;

        private bool _isKeyboard;
        
        /// <summary>
        /// levelHolders supplies the parent for the level; parentController is the list every
        /// spawned controller is added to and removed from.
        /// </summary>
        public LevelController(LevelView view, LevelHolders levelHolders, ControllerList parentController)
        {
            _view = view;
            _levelHolders = levelHolders;
            _parentController = parentController;
        }

        /// <summary>
        /// Only the menu is shown here; nothing is spawned until one of the input buttons is
        /// clicked.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            _view.Menu.gameObject.SetActive(true);
            _view.MenuSound.Play();
            _view.JoystickBTN.onClick.AddListener(JoystickSelected);
            _view.KeyboardBTN.onClick.AddListener(KeyboardSelected);
            _view.QuitBTN.onClick.AddListener(Quit);
            _view.ReplayBTN.onClick.AddListener(Replay);
        }

        private void Quit()
        {
            Application.Quit();
        }

        /// <summary>
        /// Calls OnDestroy on the parent list, removes the four spawned controllers, then destroys
        /// the five spawned GameObjects. It relies on a level having been loaded, since every field
        /// it touches is set by LoadGame.
        /// </summary>
        private void DestroyLevel()
        {
            _parentController.OnDestroy();
            _parentController.Remove(_playerController, true);
            _parentController.Remove(_bossController, true);
            _parentController.Remove(_chargeBaseController1, true);
            _parentController.Remove(_chargeBaseController2, true);

            UnityEngine.Object.Destroy(_levelView.gameObject);
            UnityEngine.Object.Destroy(_playerView.gameObject);
            UnityEngine.Object.Destroy(_bossView.gameObject);
            UnityEngine.Object.Destroy(_chargeBaseView1.gameObject);
            UnityEngine.Object.Destroy(_chargeBaseView2.gameObject);
        }

        /// <summary>
        /// Does anything only after LevelView has shown the complete screen and set CanRestart. It
        /// rebuilds with the input mode chosen last, so a replay keeps keyboard or joystick.
        /// </summary>
        public void Replay()
        {
            if (!_view.CanRestart) return;
            DestroyLevel();
            LoadGame(_isKeyboard);
            _view.Menu.gameObject.SetActive(false);
            _view.MenuSound.Stop();
        }

        private void KeyboardSelected()
        {
            _isKeyboard = true;
            LoadGame(_isKeyboard);
            _view.Menu.gameObject.SetActive(false);
            _view.MenuSound.Stop();
        }

        private void JoystickSelected()
        {
            _isKeyboard = false;
            LoadGame(_isKeyboard);
            _view.Menu.gameObject.SetActive(false);
            _view.MenuSound.Stop();
        }

        /// <summary>
        /// Order matters: the boss and charge controllers are built with _playerController, and
        /// LoadChargers reads positions from the _levelView that LoadLevel creates. CanRestart goes
        /// false, so Replay is ignored until the next round ends.
        /// </summary>
        private void LoadGame(bool keyboard)
        {
            _view.CompleteScreen.gameObject.SetActive(false);
            _view.CanRestart = false;
            LoadPlayer(keyboard);
            LoadLevel();
            LoadChargers();
        }

        private void LoadChargers()
        {
            _chargeBaseView1 = UnityEngine.Object.Instantiate(_levelView.ChargeBaseView, _levelView.ChargePosition1);
            _chargeBaseView2 = UnityEngine.Object.Instantiate(_levelView.ChargeBaseView, _levelView.ChargePosition2);
            _chargeBaseController1 = new ChargeBaseController(_chargeBaseView1, _playerController);
            _chargeBaseController2 = new ChargeBaseController(_chargeBaseView2, _playerController);
            _parentController.Add(_chargeBaseController1, true);
            _parentController.Add(_chargeBaseController2, true);
        }
        private void LoadLevel()
        {
            _levelView = UnityEngine.Object.Instantiate(_view.LevelPrefab, _levelHolders.LevelHolder);
            LoadBoss();
        }

        private void LoadBoss()
        {
            _bossView = UnityEngine.Object.Instantiate(_levelView.BossView, _levelView.BossPosition);
            _bossController = new BossController(_bossView, _playerController);
            _bossController.AddOnBossDeathListener(OnBossDeath);
            _parentController.Add(_bossController, true);
        }

        private void LoadPlayer(bool keyboard)
        {
            // The player is parented under _view.LevelHolders, the same LevelHolders that
            // LevelView passes in as levelHolders; its position is then set to the holder's world
            // position.
            _playerView = UnityEngine.Object.Instantiate(_view.Player, _view.LevelHolders.PlayerHolder);
            _playerView.transform.position = _view.LevelHolders.PlayerHolder.position;
            _playerController = new PlayerController(_playerView, _view.CameraShake, this, keyboard);
            _playerController.AddOnPlayerDeathListener(OnPlayerDeath);
            Transform playerTransform = _playerView.transform;
            // The virtual camera follows and looks at the new player, so each replay retargets it.
            _view.LevelHolders.VirtualCamera.Follow = playerTransform;
            _view.LevelHolders.VirtualCamera.LookAt = playerTransform;
            _parentController.Add(_playerController, true);
        }
        
        /// <summary>
        /// Both death handlers end the round the same way; the flag passed to SetCompleteScreen
        /// picks the win or lose sprite.
        /// </summary>
        private void OnPlayerDeath()
        {
            _levelView.PlayerDeathSound.Play();
            _levelView.BossFightSound.Stop();
            SetCompleteScreen(false);
        }
        
        private void OnBossDeath()
        {
            _levelView.BossDeathSound.Play();
            _levelView.BossFightSound.Stop();
            SetCompleteScreen(true);
        }

        private void SetCompleteScreen(bool won)
        {
            _view.HandleCompleteScreen(won);
        }
    }
}
