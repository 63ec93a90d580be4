using R2API;

namespace DrogozSurvivor.Modules
{
    /// <summary>
    /// Registers the mod's text with R2API's LanguageAPI, which serves it to the game's language
    /// table under each token.
    /// </summary>
    internal static class Language
    {
        /// <summary>
        /// Runs before any token is added. LanguageAPI keeps the tokens itself, so there is nothing to
        /// prepare here.
        /// </summary>
        internal static void Init()
        {
        }

        internal static void Add(string token, string text)
        {
            LanguageAPI.Add(token, text);
        }
    }
}
