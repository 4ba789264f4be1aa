/*
 * Checks the lighting and sight ids of a run through the shared RunFixture: each test calls Start
 * with one or more ids, advances time with FrameDriver and asserts on scene objects, render
 * settings, log lines and player stats. Timed rules are pinned by running set spans of time, such
 * as the half-second before a look at the violet disc counts and Myopia's eight seconds of focus.
 * Most tests then call Host.EndRun and check that lights, settings and buffs are back as they
 * were.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace BrisaVio.Tests
{
    public class LightAndSightTests : RunFixture
    {
        // Points the player's view: CL_CameraControl turns the camera to this pitch each frame (negative looks up).
        private static void Look(float pitch) { Camera.main.GetComponent<CL_CameraControl>().pitch = pitch; }

        // Clips played so far by the omen's own source (it is kept across runs).
        private static int Played()
        {
            AudioSource source = VioletOrb.Instance.GetComponent<AudioSource>();
            // A missing source counts as zero clips, so a count taken before the omen still
            // compares with one taken after.
            return source == null ? 0 : source.PlayedClips.Count;
        }

        /// <summary>
        /// Parents with worldPositionStays false and only then sets the world position, so the
        /// light lands on the given world point whatever the parent's transform.
        /// </summary>
        private static Light LightAt(string name, Transform parent, Vector3 position)
        {
            Light light = new GameObject(name).AddComponent<Light>();
            light.transform.SetParent(parent, false);
            light.transform.position = position;
            return light;
        }

        [Fact]
        public void DarknessBlacksOutTheRunKeepsLightsOffAndRestoresAtEnd()
        {
            // Saved before the run; the closing asserts use Assert.Same for the sun and lightmaps,
            // so the run must put back these very objects.
            Color ambient = RenderSettings.ambientLight;
            Light sun = RenderSettings.sun;
            LightmapData[] maps = LightmapSettings.lightmaps;
            ENT_Player player = Start("evrovia_darkness");
            Assert.Equal(Color.black, RenderSettings.ambientLight);
            Assert.Null(RenderSettings.sun);
            Assert.False(RenderSettings.fog);
            Assert.Empty(LightmapSettings.lightmaps);
            Camera cam = Camera.main;
            Assert.Equal(CameraClearFlags.SolidColor, cam.clearFlags);
            Assert.Equal(Color.black, cam.backgroundColor);
            Light[] flash = cam.transform.Find("EvroviaFlashlight").GetComponents<Light>();
            Assert.Equal(new[] { LightType.Spot, LightType.Point }, flash.Select(l => l.type));

            // Both lights are made during the run at one spot, one loose and one under the player;
            // loading a level must switch off only the loose one.
            Light stray = LightAt("Stray", null, new Vector3(0f, 30f, 30f));
            Light held = LightAt("Held", player.transform, new Vector3(0f, 30f, 30f));
            M_Level level = WorldLoader.instance.LoadLevel("Level_Pipeworks_Shaft");
            Assert.False(stray.enabled);
            Assert.True(held.enabled);
            CL_Lamp lamp = level.GetComponentInChildren<CL_Lamp>();
            Assert.False(lamp.lampActive);
            Assert.Equal(0f, lamp.intensity);

            // Re-enabling the loose light does not last: 0.55 s later it is off again.
            stray.enabled = true;
            FrameDriver.Run(0.55f);
            Assert.False(stray.enabled);
            // The lamp is turned on while its object is inactive; reactivating it darkens it
            // again, leaving lampActive false and emissiveMult 0.
            lamp.gameObject.SetActive(false);
            lamp.lampActive = true;
            lamp.intensity = 1.5f;
            lamp.gameObject.SetActive(true);
            Assert.False(lamp.lampActive);
            Assert.Equal(0f, lamp.emissiveMult);

            // Ending the run restores the saved settings and the loose light, and gives the lamp
            // the state set while inactive: lampActive true, intensity 1.5, emissiveMult 1.
            Host.EndRun();
            Assert.Equal(ambient, RenderSettings.ambientLight);
            Assert.Same(sun, RenderSettings.sun);
            Assert.Same(maps, LightmapSettings.lightmaps);
            Assert.True(stray.enabled);
            Assert.Equal(new object[] { true, 1.5f, 1f }, new object[] { lamp.lampActive, lamp.intensity, lamp.emissiveMult });
        }

        [Fact]
        public void ARunWithoutDarknessLeavesTheLightingAsItWas()
        {
            Color ambient = RenderSettings.ambientLight;
            Light sun = RenderSettings.sun;
            Start("evrovia_echo");
            Host.EndRun();
            Assert.Equal(ambient, RenderSettings.ambientLight);
            Assert.Same(sun, RenderSettings.sun);
        }

        [Fact]
        public void VioletDiscInViewBuildsTheOmenAndHurtsUntilLookedAway()
        {
            ENT_Player player = Start("evrovia_light_from_the_violet");
            int played = Played();
            GameObject disc = GameObject.Find("EvroviaVioletDisc");
            Assert.Equal(40f, disc.transform.localScale.x);
            // Looking up at -80 brings the disc, kept 35 units above the player, into view.
            Look(-80f);
            FrameDriver.Run(1.5f);
            Assert.Equal(player.transform.position + Vector3.up * 35f, disc.transform.position);
            Color lit = RenderSettings.ambientLight;
            Assert.True(lit.b > 0.8f && lit.r > 0.7f && lit.r > lit.g, "violet ambient: " + lit);
            Assert.Contains("[texture ]", FrameDriver.Drawn);
            // The omen sound plays once, and staying in view does not replay it.
            Assert.Equal(played + 1, Played());
            Assert.True(Logged("Light From The Violet: omen sound uses the embedded clip."));
            Assert.Equal(-0.7f, player.curBuffs.GetBuff("addSpeed"), 3);
            Assert.Equal(-0.7f, player.curBuffs.GetBuff("addClimb"), 3);
            // Health drops 0.2 per second of looking: 0.2 more goes over the next second, and the
            // first 0.2 fits one second of damage within the first 1.5 s.
            Assert.Equal(99.8f, player.health, 3);
            FrameDriver.Run(1f);
            Assert.Equal(99.6f, player.health, 3);
            Assert.Equal(played + 1, Played());

            // Looking level drops the buffs and the overlay, and health holds at 99.6.
            Look(0f);
            FrameDriver.Run(1.5f);
            Assert.Equal(0f, player.curBuffs.GetBuff("addSpeed"));
            Assert.Equal(0f, player.curBuffs.GetBuff("addClimb"));
            Assert.DoesNotContain("[texture ]", FrameDriver.Drawn);
            Assert.Equal(99.6f, player.health, 3);
            Host.EndRun();
            Assert.Null(GameObject.Find("EvroviaVioletDisc"));
        }

        [Fact]
        public void GlimpsesOfTheDiscBuildNoOmen()
        {
            Start("evrovia_light_from_the_violet");
            int played = Played();
            Color ambient = RenderSettings.ambientLight;
            Look(-80f);
            // 0.15 s in view is too short to change the ambient light.
            FrameDriver.Run(0.15f);
            Assert.Equal(ambient, RenderSettings.ambientLight);
            Look(0f);
            FrameDriver.Run(0.1f);
            // Back in view within half a second of looking away: the look starts only after that.
            Look(-80f);
            FrameDriver.Run(0.4f);
            // 0.4 s after coming back is still under half a second, so neither the light nor the
            // sound count has moved.
            Assert.Equal(ambient, RenderSettings.ambientLight);
            Assert.Equal(played, Played());
        }

        [Fact]
        public void HollyWinsOverVioletWithItsImageSoundAndWhiteTint()
        {
            // With both ids, Holly's image, sound and white tint replace the violet ones, while
            // the disc itself still appears.
            ENT_Player player = Start("evrovia_light_from_the_violet", "evrovia_holly");
            Look(-80f);
            FrameDriver.Run(1.5f);
            Assert.True(Logged("Holly: omen overlay uses the embedded image."));
            Assert.True(Logged("Holly: omen sound uses the embedded clip."));
            Assert.Equal(1, VioletOrb.Instance.OmenTexture.width);
            Assert.Contains("[texture ]", FrameDriver.Drawn);
            Color lit = RenderSettings.ambientLight;
            Assert.True(lit.r == lit.g && lit.r > 0.8f, "white ambient: " + lit);
            Assert.NotNull(GameObject.Find("EvroviaVioletDisc"));
            // A run that ends with the disc in view takes the movement penalty back.
            Assert.Equal(-0.7f, player.curBuffs.GetBuff("addSpeed"), 3);
            Host.EndRun();
            Assert.Equal(0f, player.curBuffs.GetBuff("addSpeed"));
        }

        [Fact]
        public void EchoHidesDenizensAndMakesBothPlaySoundsLouder()
        {
            Start("evrovia_echo");
            // A roach six units ahead; after 1.1 s every renderer under it, inactive ones
            // included, must be off.
            GameObject roach = Spawn("Denizen_Roach", new Vector3(0f, 0f, 6f));
            FrameDriver.Run(1.1f);
            Assert.All(roach.GetComponentsInChildren<Renderer>(true), r => Assert.False(r.enabled));
            Assert.True(Logged("Echo: 1 denizen(s) made invisible."));

            // A request for 0.5 comes out at 0.8, both from AudioManager.PlaySound and from a
            // UT_AudioClipHandler found in the scene.
            AudioSource shot = AudioManager.PlaySound(AudioClip.Create("ping", 800, 1, 8000, false), Vector3.zero, 0.5f);
            Assert.Equal(0.8f, shot.volume, 4);
            UnityEngine.Object.Destroy(shot.gameObject);
            UT_AudioClipHandler button = UnityEngine.Object.FindObjectOfType<UT_AudioClipHandler>();
            button.PlaySound("button_press", 0.5f);
            Assert.Equal(0.8f, button.source.volume, 4);
        }

        [Fact]
        public void EchoHidesOnlyForTenMinutesAndIsLoudOnlyWhilePicked()
        {
            Start("evrovia_echo");
            // Ten minutes (600 s) pass before the roach spawns, so it must stay visible.
            FrameDriver.Run(600f, 10f);
            GameObject roach = Spawn("Denizen_Roach", new Vector3(0f, 0f, 6f));
            FrameDriver.Run(1.1f);
            Assert.All(roach.GetComponentsInChildren<Renderer>(true), r => Assert.True(r.enabled));
            // With the run ended and Host.Pick called, a 0.5 request stays at 0.5.
            Host.EndRun();
            Host.Pick();
            AudioSource shot = AudioManager.PlaySound(AudioClip.Create("ping", 800, 1, 8000, false), Vector3.zero, 0.5f);
            Assert.Equal(0.5f, shot.volume);
            UnityEngine.Object.Destroy(shot.gameObject);
        }

        [Fact]
        public void MyopiaBlursUntilFocusedAndTeleportsAfterEightSeconds()
        {
            ENT_Player player = Start("evrovia_myopia");
            BaseCRTEffect crt = Camera.main.GetComponent<BaseCRTEffect>();
            FrameDriver.Frame();
            Assert.True(crt.blurWeight >= 0.55f);
            Vector3 from = player.transform.position;
            FrameDriver.HoldKey(KeyCode.F, true);
            FrameDriver.Run(4f);
            // Four seconds of holding F clear the blur and drain grip from 10 to 8, 0.5 per second
            // given the 10 the paused test sees, without moving the player.
            Assert.Equal(0f, crt.blurWeight);
            Assert.Equal(8f, player.GetLowestGripStrength(), 1);
            Assert.Equal(from, player.transform.position);
            // At 8.05 s held in total the player moves 14 units along z, leaving one charge.
            FrameDriver.Run(4.05f);
            Vector3 moved = player.transform.position - from;
            Assert.Equal(14f, moved.z, 2);
            Assert.True(Logged("Myopia: teleported after 8s focus, 1 charge(s) left."));
        }

        [Fact]
        public void MyopiaTeleportsTwiceARunAndNotWhilePausedOrAfterALetGo()
        {
            ENT_Player player = Start("evrovia_myopia");
            BaseCRTEffect crt = Camera.main.GetComponent<BaseCRTEffect>();
            // Held while paused, nine seconds change nothing, so focus time runs only while
            // unpaused.
            FrameDriver.HoldKey(KeyCode.F, true);
            CL_GameManager.gMan.Pause();
            FrameDriver.Run(9f);
            Assert.Equal(0.55f, crt.blurWeight);
            Assert.Equal(10f, player.GetLowestGripStrength());
            CL_GameManager.gMan.UnPause();
            Assert.False(Logged("Myopia: teleported"));

            // Two six-second holds split by a one-frame let-go make twelve seconds but no
            // teleport, so letting go restarts the count.
            FrameDriver.Run(6f);
            FrameDriver.HoldKey(KeyCode.F, false);
            FrameDriver.Frame();
            FrameDriver.HoldKey(KeyCode.F, true);
            FrameDriver.Run(6f);
            Assert.False(Logged("Myopia: teleported"));
            FrameDriver.HoldKey(KeyCode.F, false);
            FrameDriver.Frame();
            FrameDriver.HoldKey(KeyCode.F, true);
            // Grip is refilled before each 8.05 s hold; three full holds still give only two
            // teleports in the run.
            for (int i = 0; i < 3; i++)
            {
                foreach (Hand h in player.hands) h.gripStrength = player.maxGripStrength;
                FrameDriver.Run(8.05f);
            }
            Assert.Equal(2, Log.Count(l => l.Contains("Myopia: teleported")));
        }

        [Fact]
        public void BackflipTurnsTheCameraOneFullFlipBackwardsPerJump()
        {
            Start("evrovia_backflip");
            Transform cam = Camera.main.transform;
            FrameDriver.PressKey(KeyCode.Space);
            var forward = new List<Vector3>();
            for (int i = 0; i < 12; i++)
            {
                // A jump while the flip runs does not start it over.
                if (i == 5) FrameDriver.PressKey(KeyCode.Space);
                FrameDriver.Frame();
                forward.Add(cam.forward);
            }
            // A backward flip turns the view up first, then behind (z near -1), then down.
            int up = forward.FindIndex(f => f.y > 0.7f);
            int behind = forward.FindIndex(f => f.z < -0.9f);
            int down = forward.FindIndex(f => f.y < -0.7f);
            Assert.True(up >= 0 && up < behind && behind < down, string.Join(" ", forward));
            // By the twelfth frame the view faces +z again: one full turn and no second flip.
            Assert.Equal(1f, forward[11].z, 4);
        }

        [Fact]
        public void PacifismDestroysHammersAndGunsWhenTheySpawn()
        {
            Start("evrovia_pacifism");
            // One frame after spawning, the hammer and handgun are gone and the food bar stays;
            // the == null checks rely on UnityEngine.Object reporting destroyed objects as null.
            GameObject hammer = UnityEngine.Object.Instantiate(CL_AssetManager.GetItemObjectPrefab("Item_Hammer").gameObject);
            GameObject gun = UnityEngine.Object.Instantiate(CL_AssetManager.GetItemObjectPrefab("Item_Handgun").gameObject);
            GameObject bar = UnityEngine.Object.Instantiate(CL_AssetManager.GetItemObjectPrefab("Item_Food_Bar").gameObject);
            FrameDriver.Frame();
            Assert.True(hammer == null && gun == null);
            Assert.True(bar != null);
            Assert.True(Logged("Pacifism: removed Hammer") && Logged("Pacifism: removed Handgun"));
        }
    }
}
