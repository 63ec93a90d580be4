/*
 * A network message that carries one Dragon Punch hit as network IDs, damage, proc coefficient and
 * hit position. Once it arrives on the server, the IDs are resolved back to objects and a
 * DamageInfo is built. Damage is then applied through the victim's HealthComponent, and the game's
 * global on-hit events are raised for the hit.
 */
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace DrogozSurvivor.Networking
{
    // Sends a Dragon Punch hit to the host so the server applies the damage.
    public class SyncDragonPunchDamage : INetMessage, ISerializableObject
    {
        private NetworkInstanceId attackerNetId;
        private NetworkInstanceId victimNetId;
        private float damage;
        private float proc;
        private Vector3 position;

        public SyncDragonPunchDamage()
        {
        }

        public SyncDragonPunchDamage(NetworkInstanceId attackerNetId, NetworkInstanceId victimNetId, float damage, float proc, Vector3 position)
        {
            this.attackerNetId = attackerNetId;
            this.victimNetId = victimNetId;
            this.damage = damage;
            this.proc = proc;
            this.position = position;
        }

        /// <summary>
        /// Wire order is attacker ID, victim ID, damage, proc, then the position as three separate
        /// floats. Deserialize must read in exactly this order.
        /// </summary>
        public void Serialize(NetworkWriter writer)
        {
            writer.Write(attackerNetId);
            writer.Write(victimNetId);
            writer.Write(damage);
            writer.Write(proc);
            writer.Write(position.x);
            writer.Write(position.y);
            writer.Write(position.z);
        }

        public void Deserialize(NetworkReader reader)
        {
            attackerNetId = reader.ReadNetworkId();
            victimNetId = reader.ReadNetworkId();
            damage = reader.ReadSingle();
            proc = reader.ReadSingle();
            position = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        }

        public void OnReceived()
        {
            // Only the server applies the damage.
            if (!NetworkServer.active) return;

            // The attacker may fail to resolve, for example if it despawned. In that case the
            // damage is still applied, with a null attacker and inflictor; only a missing or dead
            // victim stops the hit.
            GameObject attacker = Util.FindNetworkObject(attackerNetId);
            GameObject victim = Util.FindNetworkObject(victimNetId);

            HealthComponent victimHealth = victim ? victim.GetComponent<HealthComponent>() : null;
            if (!victimHealth || !victimHealth.alive) return;

            // The hit is never a crit and applies no knockback. The damage is tagged as coming
            // from the Special skill source.
            DamageInfo dmgInfo = new DamageInfo
            {
                attacker = attacker,
                inflictor = attacker,
                damage = damage,
                position = position,
                force = Vector3.zero,
                crit = false,
                damageColorIndex = DamageColorIndex.Default,
                procCoefficient = proc,
                damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Special)
            };

            victimHealth.TakeDamage(dmgInfo);
            // These calls run after TakeDamage so that on-hit effects, scaled by procCoefficient,
            // trigger just as they would for an ordinary hit.
            GlobalEventManager.instance.OnHitEnemy(dmgInfo, victim);
            GlobalEventManager.instance.OnHitAll(dmgInfo, victim);
        }
    }
}
