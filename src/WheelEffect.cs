/*
 * Swaps the look of every scene CL_Button for a wheel prefab while the wheel binding is on. Begin
 * resolves CL_Button by name and takes the first vanilla entity prefab found for wheel, then
 * handwheel, then valve. Update then runs Replace every 2 seconds for 60 seconds. Replace hides
 * each unseen button's renderers and parents a prefab copy to it, recording the button in Replaced
 * so no button is done twice.
 */
using HarmonyLib;

namespace BrisaVio
{
    /// <summary>Displays a "wheel" prefab in place of every CL_Button in the (non-menu) scene.</summary>
    internal class WheelEffect : UnityEngine.MonoBehaviour
    {
        internal static WheelEffect Instance;

        private bool _active;
        private UnityEngine.GameObject _valvePrefab;
        private System.Type _buttonType;
        private float _next;
        private float _stopAt;

        /// <summary>
        /// Static and keyed by GameObject instance ID; Begin clears it so each run repeats the
        /// sweep.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<int> Replaced =
            new System.Collections.Generic.HashSet<int>();

        private void Awake() { Instance = this; }

        internal void Begin(ENT_Player player)
        {
            _active = BindingState.IsActive("evrovia_wheel_of_fortunate");
            _next = 0f;
            // The 60 s window is set even when the binding is off.
            _stopAt = UnityEngine.Time.unscaledTime + 60f; // a one-time replace sweep, not forever
            Replaced.Clear();
            if (!_active) return;
            _buttonType = AccessTools.TypeByName("CL_Button");
            if (_buttonType == null) { WKLog.Warn("Wheel: CL_Button not found."); _active = false; return; }
            _valvePrefab = VanillaAssets.FindPrefab(VanillaAssets.Entities(), "wheel");
            if (_valvePrefab == null) _valvePrefab = VanillaAssets.FindPrefab(VanillaAssets.Entities(), "handwheel");
            if (_valvePrefab == null) _valvePrefab = VanillaAssets.FindPrefab(VanillaAssets.Entities(), "valve");
            WKLog.Info("Wheel: valve prefab = " + (_valvePrefab == null ? "<none>" : _valvePrefab.name));
        }

        internal void End() { _active = false; }

        private void Update()
        {
            // Runs at most once per 2 s and never after _stopAt; a failure turns the effect off.
            if (!_active || UnityEngine.Time.unscaledTime < _next || UnityEngine.Time.unscaledTime > _stopAt) return;
            _next = UnityEngine.Time.unscaledTime + 2f;
            try { Replace(); } catch (System.Exception e) { WKLog.Warn("Wheel failed: " + e.Message); _active = false; }
        }

        private void Replace()
        {
            if (_valvePrefab == null) return;
            // FindObjectsOfTypeAll also returns inactive objects and assets, hence the null and
            // scene checks below.
            var objs = UnityEngine.Resources.FindObjectsOfTypeAll(_buttonType);
            int replaced = 0;
            for (int i = 0; i < objs.Length; i++)
            {
                var comp = objs[i] as UnityEngine.Component; // runtime Component -> Unity null test
                if (comp == null) continue;
                if (!comp.gameObject.scene.IsValid()) continue; // skip prefabs
                int id = comp.gameObject.GetInstanceID();
                if (Replaced.Contains(id)) continue;
                Replaced.Add(id);
                foreach (var r in comp.GetComponentsInChildren<UnityEngine.Renderer>(true)) r.enabled = false; // hide the old button before the valve joins it, keep its behaviour
                // Created at the button's world pose and parented to it, so it follows the button;
                // its scale is then reset to one relative to the button.
                var valve = UnityEngine.Object.Instantiate(_valvePrefab, comp.transform.position, comp.transform.rotation, comp.transform);
                if (valve == null) continue;
                valve.transform.localScale = UnityEngine.Vector3.one;
                valve.name = "evrovia_valve";
                replaced++;
            }
            if (replaced > 0) WKLog.Info("Wheel: replaced " + replaced + " button(s) with valves.");
        }
    }
}
