// Jobs 18-22: the shared parts: sounds, the session log, safe-area fitting, loading dots, the ball.
using System.Collections.Generic;
using System.IO;
using ElroDex.Core;
using ElroDex.Dash;
using ElroDex.JalveLin;
using ElroDex.Managers;
using UnityEngine;
using Xunit;

namespace ElroDex.Tests
{
    /// <summary>
    /// Tests start the game or load a scene built in code, step frames by hand with RunFrame,
    /// RunFor and RunUntil, and then check the objects found by path.
    /// </summary>
    public class PartsTests : GameTest
    {
        public PartsTests(ServerFixture server) : base(server) { }

        [Fact]
        public void SoundManager_plays_one_click_a_frame_and_stops_only_its_own_spinner()
        {
            StartGame();
            EngineHost.RunFrame();
            AudioSource source = Find("SoundManager").GetComponent<AudioSource>();
            // Counts are taken relative to what was already played during start-up, so sounds
            // played before the test don't change the check.
            int before = source.oneShots.Count;
            SoundManager.instance.PlayClick();
            SoundManager.instance.PlayClick();
            // Two clicks in one frame add only one one-shot; the second click is dropped until a
            // new frame starts.
            Assert.Equal(before + 1, source.oneShots.Count);
            EngineHost.RunFrame();
            SoundManager.instance.PlayClick();
            Assert.Equal(before + 2, source.oneShots.Count);
            Assert.Equal("Click", source.oneShots[before].name);

            SoundManager.instance.PlaySpinner();
            // The built-in spinner plays as a looping clip on the same source, and StopSpinner
            // ends both the playback and the looping.
            Assert.True(source.isPlaying && source.loop);
            Assert.Equal("Spinner", source.clip.name);
            SoundManager.instance.StopSpinner();
            Assert.False(source.isPlaying || source.loop);

            AudioClip custom = AudioClip.Create("WheelSpin", 4410, 1, 44100, false);
            SoundManager.instance.PlayCustomSpinner(custom);
            // StopSpinner does not end a custom spinner clip; only StopCustomSpinner, given that
            // same clip, stops it.
            SoundManager.instance.StopSpinner();
            Assert.True(source.isPlaying && source.loop);
            SoundManager.instance.StopCustomSpinner(custom);
            Assert.False(source.isPlaying || source.loop);
        }

        [Fact]
        public void GameLog_appends_to_the_session_log_and_rotates_it_past_512_KB()
        {
            StartGame();
            string log = Path.Combine(DataDir, "session_log.txt");
            GameLog.Log("first line");
            // TrimEnd drops the trailing line ending so that EndsWith can match the " | first
            // line" part after the entry's prefix.
            Assert.EndsWith(" | first line", File.ReadAllText(log).TrimEnd());

            // 600 KB of filler takes the file past the 512 KB limit, so the next Log call has to
            // rotate it.
            File.AppendAllText(log, new string('x', 600 * 1024));
            GameLog.Log("after rotation");
            // The old contents, filler included, now sit in session_log.txt.1, and the live file
            // holds just the new entry.
            Assert.True(new FileInfo(log + ".1").Length > 600 * 1024);
            string[] lines = File.ReadAllLines(log);
            Assert.Single(lines);
            Assert.EndsWith(" | after rotation", lines[0]);
        }

        [Fact]
        public void SafeAreaFitter_fits_the_panel_to_the_safe_area_again_when_the_screen_changes()
        {
            StartGame();
            EngineHost.RunFrame();
            // After one frame the Splash panel's anchors span 0..1 and its offsets are zero.
            var panel = (RectTransform)Find("Canvas/Splash").transform;
            Assert.Equal(Vector2.zero, panel.anchorMin);
            Assert.Equal(Vector2.one, panel.anchorMax);
            Assert.Equal(Vector2.zero, panel.offsetMin);
            Assert.Equal(Vector2.zero, panel.offsetMax);

            // The anchors are moved to the centre so that the re-fit after the resolution change
            // can be seen.
            panel.anchorMin = new Vector2(0.5f, 0.5f);
            panel.anchorMax = new Vector2(0.5f, 0.5f);
            try
            {
                // Only the screen size changes here, and the next frame has to put the anchors
                // back to 0..1.
                Screen.SetResolution(1280, 720, FullScreenMode.Windowed);
                EngineHost.RunFrame();
                Assert.Equal(Vector2.zero, panel.anchorMin);
                Assert.Equal(Vector2.one, panel.anchorMax);
            }
            finally
            {
                // The screen is shared by every test, so it is set back to 1920x1080 even when an
                // assertion fails.
                Screen.SetResolution(1920, 1080, FullScreenMode.Windowed);
            }
        }

        [Fact]
        public void Loading_page_animates_its_dots_while_shown()
        {
            ToLoginPage();
            const string text = "Canvas/Loading/LoadingText";
            DashManager.instance.SetLoadingVisible(true);
            var seen = new HashSet<string>();
            // Each frame's text is collected until three different texts have been seen or 2
            // seconds pass; the next assertion then requires exactly these three dot counts.
            EngineHost.RunUntil(() => { seen.Add(Text(text)); return seen.Count == 3; }, 2f);
            Assert.Equal(new HashSet<string> { "Loading.", "Loading..", "Loading..." }, seen);
            Assert.True(Shown(text));

            DashManager.instance.SetLoadingVisible(false);
            // Hiding deactivates the text's own object, which is checked with activeSelf.
            Assert.False(Find(text).activeSelf);
        }

        [Fact]
        public void Ball_spins_cross_fades_its_textures_and_comes_to_rest()
        {
            // The scene is a sphere with a Standard material and the rotate component, given three
            // 2x2 textures named Ball0 to Ball2.
            EngineHost.RegisterScene("Ball", () =>
            {
                GameObject sphere = new GameObject("Sphere");
                sphere.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
                SphereBallRotate rotate = sphere.AddComponent<SphereBallRotate>();
                // The texture array is written into the private _ballTextures field by its name.
                ElroDex.Player.Scenes.Set(rotate, "_ballTextures", new[] { new Texture2D(2, 2) { name = "Ball0" },
                    new Texture2D(2, 2) { name = "Ball1" }, new Texture2D(2, 2) { name = "Ball2" } });
            });
            EngineHost.LoadScene("Ball");
            EngineHost.RunFrame();
            GameObject ball = Find("Sphere");
            Renderer renderer = ball.GetComponent<Renderer>();
            float Angle() => ball.transform.localEulerAngles.y;
            // Material 0 carries the texture being shown and material 1 the one fading in over it;
            // only the alpha of _Color is read.
            float Alpha(int i) => renderer.sharedMaterials[i].GetColor("_Color").a;
            string Texture(int i) => renderer.sharedMaterials[i].GetTexture("_MainTex").name;
            Assert.Equal("Ball0", Texture(0));
            Assert.Equal(1f, Alpha(0));
            Assert.Equal(0f, Alpha(1));

            SphereBallRotate rotate = ball.GetComponent<SphereBallRotate>();
            // Once stopped, the ball keeps a y angle of exactly 0 over 0.2 seconds.
            rotate.StopSpin();
            EngineHost.RunFor(0.2f);
            Assert.Equal(0f, Angle());

            rotate.StartSpin();
            EngineHost.RunFor(0.5f);
            Assert.NotEqual(0f, Angle());
            // fading records that material 1 was seen part-way, with alpha between 0.05 and 0.95.
            // fadingIn stays true only if that alpha never drops from one frame to the next while
            // Ball0 is still the base. shown holds the previous frame's value.
            bool fading = false, fadingIn = true;
            float shown = 0f;
            Assert.True(EngineHost.RunUntil(() =>
            {
                if (Texture(0) == "Ball0") { fadingIn &= Alpha(1) >= shown; shown = Alpha(1); }
                fading |= Alpha(1) > 0.05f && Alpha(1) < 0.95f;
                // The wait ends once a partial fade has been seen and the base has become Ball1 at
                // full alpha, with 4 seconds allowed.
                return fading && Texture(0) == "Ball1" && Alpha(0) == 1f;
            }, 4f), "the cross-fade to the second texture");
            Assert.True(fadingIn, "the second texture fades in over the first");

            rotate.StopSpin();
            // Two seconds after StopSpin the ball must be at rest: the angle read then stays the
            // same for another 0.2 seconds, and the base material is opaque again.
            EngineHost.RunFor(2f);
            float rest = Angle();
            EngineHost.RunFor(0.2f);
            Assert.Equal(rest, Angle());
            Assert.Equal(1f, Alpha(0));
        }
    }
}
