using UnityEngine;

namespace DrogozSurvivor.Modules
{
    /// <summary>
    /// Tunes the game's standard shader. A material on another shader lacks these properties and is
    /// left unchanged.
    /// </summary>
    internal static class Materials
    {
        internal static void SetSpecular(Material material, float strength, float exponent)
        {
            material.SetFloat("_SpecularStrength", strength);
            material.SetFloat("_SpecularExponent", exponent);
        }

        internal static void SetNormal(Material material, float strength)
        {
            material.SetFloat("_NormalStrength", strength);
        }
    }
}
