/*
 * Drives each game feature through Scene.Do text commands (click, move, mouse, aim, release, dash,
 * wait, touch, leave, restart), then reads the live objects that the stub Engine keeps to check
 * positions, scales, sounds and screens. Each test gets a fresh Scene from the field initializer,
 * and every game time it checks comes from "wait" commands. Helpers look objects up by name at the
 * moment of the call, so they follow whatever copy a replay or restart has made. Parallel runs are
 * disabled because Engine, Time and Input are static state that all tests share.
 */
using System.Linq;
using Architecture.MVC.View;
using Gameplay;
using Play;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each feature as a player runs it through Play's scene, then the rules those features rest on.
    /// </summary>
    public class GameTests
    {
        private readonly Scene _scene = new Scene();

        /// <summary>
        /// Looked up on every use, so after a restart it gives the new player rather than the
        /// destroyed one.
        /// </summary>
        private PlayerView Player => Scene.Find("player").GetComponent<PlayerView>();
        private Vector3 PlayerPosition => Player.transform.position;
        /// <summary>
        /// The object named "boss" is a child, and its parent carries the BossView.
        /// </summary>
        private BossView Boss => Scene.Find("boss").transform.parent.GetComponent<BossView>();
        /// <summary>
        /// The core's collider is enabled only while the ray is up, so this doubles as the ray's
        /// timer.
        /// </summary>
        private bool CoreOpen => Scene.Find("core").GetComponent<Collider>().enabled;
        private float Noise => _scene.VirtualCamera.GetComponent<Cinemachine.CinemachineBasicMultiChannelPerlin>().m_AmplitudeGain;

        private void Run(params string[] commands)
        {
            // Scene.Do answers with text that contains "usage" when it rejects a command, so a
            // mistyped or unknown command fails the test instead of silently doing nothing.
            foreach (var command in commands) Assert.DoesNotContain("usage", _scene.Do(command));
        }

        private static bool Playing(string sound) =>
            Engine.Live.Last(g => g.name == sound).GetComponent<AudioSource>().isPlaying;

        private static void Near(Vector3 expected, Vector3 actual) =>
            Assert.True((expected - actual).magnitude < 0.05f, $"expected {expected}, was {actual}");

        private void WaitUntilTheRay()
        {
            // Waits at most 150 steps of 0.1 s, that is 15 s of game time, for the core to open,
            // and stops as soon as it does.
            for (int i = 0; i < 150 && !CoreOpen; i++) Run("wait 0.1");
            Assert.True(CoreOpen);
        }

        [Fact]
        public void Menu_OpensWithMusic_AndAnInputButtonLoadsTheRun()
        {
            Assert.True(_scene.Level.Menu.activeSelf);
            Assert.True(Playing("MenuMusic"));
            // Replay is pressed before any input mode has been picked, so the test checks that it
            // loads no run.
            Run("click replay");
            Assert.Null(Scene.Find("player"));

            Run("click keyboard");
            Assert.False(_scene.Level.Menu.activeSelf);
            Assert.False(Playing("MenuMusic"));
            Near(new Vector3(0, 0, -4), PlayerPosition);
            Near(new Vector3(0, 0.5f, 6), Scene.Find("boss").transform.position);
            Near(new Vector3(-5, 0, 0), Scene.Find("charger1").transform.position);
            Near(new Vector3(5, 0, 0), Scene.Find("charger2").transform.position);
            Assert.Same(Player.transform, _scene.VirtualCamera.Follow);
            Assert.Same(Player.transform, _scene.VirtualCamera.LookAt);
            Run("click quit");
            Assert.True(_scene.Quit);
        }

        [Fact]
        public void KeyboardAndMouse_MovesAlongTheInput_AndFacesTheMouse()
        {
            // Moving right for 1 s from x = 0 ends at x = 5, about 5 units a second. The mouse at
            // (5, 10) lies on the ground at (5, 0, 10), straight ahead of the player at (5, 0,
            // -4), so the player faces +z.
            Run("click keyboard", "move 1 0", "wait 1", "move 0 0", "mouse 5 10", "wait 0.02");
            Near(new Vector3(5, 0, -4), PlayerPosition);
            Near(Vector3.forward, Player.transform.forward);

            // The mouse at (15, -4) lies to the right and level with the player, so only a partial
            // turn toward +x is expected after one 0.02 s step.
            Run("aim", "mouse 15 -4", "wait 0.02");
            Assert.InRange(Player.transform.forward.x, 0.1f, 0.9f);
        }

        [Fact]
        public void Gamepad_MovesAndTurnsAlongTheStick_AndAimingHaltsIt()
        {
            Run("click joystick", "move 1 0", "wait 0.5");
            // Half a second of stick input gives x between 2 and 2.6, and the stick alone turns
            // the player to face +x.
            Assert.InRange(PlayerPosition.x, 2f, 2.6f);
            Assert.True(Player.transform.forward.x > 0.9f);

            Vector3 aimedAt = PlayerPosition;
            Run("aim", "wait 0.5");
            Near(aimedAt, PlayerPosition);
        }

        [Fact]
        public void Dash_SpeedsUpAndRaisesTheTrail_ThenWaitsOutItsCooldown()
        {
            Run("click joystick", "move 1 0", "wait 0.1");
            float start = PlayerPosition.x;
            Run("dash");
            // During the dash the trail multiplier is 50, and over 0.2 s the player covers more
            // than 2.5 units.
            Assert.Equal(50, Player.ParticleSystem.emission.rateOverDistanceMultiplier);
            Run("wait 0.2");
            Assert.True(PlayerPosition.x - start > 2.5f);
            // A second dash 0.3 s after the first is refused: the multiplier stays at its resting
            // 2.
            Run("wait 0.1", "dash");
            Assert.Equal(2, Player.ParticleSystem.emission.rateOverDistanceMultiplier);
        }

        [Fact]
        public void Hop_LoopsSquashRiseAndLand()
        {
            Run("click keyboard", "wait 0.38");
            // The sphere is above 1.9 at 0.38 s, back at rest with unit scale by 0.5 s, and rising
            // again (0.3 to 0.5) at 0.62 s.
            Assert.True(Player.SphereGo.localPosition.y > 1.9f);
            Run("wait 0.12");
            Near(Vector3.zero, Player.SphereGo.localPosition);
            Near(Vector3.one, Player.SphereGo.localScale);
            Run("wait 0.12");
            Assert.InRange(Player.SphereGo.localPosition.y, 0.3f, 0.5f);
        }

        [Fact]
        public void AimAndShoot_FiresABubblePerAmmo_ThatFliesAndIsGoneAfterThreeSeconds()
        {
            Run("click keyboard", "aim");
            Assert.True(Player.BubbleAimGO.activeSelf);
            Run("release");
            Assert.False(Player.BubbleAimGO.activeSelf);
            // Each shot shrinks the player by 0.1, so one shot leaves a scale of 0.9. The bubble
            // then travels 10 units along +z in 1 s.
            Near(new Vector3(0.9f, 0.9f, 0.9f), Player.transform.localScale);
            Assert.True(Playing("Shoot"));
            Transform bubble = Scene.Find("bubble").transform;
            Vector3 firedFrom = bubble.position;
            Run("wait 1");
            Near(firedFrom + new Vector3(0, 0, 10), bubble.position);

            // An aim straight after the second shot shows no marker and fires nothing, so only two
            // bubbles exist and the scale is 0.8. Both are gone 3.1 s later.
            Run("aim", "release", "aim");
            Assert.False(Player.BubbleAimGO.activeSelf);
            Run("release");
            Assert.Equal(2, Engine.Live.Count(g => g.name == "Bubble(Clone)"));
            Near(new Vector3(0.8f, 0.8f, 0.8f), Player.transform.localScale);
            Run("wait 3.1");
            Assert.Null(Scene.Find("bubble"));
        }

        [Fact]
        public void Charging_GivesABubblePerHalfSecond_AndLeavingDropsProgress()
        {
            Run("click keyboard", "aim", "release", "aim", "release", "touch charger1 player");
            Assert.True(Scene.Find("charger1").GetComponent<ChargeBaseView>().InflateSound.isPlaying);
            // With two bubbles spent, 0.52 s on the charger gives one back (0.8 to 0.9). Leaving
            // after a further 0.3 s discards that partial progress, so 0.3 s after touching again
            // the scale is still 0.9, and it reaches 1 only after a full 0.52 s.
            Run("wait 0.52");
            Near(new Vector3(0.9f, 0.9f, 0.9f), Player.transform.localScale);
            Assert.True(Playing("Fill"));
            Run("wait 0.3", "leave charger1 player", "touch charger1 player", "wait 0.3");
            Near(new Vector3(0.9f, 0.9f, 0.9f), Player.transform.localScale);
            Run("wait 0.22");
            Near(Vector3.one, Player.transform.localScale);
        }

        [Fact]
        public void Charging_NeverStartsForAFullPlayer_UntilItComesBack()
        {
            // A player who touches the charger while still full gets nothing, even after shooting
            // while in contact. Charging starts only once the player leaves and touches again.
            Run("click keyboard", "touch charger2 player", "aim", "release", "wait 0.6");
            Assert.False(Scene.Find("charger2").GetComponent<ChargeBaseView>().InflateSound.isPlaying);
            Near(new Vector3(0.9f, 0.9f, 0.9f), Player.transform.localScale);
            Run("leave charger2 player", "touch charger2 player", "wait 0.52");
            Near(Vector3.one, Player.transform.localScale);
        }

        [Fact]
        public void Boss_WaitsThenRollsTowardThePlayer_FiresItsRay_AndChasesAgain()
        {
            // The boss stays put for 2 s. By 2.6 s it has rolled 1 unit toward the player (z from
            // 6 to 5), making smoke, camera noise and a step sound.
            Run("click keyboard", "wait 2");
            Near(new Vector3(0, 0.5f, 6), Boss.Root.position);
            Run("wait 0.6");
            Near(new Vector3(0, 0.5f, 5), Boss.Root.position);
            Assert.Contains(Engine.Live, g => g.name == "BlackSmoke(Clone)");
            Assert.True(Noise > 0);
            Assert.True(Playing("BossStep"));

            WaitUntilTheRay();
            // While the ray is up the boss body's collider is off. About 3 s later the core has
            // closed again, the body collider is back on, and the boss starts moving again.
            Assert.False(Boss.Root.GetComponent<Collider>().enabled);
            Assert.True(Playing("BossShoot"));
            Run("wait 1");
            Assert.NotNull(Scene.Find("torch"));
            Run("wait 2");
            Assert.False(CoreOpen);
            Assert.True(Boss.Root.GetComponent<Collider>().enabled);
            Vector3 afterRay = Boss.Root.position;
            Run("wait 1");
            Assert.NotEqual(afterRay, Boss.Root.position);
        }

        [Fact]
        public void BossBody_KillsThePlayerOnTouch()
        {
            Run("click keyboard", "touch boss player");
            Assert.False(Player.SphereGo.gameObject.activeSelf);
            Assert.True(Player.DeathPS.activeSelf);
            Assert.True(Playing("PlayerDeath"));
            Assert.False(Playing("FightMusic"));
            // A dead player ignores movement input and stays at the spawn point.
            Run("move 1 0", "wait 0.5");
            Near(new Vector3(0, 0, -4), PlayerPosition);
        }

        [Fact]
        public void BossTorch_KillsThePlayerItReaches()
        {
            Run("click keyboard");
            WaitUntilTheRay();
            Run("wait 1", "touch torch player");
            Assert.False(Player.SphereGo.gameObject.activeSelf);
            // 2.5 s after the torch has killed the player, touching the boss plays no second death
            // sound.
            Run("wait 2.5", "touch boss player");
            Assert.False(Playing("PlayerDeath"));
        }

        [Fact]
        public void BubbleInTheOpenCore_KillsTheBoss_ThenTheWinScreenAllowsAReplay()
        {
            Run("click keyboard");
            WaitUntilTheRay();
            // The player touching the open core does not kill the boss; only a bubble does. The
            // kill sets the camera noise to 2, and that noise then fades.
            Run("wait 1", "touch core player");
            Assert.False(Engine.Live.Last(g => g.name == "BossDeathPS").activeSelf);
            Run("aim", "release", "touch core bubble");
            Assert.True(Engine.Live.Last(g => g.name == "BossDeathPS").activeSelf);
            Assert.Equal(2, Noise);
            Assert.True(Playing("BossDeath"));
            Assert.False(Playing("FightMusic"));

            // The dead boss stays dead, and neither its torch nor, after the ray's time, its body
            // kills the player.
            Run("wait 0.5", "aim", "release", "touch core bubble", "touch torch player");
            Assert.True(Noise < 2);
            // The win screen is not up 0.4 s after the kill, and shows "win" 0.1 s later. Replay
            // is pressed before that and must be ignored.
            Run("wait 0.4", "click replay");
            Assert.False(_scene.Level.CompleteScreen.gameObject.activeSelf);
            Run("wait 0.1");
            Assert.Equal("win", _scene.Level.CompleteScreen.sprite.name);
            Run("wait 2", "touch boss player", "wait 1.1");
            Assert.True(Player.SphereGo.gameObject.activeSelf);
            Assert.Equal("win", _scene.Level.CompleteScreen.sprite.name);
            Run("click replay");
            Assert.False(_scene.Level.CompleteScreen.gameObject.activeSelf);
            Near(new Vector3(0, 0.5f, 6), Boss.Root.position);
        }

        [Fact]
        public void BubbleOutsideTheRay_FindsTheCoreClosed()
        {
            Run("click keyboard", "aim", "release", "touch core bubble");
            Assert.False(Engine.Live.Last(g => g.name == "BossDeathPS").activeSelf);
            Assert.True(Playing("FightMusic"));
        }

        [Fact]
        public void Restart_WhileDeadOnceTheScreenIsUp_LoadsAFreshRunInTheSameMode()
        {
            // The first restart and the replay come too early and are ignored, so the player is
            // still dead. After 1 s the screen shows a "lose" sprite.
            Run("click joystick", "restart", "touch boss player", "click replay", "restart");
            PlayerView dead = Player;
            Assert.False(dead.SphereGo.gameObject.activeSelf);
            Run("wait 1");
            Assert.StartsWith("lose", _scene.Level.CompleteScreen.sprite.name);

            Run("restart", "move 1 0", "wait 0.5");
            // The restart destroys the old player, which now compares equal to null, and builds a
            // new one that keeps the joystick mode: the stick still moves and turns it.
            Assert.NotSame(dead, Player);
            Assert.True(dead == null);
            Assert.False(_scene.Level.CompleteScreen.gameObject.activeSelf);
            Assert.Same(Player.transform, _scene.VirtualCamera.Follow);
            Assert.True(PlayerPosition.x > 2 && Player.transform.forward.x > 0.9f);
        }

        [Fact]
        public void CinemachineShake_FadesToZeroOverItsTime()
        {
            _scene.Level.CameraShake.ShakeCamera(2, 1);
            Assert.Equal(2, Noise);
            // A shake of gain 2 over 1 s is near 1 at half time and exactly 0 after 1.1 s.
            Run("wait 0.5");
            Assert.InRange(Noise, 0.9f, 1.1f);
            Run("wait 0.6");
            Assert.Equal(0, Noise);
        }

        [Fact]
        public void CameraShake_OffsetsAlongItsCurve_AndPutsTheCameraBack()
        {
            Transform camera = GameObject.Find("Main Camera").transform;
            camera.position = new Vector3(1, 2, 3);
            // After a 0.5 s shake ends, the camera is back at its starting position.
            camera.GetComponent<CameraShake>().Shake(0.5f);
            Run("wait 0.1");
            Assert.NotEqual(new Vector3(1, 2, 3), camera.position);
            Run("wait 0.5");
            Near(new Vector3(1, 2, 3), camera.position);
        }
    }
}
