using System.Linq;
using UnityEngine;

namespace RepentanceCards.Core
{
    internal static class EnemyUtil
    {
        /// <summary>A player other than the owner, on another team, not dead and playing.</summary>
        public static bool IsAliveEnemy(Player owner, Player other)
        {
            return owner != null && other != null && other != owner && other.teamID != owner.teamID
                   && other.data != null && !other.data.dead && other.data.isPlaying;
        }

        /// <summary>
        /// The enemy nearest to from, or null when there is none. aliveOnly leaves out enemies that are
        /// dead or not playing (Brother Bobby's shots); blue flies head for any enemy.
        /// </summary>
        public static Player ClosestEnemy(Player owner, Vector3 from, bool aliveOnly)
        {
            if (PlayerManager.instance == null) return null;
            return PlayerManager.instance.players
                .Where(p => aliveOnly ? IsAliveEnemy(owner, p) : p != null && p != owner && p.teamID != owner.teamID)
                .OrderBy(p => Vector3.Distance(from, p.transform.position))
                .FirstOrDefault();
        }
    }
}
