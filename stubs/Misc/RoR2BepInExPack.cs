// Stand-in for the game's mod loader pack (RoR2BepInExPack): the asset path constants.
namespace RoR2BepInExPack
{
    public static class GameAssetPathsBetter
    {
        public static class RoR2_Base_UI
        {
            public const string NakedButton_prefab = "RoR2/Base/UI/NakedButton.prefab";
            public const string texUIPopupRect_png_texUIPopupRect_ = "RoR2/Base/UI/texUIPopupRect.png";
        }
    }
}
