/*
 * When the "evrovia_bad_supply" binding is active, a Harmony prefix on HandItem_Buff.Use rolls
 * random strength and duration factors. It scales the item's healAmount in place, swaps its buff
 * and secondaryBuffs fields for scaled copies, and records the originals in Pending under the item
 * instance. After Use has run, the postfix looks that record up and puts the original values and
 * objects back. CopyContainer, Scale and Field do the reflective copying and field access, and
 * they skip fields with the wrong name or type without logging.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace BrisaVio
{
    // Cans and supply-box rewards apply their buff in HandItem_Buff.Use. Copying the container
    // before the call lets Bad Supply weaken a roll without touching the shared definition.
    internal static class BadSupplyPatch
    {
        /// <summary>
        /// One generator shared by every roll.
        /// </summary>
        private static readonly Random Rng = new Random();
        /// <summary>
        /// Holds the originals for each item between its prefix and postfix. The postfix removes
        /// the entry; a second prefix for the same instance before that would overwrite it.
        /// </summary>
        private static readonly Dictionary<object, Saved> Pending = new Dictionary<object, Saved>();

        private class Saved
        {
            /// <summary>
            /// The container that was replaced for the call, put back only when HasBuff is set.
            /// </summary>
            internal object Buff;
            internal bool HasBuff;
            internal object SecondaryList;
            /// <summary>
            /// The unscaled heal, used only when HasHeal is set.
            /// </summary>
            internal float HealOriginal;
            internal bool HasHeal;
            internal readonly List<object> Secondary = new List<object>();
        }

        internal static void Apply(Harmony harmony)
        {
            try
            {
                MethodInfo use = AccessTools.Method("HandItem_Buff:Use");
                if (use == null)
                {
                    WKLog.Warn("BadSupply: HandItem_Buff.Use not found.");
                    return;
                }
                MethodInfo before = typeof(BadSupplyPatch).GetMethod("BeforeUse", BindingFlags.Static | BindingFlags.NonPublic);
                MethodInfo after = typeof(BadSupplyPatch).GetMethod("AfterUse", BindingFlags.Static | BindingFlags.NonPublic);
                harmony.Patch(use, new HarmonyMethod(before), new HarmonyMethod(after));
                WKLog.Info("BadSupply: patched HandItem_Buff.Use.");
            }
            catch (Exception ex)
            {
                WKLog.Warn("BadSupply patch failed: " + ex.Message);
            }
        }

        private static void BeforeUse(object __instance)
        {
            // The postfix has no binding check, so it restores even if the binding was switched
            // off during Use; only the prefix decides whether anything is weakened.
            if (!BindingState.IsActive("evrovia_bad_supply") || __instance == null)
                return;

            try
            {
                // One roll in five gives no effect at all.
                float roll = (float)Rng.NextDouble();
                bool nothing = roll < 0.20f;
                // Otherwise strength is uniform in [0.30, 1.50) and duration in [0.30, 1.80),
                // drawn independently. Example: draws of 0.5 and 0.5 give x0.90 strength and x1.05
                // duration, while a no-effect roll uses x0 strength and x0.05 duration.
                float factor = nothing ? 0f : (float)(0.30 + Rng.NextDouble() * 1.20);
                float timeFactor = nothing ? 0.05f : (float)(0.30 + Rng.NextDouble() * 1.50);

                Saved saved = new Saved();

                FieldInfo healField = Field(__instance, "healAmount", typeof(float));
                if (healField != null)
                {
                    float original = (float)healField.GetValue(__instance);
                    // Only a positive heal is scaled and recorded; a zero or negative heal passes
                    // through untouched.
                    if (original > 0f)
                    {
                        saved.HasHeal = true;
                        saved.HealOriginal = original;
                        healField.SetValue(__instance, original * factor);
                    }
                }

                FieldInfo buffField = Field(__instance, "buff", null);
                if (buffField != null)
                {
                    object original = buffField.GetValue(__instance);
                    if (original != null)
                    {
                        // The field is swapped only when a copy was made; otherwise Use sees the
                        // original container unchanged.
                        object replacement = CopyContainer(original, factor, timeFactor);
                        if (replacement != null)
                        {
                            saved.HasBuff = true;
                            saved.Buff = original;
                            buffField.SetValue(__instance, replacement);
                        }
                    }
                }

                FieldInfo secondaryField = Field(__instance, "secondaryBuffs", null);
                if (secondaryField != null)
                {
                    IList original = secondaryField.GetValue(__instance) as IList;
                    if (original != null && original.Count > 0)
                    {
                        // A fresh list of the field's own declared type holds the copies, so the
                        // original list object is not edited during Use. Activator needs a
                        // parameterless constructor for that type.
                        IList copied = Activator.CreateInstance(secondaryField.FieldType) as IList;
                        if (copied != null)
                        {
                            for (int i = 0; i < original.Count; i++)
                            {
                                object entry = CopyContainer(original[i], factor, timeFactor);
                                // An entry whose container cannot be copied goes in unchanged, at
                                // full strength, but the list is still swapped.
                                copied.Add(entry != null ? entry : original[i]);
                                saved.Secondary.Add(original[i]);
                            }
                            saved.SecondaryList = original;
                            secondaryField.SetValue(__instance, copied);
                        }
                    }
                }

                // Recorded even when no field was changed, so a prefix that completes always
                // leaves an entry for the postfix.
                Pending[__instance] = saved;
                WKLog.Info("Bad Supply: effect x" + factor.ToString("0.00")
                           + ", duration x" + timeFactor.ToString("0.00")
                           + (nothing ? " (no effect)" : "") + ".");
            }
            catch (Exception ex)
            {
                WKLog.Warn("BadSupply prefix failed: " + ex.Message);
            }
        }

        private static void AfterUse(object __instance)
        {
            if (__instance == null)
                return;
            Saved saved;
            if (!Pending.TryGetValue(__instance, out saved))
                return;
            // The entry is removed before restoring, and any exception during restore is
            // swallowed, so a failed restore leaves no entry behind.
            Pending.Remove(__instance);
            try
            {
                if (saved.HasHeal)
                {
                    FieldInfo healField = Field(__instance, "healAmount", typeof(float));
                    if (healField != null)
                        healField.SetValue(__instance, saved.HealOriginal);
                }
                if (saved.HasBuff)
                {
                    FieldInfo buffField = Field(__instance, "buff", null);
                    if (buffField != null)
                        buffField.SetValue(__instance, saved.Buff);
                }
                // The original list object itself is reassigned, undoing the swap made in the
                // prefix.
                if (saved.SecondaryList != null)
                {
                    FieldInfo secondaryField = Field(__instance, "secondaryBuffs", null);
                    if (secondaryField != null)
                        secondaryField.SetValue(__instance, saved.SecondaryList);
                }
            }
            catch
            {
            }
        }

        private static object CopyContainer(object container, float factor, float timeFactor)
        {
            try
            {
                // CopyBuffContainer is called with no arguments on the container's runtime type. A
                // missing method or a null result returns null, and the caller then keeps the
                // original.
                MethodInfo copy = container.GetType().GetMethod("CopyBuffContainer",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (copy == null)
                    return null;
                object copied = copy.Invoke(container, null);
                if (copied == null)
                    return null;

                // buffTime is scaled on the returned copy; the entries scaled below are the ones
                // reached through the copy's buffs list.
                FieldInfo timeField = Field(copied, "buffTime", typeof(float));
                if (timeField != null)
                    timeField.SetValue(copied, (float)timeField.GetValue(copied) * timeFactor);

                FieldInfo buffsField = Field(copied, "buffs", null);
                IList buffs = buffsField == null ? null : buffsField.GetValue(copied) as IList;
                if (buffs != null)
                {
                    for (int i = 0; i < buffs.Count; i++)
                    {
                        object entry = buffs[i];
                        if (entry == null)
                            continue;
                        // maxAmount and amount are multiplied by the same factor. Scale leaves an
                        // entry alone when it has no float field of that name.
                        Scale(entry, "maxAmount", factor);
                        Scale(entry, "amount", factor);
                    }
                }
                return copied;
            }
            catch (Exception ex)
            {
                WKLog.Warn("BadSupply: container copy failed: " + ex.Message);
                return null;
            }
        }

        private static void Scale(object target, string fieldName, float factor)
        {
            FieldInfo field = Field(target, fieldName, typeof(float));
            if (field != null)
                field.SetValue(target, (float)field.GetValue(target) * factor);
        }

        /// <summary>
        /// Looks the field up on the instance's runtime type, public or not. A null expected type
        /// accepts any field type; otherwise a type mismatch returns null, as if the field did not
        /// exist. This GetField call does not find private fields declared on a base class.
        /// </summary>
        private static FieldInfo Field(object instance, string name, Type expected)
        {
            if (instance == null)
                return null;
            FieldInfo field = instance.GetType().GetField(name,
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (field == null)
                return null;
            if (expected != null && field.FieldType != expected)
                return null;
            return field;
        }
    }
}
