using Braveren.AppFramework;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The media editor's model, parent of the previews it opens; its other pieces come with the
    /// media editor (job 20).
    /// </summary>
    public partial class TimelineMediaEditorModel
    {
        /// <summary>
        /// The editor's preview, shown by the "TimelineEditorPreview" view. It is nested here, so
        /// that it finds this model as its TimelineMediaModel; null when no preview model is
        /// published.
        /// </summary>
        public IGenericPreviewModel PreviewModel { get; private set; }

        /// <summary>
        /// The areas of the seamless transition being edited, shown by its "SeamlessTransitionView"
        /// over the editor's preview while IsEditSeamlessTransition is set.
        /// </summary>
        public SeamlessTransitionModel SeamlessTransition { get; private set; }

        /// <summary>Makes the editor's preview, nested under this model, and the seamless transition's model.</summary>
        private void CreatePreview()
        {
            PreviewModel = ClassTypeImplementingInterface.CreateInstance<IGenericPreviewModel>();
            if (PreviewModel != null)
                this.AddNestedModel(PreviewModel);
            SeamlessTransition = new SeamlessTransitionModel();
        }
    }
}
