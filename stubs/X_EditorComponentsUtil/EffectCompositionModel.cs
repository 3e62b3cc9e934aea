// Stand-in for the host's effect-composition model (X_EditorComponentsUtil): the asset type name
// under which compositions of effects are stored, a composition made from effects and its save dialog.
namespace Braveren.NGStudio.EditorComponents.Util
{
    public class EffectCompositionModel
    {
        public const string AssetTypeString = "EffectComposition";

        public EffectCompositionModel(string name, Braveren.PinnacleServices.IEffectCollection effects)
        {
            Name = name;
            Effects = effects;
        }

        public string Name { get; private set; }
        public Braveren.PinnacleServices.IEffectCollection Effects { get; private set; }

        /// <summary>Lays the effects of the category out as the composition's property bag.</summary>
        public void BagFromEffects(Braveren.PinnacleServices.SourceCategories category) { }
    }

    /// <summary>Asks the name of a composition and saves it; the stand-in saves nothing.</summary>
    public static class EffectCompositionSaveDialog
    {
        public static void RunDialog(EffectCompositionModel composition) { }
    }
}
