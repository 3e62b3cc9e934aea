/*
 * Wraps one effect on a sequence clip so the UI can show its name and ID and bind edit, delete and
 * find-source commands to it. The clip model supplies the owning sequence model and the track and
 * clip index. The effect index stored at construction picks out which of that clip's effects each
 * command targets. All three commands are always enabled, and they pass their work to the sequence
 * model instead of changing the effect directly.
 */
using System;
using System.Windows.Input;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class EffectItemModel : Model, IEffectItemModel
    {
        #region Private data members ...
        /// <summary>
        /// the clip model that contains the effect
        /// </summary>
        private readonly ISequenceClipModel _clipModel;

        // The effect object
        private readonly IEffect _effectObject;

        // the effect Index
        private readonly int _effectIndex;

        /// <summary>
        /// The commands are built once in the constructor, so bindings always see the same
        /// instances.
        /// </summary>
        private readonly ModelCommand _editCommand;
        private readonly ModelCommand _deleteCommand;
        private readonly ModelCommand _findSourceCommand;
        #endregion

        #region Contructors ...

        public EffectItemModel(ISequenceClipModel clipModel, IEffect effectObject, int effectIndex)
        {
            _clipModel = clipModel;
            _effectObject = effectObject;
            // The index is kept as given, and it must still match the effect's position in the
            // clip when a command runs, because both edit and delete address the effect by index,
            // not by object.
            _effectIndex = effectIndex;

            _editCommand = new ModelCommand(ExecuteEdit, CanExecuteEdit);
            _deleteCommand = new ModelCommand(ExecuteDelete, CanExecuteDelete);
            _findSourceCommand = new ModelCommand(ExecuteFindSource, CanExecuteFindSource);
        }

        #endregion

        #region Properties ...

        /// <summary>
        /// The name
        /// </summary>
        public string Name
        {
            get { return _effectObject.Name;}
        }

        /// <summary>
        /// get effect/transition id
        /// </summary>
        public OperatorId ID
        {
            get
            {
                // A missing effect gives a default OperatorId instead of throwing.
                if (_effectObject == null)
                    return new OperatorId();

                // if it is a video effect
                SourceCategories src = (_effectObject.Categories & SourceCategories.Video) != 0 ? SourceCategories.Video : SourceCategories.Audio;

                // The property is looked up under Video when the effect's categories include the
                // Video flag, and under Audio otherwise, so an effect flagged both Video and Audio
                // is read as video.
                IOperatorProperty pr = _effectObject.GetProperty(src);
                if (pr != null)
                {
                    return pr.ID;
                }

                return new OperatorId();
            }
        }
        #endregion

        #region IEffectItemModel Members
        /// <summary>
        /// Double-clicking or selecting a track item or selecting the Edit context-menu item triggers this
        /// command.  
        /// </summary>
        public ICommand EditCommand
        {
            get { return _editCommand; }
        }

        private void ExecuteEdit(object parameter)
        {
            SequenceModel sequenceModel = _clipModel.SequenceModel;
            // An active trim point is cleared before the effect editor is opened.
            if (sequenceModel.IsTrimMode)
            {
                sequenceModel.DoEditAction(EditActions.TRIM_POINT_CLEAR);
            }
            
            // Only a timeline sequence model can open the effect editor; with any other sequence
            // model the command does nothing beyond clearing trim.
            TimelineModel timelineModel = sequenceModel as TimelineModel;
            if (timelineModel != null)
                timelineModel.EditCurrentSelectedClipEffect(_effectIndex);
        }

        private bool CanExecuteEdit(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Selecting the Delete context-menu item triggers this
        /// command.  
        /// </summary>
        public ICommand DeleteCommand
        {
            get { return _deleteCommand; }
        }

        private void ExecuteDelete(object parameter)
        {
            // Deletion goes through the sequence model's edit-action path, which gets the clip's
            // track and clip index plus the effect index, instead of removing the effect here.
            _clipModel.SequenceModel.DoEditAction(EditActions.EFFECT_DELETE,
                EditActionType.DoIt, new EditActionParameterEffectDelete(_clipModel.TrackIndex, _clipModel.ClipIndex, _effectIndex));
        }

        private bool CanExecuteDelete(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Selecting the FindSource context-menu item triggers this command. It navigates to the
        /// database entry of the effect's guid.
        /// </summary>
        public ICommand FindSourceCommand
        {
            get { return _findSourceCommand; }
        }

        private void ExecuteFindSource(object parameter)
        {
            _clipModel.SequenceModel.OnNavigateToDbGuid(SequenceHelper.GetEffectGuid(_effectObject), MTime.Unassigned);
        }

        private bool CanExecuteFindSource(object parameter)
        {
            return true;
        }
        #endregion        
    }
}
