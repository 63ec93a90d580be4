// Stand-in for the generated hook events (MMHOOK, namespaces On.*): each hooked game method runs
// through its subscribers, the last added first, down to the game's own step.
using System;
using System.Collections.Generic;

namespace On
{
    internal static class HookChain
    {
        /// <summary>Wraps the original in each hook in turn, so the last added runs first.</summary>
        internal static TOrig Build<TOrig, THook>(List<THook> hooks, TOrig original, Func<THook, TOrig, TOrig> wrap)
        {
            TOrig chain = original;
            foreach (THook hook in hooks.ToArray()) chain = wrap(hook, chain);
            return chain;
        }
    }
}

namespace On.RoR2
{
    public static class HealthComponent
    {
        public delegate void orig_TakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);

        public delegate void hook_TakeDamage(orig_TakeDamage orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);

        private static readonly List<hook_TakeDamage> takeDamage = new List<hook_TakeDamage>();

        /// <summary>
        /// Adding a handler here only puts it in the list that Run reads. MMHOOK instead detours
        /// the game method itself as soon as a handler is added.
        /// </summary>
        public static event hook_TakeDamage TakeDamage
        {
            add => takeDamage.Add(value);
            remove => takeDamage.Remove(value);
        }

        internal static void Run(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo, orig_TakeDamage original) =>
            HookChain.Build<orig_TakeDamage, hook_TakeDamage>(takeDamage, original, (hook, inner) => (s, d) => hook(inner, s, d))(self, damageInfo);
    }

    public static class SetStateOnHurt
    {
        public delegate void orig_SetStun(global::RoR2.SetStateOnHurt self, float duration);

        public delegate void hook_SetStun(orig_SetStun orig, global::RoR2.SetStateOnHurt self, float duration);

        public delegate void orig_SetFrozen(global::RoR2.SetStateOnHurt self, float duration);

        public delegate void hook_SetFrozen(orig_SetFrozen orig, global::RoR2.SetStateOnHurt self, float duration);

        public delegate void orig_SetShock(global::RoR2.SetStateOnHurt self, float duration);

        public delegate void hook_SetShock(orig_SetShock orig, global::RoR2.SetStateOnHurt self, float duration);

        private static readonly List<hook_SetStun> setStun = new List<hook_SetStun>();
        private static readonly List<hook_SetFrozen> setFrozen = new List<hook_SetFrozen>();
        private static readonly List<hook_SetShock> setShock = new List<hook_SetShock>();

        public static event hook_SetStun SetStun
        {
            add => setStun.Add(value);
            remove => setStun.Remove(value);
        }

        public static event hook_SetFrozen SetFrozen
        {
            add => setFrozen.Add(value);
            remove => setFrozen.Remove(value);
        }

        public static event hook_SetShock SetShock
        {
            add => setShock.Add(value);
            remove => setShock.Remove(value);
        }

        internal static void RunStun(global::RoR2.SetStateOnHurt self, float duration, orig_SetStun original) =>
            HookChain.Build<orig_SetStun, hook_SetStun>(setStun, original, (hook, inner) => (s, d) => hook(inner, s, d))(self, duration);

        internal static void RunFrozen(global::RoR2.SetStateOnHurt self, float duration, orig_SetFrozen original) =>
            HookChain.Build<orig_SetFrozen, hook_SetFrozen>(setFrozen, original, (hook, inner) => (s, d) => hook(inner, s, d))(self, duration);
    }
}

namespace On.RoR2.UI
{
    public static class LoadoutPanelController
    {
        public delegate void orig_Rebuild(global::RoR2.UI.LoadoutPanelController self);

        public delegate void hook_Rebuild(orig_Rebuild orig, global::RoR2.UI.LoadoutPanelController self);

        private static readonly List<hook_Rebuild> rebuild = new List<hook_Rebuild>();

        public static event hook_Rebuild Rebuild
        {
            add => rebuild.Add(value);
            remove => rebuild.Remove(value);
        }

        internal static void Run(global::RoR2.UI.LoadoutPanelController self, orig_Rebuild original) =>
            HookChain.Build<orig_Rebuild, hook_Rebuild>(rebuild, original, (hook, inner) => s => hook(inner, s))(self);
    }
}
