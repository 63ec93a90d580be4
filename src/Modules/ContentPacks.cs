/*
 * Registers one content pack provider with the ContentManager and builds a single ContentPack from
 * the lists in Content. Initialize has to subscribe before the manager collects providers, or
 * AddProvider never runs and nothing is loaded. LoadStaticContentAsync fills the pack once, and
 * GenerateContentPackAsync hands the same object out; every step reports full progress and ends
 * after one iteration.
 */
using System.Collections;
using RoR2.ContentManagement;

namespace DrogozSurvivor.Modules
{
    /// <summary>
    /// Hands the game one content pack, identified by the mod GUID, built from what Content
    /// collected during Awake.
    /// </summary>
    internal class ContentPacks : IContentPackProvider
    {
        /// <summary>
        /// A single pack instance, filled during static loading and returned unchanged when the
        /// pack is generated.
        /// </summary>
        private readonly ContentPack contentPack = new ContentPack();

        public string identifier => DrogozSurvivorPlugin.MODUID;

        public void Initialize()
        {
            ContentManager.collectContentPackProviders += AddProvider;
        }

        private void AddProvider(ContentManager.AddContentPackProviderDelegate addContentPackProvider)
        {
            addContentPackProvider(this);
        }

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            contentPack.identifier = identifier;
            // The Content lists are copied as they stand at this moment, so anything added to them
            // afterwards never reaches the pack.
            contentPack.bodyPrefabs.Add(Content.bodyPrefabs.ToArray());
            contentPack.masterPrefabs.Add(Content.masterPrefabs.ToArray());
            contentPack.projectilePrefabs.Add(Content.projectilePrefabs.ToArray());
            contentPack.survivorDefs.Add(Content.survivorDefs.ToArray());
            contentPack.skillDefs.Add(Content.skillDefs.ToArray());
            contentPack.skillFamilies.Add(Content.skillFamilies.ToArray());
            contentPack.entityStateTypes.Add(Content.entityStates.ToArray());
            contentPack.buffDefs.Add(Content.buffDefs.ToArray());
            contentPack.effectDefs.Add(Content.effectDefs.ToArray());
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            args.output = contentPack;
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            args.ReportProgress(1f);
            yield break;
        }
    }
}
