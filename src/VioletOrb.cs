/*
 * Drives the sky-disc bindings. Begin picks Holly over Light From The Violet when both are active.
 * It builds an invisible tracker sphere, an emissive disc with a downward spot light, and an omen
 * texture, and records the scene's ambient light. Update keeps both objects 35 m over the player
 * each frame and times how long that point stays in the camera viewport; from that it ramps the
 * omen value that tints ambient light, toggles a speed and climb buff, plays a one-shot sound and
 * deals periodic damage. End restores the ambient light, removes the buff and destroys the created
 * objects, material, texture and decoded clip.
 */
using System;
using System.IO;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace BrisaVio
{
    /// <summary>
    /// Awake publishes the component as Instance; its effects run only between Begin and End, while
    /// _active is true.
    /// </summary>
    internal class VioletOrb : MonoBehaviour
    {
        private const float DamagePerSecond = 0.2f;
        // The disc floats 35 m above the player (a thin, wide cylinder).
        private const float Height = 35f;
        private const float DiscDiameter = 40f;

        internal static VioletOrb Instance;
        internal static bool ClimbPenalty;

        private GameObject _detect;
        private GameObject _disc;
        private Renderer _discRenderer;
        private Renderer _detectRenderer;
        private Light _light;
        private ENT_Player _player;
        private bool _active;
        // Which overlay-family binding this instance drives, and its display name.
        private string _bindingId = "evrovia_light_from_the_violet";
        private string _display = "Light From The Violet";
        private bool _holly;
        /// <summary>
        /// Unscaled time before which no further damage tick is dealt.
        /// </summary>
        private float _nextDamage;
        private bool _penaltyApplied;
        private FieldInfo _speedField, _sprintField;
        /// <summary>
        /// -1 marks that no base value is recorded; End resets both to that marker.
        /// </summary>
        private float _baseSpeed = -1f, _baseSprint = -1f;

        // Looking at the disc >= 0.2s, then a hostile omen suffuses the view.
        private Texture2D _omenTexture;
        internal float Omen { get { return _omen; } }
        internal Texture2D OmenTexture { get { return _omenTexture; } }
        /// <summary>
        /// Runs from 0 to 1; Update moves it toward a target at 0.9 per second and ApplyOmen reads
        /// it.
        /// </summary>
        private float _omen;
        private Color _originalAmbient;
        private float _originalAmbientIntensity;
        private bool _ambientCaptured;
        /// <summary>
        /// -1 while no sighting timer runs, otherwise the unscaled time the current sighting
        /// started counting.
        /// </summary>
        private float _inViewSince = -1f;
        /// <summary>
        /// Unscaled time before which a new sighting timer may not start.
        /// </summary>
        private float _cooldownUntil;
        private bool _omenActive;
        private float _omenStart;
        private bool _omenSoundPlayed;
        private AudioSource _audio;
        private AudioClip _omenClip;
        /// <summary>
        /// Keeps EnsureClip from searching more than once per run; End clears it.
        /// </summary>
        private bool _clipSearched;

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Does nothing if already active or if neither binding is on. When both are on, Holly
        /// wins, which decides the texture, sound, ambient tint and log name.
        /// </summary>
        internal void Begin(ENT_Player player)
        {
            if (_active) return;
            bool holly = BindingState.IsActive("evrovia_holly");
            bool violet = BindingState.IsActive("evrovia_light_from_the_violet");
            if (!holly && !violet) return;
            _holly = holly;
            _bindingId = holly ? "evrovia_holly" : "evrovia_light_from_the_violet";
            _display = holly ? "Holly" : "Light From The Violet";
            try
            {
                _active = true;
                _player = player;
                BuildDetectionSphere();
                BuildDisc();
                BuildOmenTexture();
                // The ambient colour and intensity are recorded before any Update tints them, so
                // ApplyOmen has an untinted base to blend from and End has values to restore.
                _originalAmbient = RenderSettings.ambientLight;
                _originalAmbientIntensity = RenderSettings.ambientIntensity;
                _ambientCaptured = true;
                WKLog.Info(_display + ": detector + " + DiscDiameter + "m disc placed " + Height + "m above the player.");
            }
            catch (Exception e) { WKLog.Warn("Violet orb failed: " + e.Message); }
        }

        /// <summary>
        /// Scaled to 6 units with its collider removed and renderer hidden, so it neither blocks
        /// physics nor shows; Update only moves it, and its existence gates Update.
        /// </summary>
        private void BuildDetectionSphere()
        {
            _detect = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            _detect.name = "EvroviaVioletDetector";
            _detect.transform.localScale = Vector3.one * 6f;
            var col = _detect.GetComponent<Collider>();
            if (col != null) UnityEngine.Object.Destroy(col);
            _detectRenderer = _detect.GetComponent<Renderer>();
            if (_detectRenderer != null) _detectRenderer.enabled = false;
        }

        private void BuildDisc()
        {
            // Unity's cylinder primitive is 1 unit wide and 2 tall, so the scale below gives a 40
            // m disc about 0.06 m thick.
            _disc = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            _disc.name = "EvroviaVioletDisc";
            // Thin and wide — a large glowing disc hanging in the sky.
            _disc.transform.localScale = new Vector3(DiscDiameter, 0.03f, DiscDiameter);
            var col = _disc.GetComponent<Collider>();
            if (col != null) UnityEngine.Object.Destroy(col);

            _discRenderer = _disc.GetComponent<Renderer>();
            if (_discRenderer != null)
            {
                // Copy the primitive's default material, then make it white and brightly emissive.
                var source = _discRenderer.sharedMaterial;
                // Copying keeps the edits off the shared default material; Standard is used when
                // the primitive has none.
                var mat = source != null ? new Material(source) : new Material(Shader.Find("Standard"));
                if (mat.HasProperty("_Color")) mat.color = Color.white;
                if (mat.HasProperty("_EmissionColor"))
                {
                    mat.EnableKeyword("_EMISSION");
                    mat.SetColor("_EmissionColor", Color.white * 3f);
                    mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
                }
                // 2000 is Unity's opaque Geometry queue, and depth writes let the disc hide what
                // lies behind it.
                mat.renderQueue = 2000;
                if (mat.HasProperty("_ZWrite")) mat.SetInt("_ZWrite", 1);
                _discRenderer.material = mat;
                _discRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                _discRenderer.receiveShadows = false;
            }

            // A real spot light pointing down from the disc.
            var lightObj = new GameObject("EvroviaVioletLight");
            lightObj.transform.SetParent(_disc.transform, false);
            // A spot light shines along its local +Z; a 90° X rotation turns that straight down,
            // and a range equal to Height lets the 60° cone reach the player's level.
            lightObj.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            _light = lightObj.AddComponent<Light>();
            _light.type = LightType.Spot;
            _light.range = Height;
            _light.spotAngle = 60f;
            _light.intensity = 4f;
            _light.color = Color.white;
            _light.shadows = LightShadows.Soft;
        }

        /// <summary>
        /// Each step checks or resets its own state, so calling End when nothing was built only
        /// resets fields.
        /// </summary>
        internal void End()
        {
            _active = false;
            ClimbPenalty = false;
            _omen = 0f;
            _omenActive = false;
            _omenSoundPlayed = false;
            _inViewSince = -1f;
            _cooldownUntil = 0f;
            // Removes the buff only if it was applied, because ApplyPenalty ignores a repeated
            // state.
            ApplyPenalty(false);
            _baseSpeed = _baseSprint = -1f;
            _clipSearched = false;
            // Only the clip decoded from the embedded wav is this run's own; a game clip stays.
            if (_omenClip != null && _omenClip.name == "evrovia_omen") UnityEngine.Object.Destroy(_omenClip);
            _omenClip = null;
            if (_omenTexture != null) UnityEngine.Object.Destroy(_omenTexture);
            _omenTexture = null;
            if (_ambientCaptured)
            {
                try
                {
                    RenderSettings.ambientLight = _originalAmbient;
                    RenderSettings.ambientIntensity = _originalAmbientIntensity;
                }
                catch { }
                _ambientCaptured = false;
            }
            if (_detect != null) { UnityEngine.Object.Destroy(_detect); _detect = null; }
            // The renderer holds the material copied in BuildDisc, which destroying the GameObject
            // would not free, so it is destroyed first; the spot light is a child of the disc and
            // goes with it.
            if (_discRenderer != null) UnityEngine.Object.Destroy(_discRenderer.sharedMaterial);
            if (_disc != null) { UnityEngine.Object.Destroy(_disc); _disc = null; }
        }

        // --- Omen overlay texture: pale violet vignette, denser at the edges ---
        private void BuildOmenTexture()
        {
            // Holly uses the embedded image; if that fails, and always for the violet binding, a
            // 256×256 vignette is generated.
            if (_holly)
            {
                var hollyTex = LoadEmbeddedTexture("BrisaVio.images.omen_holly.png");
                if (hollyTex != null)
                {
                    _omenTexture = hollyTex;
                    WKLog.Info("Holly: omen overlay uses the embedded image.");
                    return;
                }
                WKLog.Warn("Holly: omen image missing, falling back to the violet omen.");
            }
            const int size = 256;
            _omenTexture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            var pixels = new Color[size * size];
            // The fixed seed gives the same grain pattern on every build.
            System.Random rng = new System.Random(1337);
            for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
            {
                float u = (x + 0.5f) / size * 2f - 1f;   // -1..1
                float v = (y + 0.5f) / size * 2f - 1f;
                // d is the distance from the texture centre: about 0 in the middle, about 1 at an
                // edge midpoint, about 1.41 in a corner.
                float d = Mathf.Sqrt(u * u + v * v);
                // Stronger near edges, bottom-heavy: the omen "wells up behind the player".
                float edge = Mathf.Clamp01((d - 0.55f) / 0.45f);
                float lower = Mathf.Clamp01((v - 0.05f) / 1.05f);
                // Example: the centre (d 0, v 0) gets a = 0. At u 1, v 0, edge is 1, so a = 0.85.
                // At u 0, v 1, lower is 0.95/1.05 ≈ 0.90, so a = 0.85 + 0.50, clamped to 1.
                float a = Mathf.Clamp01(edge * 0.85f + lower * 0.55f);
                // Light grain on the opacity and a slight shift of red and green.
                float grain = (float)rng.NextDouble() - 0.5f;              // -0.5..0.5
                // Grain of ±0.5 scales alpha by up to ±17.5% and shifts it by up to ±0.025; a 0.85
                // pixel with grain 0.5 becomes 0.85×1.175+0.025 ≈ 1.02, clamped to 1.
                a = Mathf.Clamp01(a * (1f + grain * 0.35f) + grain * 0.05f);
                float streak = grain * 0.05f;
                pixels[y * size + x] = new Color(
                    Mathf.Clamp01(0.84f + streak), Mathf.Clamp01(0.8f + streak), 1f, a);
            }
            _omenTexture.SetPixels(pixels);
            _omenTexture.Apply();
            // Keeps the texture from being freed by unused-asset cleanup while the effect holds
            // it; End destroys it explicitly.
            _omenTexture.hideFlags = HideFlags.DontUnloadUnusedAsset;
        }

        /// <summary>
        /// Does nothing until Begin has recorded the original ambient, then blends from those
        /// originals by _omen. With _omen 0.5, the colour moves 40% of the way to the target, and
        /// an original intensity of 1.0 becomes 1.2; an intensity already above 1.4 is never
        /// lowered.
        /// </summary>
        private void ApplyOmen()
        {
            if (!_ambientCaptured) return;
            try
            {
                // Pale violet (or white for Holly) ambience over a bright, undarkened base,
                // pushed up as the omen builds.
                Color target = _holly
                    ? Color.white
                    : new Color(0.86f, 0.82f, 1.0f);
                RenderSettings.ambientLight = Color.Lerp(_originalAmbient, target, _omen * 0.8f);
                RenderSettings.ambientIntensity = Mathf.Lerp(
                    _originalAmbientIntensity, Mathf.Max(_originalAmbientIntensity, 1.4f), _omen);
            }
            catch { }
        }

        /// <summary>
        /// Loads the clip on first use and adds one 2D AudioSource to this object, reused
        /// afterwards, then plays the clip as a one-shot at 0.85 volume. A missing clip just skips
        /// the sound.
        /// </summary>
        private void PlayOmenSound()
        {
            try
            {
                EnsureClip();
                if (_omenClip == null) return;
                if (_audio == null)
                {
                    _audio = gameObject.AddComponent<AudioSource>();
                    _audio.spatialBlend = 0f;
                    _audio.playOnAwake = false;
                }
                _audio.PlayOneShot(_omenClip, 0.85f);
            }
            catch (Exception e) { WKLog.Warn("Omen sound failed: " + e.Message); }
        }

        // Uses an embedded menu sound effect; only falls back to a game
        // clip matching an exert/breath keyword if the embedded clip cannot be loaded.
        private void EnsureClip()
        {
            if (_clipSearched) return; // search once; retrying every frame would spam this noisy Unity API
            // Set before searching so a failed load or empty search is not repeated until End
            // clears the flag.
            _clipSearched = true;
            _omenClip = LoadEmbeddedWav(_holly
                ? "BrisaVio.holly.wav"   // Holly: its own sound
                : "BrisaVio.omen.wav");  // Light From The Violet: the hostile menu SFX
            if (_omenClip != null) { WKLog.Info(_display + ": omen sound uses the embedded clip."); return; }
            string[] keywords = { "exhaust", "tired", "gasp", "breath", "pant", "stamina", "grip", "strain" };
            // Returns every loaded clip, not only those in a scene; the first whose lower-cased
            // name contains any keyword is taken.
            var all = Resources.FindObjectsOfTypeAll<AudioClip>();
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < all.Length; i++)
            {
                AudioClip c = all[i];
                if (c == null || string.IsNullOrEmpty(c.name)) continue;
                string n = c.name.ToLowerInvariant();
                for (int k = 0; k < keywords.Length; k++)
                    if (n.Contains(keywords[k]))
                    {
                        _omenClip = c;
                        WKLog.Info("Omen sound: using clip '" + c.name + "'.");
                        return;
                    }
                // Names of non-matching clips are collected for the warning, and collection stops
                // once the list passes about 400 characters.
                if (sb.Length < 400)
                {
                    if (sb.Length > 0) sb.Append(", ");
                    sb.Append(c.name);
                }
            }
            WKLog.Warn("Omen sound: no matching clip found. Loaded clips: " + sb);
        }

        // Loads an image embedded in this mod DLL as a texture (the omen image and the binding icons).
        internal static Texture2D LoadEmbeddedTexture(string resourceName)
        {
            try
            {
                var asm = Assembly.GetExecutingAssembly();
                using (Stream stream = asm.GetManifestResourceStream(resourceName))
                {
                    if (stream == null) return null;
                    // The loop refills until the buffer is full because Read may return fewer
                    // bytes than asked; a zero read stops early and leaves the tail zeroed.
                    byte[] bytes = new byte[(int)stream.Length];
                    int off = 0;
                    while (off < bytes.Length)
                    {
                        int read = stream.Read(bytes, off, bytes.Length - off);
                        if (read <= 0) break;
                        off += read;
                    }
                    // The 2×2 size is a placeholder: LoadImage resizes the texture to the decoded
                    // image, and if it returns false the texture is destroyed and null returned.
                    var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    if (!ImageConversion.LoadImage(tex, bytes))
                    {
                        UnityEngine.Object.Destroy(tex);
                        return null;
                    }
                    tex.hideFlags = HideFlags.DontUnloadUnusedAsset;
                    return tex;
                }
            }
            catch (Exception e)
            {
                WKLog.Warn("Embedded texture " + resourceName + " failed: " + e.Message);
                return null;
            }
        }

        // Decodes the embedded menu sound effect (16-bit PCM .wav) into an AudioClip.
        private static AudioClip LoadEmbeddedWav(string resourceName)
        {
            try
            {
                var asm = Assembly.GetExecutingAssembly();
                using (Stream stream = asm.GetManifestResourceStream(resourceName))
                {
                    if (stream == null) return null;
                    byte[] bytes = new byte[(int)stream.Length];
                    int off = 0;
                    while (off < bytes.Length)
                    {
                        int read = stream.Read(bytes, off, bytes.Length - off);
                        if (read <= 0) break;
                        off += read;
                    }
                    // 44 bytes is the size of a canonical WAVE header with fmt and data chunks.
                    if (bytes.Length < 44) return null;
                    // Walk the RIFF chunks rather than trusting a fixed 44-byte header.
                    int channels = 1, rate = 44100, bits = 16, dataOffset = -1, dataSize = 0;
                    // Chunks start at byte 12, after the RIFF id, the file size and the WAVE tag;
                    // each chunk is a 4-byte id followed by a 4-byte little-endian size.
                    int p = 12;
                    while (p + 8 <= bytes.Length)
                    {
                        string chunk = System.Text.Encoding.ASCII.GetString(bytes, p, 4);
                        int size = BitConverter.ToInt32(bytes, p + 4);
                        if (chunk == "fmt ")
                        {
                            // The chunk body starts at p+8, so channels, sample rate and bits per
                            // sample sit 2, 4 and 14 bytes into it.
                            channels = BitConverter.ToInt16(bytes, p + 10);
                            rate = BitConverter.ToInt32(bytes, p + 12);
                            bits = BitConverter.ToInt16(bytes, p + 22);
                        }
                        else if (chunk == "data")
                        {
                            dataOffset = p + 8;
                            // Clamped to the bytes actually present, so a truncated file gives a
                            // shorter clip rather than reading past the end.
                            dataSize = Math.Min(size, bytes.Length - dataOffset);
                            break;
                        }
                        // A negative size would move the cursor backwards, so parsing stops.
                        if (size < 0) break;
                        // Chunk bodies are padded to even length: a 17-byte chunk advances p by 8
                        // + 17 + 1 = 26.
                        p += 8 + size + (size & 1);
                    }
                    // If no fmt chunk comes before data, the defaults (mono, 44100 Hz, 16 bits)
                    // apply; any other bit depth is rejected.
                    if (dataOffset < 0 || dataSize <= 0 || bits != 16) // wav is 16-bit PCM
                    {
                        WKLog.Warn("Omen sound: unsupported wav (bits=" + bits + ").");
                        return null;
                    }
                    int sampleCount = dataSize / 2;
                    float[] samples = new float[sampleCount];
                    for (int i = 0; i < sampleCount; i++)
                    {
                        short s = BitConverter.ToInt16(bytes, dataOffset + i * 2);
                        // Dividing by 32768 maps -32768..32767 to -1 to just under 1. Samples stay
                        // interleaved, the layout AudioClip.SetData takes, and an odd trailing
                        // byte is dropped.
                        samples[i] = s / 32768f;
                    }
                    // The clip length counts frames per channel: 88200 stereo samples give 44100
                    // frames, one second at 44100 Hz.
                    int lengthSamples = sampleCount / Math.Max(1, channels);
                    // This name is how End tells a decoded clip from a game clip picked by the
                    // keyword search.
                    var clip = AudioClip.Create("evrovia_omen", lengthSamples, channels, rate, false);
                    clip.SetData(samples, 0);
                    return clip;
                }
            }
            catch (Exception e)
            {
                WKLog.Warn("Omen sound: embedded wav failed: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Uses unscaled time throughout, so timers ignore Time.timeScale. An exception clears
        /// _active and stops the effect; the built objects remain until End.
        /// </summary>
        private void Update()
        {
            if (!_active || _player == null || _detect == null) return;
            try
            {
                Camera cam = Camera.main;
                if (cam == null) return;

                // The sphere is an invisible tracker; the disc hangs 35 m above the player
                // at the same spot and is the thing that actually glows.
                Vector3 target = _player.transform.position + Vector3.up * Height;
                _detect.transform.position = target;
                if (_disc != null) _disc.transform.position = target;

                // Viewport x and y run 0..1 across the screen and z is depth in front of the
                // camera; the 0.02 margin counts points just off-screen as in range.
                Vector3 vp = cam.WorldToViewportPoint(target);
                bool inRange = vp.z > 0f && vp.x > -0.02f && vp.x < 1.02f && vp.y > -0.02f && vp.y < 1.02f;

                // "Visible" also requires the camera to be pitched upward enough.
                bool upward = cam.transform.forward.y > 0.15f;
                bool visible = inRange && upward;

                if (inRange)
                {
                    // The timer starts only after the cooldown. A glimpse from t=10.0 to 10.1 sets
                    // a cooldown to 10.6, so a re-sighting at 10.3 starts timing at 10.6 and
                    // activates the omen at 10.8.
                    if (_inViewSince < 0f && Time.unscaledTime >= _cooldownUntil) _inViewSince = Time.unscaledTime;
                    // Activation needs only the viewport test, not the upward pitch; pitch decides
                    // strength, penalty and damage.
                    if (!_omenActive && _inViewSince >= 0f && Time.unscaledTime - _inViewSince >= 0.2f)
                    {
                        _omenActive = true;
                        _omenStart = Time.unscaledTime;
                        _omenSoundPlayed = false;
                    }
                }
                else
                {
                    // Out of the viewport: clear the omen and start a cooldown so a brief
                    // glimpse does nothing — repeated flicks stay inert.
                    if (_inViewSince >= 0f || _omenActive) _cooldownUntil = Time.unscaledTime + 0.5f;
                    _inViewSince = -1f;
                    _omenActive = false;
                    _omenSoundPlayed = false;
                }

                // Full strength while visible, weaker otherwise; fades out once cancelled.
                float target01 = _omenActive ? (visible ? 1f : 0.6f) : 0f;
                // At 0.9 per second the omen takes about 1.1 s to go from 0 to 1, about 0.67 s to
                // reach 0.6, and about 1.1 s to fade from 1 to 0.
                _omen = Mathf.MoveTowards(_omen, target01, Time.unscaledDeltaTime * 0.9f);
                ApplyOmen();

                // Movement penalty while the disc is visible.
                ApplyPenalty(visible);

                // Omen sound attaches to the overlay starting, once it has run for a moment.
                bool omenLive = _omenActive && (Time.unscaledTime - _omenStart) >= 0.5f;
                if (omenLive && !_omenSoundPlayed) { _omenSoundPlayed = true; PlayOmenSound(); }

                // Damage only while the omen is live and the disc is visible.
                if (omenLive && visible && Time.unscaledTime >= _nextDamage)
                {
                    // Ticks come at least one second apart, each dealing DamagePerSecond through
                    // RunTimers.ApplyDamage.
                    _nextDamage = Time.unscaledTime + 1f;
                    RunTimers.ApplyDamage(_player, DamagePerSecond);
                }
            }
            catch (Exception e) { WKLog.Warn("Violet orb update failed: " + e.Message); _active = false; }
        }

        /// <summary>
        /// Casts a ray from the camera toward the orb on all layers, ignoring triggers and stopping
        /// 0.3 m short of it. A hit on anything under the player's root counts as clear, and any
        /// exception counts as not occluded.
        /// </summary>
        private bool IsOccluded(Camera camera, Vector3 orbPosition)
        {
            try
            {
                Vector3 origin = camera.transform.position;
                Vector3 toOrb = orbPosition - origin;
                float dist = toOrb.magnitude;
                if (dist < 0.6f) return false; // the orb is right on top of the camera
                RaycastHit hit;
                if (!Physics.Raycast(origin, toOrb.normalized, out hit, dist - 0.3f, ~0, QueryTriggerInteraction.Ignore))
                    return false;
                Transform hitRoot = hit.collider.transform.root;
                if (_player != null && hitRoot == _player.transform.root) return false;
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Acts only when the requested state differs from the last one, so BuffService gets one
        /// Apply per sighting and one Remove per loss rather than a call every frame. Both -0.7
        /// modifiers sit under one buff key, which Remove clears.
        /// </summary>
        private void ApplyPenalty(bool penalty)
        {
            if (_penaltyApplied == penalty) return;
            _penaltyApplied = penalty;
            if (penalty)
                BuffService.Apply(_player, "evrovia_violet_penalty",
                    new[] { BuffIds.AddSpeed, BuffIds.AddClimb }, new[] { -0.7f, -0.7f }, 99999f);
            else
                BuffService.Remove(_player, "evrovia_violet_penalty");
        }

        /// <summary>
        /// Walks the type and then its base types with DeclaredOnly, because GetField does not
        /// return private fields declared on a base class. The match nearest the given type wins,
        /// and null means no match.
        /// </summary>
        private static FieldInfo FindField(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            return null;
        }
    }

    /// <summary>
    /// Buff key strings passed to BuffService; this file uses AddSpeed and AddClimb.
    /// </summary>
    internal static class BuffIds
    {
        public const string AddSpeed = "addSpeed";
        public const string AddGroundedSpeed = "addGroundedSpeed";
        public const string DivideSpeed = "divideSpeed";
        public const string AddSlow = "addSlow";
        public const string AddJump = "addJump";
        public const string AddJumpBoost = "addJumpBoost";
        public const string AddExtraJumps = "addExtraJumps";
        public const string AddClimb = "addClimb";
        public const string AddGravity = "addGravity";
        public const string AddReach = "addReach";
        public const string AddStamina = "addStamina";
        public const string AddStaminaRegen = "addStaminaRegen";
        public const string DivideStamina = "divideStamina";
        public const string AddGripStrength = "addGripStrength";
        public const string LimitGripStrength = "limitGripStrength";
        public const string GripResist = "gripResist";
        public const string DamageResist = "damageResist";
        public const string MassSpeedMult = "massSpeedMult";
        public const string SlowTime = "slowTime";
        public const string Freezing = "freezing";
    }
}
