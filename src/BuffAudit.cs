/*
 * Reads each buff named in Ids through BuffService.Read and writes one log line listing the values
 * that are not zero.
 */
using UnityEngine;

namespace BrisaVio
{
    // Logs the non-zero values of a fixed list of player buffs.
    internal static class BuffAudit
    {
        private static readonly string[] Ids = { "addSpeed", "addGroundedSpeed", "addJump", "addClimb",
            "addStamina", "addStaminaRegen", "divideStamina", "addGripStrength", "damageResist",
            "addGravity", "addReach", "slowTime", "freezing", "massSpeedMult" };

        internal static void LogRunBuffs(ENT_Player player)
        {
            if (player == null)
                return;

            try
            {
                System.Text.StringBuilder line = new System.Text.StringBuilder();
                for (int i = 0; i < Ids.Length; i++)
                {
                    float value = BuffService.Read(player, Ids[i]);
                    // NaN results and magnitudes below 0.0001 are left out; if every value is left
                    // out, the log says "(no binding buffs)".
                    if (float.IsNaN(value) || System.Math.Abs(value) < 0.0001f)
                        continue;
                    if (line.Length > 0)
                        line.Append(", ");
                    // "0.###" keeps up to three decimals, so 1.23456 prints as 1.235 and 0.25 as
                    // 0.25.
                    line.Append(Ids[i]).Append("=").Append(value.ToString("0.###"));
                }
                WKLog.Info("Buff audit: " + (line.Length == 0 ? "(no binding buffs)" : line.ToString()) + ".");
            }
            catch (System.Exception ex)
            {
                WKLog.Warn("Buff audit failed: " + ex.Message);
            }
        }
    }
}
