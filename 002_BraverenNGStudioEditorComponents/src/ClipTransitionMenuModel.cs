/*
 * Backs the context menu for one end of a clip on a sequence track, with six commands and three
 * lazily built lists of transition items. The clip model and the transition type (fade in or fade
 * out) choose which end is acted on. Changing either one runs Refresh, which drops the cached
 * lists, tells every command to re-query its guard, and raises change notifications so bound views
 * rebuild. Each list item carries an asset database id and display name and is bound to the
 * replace command, so picking an item inserts that transition on the clip's track. Edit actions go
 * to the clip's sequence model, which also acts as the feature service that gates copy and ripple.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;
    using Braveren.AppFramework;
    using Braveren.AppFramework.WPF;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.JohanssonTools;
    using Braveren.PinnacleServices;
    using Braveren.PinnacleServices.AssetDb;
    using Braveren.PinnacleServices.Commands.Sequence;

    public class ClipTransitionMenuModel : Model, IClipTransitionMenuModel
    {
        #region Fields

        /// <summary>
        /// The six commands are created once in the constructor and then reused. Refresh calls
        /// OnCanExecuteChanged on these same instances, so replacing one would leave views bound to
        /// a command that is never told to requery.
        /// </summary>
        private ModelCommand _editTransitionCommand;
        private ModelCommand _copyTransitionCommand;
        private ModelCommand _removeTransitionCommand;
        private ModelCommand _rippleTransitionCommand;
        private ModelCommand _findSourceTransitionCommand;
        private ModelCommand _replaceTransitionCommand;

        private ISequenceClipModel _clipModel;
        private TransitionType _transitionType;

        /// <summary>
        /// A null field means the list has not been built yet, and the matching getter builds it on
        /// the next read. Refresh sets all three back to null whenever the clip or transition type
        /// changes.
        /// </summary>
        private IEnumerable<TransitionItem> _dissolveTransitionList;
        private IEnumerable<TransitionItem> _topRatedTransitionList;
        private IEnumerable<TransitionItem> _recentTransitionList;
        
        #endregion

        #region Constructor

        /// <summary>
        /// Both values are stored without calling Refresh, because the lists are built on first
        /// read anyway. clipModel may be null, and every guard handles that through
        /// IsClipModelValid.
        /// </summary>
        public ClipTransitionMenuModel(ISequenceClipModel clipModel, TransitionType transitionType)
        {
            _clipModel = clipModel;
            _transitionType = transitionType;

            _editTransitionCommand = new ModelCommand(ExecuteEditTransition, CanExecuteEditTransition);
            _copyTransitionCommand = new ModelCommand(ExecuteCopyTransition, CanExecuteCopyTransition);
            _removeTransitionCommand = new ModelCommand(ExecuteRemoveTransition, CanExecuteRemoveTransition);
            _rippleTransitionCommand = new ModelCommand(ExecuteRippleTransition, CanExecuteRippleTransition);
            _findSourceTransitionCommand = new ModelCommand(ExecuteFindSourceTransition, CanExecuteFindSourceTransition);
            _replaceTransitionCommand = new ModelCommand(ExecuteReplaceTransition, CanExecuteReplaceTransition);
        }

        #endregion

        #region Public Properties

        public ISequenceClipModel ClipModel
        {
            get { return _clipModel; }
            set 
            { 
                _clipModel = value;                             
                
                // Refresh runs only for a non-null clip. Setting null skips it, so the cached
                // lists and command states stay as they were, but ClipModel is still raised.
                if (_clipModel != null) {
                    Refresh();
                }

                OnPropertyChanged("ClipModel");
            }
        }

        /// <summary>
        /// The caches are cleared before PropertyChanged is raised. Bindings that re-read the list
        /// properties in response to the notification therefore get lists rebuilt for the new clip
        /// or type, not stale ones.
        /// </summary>
        private void Refresh() {

            _dissolveTransitionList = null;
            _topRatedTransitionList = null;
            _recentTransitionList = null;

            _editTransitionCommand.OnCanExecuteChanged();
            _copyTransitionCommand.OnCanExecuteChanged();
            _removeTransitionCommand.OnCanExecuteChanged();
            _rippleTransitionCommand.OnCanExecuteChanged();
            _findSourceTransitionCommand.OnCanExecuteChanged();
            _replaceTransitionCommand.OnCanExecuteChanged();

            OnPropertyChanged("DissolveTransitionList");
            OnPropertyChanged("TopRatedTransitionList");
            OnPropertyChanged("RecentTransitionList");
        }

        private bool IsClipModelValid
        {
            get 
            {
                // Every list builder and command guard relies on this check. A null ClipModel
                // counts as invalid.
                return (ClipModel != null) && (ClipModel.Sequence != null) && (ClipModel.Track != null);
            }
        }

        public TransitionType TransitionType
        {
            get { return _transitionType; }
            set
            {
                // Only a real change does anything. Assigning the current value triggers no
                // refresh and no notification.
                if (_transitionType != value)
                {
                    _transitionType = value;
                    
                    if (_clipModel != null) {
                        Refresh();
                    }                    
                    OnPropertyChanged("TransitionType");
                }
            }
        }

        /// <summary>
        /// Resolves each standard dissolve id through the asset database query and makes one item
        /// per record found. Ids whose record is null are skipped, so the list can be shorter than
        /// the id list, or empty. Returns null while the clip model is invalid.
        /// </summary>
        private IEnumerable<TransitionItem> CreateDissolveTransitionList() {

            if (!IsClipModelValid) {
                return null;
            }

            IList<TransitionItem> transitionItemList = new List<TransitionItem>();

            IAssetDbQuery assetDbQuery = PublicInterface.Get<IAssetDbQuery>();

            IList<uint> transitionList = AssetDbHelper.GetStandardDissolveTransitions();

            DbRecord dbRecord = null;
            foreach (uint transId in transitionList) {

                dbRecord = assetDbQuery.GetDbObject(transId).Record;

                if (dbRecord != null) {
                    // Every item is bound to ReplaceTransitionCommand, so selecting it runs
                    // ExecuteReplaceTransition with the item as the parameter.
                    transitionItemList.Add(new TransitionItem(dbRecord.Id, dbRecord.DisplayName, ReplaceTransitionCommand));
                }
            }

            return transitionItemList;
        }

        /// <summary>
        /// Same resolve-and-skip pattern as the dissolve list, fed from the top-rated id list.
        /// </summary>
        private IEnumerable<TransitionItem> CreateTopRatedTransitionList() {

            if (!IsClipModelValid) {
                return null;
            }

            IList<TransitionItem> transitionItemList = new List<TransitionItem>();

            IAssetDbQuery assetDbQuery = PublicInterface.Get<IAssetDbQuery>();

            IList<uint> transitionList = AssetDbHelper.GetTopRatedTransitions();

            DbRecord dbRecord = null;
            foreach (uint transId in transitionList) {

                dbRecord = assetDbQuery.GetDbObject(transId).Record;

                if (dbRecord != null) {
                    transitionItemList.Add(new TransitionItem(dbRecord.Id, dbRecord.DisplayName, ReplaceTransitionCommand));
                }
            }

            return transitionItemList;
        }

        /// <summary>
        /// Unlike the other two builders, the ids come from the clip's sequence model, so the
        /// contents depend on the current clip's sequence rather than a fixed helper list.
        /// </summary>
        private IEnumerable<TransitionItem> CreateRecentTransitionList() {

            if (!IsClipModelValid) {
                return null;
            }
            
            IList<TransitionItem> transitionItemList = new List<TransitionItem>();

            IAssetDbQuery assetDbQuery = PublicInterface.Get<IAssetDbQuery>();

            IList<uint> transitionList = ClipModel.SequenceModel.OnGetRecentTransitionCollection();

            DbRecord dbRecord = null;
            foreach (uint transId in transitionList) {

                dbRecord = assetDbQuery.GetDbObject(transId).Record;

                if (dbRecord != null) {
                    transitionItemList.Add(new TransitionItem(dbRecord.Id, dbRecord.DisplayName, ReplaceTransitionCommand));
                }
            }

            return transitionItemList;
        }

        public IEnumerable<TransitionItem> DissolveTransitionList
        {
            get
            {
                // A null result from the builder is not remembered, because the field stays null.
                // While the clip model is invalid, every read calls the builder again and gets
                // null.
                if (_dissolveTransitionList == null)
                {
                    _dissolveTransitionList = CreateDissolveTransitionList();
                }

                return _dissolveTransitionList;
            }
        }
                
        public IEnumerable<TransitionItem> TopRatedTransitionList
        {
            get
            {
                if (_topRatedTransitionList == null)
                {
                    _topRatedTransitionList = CreateTopRatedTransitionList();
                }

                return _topRatedTransitionList;
            }
        }
        
        public IEnumerable<TransitionItem> RecentTransitionList
        {
            get
            {
                if (_recentTransitionList == null)
                {
                    _recentTransitionList = CreateRecentTransitionList();
                }

                return _recentTransitionList;
            }
        }
        #endregion

        #region EditTransitionCommand

        public ICommand EditTransitionCommand
        {
            get { return _editTransitionCommand; }
        }

        private void ExecuteEditTransition(object parameter)
        {
            if (!IsClipModelValid) {
                return;
            }
            
            // The sequence, track and base clip ids, in that order, identify the clip's end within
            // the document for the transition edit handler. TransitionType tells it which fade to
            // open.
            ID[] ids = new ID[]{ClipModel.Sequence.ObjectId, ClipModel.Track.ObjectId, ClipModel.BaseClip.ObjectId};

            IObjectsInDocument fadeObjects = new ObjectsInDocument(ClipModel.SequenceModel.Document, ids);   

            ClipModel.SequenceModel.OnTransitionEdit(fadeObjects, TransitionType);
        }
        
        private bool IsMorphingTransition() 
        {
            ITransition fade = null;

            if (TransitionType == TransitionType.FadeIn) {
                fade = ClipModel.Track.GetFadeIn(ClipModel.ClipIndex);
            }
            else {
                fade = ClipModel.Track.GetFadeOut(ClipModel.ClipIndex);
            }

            if (fade != null) {
                return (fade.GetProperty(SourceCategories.COMPOSITE).ID.Operator.Equals(BraverenStudio.MorphingTransitionEffectGUID));
            }

            return false;
        }

        /// <summary>
        /// Maps FadeIn to the clip's left-transition flag and FadeOut to its right one. Any other
        /// type, or an invalid clip model, gives false. The edit, copy, remove and find-source
        /// guards all rely on this.
        /// </summary>
        private bool IsMyTransitionAssigned
        {
            get 
            {
                if (!IsClipModelValid) {
                    return false;
                }

                switch (TransitionType)
                {
                    case TransitionType.FadeIn:
                        return (ClipModel.IsLeftTransitionAssigned);
                    case TransitionType.FadeOut:
                        return (ClipModel.IsRightTransitionAssigned);
                    default:
                        return false;
                }
            }
        }

        private bool CanExecuteEditTransition(object parameter)
        {
            return IsMyTransitionAssigned;
        }
        
        #endregion

        #region CopyTransitionCommand
        
        public ICommand CopyTransitionCommand
        {
            get { return _copyTransitionCommand; }
        }
               
        private void ExecuteCopyTransition(object parameter)
        {
            // Sends the clip index, track index and end to the sequence model's COPY_TRANSITION
            // action. Execution relies on the guard having required a valid clip model.
            ClipModel.SequenceModel.DoEditAction(EditActions.COPY_TRANSITION, EditActionType.DoIt, new EditActionParameterCopyTransition(ClipModel.ClipIndex, ClipModel.TrackIndex, TransitionType));           
        }
       
        private bool CanExecuteCopyTransition(object parameter)
        {
            // The feature gate comes first. The ActiveRollList entry is raised before it is read,
            // and a disabled feature returns false whatever the clip state. With no clip model,
            // FeatureService is null and this check is skipped.
            if (FeatureService != null)
            {
                FeatureService.IsFeatureEnabled.RaiseFeaturePropertyChanged(PixieFeatureenum.ActiveRollList.ToString());

                if (!FeatureService.IsFeatureEnabled[PixieFeatureenum.ActiveRollList.ToString()])
                {
                    return false;
                }
            }

            return IsMyTransitionAssigned;
        }

        #endregion

        #region RemoveTransitionCommand
        
        public ICommand RemoveTransitionCommand
        {
            get { return _removeTransitionCommand; }
        }
               
        private void ExecuteRemoveTransition(object parameter)
        {        
            // Removal sets the transition duration on this end to zero through the
            // CLIP_TRANSITION_DURATION action.
            ClipModel.SequenceModel.DoEditAction(EditActions.CLIP_TRANSITION_DURATION, EditActionType.DoIt, new EditActionParameterSetTransitionDuration(ClipModel.ClipIndex, ClipModel.TrackIndex, TransitionType, new MTime(0.0)));
        }
       
        private bool CanExecuteRemoveTransition(object parameter)
        {
            return IsMyTransitionAssigned;
        }
        #endregion

        #region RippleTransitionCommand
        
        public ICommand RippleTransitionCommand
        {
            get { return _rippleTransitionCommand; }
        }
               
        private void ExecuteRippleTransition(object parameter)
        {
            // Ripple uses the same parameter type and values as copy. Only the edit action
            // differs.
            ClipModel.SequenceModel.DoEditAction(EditActions.RIPPLE_TRANSITION, EditActionType.DoIt, new EditActionParameterCopyTransition(ClipModel.ClipIndex, ClipModel.TrackIndex, TransitionType));    
        }
       
        private bool CanExecuteRippleTransition(object parameter)
        {
            // Checks run in order: feature gate, clip validity, then the sequence model's own
            // CanDoEditAction. That last step is built from exactly the action and parameter
            // Execute will send, so the menu state matches what the edit would accept.
            if (FeatureService != null)
            {
                FeatureService.IsFeatureEnabled.RaiseFeaturePropertyChanged(PixieFeatureenum.ActiveRollList.ToString());

                if (!FeatureService.IsFeatureEnabled[PixieFeatureenum.ActiveRollList.ToString()])
                {
                    return false;
                }
            }

            if (!IsClipModelValid)
            {
                return false;
            }

            return ClipModel.SequenceModel.CanDoEditAction(EditActions.RIPPLE_TRANSITION, EditActionType.DoIt, new EditActionParameterCopyTransition(ClipModel.ClipIndex, ClipModel.TrackIndex, TransitionType)).CanDo;
        }
        #endregion

        #region FindSourceTransitionCommand
        
        public ICommand FindSourceTransitionCommand
        {
            get { return _findSourceTransitionCommand; }
        }
               
        private void ExecuteFindSourceTransition(object parameter)
        {
            // FadeIn reads the fade-in at ClipIndex; any other type reads the fade-out. The view
            // navigates to that transition's database GUID, passing MTime.Unassigned as the time.
            ITransition fade = (TransitionType == TransitionType.FadeIn) ? ClipModel.Track.GetFadeIn(ClipModel.ClipIndex) : ClipModel.Track.GetFadeOut(ClipModel.ClipIndex);

            ClipModel.SequenceModel.OnNavigateToDbGuid(SequenceHelper.GetTransitionGuid(fade), MTime.Unassigned);
        }
       
        private bool CanExecuteFindSourceTransition(object parameter)
        {
            return IsMyTransitionAssigned;
        }
        #endregion
    
        #region ReplaceTransitionCommand
        
        public ICommand ReplaceTransitionCommand
        {
            get { return _replaceTransitionCommand; }
        }
               
        private void ExecuteReplaceTransition(object parameter)
        {
            // The chosen database object is wrapped in a DataObject like a drag-and-drop payload.
            // The "UseDefaultDuration" hint goes with it, and the whole payload is inserted
            // through the clip insert action.
            DataObject dataObject = new DataObject();
            dataObject.SetData(DragDropFormats.DbObjectList, new List<IDbObject>{ (IDbObject) parameter });
            dataObject.SetData(DragDropFormats.InsertClipHint, "UseDefaultDuration");
            double frameLength = ClipModel.SequenceModel.VideoFormat.FrameLength;
            
            // ensure that the new transition is inserted at the correct position or resort to default use when the user were using the fast menus
            MTime recIn = ClipModel.Track.GetRecIn(ClipModel.ClipIndex); 
            MTime recOut = recIn + ClipModel.Track.GetDuration(ClipModel.ClipIndex);
            MTime startPos = recIn;

            // For a fade out, the insert point moves to one frame before the clip's record-out,
            // passed through Align(frameLength). For example, with frameLength 0.04, recIn 10.0
            // and duration 2.0, recOut is 12.0 and startPos starts from 11.96. A fade in keeps
            // startPos at recIn.
            if (TransitionType == TransitionType.FadeOut) {
                startPos = new MTime((double)(recOut - (MTime)frameLength)).Align(frameLength);               
            }

            // Inserts on the clip's own track at startPos, with startPos converted to double.
            ClipModel.SequenceModel.DoEditAction(EditActions.CLIP_INSERT, EditActionType.DoIt, new EditActionParameterClipInsert(ClipModel.TrackIndex, dataObject, (double)startPos, false, false, false, false, true, false)); 
        }
       
        private bool CanExecuteReplaceTransition(object parameter)
        {
            // The type test runs first, so a null parameter or any value that is not an IDbObject
            // disables the command before the clip model is touched.
            if (!(parameter is IDbObject))
            {
                return false;
            }

            // don't allow dropping this when the track is protected
            if (!IsClipModelValid) {
                return false;
            }
            
            // The final check rejects a protected track, using the clip's TrackIndex on the
            // sequence.
            if(ClipModel.Sequence.IsTrackProtected(ClipModel.TrackIndex))
            {
                return false;
            }
            
            return true;
        }

        #endregion

        /// <summary>
        /// Exposes the clip's sequence model as the feature service, or null when there is no clip
        /// model. The copy and ripple guards treat null as "no feature gate" and fall through to
        /// their other checks.
        /// </summary>
        public IFeatureService FeatureService
        {
            get
            {
                IFeatureService model = null;
                if (ClipModel != null)
                {
                    model = ClipModel.SequenceModel;
                }

                return model;
            }
        }
    }
}
