using UnityEngine;

namespace DrogozSurvivor.Modules.Characters
{
    /// <summary>
    /// What Prefabs.CreateBodyPrefab copies onto a new body: its name, tokens, looks, base stats
    /// and camera depth. sortPosition is not copied.
    /// </summary>
    internal class BodyInfo
    {
        public string bodyName;
        public string bodyNameToken;
        public string subtitleNameToken;
        public Texture characterPortrait;
        public Color bodyColor = Color.white;
        public float sortPosition;
        public GameObject crosshair;
        public GameObject podPrefab;

        public float maxHealth = 100f;
        public float healthRegen = 1f;
        public float armor;
        public float damage = 12f;
        public float attackSpeed = 1f;
        public float crit = 1f;
        public float moveSpeed = 7f;
        public float acceleration = 80f;
        public float jumpPower = 15f;
        public int jumpCount = 1;

        /// <summary>
        /// How far behind the body the camera sits; negative is behind.
        /// </summary>
        public float cameraParamsDepth = -10f;
    }
}
