// Stand-in for SimulationChamber, the plug-in that fires extra shots from a gun that belongs to no player.
using System;
using System.Reflection;
using UnityEngine;

namespace SimulationChamber
{
    public class SimulatedGun : Gun
    {
        /// <summary>Copies the gun's fields, leaving out its actions.</summary>
        public void CopyGunStatsExceptActions(Gun source)
        {
            foreach (var field in typeof(Gun).GetFields(BindingFlags.Public | BindingFlags.Instance))
                if (!typeof(Delegate).IsAssignableFrom(field.FieldType)) field.SetValue(this, field.GetValue(source));
        }

        /// <summary>Fires like Attack from the given position and direction, without the owner's actions.</summary>
        public void SimulatedAttack(int playerID, Vector3 position, Vector3 direction, float charge, float damageM, Transform followTransform = null)
            => Fire(playerID, position, direction, damageM, ShootPojectileAction, " (simulated)");
    }
}
