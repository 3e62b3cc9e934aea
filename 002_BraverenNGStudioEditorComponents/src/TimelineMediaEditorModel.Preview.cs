using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The media editor's model, parent of the previews it opens; its other pieces hold the rest
    /// of the media editor.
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

        /// <summary>
        /// The fish-eye editor of the clip's panorama effect, shown by its "FishEyeEditView" over
        /// the editor's preview while IsEditFishEye is set; null when none is published.
        /// </summary>
        public FishEyeEditModel FishEyeEdit { get; private set; }

        /// <summary>
        /// Makes the editor's preview and the fish-eye editor, nested under this model, and the
        /// seamless transition's model.
        /// </summary>
        private void CreatePreview()
        {
            PreviewModel = ClassTypeImplementingInterface.CreateInstance<IGenericPreviewModel>();
            if (PreviewModel != null)
                this.AddNestedModel(PreviewModel);
            FishEyeEdit = ClassTypeImplementingInterface.CreateInstance<Api.MovieEditor.IVideo360Model>() as FishEyeEditModel;
            if (FishEyeEdit != null)
                this.AddNestedModel(FishEyeEdit);
            SeamlessTransition = new SeamlessTransitionModel();
        }

        /// <summary>
        /// While a fish-eye clip is edited, the fish-eye editor works on it through this editor's
        /// command sequence.
        /// </summary>
        private void EditFishEye()
        {
            if (!IsEditFishEye || FishEyeEdit == null)
                return;
            FishEyeEdit.CommandSequence = CommandSequence;
            FishEyeEdit.SetTarget(_doc, _track, _source.As<IBaseClip>());
        }
    }
}
