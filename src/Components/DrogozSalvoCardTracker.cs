/*
 * Remembers each HealthComponent reported to it; TryReport returns true only the first time a
 * given one is passed.
 */
using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace DrogozSurvivor.Components
{
    public class DrogozSalvoCardTracker : MonoBehaviour
    {
        private readonly HashSet<HealthComponent> reportedEnemies = new HashSet<HealthComponent>();

        public bool TryReport(HealthComponent health)
        {
            return health && reportedEnemies.Add(health);
        }
    }
}
