/*
 * Root view of the scene: it holds the prefabs, buttons, menu and sounds that LevelController
 * uses, creates and registers that controller, and shows the end-of-round screen. The shared
 * CanRestart flag ties the two together: LevelController clears it when a round loads, and the
 * end-screen coroutine sets it, which gates Replay.
 */
using Architecture.Client;
using UnityEngine;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Collections;
using Architecture.InjectionContainer;
using UnityEngine.Serialization;
using Architecture.Interfaces;
using UnityEngine.UI;


namespace Gameplay
{
    public class LevelView : RootView
    {
        [Header("Level Assets")] 
        [SerializeField] private LevelHolders _levelHolders;

        [SerializeField] private Level1View _levelPrefab;

        [SerializeField] private PlayerView _playerPrefab;

        [SerializeField] private CinemachineCameraShake cameraShake;

        [SerializeField] private Sprite[] _losingSprites;
        [SerializeField] private Sprite _winSprite;
        [SerializeField] private Button _replayBTN;
        [SerializeField] private Button _quitBTN;
        [SerializeField] private Image _completeScreen;

        [SerializeField] private GameObject _menu;
        [SerializeField] private Button _keyboardBTN;
        [SerializeField] private Button _joystickBTN;

        [SerializeField] private AudioSource _menuSound;
        
        public GameObject Menu => _menu;
        public Button KeyboardBTN => _keyboardBTN;
        public Button JoystickBTN => _joystickBTN;

        public bool CanRestart;

        public LevelHolders LevelHolders => _levelHolders;
        public Level1View LevelPrefab => _levelPrefab;
        public PlayerView Player => _playerPrefab;
        public CinemachineCameraShake CameraShake => cameraShake;
        public Button ReplayBTN => _replayBTN;
        public Button QuitBTN => _quitBTN;
        public Image CompleteScreen => _completeScreen;
        public AudioSource MenuSound => _menuSound;

        /// <summary>
        /// Destroys the object GameObject.Find returns for the name Level1 when this view wakes.
        /// </summary>
        private void Awake()
        {
            Destroy(GameObject.Find("Level1"));
        }

        /// <summary>
        /// Stores the controller in _controller and adds it to the list before returning it.
        /// </summary>
        public override object CreateController(ControllerList controllerList)
        {
            _controller = new LevelController(this, _levelHolders, controllerList);
            controllerList.Add(_controller, true);
            return _controller;
        }

        public void HandleCompleteScreen(bool won)
        {
            StartCoroutine(SetCompleteScreen(won));
        }

        /// <summary>
        /// Waits one second, shows the win sprite or a random losing sprite, then sets CanRestart.
        /// Random.Range with ints excludes the upper bound, so with three losing sprites the index
        /// is 0, 1 or 2; _losingSprites needs at least one entry.
        /// </summary>
        private IEnumerator SetCompleteScreen(bool won)
        {
            yield return new WaitForSeconds(1);
            if (won)
            {
                CompleteScreen.sprite = _winSprite;
                CompleteScreen.gameObject.SetActive(true);
            }
            else
            {
                CompleteScreen.sprite = _losingSprites[UnityEngine.Random.Range(0, _losingSprites.Length)];
                CompleteScreen.gameObject.SetActive(true);
            }

            CanRestart = true;
        }
    }
}
