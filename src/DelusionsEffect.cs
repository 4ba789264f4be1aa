/*
 * Shuffles the look of items among fixed groups of related item keys while the evrovia_delusions
 * binding or a forced run flag is on. Begin preloads each group's prefabs from
 * VanillaAssets.Items. It then rewrites each Item's sprite, asset, hand-held and drop references,
 * the last three through reflection. The first-seen values are kept in Originals so End or
 * ResetRun can put them back. Update then runs up to three scene passes: each gathers item and
 * denizen objects, snapshots each new root's untouched sprites, textures and meshes, and copies a
 * deranged donor's snapshot and collider geometry onto every group member. Every name is reduced
 * by Key to a lower-case canonical form, and group lookups, deduplication and derangement all
 * compare those keys case-insensitively, while the Randomize and Random helpers make single swaps
 * from the same cached group prefab lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace BrisaVio
{
    /// <summary>
    /// Delusions binding. While active, item visuals are shuffled within groups of related items: the item data
    /// (sprite, item asset, hand-held prefab, drop prefab) is swapped when the run begins, and during the first
    /// seconds of the level the meshes, textures, sprites and colliders of scene items are swapped as well.
    /// Items only ever take the look of another member of their own group.
    /// </summary>
    internal class DelusionsEffect : MonoBehaviour
    {
        /// <summary>
        /// Set by Awake. RequestPass reaches the component through it and does nothing while it is
        /// null.
        /// </summary>
        internal static DelusionsEffect Instance;
        /// <summary>
        /// Whether this component runs scene passes. Begin sets it from the binding or the forced
        /// run flag; End clears it, and so does any exception thrown inside a pass.
        /// </summary>
        private bool _active;
        /// <summary>
        /// Scene passes already run in the current round, from 0 up to the limit of 3 that Update
        /// checks. RequestPass puts it back to 0 to start a new round.
        /// </summary>
        private int _passes;

        // Swap groups (matched on the canonical key of the prefab / item name). Only items in the same group ever
        // swap models.
        private static readonly string[][] Groups = new string[][]
        {
            new string[] { "roach_gold", "roach_lemon", "roach_platinum", "roach_flying_ruby" },
            new string[] { "roach_platinum_navmesh", "roach_gold_navmesh" },
            new string[] { "rebarrope_holiday", "rebarrope", "rebar_holiday", "rebar_explosive", "rebar_bone", "rebar", "artifact_rebar_return" },
            new string[] { "artifact_evaglove", "artifact_rapier", "artifact_remote", "artifact_translocator", "artifact_timepiece" },
            new string[] { "blinkeye", "blinkeye_marionette" },
            new string[] { "beans", "beans_periphery", "candycauldron", "cocoa_full", "milk", "wine" },
            new string[] { "bandage", "rhostone", "food_cookie", "food_bar", "food_fruit", "food_meat", "injector", "inoculator", "pillbottle" },
            new string[] { "handgun", "handgun_debug", "flaregun", "cryogun" },
            new string[] { "sluggrub_christmas", "sluggrub_sam", "sluggrub" },
            new string[] { "10mm_ammo", "flaregun_ammo" },
            new string[] { "floppy_t1", "floppy_lost", "floppy_t1_notes", "floppy_t1_randomitem", "floppy_t2", "floppy_t3", "floppy_variant" },
            new string[] { "trinket_base", "trinket_beta", "trinket_calmingbuddy", "trinket_chalk", "trinket_carabiner", "trinket_climbingshoes", "trinket_employeeid", "trinket_headlamp", "trinket_helmet", "trinket_massdamper", "trinket_moonrock", "trinket_nugget", "trinket_photoofhome", "temp" },
            new string[] { "candycauldron_empty", "beans_eaten", "cocoa_empty", "milk_empty", "wine_empty" },
            new string[] { "grapplepiton", "piton", "piton_holiday", "autopiton" },
            new string[] { "flashlight", "entityscanner" }
        };

        /// <summary>
        /// Built lazily by GroupKeys. Index g holds the canonical keys of Groups[g], so an entry
        /// such as "trinket_base" is stored as "base" after Key strips its prefix. Entries that Key
        /// reduces to nothing are left out.
        /// </summary>
        private static HashSet<string>[] _groupKeys;

        /// <summary>The visual parts of an item's data that the swap may touch.</summary>
        private class ItemVisual
        {
            /// <summary>
            /// The inventory sprite, read from and written to Item.normalSprite directly rather
            /// than through reflection.
            /// </summary>
            internal Sprite Sprite;
            /// <summary>
            /// Value of the Item field behind AssetField; it stays null when that field is absent.
            /// </summary>
            internal Item_Object Asset;
            /// <summary>
            /// Value of the Item field behind HandField; it stays null when that field is absent.
            /// </summary>
            internal HandItem HandItem;
            /// <summary>
            /// Value of the Item field behind DropField; it stays null when that field is absent.
            /// </summary>
            internal Item_Object Drop;
        }

        /// <summary>
        /// First-seen visuals of every Item that SwapItemData touched, keyed by the Item instance.
        /// An entry is never replaced while it exists, so later swaps keep reading the untouched
        /// originals. RestoreItemData writes them back and empties the map.
        /// </summary>
        private static readonly Dictionary<Item, ItemVisual> Originals = new Dictionary<Item, ItemVisual>();
        /// <summary>
        /// Reflection handles for Item's fields, looked up once with public and non-public instance
        /// flags. Each one is null when Item has no field of that name, and every reader and writer
        /// checks for that before use.
        /// </summary>
        private static readonly FieldInfo AssetField = FieldOf("itemAsset");
        private static readonly FieldInfo HandField = FieldOf("handItemAsset");
        private static readonly FieldInfo DropField = FieldOf("dropObject");
        /// <summary>
        /// Used as a case-insensitive set of canonical keys that RandomizeInstance has already
        /// warned about, so each key warns at most once per session.
        /// </summary>
        private static readonly Dictionary<string, bool> LoggedNoChange = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// GetField returns null rather than throwing when the field does not exist, which is how
        /// the reflection fields above can end up null.
        /// </summary>
        private static FieldInfo FieldOf(string name)
        {
            return typeof(Item).GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        }

        /// <summary>The item's own look: its remembered originals once a swap has run, else its current data.</summary>
        private static ItemVisual OwnLook(Item item) { ItemVisual v; return Originals.TryGetValue(item, out v) ? v : Snapshot(item); }

        /// <summary>
        /// Reads the item's current values, so it yields the real originals only while no swap has
        /// written to this item. A null item gives an ItemVisual whose fields are all null.
        /// </summary>
        private static ItemVisual Snapshot(Item item)
        {
            ItemVisual v = new ItemVisual();
            if (item == null) return v;
            v.Sprite = item.normalSprite;
            v.Asset = AssetField == null ? null : AssetField.GetValue(item) as Item_Object;
            v.HandItem = HandField == null ? null : HandField.GetValue(item) as HandItem;
            v.Drop = DropField == null ? null : DropField.GetValue(item) as Item_Object;
            return v;
        }

        /// <summary>
        /// Shuffle each group's item data -- sprite, item asset, hand-held and drop prefab -- within the group.
        /// The originals are remembered so RestoreItemData can put them back.
        /// </summary>
        internal static void SwapItemData()
        {
            // Totals for the closing log. typesSwapped counts items whose visuals changed, and
            // groupsUsed counts groups that reached at least two distinct item types.
            int typesSwapped = 0;
            int groupsUsed = 0;
            for (int g = 0; g < Groups.Length; g++)
            {
                List<Item_Object> prefabs = GroupPrefabs(g);
                // A group needs at least two loaded prefabs before any swap is possible. Groups
                // with fewer are skipped without a warning.
                if (prefabs.Count < 2) continue;

                // One entry per distinct item type (duplicate prefabs of the same item are skipped).
                List<Item> items = new List<Item>();
                // Deduplicates by canonical key. If the database lists two prefabs that both
                // resolve to "rebar", only the first one's Item joins the list.
                HashSet<string> seenTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < prefabs.Count; i++)
                {
                    Item_Object p = prefabs[i];
                    if (p == null || p.itemData == null) continue;
                    string key = Key(ItemName(p));
                    if (string.IsNullOrEmpty(key) || !seenTypes.Add(key)) continue;
                    items.Add(p.itemData);
                }
                // Prefabs that share a key collapse to one entry here, so a group can still drop
                // out after passing the prefab count check.
                if (items.Count < 2) continue;

                groupsUsed++;
                int groupSwapped = 0;

                // Derange works on Visual entries, so each item is wrapped with only its key
                // filled in. The keys are distinct after the deduplication above.
                List<Visual> members = new List<Visual>();
                for (int i = 0; i < items.Count; i++)
                {
                    Visual v = new Visual();
                    v.Key = Key(ItemName(items[i]));
                    members.Add(v);
                }
                // Because the keys are distinct, the derangement only has to avoid fixed points.
                // With items [a,b,c], a result of [2,0,1] means a takes c's look, b takes a's and
                // c takes b's; the fallback gives the cyclic shift i to i+1.
                int[] target = Derange(members);

                // Snapshots BEFORE any assignment: a group member is also another item's donor, so its own visuals
                // must be read before it is overwritten (after an earlier swap, its remembered originals).
                List<ItemVisual> snaps = new List<ItemVisual>();
                for (int i = 0; i < items.Count; i++) snaps.Add(OwnLook(items[i]));

                for (int i = 0; i < items.Count; i++)
                {
                    Item it = items[i];
                    if (it == null) continue;
                    ItemVisual original = snaps[i];
                    // Only the first snapshot is kept, so a repeated run never overwrites the real
                    // originals with data that is already swapped.
                    if (!Originals.ContainsKey(it)) Originals[it] = original;

                    bool swapped = false;
                    // Starts at the deranged donor and walks the group cyclically, skipping the
                    // item itself, until Assign reports a visible change. With 4 items and
                    // target[1] = 3, the donors tried are 3, 0, then 2. An attempt that returns
                    // false has only written values equal to the originals.
                    for (int step = 0; step < items.Count; step++)
                    {
                        int d = (target[i] + step) % items.Count;
                        if (d == i) continue;
                        if (Assign(it, snaps[d], original))
                        {
                            swapped = true;
                            // _loggedExample is static and never reset, so only the first
                            // successful swap of the whole session is logged as an example.
                            if (!_loggedExample)
                            {
                                _loggedExample = true;
                                WKLog.Info("Delusions: example '" + Key(ItemName(it)) + "' now uses the visuals of '" + Key(ItemName(items[d])) + "'.");
                            }
                            break;
                        }
                    }
                    // An item counts once however many donors were tried. An item whose every
                    // donor matched its originals is not counted.
                    if (swapped) { typesSwapped++; groupSwapped++; }
                }

                // No member changed, meaning every donor carried the same sprite and prefab
                // references as the item itself. The group's keys are logged for diagnosis.
                if (groupSwapped == 0)
                {
                    StringBuilder diag = new StringBuilder();
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (diag.Length > 0) diag.Append(", ");
                        diag.Append(Key(ItemName(items[i])));
                    }
                    WKLog.Warn("Delusions: group " + g + " has " + items.Count + " item(s) but no visual difference [" + diag
                        + "] (they share the same model prefabs).");
                }
            }
            WKLog.Info("Delusions: item visuals swapped for " + typesSwapped + " item type(s) in " + groupsUsed + " group(s).");
            // When nothing changed at all, the warning lists each group's cached prefab count and
            // whether VanillaAssets.Items returned a database. This separates an empty database
            // from groups that simply share models.
            if (typesSwapped == 0)
            {
                StringBuilder counts = new StringBuilder();
                for (int g = 0; g < Groups.Length; g++)
                {
                    if (counts.Length > 0) counts.Append(", ");
                    counts.Append("g").Append(g).Append(":").Append(GroupPrefabs(g).Count);
                }
                WKLog.Warn("Delusions: nothing swapped (prefab counts [" + counts + "], database=" + (VanillaAssets.Items() == null ? "null" : "ok") + ").");
            }
        }

        /// <summary>
        /// Give the item another item's visuals. Returns false when the donor equals the item's own original
        /// visuals (then there is nothing visible to swap).
        /// </summary>
        private static bool Assign(Item target, ItemVisual donor, ItemVisual original)
        {
            // Each donor field is written only when the donor has it, so a null donor sprite or
            // prefab leaves the target's current value. differs turns true as soon as one written
            // value differs from the original, compared by reference for the three prefab fields.
            // For example, the same sprite with another HandItem still returns true.
            if (target == null || donor == null) return false;
            bool differs = false;
            if (donor.Sprite != null)
            {
                target.normalSprite = donor.Sprite;
                if (original != null && target.normalSprite != original.Sprite) differs = true;
            }
            if (AssetField != null && donor.Asset != null)
            {
                AssetField.SetValue(target, donor.Asset);
                if (original != null && !ReferenceEquals(donor.Asset, original.Asset)) differs = true;
            }
            if (HandField != null && donor.HandItem != null)
            {
                HandField.SetValue(target, donor.HandItem);
                if (original != null && !ReferenceEquals(donor.HandItem, original.HandItem)) differs = true;
            }
            if (DropField != null && donor.Drop != null)
            {
                DropField.SetValue(target, donor.Drop);
                if (original != null && !ReferenceEquals(donor.Drop, original.Drop)) differs = true;
            }
            return differs;
        }

        /// <summary>Put the item data back the way it was. Call when the binding is not active anymore.</summary>
        internal static void RestoreItemData()
        {
            // Runs over every remembered item, not only those of one group. The sprite is put back
            // only when one was remembered, while the three reflected fields are written even when
            // the remembered value is null.
            foreach (KeyValuePair<Item, ItemVisual> entry in Originals)
            {
                Item it = entry.Key;
                ItemVisual v = entry.Value;
                if (it == null || v == null) continue;
                if (v.Sprite != null) it.normalSprite = v.Sprite;
                if (AssetField != null) AssetField.SetValue(it, v.Asset);
                if (HandField != null) HandField.SetValue(it, v.HandItem);
                if (DropField != null) DropField.SetValue(it, v.Drop);
            }
            // Emptying the map lets the next SwapItemData snapshot fresh originals instead of
            // reusing stale ones.
            Originals.Clear();
        }

        /// <summary>Ask for another round of scene shuffles, starting on the next Update.</summary>
        internal static void RequestPass()
        {
            // Ignored unless an instance exists and Begin activated it. Setting _nextPass to 0
            // makes the next Update run the first pass at once, and Update's three-pass limit
            // counts again from zero.
            if (Instance == null || !Instance._active) return;
            Instance._passes = 0;
            Instance._nextPass = 0f;
        }

        /// <summary>
        /// Set by ForceActive and cleared by ResetRun. Begin reads it, so ForceActive has to run
        /// before Begin for the forced state to start the effect.
        /// </summary>
        private static bool _runActive;

        /// <summary>True while the run was forced active or the Delusions binding is active.</summary>
        internal static bool ActiveForHooks { get { return _runActive || BindingState.IsActive("evrovia_delusions"); } }

        internal static void ForceActive() { _runActive = true; }
        internal static void ResetRun()
        {
            // Clearing the flag alone would leave swapped item data in place, which is why the
            // remembered originals are also written back here.
            _runActive = false;
            RestoreItemData();
        }

        /// <summary>
        /// Session-wide flag so that SwapItemData logs just one example pairing.
        /// </summary>
        private static bool _loggedExample;
        /// <summary>Time of the next scene shuffle pass.</summary>
        private float _nextPass;

        /// <summary>
        /// The most recently awakened instance becomes the static Instance.
        /// </summary>
        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Starts the effect when Delusions is active: preloads the group prefabs and swaps the item data right
        /// away; Update then runs a few scene passes.
        /// </summary>
        internal void Begin(ENT_Player player)
        {
            // The effect is active when the binding is on or the run was forced. Both sources are
            // read only here, so a later change takes effect at the next Begin.
            _active = BindingState.IsActive("evrovia_delusions") || _runActive;
            // Zeroing both counters lets Update run the first scene pass on its next frame.
            _nextPass = 0f;
            _passes = 0;
            if (_active)
            {
                // Preloading fills the PrefabsByGroup cache, which SwapItemData then reads without
                // rescanning the database.
                PreloadAllGroups();
                SwapItemData();
            }
        }

        internal void End()
        {
            // End clears the activity flag and restores item data, but it leaves the scene
            // Snapshots and the prefab cache in place.
            _active = false;
            RestoreItemData();
        }

        /// <summary>
        /// Set by PreloadAllGroups to whether any group prefab was found.
        /// </summary>
        private static bool _preloaded;

        private void Update()
        {
            // Up to three scene passes: the first right away, then after 4 and 15 seconds.
            if (!_active || _passes >= 3 || Time.unscaledTime < _nextPass) return;
            // Uses unscaled time, so a paused or slowed time scale does not delay passes. If the
            // first pass runs at time t, _nextPass becomes t+4. The second pass then sets it to
            // t+19, and after the third pass _passes reaches 3 and Update stops.
            _nextPass = Time.unscaledTime + (_passes == 0 ? 4f : 15f);
            _passes++;
            // _passes is incremented before Shuffle runs, so Shuffle sees 1 during the first pass.
            // An exception stops further passes by clearing _active, but item data stays swapped
            // until End or ResetRun.
            try { Shuffle(); }
            catch (Exception ex) { WKLog.Warn("Delusions failed: " + ex.Message); _active = false; }
        }

        /// <summary>
        /// One scene object prepared for swapping: its canonical key, its root object and the
        /// components found under it, inactive children included.
        /// </summary>
        private class Visual
        {
            /// <summary>
            /// Canonical key from Key. Group membership and Derange compare it ignoring case.
            /// </summary>
            internal string Key;
            internal GameObject Root;
            /// <summary>
            /// Every renderer found under the root. Sprites and Meshes split it into
            /// SpriteRenderers and all other renderer kinds.
            /// </summary>
            internal readonly List<Renderer> Renderers = new List<Renderer>();
            internal readonly List<SpriteRenderer> Sprites = new List<SpriteRenderer>();
            /// <summary>
            /// Non-sprite renderers whose material texture gets replaced. MeshFilters are listed
            /// separately in Filters, so the two lists need not line up by index.
            /// </summary>
            internal readonly List<Renderer> Meshes = new List<Renderer>();
            internal readonly List<MeshFilter> Filters = new List<MeshFilter>();
            /// <summary>
            /// Live colliders. CopyColliders reads a donor's current geometry from here, not from a
            /// snapshot.
            /// </summary>
            internal readonly List<Collider> Colliders = new List<Collider>();
        }

        /// <summary>Remembered visuals per item root: a root can be another item's donor, so it must not be captured after swapping.</summary>
        private class Snap
        {
            /// <summary>
            /// Sprites, main textures and meshes in the order their components were found.
            /// ApplyModel pairs target components with these by index modulo the list length.
            /// </summary>
            internal readonly List<Sprite> Sprites = new List<Sprite>();
            internal readonly List<Texture> Textures = new List<Texture>();
            internal readonly List<Mesh> Meshes = new List<Mesh>();
        }

        /// <summary>
        /// Keyed by scene root and filled once per root. A root swapped in an earlier pass
        /// therefore still donates its pre-swap look in later passes.
        /// </summary>
        private static readonly Dictionary<GameObject, Snap> Snapshots = new Dictionary<GameObject, Snap>();

        private void Shuffle()
        {
            // Snapshots are taken for new roots before any member is changed in this pass. A root
            // that is both target and donor therefore hands out its untouched visuals.
            List<Visual> scene = CollectScene();
            CaptureSnapshots(scene);
            // Only the first pass logs the scene keys, and at most 60 of them.
            if (_passes == 1)
            {
                StringBuilder found = new StringBuilder();
                for (int i = 0; i < scene.Count && i < 60; i++)
                {
                    if (found.Length > 0) found.Append(", ");
                    found.Append(scene[i].Key);
                }
                WKLog.Info("Delusions: scene keys (" + scene.Count + "): " + found + ".");
            }
            int swapped = 0;
            int groupsUsed = 0;
            int groupMembers = 0;
            StringBuilder groupSizes = new StringBuilder();

            for (int g = 0; g < Groups.Length; g++)
            {
                HashSet<string> group = GroupKeys()[g];
                List<Visual> members = new List<Visual>();
                for (int i = 0; i < scene.Count; i++)
                    if (group.Contains(scene[i].Key)) members.Add(scene[i]);
                // A group takes part only with at least two scene members carrying at least two
                // different keys. Three "rebar" instances alone cannot swap, since every donor
                // must have another key.
                if (members.Count < 2 || DistinctKeys(members) < 2) continue;

                groupsUsed++;
                groupMembers += members.Count;
                if (groupSizes.Length > 0) groupSizes.Append(", ");
                groupSizes.Append("g").Append(g).Append(":").Append(members.Count);
                // Several instances may share a key here. Derange avoids same-key donors, and its
                // fallback may give the same donor to more than one member.
                int[] target = Derange(members);
                for (int i = 0; i < members.Count; i++)
                {
                    Visual donor = members[target[i]];
                    // Every scene root was captured just above, so this lookup finds the donor's
                    // untouched snapshot.
                    Snap snap = Snapshots[donor.Root];
                    // ApplyModel returns the number of component parts it wrote, and these add up
                    // into the pass log.
                    swapped += ApplyModel(members[i], snap, donor);
                }
            }
            WKLog.Info("Delusions: " + groupMembers + " item(s) in " + groupsUsed + " group(s) [" + groupSizes + "], replaced " + swapped + " model part(s).");
        }

        /// <summary>Remember the original visuals of every scene root not seen before.</summary>
        private static void CaptureSnapshots(List<Visual> scene)
        {
            for (int i = 0; i < scene.Count; i++)
            {
                Visual v = scene[i];
                // Roots already present keep their first snapshot. Null sprites, textures and
                // meshes are left out, so the lists may be shorter than the component lists.
                if (v.Root == null || Snapshots.ContainsKey(v.Root)) continue;
                Snap snap = new Snap();
                for (int j = 0; j < v.Sprites.Count; j++)
                    if (v.Sprites[j] != null && v.Sprites[j].sprite != null) snap.Sprites.Add(v.Sprites[j].sprite);
                for (int j = 0; j < v.Meshes.Count; j++)
                {
                    Renderer r = v.Meshes[j];
                    if (r != null && r.sharedMaterial != null && r.sharedMaterial.mainTexture != null) snap.Textures.Add(r.sharedMaterial.mainTexture);
                }
                for (int j = 0; j < v.Filters.Count; j++)
                    if (v.Filters[j] != null && v.Filters[j].sharedMesh != null) snap.Meshes.Add(v.Filters[j].sharedMesh);
                Snapshots[v.Root] = snap;
            }
        }

        /// <summary>The group keys canonized into one hash set per group (built once).</summary>
        private static HashSet<string>[] GroupKeys()
        {
            // Built on first use and kept for the whole process. Groups never changes, so the sets
            // are never rebuilt.
            if (_groupKeys != null) return _groupKeys;
            _groupKeys = new HashSet<string>[Groups.Length];
            for (int g = 0; g < Groups.Length; g++)
            {
                HashSet<string> set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < Groups[g].Length; i++)
                {
                    string k = Key(Groups[g][i]);
                    if (!string.IsNullOrEmpty(k)) set.Add(k);
                }
                _groupKeys[g] = set;
            }
            return _groupKeys;
        }

        /// <summary>
        /// Counts keys ignoring case, matching the comparisons in Derange.
        /// </summary>
        private static int DistinctKeys(List<Visual> members)
        {
            HashSet<string> keys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < members.Count; i++) keys.Add(members[i].Key);
            return keys.Count;
        }

        /// <summary>
        /// Random pairing in which no member gets a donor with its own key. After 32 failed shuffles every member
        /// takes the next member with a different key.
        /// </summary>
        private static int[] Derange(List<Visual> members)
        {
            int count = members.Count;
            int[] target = new int[count];

            // Each attempt is a Fisher–Yates shuffle. Walking down from the last index, each slot
            // swaps with a random slot at or below it, because the int form of Random.Range
            // excludes its upper bound i+1.
            for (int attempt = 0; attempt < 32; attempt++)
            {
                for (int i = 0; i < count; i++) target[i] = i;
                for (int i = count - 1; i > 0; i--)
                {
                    int j = UnityEngine.Random.Range(0, i + 1);
                    int t = target[i];
                    target[i] = target[j];
                    target[j] = t;
                }
                bool fixedOne = false;
                for (int i = 0; i < count; i++)
                {
                    // The attempt is rejected if any member would receive a donor with its own
                    // key, which includes mapping to itself.
                    if (string.Equals(members[i].Key, members[target[i]].Key, StringComparison.OrdinalIgnoreCase))
                    {
                        fixedOne = true;
                        break;
                    }
                }
                // For distinct keys this is a random derangement. With many same-key members most
                // shuffles fail, and the loop can fall through to the fallback.
                if (!fixedOne) return target;
            }
            // Fallback: each member scans forward cyclically for the first member with a different
            // key. Keys [a,a,b] give [2,2,0], so the result need not be a permutation. If all keys
            // match, each member maps to itself.
            for (int i = 0; i < count; i++)
            {
                int chosen = i;
                for (int step = 1; step <= count; step++)
                {
                    int candidate = (i + step) % count;
                    if (!string.Equals(members[i].Key, members[candidate].Key, StringComparison.OrdinalIgnoreCase))
                    {
                        chosen = candidate;
                        break;
                    }
                }
                target[i] = chosen;
            }
            return target;
        }

        /// <summary>Swap the visual bits (sprites, meshes, materials, colliders) of <paramref name="target"/> with the remembered snapshot of <paramref name="donor"/>.</summary>
        private static int ApplyModel(Visual target, Snap donor, Visual donorVisual)
        {
            // Sprite renderer i receives donor sprite i modulo the donor's count. A target with
            // three sprite renderers and a donor with two sprites gets sprites 0, 1, 0. An empty
            // donor list leaves that part untouched.
            int swapped = 0;
            for (int i = 0; i < target.Sprites.Count; i++)
            {
                SpriteRenderer sr = target.Sprites[i];
                if (sr == null || donor.Sprites.Count == 0) continue;
                Sprite s = donor.Sprites[i % donor.Sprites.Count];
                if (s == null) continue;
                sr.sprite = s;
                swapped++;
            }
            for (int i = 0; i < target.Meshes.Count; i++)
            {
                Renderer mr = target.Meshes[i];
                if (mr == null || donor.Textures.Count == 0) continue;
                // Textures are paired by the same modulo rule. Each assignment replaces only the
                // main texture, so mesh shape comes from the filter loop below.
                Texture t = donor.Textures[i % donor.Textures.Count];
                if (t == null) continue;
                Material m = mr.material; // instance material so we don't touch shared assets
                if (m == null) continue;
                // Any exception while setting textures is swallowed, and the renderer is then not
                // counted.
                try
                {
                    m.mainTexture = t;
                    // Also set the named texture properties where the shader has them.
                    if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", t);
                    if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", t);
                    swapped++;
                }
                catch { }
            }
            for (int i = 0; i < target.Filters.Count; i++)
            {
                MeshFilter mf = target.Filters[i];
                if (mf == null || donor.Meshes.Count == 0) continue;
                Mesh m = donor.Meshes[i % donor.Meshes.Count];
                if (m == null) continue;
                // The mesh is assigned by reference through sharedMesh, so no mesh copy is
                // created.
                mf.sharedMesh = m;
                swapped++;
            }
            // Colliders come from the donor's live components rather than its snapshot.
            swapped += CopyColliders(target, donorVisual);
            return swapped;
        }

        /// <summary>
        /// Copy the donor's collider geometry onto the target's colliders, and add the colliders the target lacks.
        /// </summary>
        private static int CopyColliders(Visual target, Visual source)
        {
            int swapped = 0;
            // Target collider i copies from donor collider i modulo the donor count. Pairs of
            // different collider types are skipped by CopyGeometry and not counted.
            for (int i = 0; i < target.Colliders.Count; i++)
            {
                Collider dst = target.Colliders[i];
                if (dst == null || source.Colliders.Count == 0) continue;
                Collider src = source.Colliders[i % source.Colliders.Count];
                if (src == null) continue;
                if (CopyGeometry(dst, src)) swapped++;
            }
            // Clone only colliders the target lacks.
            for (int i = target.Colliders.Count; i < source.Colliders.Count; i++)
            {
                // Indices beyond the target's own count get a new collider of the donor's type,
                // added to the target root object itself. With one target and three donor
                // colliders, indices 1 and 2 are added. Failures are swallowed.
                Collider src = source.Colliders[i];
                if (src == null || target.Root == null) continue;
                try
                {
                    Collider clone = target.Root.AddComponent(src.GetType()) as Collider;
                    if (clone != null && CopyGeometry(clone, src)) swapped++;
                }
                catch { }
            }
            return swapped;
        }

        private static bool CopyGeometry(Collider target, Collider donor)
        {
            // Needs the exact same collider type on both sides. Box, Sphere, Capsule and Mesh
            // colliders copy their shape and trigger flag; any other type, or an exception,
            // returns false.
            if (target == null || donor == null || target.GetType() != donor.GetType()) return false;
            try
            {
                BoxCollider bt = target as BoxCollider, bd = donor as BoxCollider;
                if (bt != null && bd != null) { bt.center = bd.center; bt.size = bd.size; bt.isTrigger = bd.isTrigger; return true; }
                SphereCollider st = target as SphereCollider, sd = donor as SphereCollider;
                if (st != null && sd != null) { st.center = sd.center; st.radius = sd.radius; st.isTrigger = sd.isTrigger; return true; }
                CapsuleCollider ct = target as CapsuleCollider, cd = donor as CapsuleCollider;
                if (ct != null && cd != null) { ct.center = cd.center; ct.radius = cd.radius; ct.height = cd.height; ct.direction = cd.direction; ct.isTrigger = cd.isTrigger; return true; }
                MeshCollider mt = target as MeshCollider, md = donor as MeshCollider;
                if (mt != null && md != null) { mt.sharedMesh = md.sharedMesh; mt.convex = md.convex; mt.isTrigger = md.isTrigger; return true; }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Load every group's prefabs from the item database and touch their textures so they are ready before
        /// the first swap.
        /// </summary>
        internal static void PreloadAllGroups()
        {
            // Calling GroupPrefabs for every group also fills the PrefabsByGroup cache that the
            // later swaps read.
            int groupsDone = 0;
            int loaded = 0;
            StringBuilder groups = new StringBuilder();
            for (int g = 0; g < Groups.Length; g++)
            {
                List<Item_Object> prefabs = GroupPrefabs(g);
                if (prefabs.Count == 0) continue;
                groupsDone++;
                loaded += prefabs.Count;
                if (groups.Length > 0) groups.Append(", ");
                groups.Append("g").Append(g).Append(":").Append(prefabs.Count);
                for (int i = 0; i < prefabs.Count; i++) TouchAssets(prefabs[i]);
            }
            _preloaded = loaded > 0;
            if (loaded == 0)
            {
                IList items = null;
                // The database is queried again only to report its size in the warning. A failing
                // query is reported as null.
                try { items = VanillaAssets.Items(); }
                catch { }
                WKLog.Warn("Delusions: preload found 0 prefabs (item database = " + (items == null ? "null" : items.Count.ToString()) + ").");
            }
            else WKLog.Info("Delusions: preloaded " + loaded + " item prefab(s) in " + groupsDone + " group(s) [" + groups + "].");
        }

        /// <summary>The database usually lists prefabs, but some builds store the item GameObject itself.</summary>
        private static bool _loggedDbType;
        /// <summary>
        /// Accepts an Item_Object directly, or a GameObject or other Component whose Item_Object
        /// sits on the object itself or, failing that, on any child, inactive ones included.
        /// Anything else yields null. The first entry that is not an Item_Object is logged once per
        /// session.
        /// </summary>
        private static Item_Object AsItemObject(object entry)
        {
            if (entry == null) return null;
            Item_Object item = entry as Item_Object;
            if (item != null) return item;
            GameObject go = entry as GameObject;
            if (go == null)
            {
                Component c = entry as Component;
                if (c != null) go = c.gameObject;
            }
            if (go == null) return null;
            if (!_loggedDbType)
            {
                _loggedDbType = true;
                WKLog.Info("Delusions: item database entries are GameObjects (e.g. " + go.name + ").");
            }
            item = go.GetComponent<Item_Object>();
            if (item == null) item = go.GetComponentInChildren<Item_Object>(true);
            return item;
        }

        /// <summary>Every loaded prefab of a group (cached).</summary>
        private static readonly Dictionary<int, List<Item_Object>> PrefabsByGroup = new Dictionary<int, List<Item_Object>>();
        /// <summary>
        /// Scans the whole item database on the first call for a group and caches the result by
        /// group index. The result is cached even when it is empty or cut short by an exception, so
        /// later calls never rescan. Duplicates with the same key stay in the list, and callers
        /// receive the cached list itself.
        /// </summary>
        private static List<Item_Object> GroupPrefabs(int group)
        {
            List<Item_Object> prefabs;
            if (PrefabsByGroup.TryGetValue(group, out prefabs)) return prefabs;
            prefabs = new List<Item_Object>();
            try
            {
                IList items = VanillaAssets.Items();
                for (int i = 0; items != null && i < items.Count; i++)
                {
                    Item_Object prefab = AsItemObject(items[i]);
                    if (prefab == null) continue;
                    string nm = Key(ItemName(prefab));
                    if (nm != null && GroupKeys()[group].Contains(nm)) prefabs.Add(prefab);
                }
            }
            catch (Exception ex) { WKLog.Warn("Delusions: prefab list failed: " + ex.Message); }
            PrefabsByGroup[group] = prefabs;
            return prefabs;
        }

        /// <summary>
        /// Touch the sprite and material textures of a prefab so they are loaded before they are used.
        /// </summary>
        private static void TouchAssets(Item_Object prefab)
        {
            // Reads each texture's width and discards it; that access is the whole effect.
            // Renderers under the prefab are searched with inactive ones included, and any
            // exception silently ends the walk for this prefab.
            try
            {
                if (prefab == null) return;
                if (prefab.itemData != null)
                {
                    Sprite s = prefab.itemData.normalSprite;
                    if (s != null && s.texture != null) { int w = s.texture.width; }
                }
                foreach (Renderer r in prefab.GetComponentsInChildren<Renderer>(true))
                {
                    if (r == null) continue;
                    SpriteRenderer sr = r as SpriteRenderer;
                    if (sr != null && sr.sprite != null && sr.sprite.texture != null) { int w = sr.sprite.texture.width; }
                    if (r.sharedMaterial != null && r.sharedMaterial.mainTexture != null) { int w = r.sharedMaterial.mainTexture.width; }
                }
            }
            catch { }
        }

        /// <summary>Pick the sprite of another group member at random.</summary>
        internal static Sprite RandomSpriteFor(string targetKey)
        {
            // targetKey must already be canonical, since GroupIndex compares against Key output.
            // An unknown key, or a group with no other member carrying a sprite, gives null. The
            // sprite read is the member's current normalSprite, which SwapItemData may have
            // replaced.
            int g = GroupIndex(targetKey);
            if (g < 0) return null;
            List<Item_Object> prefabs = GroupPrefabs(g);
            List<Item_Object> pool = new List<Item_Object>();
            for (int i = 0; i < prefabs.Count; i++)
            {
                Item_Object p = prefabs[i];
                if (p == null || p.itemData == null || p.itemData.normalSprite == null) continue;
                string nm = Key(ItemName(p));
                if (string.IsNullOrEmpty(nm) || string.Equals(nm, targetKey, StringComparison.OrdinalIgnoreCase)) continue;
                pool.Add(p);
            }
            if (pool.Count == 0) return null;
            return pool[UnityEngine.Random.Range(0, pool.Count)].itemData.normalSprite;
        }

        /// <summary>
        /// Instant per-instance swap for an item already in the scene: copy the model (meshes/sprites/materials/colliders) from up to five random group members until one gives a visible change.
        /// </summary>
        internal static bool RandomizeInstance(Item_Object item)
        {
            if (item == null) return false;
            // Key returns null for names that reduce to nothing, which ends the call before any
            // lookup.
            string targetKey = Key(ItemName(item));
            if (targetKey == null) return false;
            int g = GroupIndex(targetKey);
            if (g < 0) return false;
            // PrefabsInGroup returns a fresh list of the other-key members, so the in-place
            // shuffle below leaves the cached group list untouched.
            List<Item_Object> prefabs = PrefabsInGroup(g, targetKey);
            if (prefabs.Count == 0) return false;
            Visual target = VisualFrom(item.gameObject);
            // Only the first sprite renderer, first mesh filter and first non-sprite renderer are
            // compared before and after, as the test for a visible change.
            Sprite beforeSprite = target.Sprites.Count == 0 || target.Sprites[0] == null ? null : target.Sprites[0].sprite;
            Mesh beforeMesh = target.Filters.Count == 0 || target.Filters[0] == null ? null : target.Filters[0].sharedMesh;
            Texture beforeTex = target.Meshes.Count == 0 || target.Meshes[0] == null || target.Meshes[0].sharedMaterial == null ? null : target.Meshes[0].sharedMaterial.mainTexture;
            int attempts = Math.Min(prefabs.Count, 5);
            for (int attempt = 0; attempt < attempts; attempt++)
            {
                // Partial Fisher–Yates: slot attempt is swapped with a random slot from attempt
                // onward, so up to five distinct donors are tried in random order. With eight
                // prefabs, the first pick is among all eight and the second among the remaining
                // seven.
                int pick = UnityEngine.Random.Range(attempt, prefabs.Count);
                Item_Object temp = prefabs[attempt]; prefabs[attempt] = prefabs[pick]; prefabs[pick] = temp;
                Item_Object donor = prefabs[attempt];
                if (donor == null) continue;
                Visual donorVisual = VisualFrom(donor.gameObject);
                // Donor parts are read from the prefab's own components, so a donor look never
                // comes from a scene swap.
                Snap snap = SnapFrom(donor.gameObject);
                // A failed attempt's writes stay on the target, and the next donor overwrites the
                // same components.
                ApplyModel(target, snap, donorVisual);
                Sprite afterSprite = target.Sprites.Count == 0 || target.Sprites[0] == null ? null : target.Sprites[0].sprite;
                Mesh afterMesh = target.Filters.Count == 0 || target.Filters[0] == null ? null : target.Filters[0].sharedMesh;
                // After ApplyModel has used Renderer.material, sharedMaterial returns that
                // per-renderer instance, so a newly set texture shows up in this comparison.
                Texture afterTex = target.Meshes.Count == 0 || target.Meshes[0] == null || target.Meshes[0].sharedMaterial == null ? null : target.Meshes[0].sharedMaterial.mainTexture;
                bool changed = afterSprite != beforeSprite || afterMesh != beforeMesh || afterTex != beforeTex;
                if (changed)
                {
                    WKLog.Info("Delusions: '" + targetKey + "' now looks like '" + Key(ItemName(donor)) + "'.");
                    return true;
                }
            }
            if (!LoggedNoChange.ContainsKey(targetKey))
            {
                LoggedNoChange[targetKey] = true;
                WKLog.Warn("Delusions: no visible change for '" + targetKey + "'.");
            }
            return false;
        }

        /// <summary>
        /// Give the item the sprite of a random other group member (up to five tries).
        /// Returns true when a donor sprite was assigned.
        /// </summary>
        internal static bool RandomizeItem(Item item)
        {
            if (item == null) return false;
            string targetKey = Key(ItemName(item));
            if (targetKey == null) return false;
            int g = GroupIndex(targetKey);
            if (g < 0) return false;
            // With no other members the attempt count is zero and the method returns false.
            List<Item_Object> prefabs = PrefabsInGroup(g, targetKey);
            // Try a few random members so one bad entry is not the only candidate.
            int handAttempts = Math.Min(prefabs.Count, 5);
            for (int handAttempt = 0; handAttempt < handAttempts; handAttempt++)
            {
                // Uses the same partial shuffle as RandomizeInstance over a fresh list, trying up
                // to five distinct donors.
                int handPick = UnityEngine.Random.Range(handAttempt, prefabs.Count);
                Item_Object temp = prefabs[handAttempt]; prefabs[handAttempt] = prefabs[handPick]; prefabs[handPick] = temp;
                Item_Object donorForHand = prefabs[handAttempt];
                // OwnLook gives the donor's original sprite, not one that SwapItemData placed on
                // it.
                Sprite donorSprite = donorForHand == null || donorForHand.itemData == null ? null : OwnLook(donorForHand.itemData).Sprite;
                // Skips donors whose own sprite is already the item's sprite, by reference.
                if (donorSprite != null && !ReferenceEquals(item.normalSprite, donorSprite))
                {
                    item.normalSprite = donorSprite;
                    WKLog.Info("Delusions: item '" + targetKey + "' sprite -> '" + Key(ItemName(donorForHand)) + "'.");
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Hand-held prefab of a random other group member; when a member's data has none, a loaded HandItem with
        /// the same key is used.
        /// </summary>
        internal static HandItem RandomHandAssetFor(Item item)
        {
            if (item == null) return null;
            string targetKey = Key(ItemName(item));
            if (targetKey == null) return null;
            int g = GroupIndex(targetKey);
            if (g < 0) return null;
            // Reads the cached group list without reordering it. Members that share the target's
            // key are skipped.
            List<Item_Object> prefabs = GroupPrefabs(g);
            List<HandItem> pool = new List<HandItem>();
            for (int i = 0; i < prefabs.Count; i++)
            {
                Item_Object p = prefabs[i];
                if (p == null || p.itemData == null) continue;
                string nm = Key(ItemName(p));
                if (string.IsNullOrEmpty(nm) || string.Equals(nm, targetKey, StringComparison.OrdinalIgnoreCase)) continue;
                // The member's own hand prefab, not the one SwapItemData put in its data.
                HandItem hand = OwnLook(p.itemData).HandItem;
                // When a member's data has no hand prefab, any loaded HandItem whose object name
                // reduces to the same key stands in.
                if (hand == null) hand = FindLoadedHandPrefab(nm);
                if (hand != null) pool.Add(hand);
            }
            // A key listed by several prefabs adds several entries, which raises its chance of
            // being picked.
            if (pool.Count == 0) return null;
            return pool[UnityEngine.Random.Range(0, pool.Count)];
        }

        /// <summary>
        /// Resources.FindObjectsOfTypeAll also returns inactive objects and loaded assets. The
        /// first HandItem whose object name reduces to the key wins, and an exception yields null.
        /// </summary>
        private static HandItem FindLoadedHandPrefab(string key)
        {
            try
            {
                foreach (UnityEngine.Object uo in Resources.FindObjectsOfTypeAll(typeof(HandItem)))
                {
                    HandItem hand = uo as HandItem;
                    if (hand == null) continue;
                    string nm = Key(hand.gameObject.name);
                    if (string.Equals(nm, key, StringComparison.OrdinalIgnoreCase)) return hand;
                }
            }
            catch { }
            return null;
        }

        /// <summary>prefabName, then itemName.</summary>
        private static string ItemName(Item item)
        {
            // Falls back to itemName when prefabName is null or empty. If both are empty, Key
            // later turns the result into null.
            if (item == null) return null;
            return !string.IsNullOrEmpty(item.prefabName) ? item.prefabName : item.itemName;
        }

        /// <summary>Same resolution for a scene Item_Object (itemData first, object name last).</summary>
        private static string ItemName(Item_Object item)
        {
            // When the data has neither name, the object's own name is used; any "(clone)" suffix
            // on it is removed by Key.
            if (item == null) return null;
            if (item.itemData != null)
            {
                if (!string.IsNullOrEmpty(item.itemData.prefabName)) return item.itemData.prefabName;
                if (!string.IsNullOrEmpty(item.itemData.itemName)) return item.itemData.itemName;
            }
            return item.name;
        }

        /// <summary>
        /// Returns the first group whose canonical set contains the key, comparing
        /// case-insensitively, and -1 when none does.
        /// </summary>
        private static int GroupIndex(string key)
        {
            for (int i = 0; i < Groups.Length; i++)
                if (GroupKeys()[i].Contains(key)) return i;
            return -1;
        }

        /// <summary>Loaded prefabs of a group whose key differs from <paramref name="selfKey"/>.</summary>
        private static List<Item_Object> PrefabsInGroup(int group, string selfKey)
        {
            // Fills the same cache entry as GroupPrefabs when it is missing. It then copies every
            // member whose key differs from selfKey into a new list, dropping entries that have no
            // key.
            List<Item_Object> prefabs;
            if (!PrefabsByGroup.TryGetValue(group, out prefabs))
            {
                prefabs = new List<Item_Object>();
                try
                {
                    IList items = VanillaAssets.Items();
                    for (int i = 0; items != null && i < items.Count; i++)
                    {
                        Item_Object prefab = AsItemObject(items[i]);
                        if (prefab == null) continue;
                        string nm = Key(ItemName(prefab));
                        if (nm != null && GroupKeys()[group].Contains(nm)) prefabs.Add(prefab);
                    }
                }
                catch (Exception ex) { WKLog.Warn("Delusions: prefab list failed: " + ex.Message); }
                PrefabsByGroup[group] = prefabs;
            }
            List<Item_Object> pool = new List<Item_Object>();
            for (int i = 0; i < prefabs.Count; i++)
            {
                string nm = Key(ItemName(prefabs[i]));
                if (nm == null || string.Equals(nm, selfKey, StringComparison.OrdinalIgnoreCase)) continue;
                pool.Add(prefabs[i]);
            }
            return pool;
        }

        /// <summary>
        /// Includes inactive children. SpriteRenderers go to Sprites and every other renderer to
        /// Meshes, and null entries are skipped; root is dereferenced directly.
        /// </summary>
        private static Visual VisualFrom(GameObject root)
        {
            Visual v = new Visual();
            v.Root = root;
            Renderer[] rs = root.GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < rs.Length; i++)
            {
                Renderer r = rs[i];
                if (r == null) continue;
                v.Renderers.Add(r);
                SpriteRenderer sr = r as SpriteRenderer;
                if (sr != null) v.Sprites.Add(sr);
                else v.Meshes.Add(r);
            }
            MeshFilter[] mfs = root.GetComponentsInChildren<MeshFilter>(true);
            for (int i = 0; i < mfs.Length; i++) if (mfs[i] != null) v.Filters.Add(mfs[i]);
            Collider[] cols = root.GetComponentsInChildren<Collider>(true);
            for (int i = 0; i < cols.Length; i++) if (cols[i] != null) v.Colliders.Add(cols[i]);
            return v;
        }

        /// <summary>
        /// Builds a snapshot straight from a root by the same rules as CaptureSnapshots: null
        /// sprites, textures and meshes are left out, and SpriteRenderers contribute no texture.
        /// </summary>
        private static Snap SnapFrom(GameObject root)
        {
            Snap s = new Snap();
            Renderer[] rs = root.GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < rs.Length; i++)
            {
                Renderer r = rs[i];
                if (r == null) continue;
                SpriteRenderer sr = r as SpriteRenderer;
                if (sr != null) { if (sr.sprite != null) s.Sprites.Add(sr.sprite); continue; }
                if (r.sharedMaterial != null && r.sharedMaterial.mainTexture != null) s.Textures.Add(r.sharedMaterial.mainTexture);
            }
            MeshFilter[] mfs = root.GetComponentsInChildren<MeshFilter>(true);
            for (int i = 0; i < mfs.Length; i++) if (mfs[i] != null && mfs[i].sharedMesh != null) s.Meshes.Add(mfs[i].sharedMesh);
            return s;
        }

        /// <summary>
        /// Scene items (Item_Object roots) plus roach and crawler denizens, each with its renderer, mesh filter
        /// and collider lists.
        /// </summary>
        private static List<Visual> CollectScene()
        {
            // FindObjectsOfType returns only active objects. The scene.IsValid check drops any
            // that belong to no scene, and the seen set stops a root from being listed twice.
            List<Visual> result = new List<Visual>();
            HashSet<GameObject> seen = new HashSet<GameObject>();
            foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(Item_Object)))
            {
                Item_Object item = o as Item_Object;
                if (item == null || !item.gameObject.scene.IsValid()) continue;
                string name = Key(ItemName(item));
                if (name == null || !seen.Add(item.gameObject)) continue;
                Visual v = VisualFrom(item.gameObject);
                v.Key = name;
                // Objects with no renderer and no mesh filter have nothing to swap and are left
                // out.
                if (v.Renderers.Count > 0 || v.Filters.Count > 0) result.Add(v);
            }
            // Denizens keyed by their object name.
            AddDenizens(result, seen, typeof(DEN_Roach));
            // Denizens share the seen set with items, so an object already taken as an item is not
            // added again under its object name.
            AddDenizens(result, seen, typeof(DEN_GiantRoach));
            AddDenizens(result, seen, typeof(DEN_Crawler));
            return result;
        }

        /// <summary>
        /// Keys a denizen by its object name through Key, which strips "(clone)" and the "denizen_"
        /// or "den_" prefixes so the name can match a group entry.
        /// </summary>
        private static void AddDenizens(List<Visual> result, HashSet<GameObject> seen, System.Type type)
        {
            foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(type))
            {
                Component c = o as Component;
                if (c == null || !c.gameObject.scene.IsValid()) continue;
                string name = Key(c.gameObject.name);
                if (name == null || !seen.Add(c.gameObject)) continue;
                Visual v = VisualFrom(c.gameObject);
                v.Key = name;
                if (v.Renderers.Count > 0 || v.Filters.Count > 0) result.Add(v);
            }
        }

        /// <summary>
        /// Scans every GameObject from Resources.FindObjectsOfTypeAll and keeps only those in a
        /// valid scene. An object whose parent chain holds an Item_Object is skipped, so an item's
        /// children never become separate entries.
        /// </summary>
        private static List<Visual> CollectSceneLegacy()
        {
            List<Visual> result = new List<Visual>();
            HashSet<GameObject> seen = new HashSet<GameObject>();
            foreach (UnityEngine.Object o in Resources.FindObjectsOfTypeAll(typeof(GameObject)))
            {
                GameObject go = o as GameObject;
                if (go == null || !go.scene.IsValid()) continue;
                if (go.transform.parent != null && go.transform.parent.GetComponentInParent<Item_Object>() != null) continue;
                Item_Object item = go.GetComponent<Item_Object>();
                if (item == null) item = go.GetComponentInChildren<Item_Object>(true);
                string name = go.name;
                if (item != null && item.itemData != null)
                {
                    // Prefab name first, then item name.
                    if (!string.IsNullOrEmpty(item.itemData.prefabName)) name = item.itemData.prefabName;
                    else if (!string.IsNullOrEmpty(item.itemData.itemName)) name = item.itemData.itemName;
                }
                string key = Key(name);
                if (key == null) continue;
                // The root is the found Item_Object's object, or the scanned object itself when
                // none is found.
                GameObject root = item != null ? item.gameObject : go;
                if (!seen.Add(root)) continue;
                Visual v = new Visual();
                v.Key = key;
                v.Root = root;
                Renderer[] rs = root.GetComponentsInChildren<Renderer>(true);
                for (int i = 0; i < rs.Length; i++)
                {
                    Renderer r = rs[i];
                    // Unlike VisualFrom, renderers without a shared material and filters without a
                    // shared mesh are left out here.
                    if (r == null || r.sharedMaterial == null) continue;
                    v.Renderers.Add(r);
                    SpriteRenderer sr = r as SpriteRenderer;
                    if (sr != null) v.Sprites.Add(sr);
                    else v.Meshes.Add(r);
                }
                MeshFilter[] mfs = root.GetComponentsInChildren<MeshFilter>(true);
                for (int i = 0; i < mfs.Length; i++) if (mfs[i] != null && mfs[i].sharedMesh != null) v.Filters.Add(mfs[i]);
                Collider[] cols = root.GetComponentsInChildren<Collider>(true);
                for (int i = 0; i < cols.Length; i++) if (cols[i] != null) v.Colliders.Add(cols[i]);
                if (v.Renderers.Count == 0 && v.Filters.Count == 0) continue;
                result.Add(v);
            }
            return result;
        }

        /// <summary>Lower case without spaces, clone suffix and known item-object prefixes (handles `Item_Object_...` and plain names).</summary>
        internal static string Key(string name)
        {
            // Example: "Item_Object_Rebar(Clone)" lowers to "item_object_rebar(clone)", loses
            // "(clone)" and then "item_object_", giving "rebar". Trim runs before spaces are
            // removed. Empty input, or a name reduced to nothing, gives null.
            if (string.IsNullOrEmpty(name)) return null;
            string k = name.ToLowerInvariant().Trim().Replace("(clone)", string.Empty).Replace(" ", string.Empty);
            string[] prefixes = new string[] { "item_object_", "item_object", "world_item_", "item_hands_", "item_hand_",
                "handitem_", "hand_item_", "hands_", "hand_", "item_", "denizen_", "den_", "env_", "ut_", "cl_", "trinket_" };
            // Prefixes are stripped repeatedly, with longer forms listed before their shorter
            // relatives. "hand_item_roach_gold" loses "hand_item_" and stays "roach_gold", and
            // stacked prefixes such as "item_den_" all come off.
            bool changed = true;
            while (changed)
            {
                changed = false;
                for (int i = 0; i < prefixes.Length; i++)
                {
                    if (k.StartsWith(prefixes[i]))
                    {
                        k = k.Substring(prefixes[i].Length);
                        changed = true;
                        break;
                    }
                }
            }
            return string.IsNullOrEmpty(k) ? null : k;
        }
    }
}
