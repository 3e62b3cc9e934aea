namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class MaskEditorModel
    {
        /// <summary>
        /// The index of the panel source that holds the mask's asset (the picture or video shown in
        /// the mask panel).
        /// </summary>
        public const uint PanelAssetIndex = 0;
    }
}
