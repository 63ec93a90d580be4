/*
 * Hooks the loadout panel's Rebuild so that a card row is added when the preferred body carries
 * DrogozCardLoadoutComponent. Init installs the hook at most once, guarded by a static flag. Each
 * rebuild removes card rows left from the previous build, runs the original rebuild, then checks
 * config, the local network user and the preferred body. It then clones the vanilla row prefab and
 * passes it to DrogozCardLoadoutRow.Build.
 */
using DrogozSurvivor.Modules;
using RoR2;
using RoR2.UI;
using UnityEngine;

namespace DrogozSurvivor.Components
{
    public static class DrogozCardLoadoutRows
    {
        private static bool hooked;
        private static GameObject rowPrefab;
        private static GameObject buttonPrefab;

        public static void Init()
        {
            if (hooked)
            {
                return;
            }
            On.RoR2.UI.LoadoutPanelController.Rebuild += OnRebuild;
            hooked = true;
        }

        private static void OnRebuild(On.RoR2.UI.LoadoutPanelController.orig_Rebuild orig, LoadoutPanelController self)
        {
            // Deactivating a stale row first runs its OnDisable, which unsubscribes it from
            // storage changes at once, because Destroy only takes effect at frame end.
            DrogozCardLoadoutRow[] leftovers = self.GetComponentsInChildren<DrogozCardLoadoutRow>(true);
            for (int i = 0; i < leftovers.Length; i++)
            {
                if (leftovers[i])
                {
                    leftovers[i].gameObject.SetActive(false);
                    Object.Destroy(leftovers[i].gameObject);
                }
            }
            orig(self);
            // The panel is checked again after the original rebuild. A disabled config setting
            // stops here with the stale rows already removed.
            if (!self || !DrogozConfig.LoadoutCardsEnabled.Value)
            {
                return;
            }
            MPEventSystemLocator locator = self.GetComponent<MPEventSystemLocator>();
            LocalUser localUser = locator && locator.eventSystem ? locator.eventSystem.localUser : null;
            NetworkUser networkUser = localUser != null ? localUser.currentNetworkUser : null;
            if (networkUser == null)
            {
                return;
            }
            CharacterBody body = BodyCatalog.GetBodyPrefabBodyComponent(networkUser.bodyIndexPreference);
            if (!body || !body.GetComponent<DrogozCardLoadoutComponent>())
            {
                return;
            }
            LoadPrefabs();
            // If either prefab fails to load, no row is added. The field stays null, so loading is
            // retried on the next rebuild.
            if (!rowPrefab || !buttonPrefab)
            {
                return;
            }
            GameObject row = Object.Instantiate(rowPrefab, self.transform);
            row.name = "DrogozCardLoadoutRow";
            row.AddComponent<DrogozCardLoadoutRow>().Build(self, body, buttonPrefab);
        }

        private static void LoadPrefabs()
        {
            if (!rowPrefab)
            {
                rowPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/UI/Loadout/Row");
            }
            if (!buttonPrefab)
            {
                buttonPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/UI/Loadout/LoadoutButton");
            }
        }
    }
}
