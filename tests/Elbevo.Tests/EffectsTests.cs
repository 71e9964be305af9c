/*
 * Tests the effects side of the example player through Harness: how the audio manager spreads
 * sound effects over its sources, the effect-switch demo scene with its camera shake, shot
 * lifetime and Escape quit, and how long a pooled projectile's explosion lasts. Each test boots a
 * scene and advances fixed 1/60 s frames. It then reads results from the captured log, from the
 * `show` dump, or from root objects found by name.
 */
using System.Linq;
using Elbevo.DALVAREX.common.Scripts;
using Elbevo.Game;
using Elbevo.Services.Interfaces;
using Elbevo.WelriRia.packs.WebDemoAssets.scripts;
using UnityEngine;
using Xunit;

namespace Elbevo.Tests
{
    public class EffectsTests
    {
        [Fact]
        public void SoundEffectsPlayThroughTheSourcesInTurn()
        {
            // The container is kept so the audio manager can be resolved from it. The two frames
            // match what Harness.Boot runs after starting a scene.
            var container = Example.Program.Start("Boot", Harness.Services);
            Harness.Frames(2);
            var log = Harness.Logged(() =>
            {
                var audio = container.Resolve<IAudioManager>();
                var clip = new AudioClip { name = "Boom" };
                for (var i = 0; i < 5; i++)
                {
                    // Five plays of the same clip, at x = 0 to 4 and volume 0.5, give enough calls
                    // to show the source order wrapping.
                    audio.PlaySFX(clip, new Vector3(i, 0, 0), 0.5f);
                }

                // A null clip runs inside the logged action, so it must not throw or the test
                // fails. The filter below counts only Boom lines.
                audio.PlaySFX(null, Vector3.zero);
            });

            // In "PlayOneShot Boom on SfxSource0 at ..." the space-separated fields are 0
            // PlayOneShot, 1 Boom, 2 on, 3 SfxSource0, so field 3 is the source.
            var sources = log.Split('\n').Where(l => l.StartsWith("PlayOneShot Boom on "))
                .Select(l => l.Split(' ')[3]).ToArray();
            // The fifth call returns to SfxSource0, so call i lands on source i % 4.
            Assert.Equal(new[] { "SfxSource0", "SfxSource1", "SfxSource2", "SfxSource3", "SfxSource0" }, sources);
            // This is the i = 1 call, with the position printed to two decimals and the volume
            // passed through.
            Assert.Contains("PlayOneShot Boom on SfxSource1 at (1.00, 0.00, 0.00) volume 0.5", log);
        }

        /// <summary>
        /// Single() requires exactly one "object: parent/" line in the dump. The second field of
        /// that line is the child's path.
        /// </summary>
        private static string ActiveChild(string parent) =>
            Harness.Show().Split('\n').Single(l => l.StartsWith("object: " + parent + "/")).Split(' ')[1];

        [Fact]
        public void EffectSwitchesShakeTheCameraAndQuitOnEscape()
        {
            Harness.Boot("Effects");
            var camera = Harness.Find("Main Camera").transform;
            Harness.Frames(60);
            // After 60 frames the camera rests at zero before any switch is pressed.
            Assert.Equal(Vector3.zero, camera.localPosition);
            Assert.NotNull(Harness.Find("Shot"));
            // The switches' overlapping shakes alone, which ECCameraShake would otherwise undo.
            camera.GetComponent<ECCameraShake>().enabled = false;

            foreach (var key in new[] { "E", "E", "E", "Q" })
            {
                Harness.Do("press " + key);
            }

            Assert.Equal("ExplosionSwitch/ExplosionSwitchEffect2", ActiveChild("ExplosionSwitch"));
            // The overlapping shakes leave the camera displaced right after the presses; the next
            // 60 frames settle it back to zero.
            Assert.NotEqual(Vector3.zero, camera.localPosition);
            Harness.Frames(60);
            Assert.Equal(Vector3.zero, camera.localPosition);

            Harness.Do("press Mouse0");
            Assert.Equal("ExplosionSwitchAndroid/ExplosionSwitchAndroidEffect1", ActiveChild("ExplosionSwitchAndroid"));

            Harness.Do("click shakeButton");
            // The shake button only sets the animator bool; the camera motion comes from the
            // animator.
            Assert.True(camera.GetComponent<Animator>().GetBool("CameraShakeTrigger"));
            // The shot's deathtimer of 2 s has run out.
            Harness.Frames(60);
            Assert.Null(Harness.Find("Shot"));

            Harness.Do("press Escape");
            // Player.Quit records the quit request instead of ending the process.
            Assert.True(Player.Quit);
        }

        [Fact]
        public void ProjectileExplosionIsGoneAfterFiveSeconds()
        {
            Harness.Boot("GameScene");
            // A free projectile is placed by hand and reset, and the explosion it leaves is
            // expected at that same point one frame later.
            var projectile = ObjectPool.Instance.ProjectilePool.PeekFreeObject();
            projectile.transform.position = new Vector3(4, 2, 4);
            projectile.Reset();
            Harness.Frames(1);
            Assert.Equal(new Vector3(4, 2, 4), Harness.Find("Explosion(Clone)").transform.position);
            Harness.Frames(295);
            // 296 frames (about 4.93 s) in, the explosion is still there; 306 frames (5.1 s) in it
            // is gone, which brackets its lifetime around five seconds.
            Assert.NotNull(Harness.Find("Explosion(Clone)"));
            Harness.Frames(10);
            Assert.Null(Harness.Find("Explosion(Clone)"));
        }
    }
}
