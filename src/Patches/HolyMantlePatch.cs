/*
 * A Harmony prefix on the seven-argument HealthHandler.TakeDamage lets a stored mantle charge
 * absorb one hit. If the damaged object has an IsaacPlayerState with charges left and its player
 * is alive, one charge is spent, OnMantleBroken runs and the original damage is skipped. Any
 * exception lets the damage through.
 */
using HarmonyLib;
using UnityEngine;
using RepentanceCards.Core;

namespace RepentanceCards.Patches
{
    [HarmonyPatch(typeof(HealthHandler), nameof(HealthHandler.TakeDamage),
        new[] { typeof(Vector2), typeof(Vector2), typeof(Color), typeof(GameObject), typeof(Player), typeof(bool), typeof(bool) })]
    internal class HolyMantlePatch
    {
        [HarmonyPrefix]
        private static bool Prefix(HealthHandler __instance, Vector2 damage)
        {
            try
            {
                // ignore zero and tiny damage
                if (damage == Vector2.zero || damage.magnitude < 0.5f) return true;
                var state = __instance.GetComponent<IsaacPlayerState>();
                if (state == null || state.MantleCharges <= 0) return true;
                var data = state.data;
                if (data == null || !data.isPlaying || data.dead) return true; // not alive
                state.MantleCharges--;
                state.OnMantleBroken();
                return false; // skip this damage instance
            }
            catch (System.Exception e)
            {
                RepentancePlugin.Log.LogWarning("Holy Mantle: " + e.Message);
                return true;
            }
        }
    }
}
