/*
 * Read-only storyline used for navigation: it blocks drag-drop, nested editors, the context menu
 * and every edit action except setting a whole-item selection of one storyline item. When such a
 * selection is applied, it builds a new ObjectsInDocument from the selected clip, the sequence and
 * the track, then raises EditingObjectChanged with it. SetActiveObject and CurrentActiveObject
 * write and read the same ObjectsToEdit. PanoPreview, also defined here, creates its
 * PanoPreviewControl up front, makes each assigned model the control's DataContext, and relays two
 * model property changes as its own.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices;


namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{

    class StorylineNavigationModel : StorylineModel, IStorylineNavigationModel
    {
        #region implement IContextNavigationModel
        /// <summary>
        /// Raised with this model, the new ObjectsToEdit and an empty string after a selection has
        /// been applied through OnEditAction.
        /// </summary>
        public event Action<IContextNavigationModel, object, string> EditingObjectChanged;

        public StorylineNavigationModel()
            : base()
        {
            SmartEditingMode = SmartButtonModes.SmartLargest;
            IsListenToSimulation = false;
            IsDragDropAllowed = false;
            IsActive = true;
        }
        #endregion implement IContextNavigationModel

        #region implement IStorylineNavigationModel

        public object CurrentActiveObject
        {
            // Returns the same ObjectsToEdit that SetActiveObject and OnEditingObjectChanged
            // assign.
            get { return ObjectsToEdit; }
        }

        public override bool IsContextMenuDisabled{get{return true;}}
        protected override bool OnCanOpenNestedEditor(uint trackIndex, uint clipIndex, ID effectID, string hint)
        {
            // Nested editors are refused for every clip and effect.
            return false;
        }

        public void SetActiveObject(IObjectsInDocument editedObjects)
        {
            ObjectsToEdit = editedObjects;
        }
        #endregion implement IStorylineNavigationModel

        #region overrides from StorylineModel
        protected override IEditActionResult OnCanEditAction(EditActions action, EditActionType actionType, EditActionParameterBase parameter)
        {
            switch (action)
            {
                case EditActions.StorylineSelectionSet:
                    EditActionStorylineSelectionSetParameter sParam = parameter as EditActionStorylineSelectionSetParameter;
                    // Valid selections still go through the base check, so the base can refuse
                    // them too.
                    if (CheckSelectionValid(sParam))
                        return base.OnCanEditAction(action, actionType, parameter);
                    else
                        return EditActionResultBase.ErrorResult;
            }
            // Every action other than a selection set is refused, including all edits.
            return EditActionResultBase.ErrorResult; // we don't allow editingactions
        }

        protected override IEditActionResult OnEditAction(EditActions action, EditActionType actionType, EditActionParameterBase parameter)
        {
            // Repeats the permission check, so only a valid StorylineSelectionSet reaches the base
            // edit and the event below.
            if (OnCanEditAction(action, actionType, parameter).CanDo)
            {
                IEditActionResult result = base.OnEditAction(action, actionType, parameter);
                OnEditingObjectChanged((parameter as EditActionStorylineSelectionSetParameter).StorylineStartIndex); 
                return result;
            }
            return EditActionResultBase.ErrorResult;
        }
        #endregion overrides from StorylineModel

        #region private implementations
        /// <summary>
        /// Accepts only a whole-item selection of a single storyline index other than
        /// uint.MaxValue. For example, start 3 with end 4 is rejected, while start 3 with end 3 is
        /// accepted unless item 3 is already the sole selection.
        /// </summary>
        private bool CheckSelectionValid(EditActionStorylineSelectionSetParameter selectionParam)
        {
            if (selectionParam.SelectionType != SelectionType.SelectionSetWholeItem ||
                selectionParam.StorylineStartIndex == uint.MaxValue ||
                selectionParam.StorylineStartIndex != selectionParam.StorylineEndIndex)
                return false;

            // Rejects reselecting the item that is already the only selected item, since both the
            // first and last selected clips map to it.
            if (selectionParam.StorylineStartIndex == ClipIndexToStorylineIndex(GetFirstSelectedClipIndex(TrackIndex)) &&
                selectionParam.StorylineStartIndex == ClipIndexToStorylineIndex(GetLastSelectedClipIndex(TrackIndex)))
                return false;
            return true;
        }

        private void OnEditingObjectChanged(uint storylineIndex)
        {
            // uint.MaxValue marks the absence of an index, so the edited objects and listeners are
            // left untouched.
            if (storylineIndex == uint.MaxValue)
                return;
            IBaseClip clip = Track.GetClip(StorylineIndexToClipIndex(storylineIndex));
            // ObjectsToEdit is replaced with a new set holding the clip, sequence and track IDs in
            // that order.
            ObjectsToEdit = new ObjectsInDocument(Document, new ID[] {clip.ObjectId, Sequence.ObjectId, Track.ObjectId});
            if (EditingObjectChanged != null)
                EditingObjectChanged(this, ObjectsToEdit, "");
        }
        #endregion private implementations
    }

    public class PanoPreview : Braveren.AppFramework.WPF.View
    {
        protected PanoPreviewControl userControl;
       	public PanoPreview()
        {
            //Load the view here, so that we can attach it to the model below
            userControl = new PanoPreviewControl();
        }

        /// <summary>
        /// After the base handling, maps model property names to this view's names: IsDualMode
        /// refreshes IsDualModeButtonVisible, and IsAssetLoaded refreshes IsSourceSelected.
        /// </summary>
        public override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnModelPropertyChanged(sender, e);
            switch (e.PropertyName)
            {
                case "IsDualMode":
                    OnPropertyChanged("IsDualModeButtonVisible");
                    break;
                case "IsAssetLoaded":
                    OnPropertyChanged("IsSourceSelected");
                    break;
            }
        }

        public override string ViewName
        {
            // Uses the runtime type's full name, so a subclass reports its own name.
            get { return this.GetType().ToString(); }
        }

        public override void CreateChildViews()
        {
            base.CreateChildViews();
        }

        public override System.Windows.FrameworkElement UIElement
        {
            get
            {
                return userControl;
            }
        }

        public override IModel Model
        {
            get
            {
                return base.Model;
            }
            set
            {
                base.Model = value;
                // Each model assignment rebinds the control, whose DataContext is the model itself
                // rather than this view.
                userControl.DataContext = Model;
            }
        }
    }
}
