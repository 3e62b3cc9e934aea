// Stand-in for the host's effect-composition model (X_EditorComponentsUtil): the asset type name
// under which compositions of effects are stored.
namespace Braveren.NGStudio.EditorComponents.Util
{
    public class EffectCompositionModel
    {
        public const string AssetTypeString = "EffectComposition";
    }
}
