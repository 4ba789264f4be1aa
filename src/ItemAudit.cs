/*
 * Reads an Inventory's storage by reflection and counts or removes items whose names match
 * loosely. It reads three places: the bagItems list, the currentItem of each entry in the
 * itemHands array, and the pouchItems list of each entry in pouches. Count and Trim share Matches,
 * which tries exact, then normalised, then substring comparisons on both the item name and the
 * prefab name. Trim removes surplus in a fixed order: the bag from its end through the game's
 * ClearItemFromInventory, then hands through ClearItemFromHand, then pouch lists edited directly.
 * DescribeBag only formats the bag contents for logs.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace BrisaVio
{
    /// <summary>
    /// Counts items an inventory actually holds, by reading the lists the game
    /// keeps rather than guessing, and trims surplus copies.
    /// </summary>
    internal static class ItemAudit
    {
        /// <summary>
        /// Number of items of this kind in the bag, hands and pouches. Matches
        /// on either the item's name or its prefab name.
        /// </summary>
        internal static int Count(Inventory inventory, string itemName)
        {
            if (inventory == null || string.IsNullOrEmpty(itemName))
            {
                // -1 marks an unusable call, so callers can tell it apart from a real count of
                // zero.
                return -1;
            }
            int count = 0;

            // A missing field, or a field holding some other type, reads as null and that storage
            // is skipped, so the count covers only the places that could be read.
            IList bag = ReadList(inventory, "bagItems");
            if (bag != null)
            {
                foreach (object value in bag)
                {
                    if (Matches(value, itemName))
                    {
                        count++;
                    }
                }
            }

            Array hands = ReadArray(inventory, "itemHands");
            if (hands != null)
            {
                for (int i = 0; i < hands.Length; i++)
                {
                    object hand = hands.GetValue(i);
                    if (hand == null)
                    {
                        continue;
                    }
                    // GetField without flags finds only a public instance field named currentItem.
                    // Hands whose type lacks it are not counted.
                    FieldInfo current = hand.GetType().GetField("currentItem");
                    if (current != null && Matches(current.GetValue(hand), itemName))
                    {
                        count++;
                    }
                }
            }

            IList pouches = ReadList(inventory, "pouches");
            if (pouches != null)
            {
                foreach (object pouch in pouches)
                {
                    if (pouch == null)
                    {
                        continue;
                    }
                    // Like currentItem, pouchItems must be a public instance field. The value must
                    // also be an IList for that pouch to be counted.
                    FieldInfo items = pouch.GetType().GetField("pouchItems");
                    IList list = items == null ? null : items.GetValue(pouch) as IList;
                    if (list != null)
                    {
                        foreach (object value in list)
                        {
                            if (Matches(value, itemName))
                            {
                                count++;
                            }
                        }
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// True when an inventory value is an Item whose name matches, either as
        /// given, after normalising (clone suffix and underscores removed,
        /// doubled spaces collapsed), or when one name contains the other.
        /// </summary>
        internal static bool Matches(object item, string itemName)
        {
            // Non-Item values, including nulls, never match.
            Item candidate = item as Item;
            if (candidate == null)
            {
                return false;
            }
            if (NameMatches(candidate.itemName, itemName)
                || NameMatches(candidate.prefabName, itemName))
            {
                return true;
            }
            // Normalised forms let "Med_Kit(Clone)" match "Med Kit": the suffix is stripped and
            // the underscore becomes a space.
            string canItem = Normalize(candidate.itemName);
            string canPrefab = Normalize(candidate.prefabName);
            string wanted = Normalize(itemName);
            if (NameMatches(canItem, wanted) || NameMatches(canPrefab, wanted))
            {
                return true;
            }
            // Containment is checked both ways. A short query such as "kit" matches "Med Kit", and
            // a long query also matches a shorter stored name inside it, so one query can match
            // several kinds of item.
            return Contains(canItem, wanted) || Contains(canPrefab, wanted)
                || Contains(wanted, canItem) || Contains(wanted, canPrefab);
        }

        private static string Normalize(string value)
        {
            // Null or empty values are returned unchanged. Only the two casings "(clone)" and
            // "(Clone)" are stripped, and underscores become spaces before trimming.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            string text = value.Replace("(clone)", string.Empty)
                .Replace("(Clone)", string.Empty)
                .Replace("_", " ")
                .Trim();
            // Repeated replacement collapses any run of spaces: four spaces become two, then one.
            while (text.Contains("  "))
            {
                text = text.Replace("  ", " ");
            }
            return text;
        }

        /// <summary>
        /// Lists bag items only. Each is named by itemName, or by prefabName when itemName is
        /// empty. Non-Item entries are neither listed nor counted in the total.
        /// </summary>
        internal static string DescribeBag(Inventory inventory)
        {
            IList bag = inventory == null ? null : ReadList(inventory, "bagItems");
            if (bag == null)
            {
                return "<no bag>";
            }
            StringBuilder sb = new StringBuilder();
            int total = 0;
            foreach (object value in bag)
            {
                Item it = value as Item;
                if (it == null)
                {
                    continue;
                }
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }
                sb.Append(string.IsNullOrEmpty(it.itemName) ? it.prefabName : it.itemName);
                total++;
            }
            return total + " item(s): " + sb;
        }


        private static bool NameMatches(string left, string right)
        {
            // Ordinal, case-insensitive equality. A null or empty name on either side never
            // matches, so two missing names are not treated as equal.
            return !string.IsNullOrEmpty(left) && !string.IsNullOrEmpty(right)
                && string.Equals(left, right, StringComparison.OrdinalIgnoreCase);
        }

        private static bool Contains(string left, string right)
        {
            // IndexOf with an empty needle returns 0, so empty strings on either side are rejected
            // first to stop them matching everything.
            return !string.IsNullOrEmpty(left) && !string.IsNullOrEmpty(right)
                && left.IndexOf(right, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Removes matching items until the count matches expected, using the
        /// game's own removal methods for the bag and hands. Returns how many
        /// were removed.
        /// </summary>
        internal static int Trim(Inventory inventory, string itemName, int expected)
        {
            if (inventory == null)
            {
                return 0;
            }
            int removed = 0;
            // Count is taken once and then decremented per removal, not recounted. When the
            // inventory already holds expected or fewer, nothing is touched.
            int count = Count(inventory, itemName);
            if (count <= expected)
            {
                return 0;
            }

            // Walk the bag from the end; hands and pouches are only trimmed when
            // the bag did not hold enough surplus.
            IList bag = ReadList(inventory, "bagItems");
            if (bag != null)
            {
                // Walking from the end keeps the indexes of unvisited entries valid if a removal
                // shrinks this same list.
                for (int i = bag.Count - 1; i >= 0 && count > expected; i--)
                {
                    Item it = bag[i] as Item;
                    if (it == null || !Matches(it, itemName))
                    {
                        continue;
                    }
                    try
                    {
                        // The method is looked up on each match. If it is not found, Trim returns
                        // what it removed so far and skips hands and pouches altogether.
                        MethodInfo remove = typeof(Inventory).GetMethod(
                            "ClearItemFromInventory",
                            BindingFlags.Public | BindingFlags.NonPublic
                            | BindingFlags.Instance);
                        if (remove == null)
                        {
                            return removed;
                        }
                        // A removal that throws is ignored and leaves count unchanged, so the loop
                        // moves on to the next earlier match.
                        remove.Invoke(inventory, new object[] { it });
                        count--;
                        removed++;
                    }
                    catch
                    {
                    }
                }
            }

            Array hands = ReadArray(inventory, "itemHands");
            if (hands != null && count > expected)
            {
                // The hand method is resolved once. If it is missing, matching hands are skipped
                // and count stays above expected for the pouch step.
                MethodInfo clearHand = typeof(Inventory).GetMethod(
                    "ClearItemFromHand",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                for (int i = 0; i < hands.Length && count > expected; i++)
                {
                    object hand = hands.GetValue(i);
                    if (hand == null)
                    {
                        continue;
                    }
                    FieldInfo current = hand.GetType().GetField("currentItem");
                    Item it = current == null ? null : current.GetValue(hand) as Item;
                    if (it == null || !Matches(it, itemName))
                    {
                        continue;
                    }
                    try
                    {
                        if (clearHand != null)
                        {
                            clearHand.Invoke(inventory, new object[] { it });
                            count--;
                            removed++;
                        }
                    }
                    catch
                    {
                    }
                }
            }

            // Pouch lists are changed in place with RemoveAt, walking backwards for the same index
            // reason as the bag.
            IList pouches = ReadList(inventory, "pouches");
            if (pouches != null && count > expected)
            {
                foreach (object pouch in pouches)
                {
                    // Once count reaches expected, the remaining pouches are passed over with
                    // continue rather than ended with break.
                    if (pouch == null || count <= expected)
                    {
                        continue;
                    }
                    FieldInfo items = pouch.GetType().GetField("pouchItems");
                    IList list = items == null ? null : items.GetValue(pouch) as IList;
                    if (list == null)
                    {
                        continue;
                    }
                    for (int i = list.Count - 1; i >= 0 && count > expected; i--)
                    {
                        if (!Matches(list[i], itemName))
                        {
                            continue;
                        }
                        list.RemoveAt(i);
                        count--;
                        removed++;
                    }
                }
            }
            // With 5 matches and expected 2, up to 3 are removed. For example, 2 from the bag and
            // 1 from a hand gives a return of 3.
            return removed;
        }

        private static IList ReadList(object target, string name)
        {
            // Only fields visible on the runtime type are searched. A value that is not an IList
            // comes back as null.
            FieldInfo field = target.GetType().GetField(
                name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            return field == null ? null : field.GetValue(target) as IList;
        }

        private static Array ReadArray(object target, string name)
        {
            FieldInfo field = target.GetType().GetField(
                name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            // Unlike ReadList, this needs the field to hold an array, so an itemHands stored as a
            // list would read as null.
            return field == null ? null : field.GetValue(target) as Array;
        }
    }
}
