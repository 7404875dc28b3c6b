/*
 * Builds in code the objects that a Unity scene and its prefabs would hold: the menu, the complete
 * screen, a virtual and a main camera, the level holders, and the level view with its level,
 * player and boss prefabs. It then hands the root objects to Engine.Load. Add fills each
 * component's named fields by reflection, Make and Sound create child objects, and Find picks
 * bodies out of Engine.Live by object name. Do parses one typed command and fires a button click,
 * an input action, a contact or a run of fixed steps; Status then reports the visible state on one
 * line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Architecture.MVC.View;
using Cinemachine;
using Gameplay;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Play
{
    /// <summary>
    /// Does the engine's part for the game: builds in code what the scene and prefabs would hold,
    /// loads it, and turns typed commands into clicks, input, contacts and steps.
    /// </summary>
    public sealed class Scene
    {
        /// <summary>
        /// Length of one simulated step; Wait turns a duration into a count of these, so wait 1
        /// runs 50 steps.
        /// </summary>
        public const float StepSeconds = 0.02f;

        /// <summary>
        /// Do returns this for any line that matches no case, including an empty line, an unknown
        /// word or a wrong count of arguments.
        /// </summary>
        public const string Usage = "usage: click keyboard|joystick|replay|quit | move X Y | mouse X Y | aim | " +
                                    "release | dash | restart | touch A B | leave A B | wait SECONDS " +
                                    "(A, B: player bubble torch boss core charger1 charger2)";

        /// <summary>
        /// Maps the body names used in commands to the names their objects carry; instantiated
        /// prefabs carry "(Clone)", while boss and core are plain child names. Both chargers share
        /// one name, so Find tells them apart by their order in Engine.Live.
        /// </summary>
        private static readonly Dictionary<string, string> Bodies = new Dictionary<string, string>
        {
            ["player"] = "Player(Clone)", ["bubble"] = "Bubble(Clone)", ["torch"] = "Torch(Clone)",
            ["boss"] = "BossRoot", ["core"] = "Core", ["charger1"] = "Charger(Clone)", ["charger2"] = "Charger(Clone)"
        };

        public LevelView Level { get; }
        public InputActionAsset Actions { get; }
        public CinemachineVirtualCamera VirtualCamera { get; }
        /// <summary>
        /// Ends Program's read loop, and cuts a running Wait short, once the engine has been asked
        /// to quit.
        /// </summary>
        public bool Quit => Engine.QuitRequested;

        public Scene()
        {
            Engine.Reset();
            // The file is read from beside the executable, and File.ReadAllText throws if it is
            // missing. Every action name Do uses (Move, Aim, Interact, Restart) must be in it, or
            // the asset's indexer throws KeyNotFoundException when that command runs.
            Actions = InputActionAsset.FromJson(
                File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PlayerControls.inputactions")));

            var menu = new GameObject("Menu");
            // The complete screen starts inactive, so Status leaves out its screen part until
            // something activates it.
            var completeScreen = Make("CompleteScreen", null, Vector3.zero, false).AddComponent<Image>();
            var cameraObject = new GameObject("CM vcam");
            VirtualCamera = cameraObject.AddComponent<CinemachineVirtualCamera>();
            cameraObject.AddComponent<CinemachineBasicMultiChannelPerlin>();
            var mainCamera = new GameObject("Main Camera") { tag = "MainCamera" };
            mainCamera.AddComponent<Camera>();
            // The shake curve falls linearly from 1 at time 0 to 0 at time 1.
            mainCamera.AddComponent<CameraShake>().AnimationCurve = AnimationCurve.Linear(0, 1, 1, 0);
            var holders = new GameObject("LevelHolders");
            var root = new GameObject("LevelView");
            // LevelHolders must be added before LevelView, because LevelView's _levelHolders field
            // reads it back with GetComponent; the player holder sits at local z -4.
            Add<LevelHolders>(holders, "_levelHolder", Make("LevelHolder", holders.transform, Vector3.zero).transform,
                "_playerHolder", Make("PlayerHolder", holders.transform, new Vector3(0, 0, -4)).transform,
                "_virtualCamera", VirtualCamera);
            // Sets every field a scene file would hold: the prefabs built below, three losing
            // sprites and a win sprite whose names Status prints for the complete screen, the four
            // buttons that Button looks up, and menu music set to loop but not to play on awake.
            Level = Add<LevelView>(root, "_levelHolders", holders.GetComponent<LevelHolders>(),
                "_levelPrefab", LevelPrefab(), "_playerPrefab", PlayerPrefab(),
                "cameraShake", cameraObject.AddComponent<CinemachineCameraShake>(),
                "_losingSprites", new[] { new Sprite { name = "lose1" }, new Sprite { name = "lose2" }, new Sprite { name = "lose3" } },
                "_winSprite", new Sprite { name = "win" }, "_completeScreen", completeScreen,
                "_replayBTN", Make("Replay", root.transform, Vector3.zero).AddComponent<Button>(),
                "_quitBTN", Make("Quit", root.transform, Vector3.zero).AddComponent<Button>(),
                "_menu", menu, "_keyboardBTN", Make("Keyboard", menu.transform, Vector3.zero).AddComponent<Button>(),
                "_joystickBTN", Make("Joystick", menu.transform, Vector3.zero).AddComponent<Button>(),
                "_menuSound", Sound("MenuMusic", root.transform, true, false));
            Engine.Load(root, holders, menu, completeScreen.gameObject, cameraObject, mainCamera);
        }

        /// <summary>
        /// Builds a projectile prefab with a tag, a sphere collider and a ProjectileView with its
        /// rigidbody and speed; the player's bubble uses tag Bubble at 10, the boss's torch
        /// Untagged at 8.
        /// </summary>
        private ProjectileView Projectile(string name, string tag, float velocity)
        {
            var projectile = new GameObject(name) { tag = tag };
            projectile.AddComponent<SphereCollider>();
            return Add<ProjectileView>(projectile, "_rb", projectile.AddComponent<Rigidbody>(), "_velocity", velocity);
        }

        /// <summary>
        /// The player's PlayerInput gets the same Actions asset that Do drives, so commands reach
        /// this player. Sphere sits under JumpOffset; Status reads alive or dead from whether the
        /// sphere is active, and aiming from BubbleAim, which starts inactive.
        /// </summary>
        private PlayerView PlayerPrefab()
        {
            var player = new GameObject("Player") { tag = "Player" };
            Transform jumpOffset = Make("JumpOffset", player.transform, Vector3.zero).transform;
            var sphere = Make("Sphere", jumpOffset, Vector3.zero);
            var input = player.AddComponent<PlayerInput>();
            input.actions = Actions;
            return Add<PlayerView>(player, "_playerSpeed", 5f, "_playerRotationSpeed", 10f, "_gravityValue", -9.81f,
                "_dashSpeed", 15f, "_dashTime", 0.2f, "_dashCoolDownTime", 1f, "_jumpOffset", jumpOffset,
                "_sphereGO", sphere.transform, "_playerInput", input,
                "_characterController", player.AddComponent<CharacterController>(),
                "_particleSystem", Make("Trail", player.transform, Vector3.zero).AddComponent<ParticleSystem>(),
                "_sphereMat", sphere.AddComponent<MeshRenderer>(), "_bubbleView", Projectile("Bubble", "Bubble", 10f),
                "_aim", Make("Aim", player.transform, new Vector3(0, 0.5f, 0.8f)).transform,
                "_deathPS", Make("DeathPS", player.transform, Vector3.zero, false),
                "_bubbleAimGO", Make("BubbleAim", player.transform, Vector3.zero, false),
                "_stepSound", Sound("Step", player.transform), "_shootSound", Sound("Shoot", player.transform),
                "_dashSound", Sound("Dash", player.transform), "_fillSound", Sound("Fill", player.transform),
                "_animator", player.AddComponent<Animator>());
        }

        /// <summary>
        /// ChargeBaseView goes on the charger before Level1View is built, so GetComponent finds it;
        /// the charge positions sit 5 units to either side on x and the boss position at z 6.
        /// </summary>
        private Level1View LevelPrefab()
        {
            var level = new GameObject("Level1");
            var charger = new GameObject("Charger");
            charger.AddComponent<BoxCollider>();
            Add<ChargeBaseView>(charger, "_minChargingTime", 0.5f, "_inflateSound", Sound("Inflate", charger.transform));
            return Add<Level1View>(level, "_bossPosition", Make("BossPosition", level.transform, new Vector3(0, 0, 6)).transform,
                "_chargePosition1", Make("ChargePosition1", level.transform, new Vector3(-5, 0, 0)).transform,
                "_chargePosition2", Make("ChargePosition2", level.transform, new Vector3(5, 0, 0)).transform,
                "_bossView", BossPrefab(), "_chargeBaseView", charger.GetComponent<ChargeBaseView>(),
                "_playerDeathSound", Sound("PlayerDeath", level.transform),
                "_bossDeathSound", Sound("BossDeath", level.transform),
                "_bossFightSound", Sound("FightMusic", level.transform, true, true));
        }

        /// <summary>
        /// BossRoot carries a box collider and a BaseView, and Core a sphere collider; Status calls
        /// the core open or closed from whether that collider is enabled.
        /// </summary>
        private BossView BossPrefab()
        {
            var boss = new GameObject("Boss");
            var bossRoot = Make("BossRoot", boss.transform, new Vector3(0, 0.5f, 0));
            bossRoot.AddComponent<BoxCollider>();
            bossRoot.AddComponent<BaseView>();
            var core = Make("Core", bossRoot.transform, Vector3.zero);
            core.AddComponent<SphereCollider>();
            return Add<BossView>(boss, "_speed", 180f, "_stepDelay", 0.5f, "_shootDelay", 2f, "_rollCountMin", 2,
                "_rollCountMax", 5, "_root", bossRoot.transform, "_coreView", core.AddComponent<CoreView>(),
                "_blackSmokePS", new GameObject("BlackSmoke"), "_torch", Projectile("Torch", "Untagged", 8f),
                "_aim", Make("Aim", bossRoot.transform, new Vector3(0, 0, 0.6f)).transform,
                "_stepSound", Sound("BossStep", boss.transform), "_shootSound", Sound("BossShoot", boss.transform),
                "_psDeath", Make("BossDeathPS", boss.transform, Vector3.zero, false),
                "_animator", boss.AddComponent<Animator>(), "_isMoving", false);
        }

        /// <summary>
        /// The active flag is set before parenting and stays as given whatever the parent.
        /// SetParent with worldPositionStays false keeps the local position set next, and a null
        /// parent leaves the object at the root.
        /// </summary>
        private static GameObject Make(string name, Transform parent, Vector3 localPosition, bool active = true)
        {
            var gameObject = new GameObject(name);
            gameObject.SetActive(active);
            gameObject.transform.SetParent(parent, false);
            gameObject.transform.localPosition = localPosition;
            return gameObject;
        }

        /// <summary>
        /// Each sound gets its own child object named for it, and that name is what Status lists
        /// while it plays; in this file only MenuMusic and FightMusic loop, and only FightMusic
        /// plays on awake.
        /// </summary>
        private static AudioSource Sound(string name, Transform parent, bool loop = false, bool playOnAwake = false)
        {
            var source = Make(name, parent, Vector3.zero).AddComponent<AudioSource>();
            source.loop = loop;
            source.playOnAwake = playOnAwake;
            return source;
        }

        /// <summary>
        /// Adds a component with its serialized fields set, as a scene file would hold them.
        /// </summary>
        private static T Add<T>(GameObject gameObject, params object[] fields) where T : Component, new()
        {
            // The fields arrive as name-value pairs: an even index holds a name, and the next
            // index holds its value.
            var component = gameObject.AddComponent<T>();
            for (int i = 0; i < fields.Length; i += 2)
            {
                FieldInfo field = null;
                // Walks from T up through its base types, so a private field declared in a base
                // class such as BaseView is found; DeclaredOnly keeps each level to its own
                // fields. A name that no level has runs the loop to a null type and throws
                // NullReferenceException.
                for (Type type = typeof(T); field == null; type = type.BaseType)
                    field = type.GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public |
                                                             BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                // The value's runtime type must fit the field: 5f for a float field, 2 for an int
                // field.
                field.SetValue(component, fields[i + 1]);
            }
            return component;
        }

        /// <summary>
        /// The newest live object of a body's name; charger1 is the older of the newest two chargers.
        /// </summary>
        public static GameObject Find(string body)
        {
            // A name not in Bodies gives null.
            if (!Bodies.TryGetValue(body, out var name)) return null;
            var found = Engine.Live.Where(g => g.name == name).ToList();
            // Example: with live chargers c1, c2, c3 in that order, charger2 gives c3 and charger1
            // gives c2; with one charger, charger1 gives index -1 and so null.
            int index = found.Count - (body == "charger1" ? 2 : 1);
            return index >= 0 ? found[index] : null;
        }

        /// <summary>
        /// Carries out one command and returns the line to print: the status, or how to write it.
        /// </summary>
        public string Do(string line)
        {
            // Empty entries are dropped, so extra spaces do no harm; an empty line gives no words,
            // FirstOrDefault gives null, and the result is Usage.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Each word after the command becomes a number or NaN, in the invariant culture; two
            // holds only for exactly two numbers, so "move 1 x" or "move 1,5 0" falls to Usage.
            float[] numbers = words.Skip(1).Select(w =>
                float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : float.NaN).ToArray();
            bool two = numbers.Length == 2 && !numbers.Any(float.IsNaN);
            switch (words.FirstOrDefault())
            {
                // A button that is inactive in the hierarchy, such as one under a hidden menu,
                // ignores the click, and the status is still printed.
                case "click" when words.Length == 2 && Button(words[1]) is Button button:
                    if (button.gameObject.activeInHierarchy) button.onClick.Invoke();
                    break;
                case "move" when two:
                    // Zero on both axes cancels Move instead of performing it, as a released stick
                    // would; either event is raised only while the action is enabled.
                    if (numbers[0] == 0 && numbers[1] == 0) Actions["Move"].Cancel(new Vector2(0, 0));
                    else Actions["Move"].Perform(new Vector2(numbers[0], numbers[1]));
                    break;
                case "mouse" when two:
                    // Sets the cursor position the game reads from Input.mousePosition, with z 0.
                    Input.mousePosition = new Vector3(numbers[0], numbers[1], 0);
                    break;
                case "aim" when words.Length == 1:
                    Actions["Aim"].Perform(1f);
                    break;
                case "release" when words.Length == 1:
                    Actions["Aim"].Cancel(0f);
                    break;
                case "dash" when words.Length == 1:
                // dash and restart share one body: the action is performed with 1 and canceled
                // with 0 at once, with no step between press and release.
                case "restart" when words.Length == 1:
                    InputAction action = Actions[words[0] == "dash" ? "Interact" : "Restart"];
                    action.Perform(1f);
                    action.Cancel(0f);
                    break;
                // Both names must be known bodies or the line falls to Usage; when a known body
                // has no live object, the answer names the missing one, checking A first.
                case "touch" or "leave" when words.Length == 3 && Bodies.ContainsKey(words[1]) && Bodies.ContainsKey(words[2]):
                    var a = Find(words[1])?.GetComponent<Collider>();
                    var b = Find(words[2])?.GetComponent<Collider>();
                    if (a == null || b == null) return $"no {(a == null ? words[1] : words[2])} here | " + Status();
                    if (words[0] == "touch") Engine.Touch(a, b);
                    else Engine.Leave(a, b);
                    break;
                // Takes exactly one non-negative number; NaN fails the >= test and gives Usage.
                case "wait" when numbers.Length == 1 && numbers[0] >= 0:
                    Wait(numbers[0]);
                    break;
                default:
                    return Usage;
            }
            return Status();
        }

        private void Wait(float seconds)
        {
            // Rounds to whole steps with MathF.Round's default to-even rounding: wait 1 runs 50
            // steps, while wait 0.01 is exactly half a step and runs none. The loop also stops
            // once the game asks to quit.
            for (int i = (int)MathF.Round(seconds / StepSeconds); i > 0 && !Quit; i--) Engine.Step(StepSeconds);
        }

        /// <summary>
        /// Any other name gives null, so the click case does not match and Do returns Usage.
        /// </summary>
        private Button Button(string name) => name switch
        {
            "keyboard" => Level.KeyboardBTN, "joystick" => Level.JoystickBTN, "replay" => Level.ReplayBTN,
            "quit" => Level.QuitBTN, _ => null
        };

        /// <summary>
        /// What a player would see and hear now.
        /// </summary>
        public string Status()
        {
            // Time prints with two decimals in the invariant culture; the menu and screen parts
            // test each object's own active flag, and the screen part names the sprite the
            // complete screen shows.
            var parts = new List<string>
            {
                FormattableString.Invariant($"t={Time.time:F2}") + (Level.Menu.activeSelf ? " menu" : "") +
                (Level.CompleteScreen.gameObject.activeSelf ? " screen " + Level.CompleteScreen.sprite.name : "")
            };
            // The player, boss and charger parts appear only while those objects are live; the
            // player's scale is read from x alone.
            var player = Find("player")?.GetComponent<PlayerView>();
            if (player != null)
                parts.Add(FormattableString.Invariant(
                    $"player {player.transform.position} scale {player.transform.localScale.x:F2} facing {player.transform.forward} ") +
                    (player.SphereGo.gameObject.activeSelf ? "alive" : "dead") + (player.BubbleAimGO.activeSelf ? " aiming" : "") +
                    $" trail {player.ParticleSystem.emission.rateOverDistanceMultiplier}");
            var boss = Find("boss");
            // The core counts as open while its collider is enabled.
            if (boss != null)
                parts.Add($"boss {boss.transform.position} core " +
                          (Find("core").GetComponent<Collider>().enabled ? "open" : "closed"));
            // Chargers print older first, since charger1 is the older of the two.
            var chargers = new[] { Find("charger1"), Find("charger2") }.Where(g => g != null);
            if (chargers.Any()) parts.Add("chargers " + string.Join(" ", chargers.Select(g => g.transform.position)));
            // Counts every live object with the projectile's name and adds the newest one's
            // position; with none live, only the count 0 prints.
            foreach (var (projectile, plural) in new[] { ("bubble", "bubbles"), ("torch", "torches") })
                parts.Add($"{plural} {Engine.Live.Count(g => g.name == Bodies[projectile])}" +
                          (Find(projectile) is GameObject newest ? $" newest at {newest.transform.position}" : ""));
            // The shake value is the noise amplitude that CinemachineCameraShake sets and fades
            // back to 0.
            var noise = VirtualCamera.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>().m_AmplitudeGain;
            // With nothing followed, a dash prints.
            parts.Add(FormattableString.Invariant($"camera on {VirtualCamera.Follow?.name ?? "-"} shake {noise:F2}"));
            // Lists every audio source on a live object that is playing now, by its object's name.
            var sounds = Engine.Live.Select(g => g.GetComponent<AudioSource>()).Where(s => s != null && s.isPlaying);
            parts.Add("sounds: " + string.Join(", ", sounds.Select(s => s.name)));
            return string.Join(" | ", parts);
        }
    }
}
