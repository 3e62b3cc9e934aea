/*
 * Backs a clip's effects context menu by turning the state of one sequence clip into visibility
 * flags, effect lists and commands. Every visibility flag and command check starts from
 * IsClipModelValid. Feature-gated entries also look up a feature handler each time they are read.
 * The two effect lists are built lazily from the clip's track and cached until a non-null
 * ClipModel is assigned; Refresh then clears them, asks the commands to re-query availability and
 * raises change notifications. Most commands send an edit action for the clip's track and clip
 * index to the sequence model's DoEditAction; color delete goes through the effect collection
 * handler instead.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;

    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
    using Braveren.NGStudio.EditorComponents.Util;
    using Braveren.NGStudio.JohanssonTools;
    using Braveren.LocalizationTools;

    public class ClipEffectsMenuModel : AppFramework.WPF.Model, IClipEffectsMenuModel
    {
        #region Fields

        private readonly AppFramework.WPF.ModelCommand _panAndZoomDeleteCommand;
        private readonly AppFramework.WPF.ModelCommand _effectCutAllCommand;
        private readonly AppFramework.WPF.ModelCommand _effectCopyAllCommand;
        private readonly AppFramework.WPF.ModelCommand _effectDeleteAllCommand;
        private readonly AppFramework.WPF.ModelCommand _effectSaveEffectCollectionCommand;
        private readonly AppFramework.WPF.ModelCommand _correctionCopyAllCommand;
        private readonly AppFramework.WPF.ModelCommand _colorCopyCommand;
        private readonly AppFramework.WPF.ModelCommand _colorEditCommand;
        private readonly AppFramework.WPF.ModelCommand _colorDeleteCommand;
        private readonly AppFramework.WPF.ModelCommand _panoramaCopyCommand;
        /// <summary>
        /// Cache behind EffectList. Null means either not built yet or cleared by Refresh.
        /// </summary>
        private IEnumerable<IEffectItemModel> _effectList;
        /// <summary>
        /// Cache behind NoPropertyEffectList, cleared together with _effectList.
        /// </summary>
        private IEnumerable<IEffectItemModel> _noPropertyEffectList;
        private ISequenceClipModel _clipModel;
        /// <summary>
        /// Set by each color delete to the timeline's command sequence, and left set after the
        /// call.
        /// </summary>
        public PinnacleServices.ICommandSequence _seq;

        #endregion

        #region Constructor

        /// <summary>
        /// The clip is stored straight into the field rather than through the ClipModel setter, so
        /// Refresh does not run here. The lists are built on their first read.
        /// </summary>
        public ClipEffectsMenuModel(ISequenceClipModel clipModel)
        {
            _clipModel = clipModel;

            _panAndZoomDeleteCommand = new AppFramework.WPF.ModelCommand(
                    new AppFramework.WPF.ModelCommandExecute(ExecutePanAndZoomDelete),
                    new AppFramework.WPF.ModelCommandCanExecute(CanExecutePanAndZoomDelete));

            _effectCutAllCommand = new AppFramework.WPF.ModelCommand(
                    new AppFramework.WPF.ModelCommandExecute(ExecuteEffectCutAll),
                    new AppFramework.WPF.ModelCommandCanExecute(CanExecuteEffectCutAll));

            _effectCopyAllCommand = new AppFramework.WPF.ModelCommand(
                    new AppFramework.WPF.ModelCommandExecute(ExecuteEffectCopyAll),
                    new AppFramework.WPF.ModelCommandCanExecute(CanExecuteEffectCopyAll));

            _effectDeleteAllCommand = new AppFramework.WPF.ModelCommand(
                    new AppFramework.WPF.ModelCommandExecute(ExecuteEffectDeleteAll),
                    new AppFramework.WPF.ModelCommandCanExecute(CanExecuteEffectDeleteAll));

            _effectSaveEffectCollectionCommand = new AppFramework.WPF.ModelCommand(
                    new AppFramework.WPF.ModelCommandExecute(ExecuteEffectSaveEffectCollection),
                    new AppFramework.WPF.ModelCommandCanExecute(CanExecuteEffectSaveEffectCollection));

            _correctionCopyAllCommand = new AppFramework.WPF.ModelCommand(
                    new AppFramework.WPF.ModelCommandExecute(ExecuteCorrectionCopyAll),
                    new AppFramework.WPF.ModelCommandCanExecute(CanExecuteCorrectionCopyAll));

            _colorCopyCommand = new AppFramework.WPF.ModelCommand(
                    new AppFramework.WPF.ModelCommandExecute(ExecuteColorCopy),
                    new AppFramework.WPF.ModelCommandCanExecute(CanExecuteColorCopy));

            _colorEditCommand = new AppFramework.WPF.ModelCommand(
                    new AppFramework.WPF.ModelCommandExecute(ExecuteColorEdit),
                    new AppFramework.WPF.ModelCommandCanExecute(CanExecuteColorEdit));

            _colorDeleteCommand = new AppFramework.WPF.ModelCommand(
                    new AppFramework.WPF.ModelCommandExecute(ExecuteColorDelete),
                    new AppFramework.WPF.ModelCommandCanExecute(CanExecuteColorDelete));

            _panoramaCopyCommand = new AppFramework.WPF.ModelCommand(
                    new AppFramework.WPF.ModelCommandExecute(ExecutePanoramaCopy),
                    new AppFramework.WPF.ModelCommandCanExecute(CanExecutePanoramaCopy));
        }

        #endregion

        #region FeatureMatrix

        /// <summary>
        /// The handler is looked up on every read. When no IPixieHandler is registered, the feature
        /// counts as enabled and the property returns true.
        /// </summary>
        public virtual bool FeatureMatrixSaveComposition
        {
            get
            {
                var pixiHandler = AppFramework.PublicInterface.Get<IPixieHandler>();
                return pixiHandler == null ? true : pixiHandler.IsFeatureEnabled(PixieFeatureenum.EFFECT_COMPOSITION_SAVE);
            }
        }

        public virtual bool FeatureMatrixFXCopyPaste
        {
            get
            {
                var pixiHandler = AppFramework.PublicInterface.Get<IPixieHandler>();
                return pixiHandler == null ? true : pixiHandler.IsFeatureEnabled(PixieFeatureenum.EFFECT_COPY_PASTE);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// data can changed
        /// </summary>
        public ISequenceClipModel ClipModel
        {
            get
            {
                return _clipModel;
            }
            // Assigning a non-null clip runs Refresh, which clears both cached lists and raises
            // every dependent notification before ClipModel itself is announced. Assigning null
            // skips Refresh, so the cached lists and command states are left as they were.
            set
            {
                _clipModel = value;

                if (_clipModel != null)
                {
                    Refresh();
                }

                this.OnPropertyChanged("ClipModel");
            }
        }

        /// <summary>
        /// can this clip have effects (various mode and settings)
        /// </summary>
        public IEnumerable<IEffectItemModel> EffectList
        {
            // Built on first read and cached. It is null when the clip is not valid, because
            // CreateEffectList returns null in that case.
            get
            {
                if (_effectList == null)
                {
                    _effectList = this.CreateEffectList();
                }

                return _effectList;
            }
        }

        /// <summary>
        /// Contains all present effects that don't have any editable settings
        /// </summary>
        public IEnumerable<IEffectItemModel> NoPropertyEffectList
        {
            // Built from EffectList, so reading it also builds EffectList. Callers check the clip
            // first, because enumerating a null EffectList would throw.
            get
            {
                if (_noPropertyEffectList == null)
                {
                    _noPropertyEffectList = this.CreateNoPropertyEffectList();
                }

                return _noPropertyEffectList;
            }
        }

        /// <summary>
        /// if the model is only clips with not editing settings, return false
        /// </summary>
        public bool IsEffectsEditVisible
        {
            get
            {
                // IsEffectsVisible is checked first. For an invalid clip it is false, so the &&
                // stops before NoPropertyEffectList is built from a null EffectList.
                return IsEffectsVisible && NoPropertyEffectList.Count() > 0;
            }
        }

        private bool IsClipModelValid
        {
            get
            {
                // A missing clip counts as invalid, so the visibility properties return false.
                return this.ClipModel != null && this.ClipModel.Sequence != null && this.ClipModel.Track != null;
            }
        }

        /// <summary>
        /// if the model is only clips with not editing settings, return false
        /// </summary>
        public bool IsEffectsVisible
        {
            get
            {
                // If any of the corrections, pan-and-zoom, 360 or color flags is true, the result
                // is IsEffectsMenuVisible, which also needs at least one non-property effect.
                // Otherwise the result only needs a valid clip with an edit effect assigned. For
                // example, a clip with corrections and only the property effect gives false, while
                // a clip with none of the four flags and an edit effect assigned gives true.
                return this.IsCorrectionsVisible || this.IsPanAndZoomVisible || this.Is360VideoVisible || this.IsColorVisible ? this.IsEffectsMenuVisible : this.IsClipModelValid && this.ClipModel.IsEditEffectAssigned;
            }
        }

        private bool IsTrackSourceCategoriesVirtual()
        {
            // Compares the source categories of the clip's own track, by TrackIndex, with Virtual.
            // An invalid clip gives false here.
            return this.IsClipModelValid && this.ClipModel.Sequence.GetTrackSourceCategories(this.ClipModel.TrackIndex) == PinnacleServices.SourceCategories.Virtual;
        }

        /// <summary>
        /// The corrections, pan-and-zoom, 360 and color flags share one rule: a valid clip, the
        /// matching assignment on the clip, and a track whose source category is not Virtual.
        /// </summary>
        public bool IsCorrectionsVisible
        {
            get { return this.IsClipModelValid && this.ClipModel.IsCorrectionsAssigned && !this.IsTrackSourceCategoriesVirtual(); }
        }

        public bool IsPanAndZoomVisible
        {
            get { return this.IsClipModelValid && this.ClipModel.IsPanAndZoomAssigned && !this.IsTrackSourceCategoriesVirtual(); }
        }

        public bool Is360VideoVisible
        {
            get { return this.IsClipModelValid && this.ClipModel.IsPanoramaAssigend && !this.IsTrackSourceCategoriesVirtual(); }
        }

        public bool IsColorVisible
        {
            get { return this.IsClipModelValid && this.ClipModel.IsColorAssigned && !this.IsTrackSourceCategoriesVirtual(); }
        }

        public bool IsEffectsMenuVisible // "Edit Effects" or "Cut Effects" or "Copy Effects" or...
        {
            get
            {
                // Needs at least one effect whose ID differs from the property effect ID. A clip
                // holding only the property effect hides the menu.
                return this.IsClipModelValid && this.ClipModel.IsEditEffectAssigned && this.NoPropertyEffectList.Count() > 0;
            }
        }

        public bool IsEffectsCutVisible
        {
            get
            {
                // The EFFECT_CUT feature is checked before the clip state, so when it is disabled
                // the entry is hidden whatever effects the clip has.
                var pixiHandler = AppFramework.PublicInterface.Get<IPixieHandler>();
                if (!pixiHandler.IsFeatureEnabled(PixieFeatureenum.EFFECT_CUT))
                {
                    return false;
                }
                return this.IsEffectsVisible && this.NoPropertyEffectList.Count() > 0;
            }
        }

        public bool IsEffectsDeleteVisible
        {
            get
            {
                return this.IsEffectsVisible && this.NoPropertyEffectList.Count() > 0;
            }
        }

        public bool IsEffectsSaveAsVisible
        {
            get
            {
                // Gated by EFFECT_COMPOSITION_EXPORT. The clip-based conditions match
                // IsEffectsDeleteVisible.
                var pixiHandler = AppFramework.PublicInterface.Get<IPixieHandler>();
                if (!pixiHandler.IsFeatureEnabled(PixieFeatureenum.EFFECT_COMPOSITION_EXPORT))
                {
                    return false;
                }
                return this.IsEffectsVisible && this.NoPropertyEffectList.Count() > 0;
            }
        }

        public bool IsEditEffectAssignedNoProperty
        {
            get
            {
                return this.IsEffectsVisible && this.NoPropertyEffectList.Count() > 0;
            }
        }

        public Api.IFeatureService PixieHelper
        {
            get
            {
                IFeatureService handler = null;
                // The clip's SequenceModel serves as the feature service. With no clip this
                // returns null, and the CanExecute checks then skip their feature test.
                if (this._clipModel != null)
                {
                    handler = this._clipModel.SequenceModel;
                }

                return handler;
            }
        }

        #endregion

        #region Commands

        // Pan & Zoom Delete
        public ICommand PanAndZoomDeleteCommand
        {
            get
            {
                return _panAndZoomDeleteCommand;
            }
        }

        private void ExecutePanAndZoomDelete(object parameter)
        {
            // Builds a one-element track list and a one-element clip list, so only this clip gets
            // the formatter change. The change removes the scaler parameters and leaves the alpha
            // mode as it is.
            var sequenceModel = this.ClipModel.SequenceModel;
            var trackIndices = new List<uint> { this.ClipModel.TrackIndex };
            var clipIndices = new List<uint> { this.ClipModel.ClipIndex };
            var alphamode = PinnacleServices.FormatterAlphaModes.LEAVE_UNCHANGED;
            var formatter = PinnacleServices.FormatterScalerModes.REMOVE_PARAMETERS;

            sequenceModel.DoEditAction(EditActions.CLIP_SET_FORMATTER, EditActionType.DoIt, new EditActionParameterClipSetFormatter(alphamode, formatter, trackIndices, clipIndices, true));
        }

        private bool CanExecutePanAndZoomDelete(object parameter)
        {
            return true;
        }

        // Effect Cut
        public ICommand EffectCutAllCommand
        {
            get
            {
                return this._effectCutAllCommand;
            }
        }

        private void ExecuteEffectCutAll(object parameter)
        {
            // The parameter takes the clip index first and the track index second; the same order
            // is used by every command below.
            this.ClipModel.SequenceModel.DoEditAction(EditActions.CUT_ALL_EFFECTS, EditActionType.DoIt, new EditActionParameterTrackClipIndex(this.ClipModel.ClipIndex, this.ClipModel.TrackIndex));
        }

        private bool CanExecuteEffectCutAll(object parameter)
        {
            // Raises the feature's change notification, then reads its flag by the enum name. A
            // disabled feature returns false whatever the clip state. With no clip, PixieHelper is
            // null and the result is IsClipModelValid, which is then false.
            if (this.PixieHelper != null)
            {
                this.PixieHelper.IsFeatureEnabled.RaiseFeaturePropertyChanged(PixieFeatureenum.EFFECT_CUT.ToString());
                if (this.PixieHelper.IsFeatureEnabled[PixieFeatureenum.EFFECT_CUT.ToString()] == false)
                {
                    return false;
                }
            }

            return this.IsClipModelValid;
        }

        // Effect Copy
        public ICommand EffectCopyAllCommand
        {
            get
            {
                return this._effectCopyAllCommand;
            }
        }

        private void ExecuteEffectCopyAll(object parameter)
        {
            this.ClipModel.SequenceModel.DoEditAction(EditActions.COPY_ALL_EFFECTS, EditActionType.DoIt, new EditActionParameterTrackClipIndex(this.ClipModel.ClipIndex, this.ClipModel.TrackIndex));
        }

        private bool CanExecuteEffectCopyAll(object parameter)
        {
            // Gated by the EFFECT_CUT flag. Correction copy, color copy and panorama copy check
            // that same flag as well.
            if (this.PixieHelper != null)
            {
                this.PixieHelper.IsFeatureEnabled.RaiseFeaturePropertyChanged(PixieFeatureenum.EFFECT_CUT.ToString());
                if (this.PixieHelper.IsFeatureEnabled[PixieFeatureenum.EFFECT_CUT.ToString()] == false)
                {
                    return false;
                }
            }
            return this.IsClipModelValid;
        }

        // Effect Delete
        public ICommand EffectDeleteAllCommand
        {
            get
            {
                return this._effectDeleteAllCommand;
            }
        }

        private void ExecuteEffectDeleteAll(object parameter)
        {
            this.ClipModel.SequenceModel.DoEditAction(EditActions.DELETE_ALL_EFFECTS, EditActionType.DoIt, new EditActionParameterTrackClipIndex(this.ClipModel.ClipIndex, this.ClipModel.TrackIndex));
        }

        private bool CanExecuteEffectDeleteAll(object parameter)
        {
            // Only clip validity is checked; no feature flag applies.
            return this.IsClipModelValid;
        }

        public ICommand EffectSaveEffectCollectionCommand
        {
            get
            {
                return this._effectSaveEffectCollectionCommand;
            }
        }

        private void ExecuteEffectSaveEffectCollection(object parameter)
        {
            // Reads the clip's effects from its track and wraps them in a composition with an
            // empty name. BagFromEffects is called with SourceCategories.None before the save
            // dialog receives the composition.
            var effectsInClip = this.ClipModel.Track.GetClipEffects(this.ClipModel.ClipIndex);
            var currentEffectComposition = new EffectCompositionModel(String.Empty, effectsInClip);
            currentEffectComposition.BagFromEffects(PinnacleServices.SourceCategories.None);
            EffectCompositionSaveDialog.RunDialog(currentEffectComposition);
        }

        private bool CanExecuteEffectSaveEffectCollection(object parameter)
        {
            // Checks EFFECT_COMPOSITION_EXPORT, the same flag as IsEffectsSaveAsVisible, not the
            // EFFECT_COMPOSITION_SAVE flag read by FeatureMatrixSaveComposition.
            if (this.PixieHelper != null)
            {
                this.PixieHelper.IsFeatureEnabled.RaiseFeaturePropertyChanged(PixieFeatureenum.EFFECT_COMPOSITION_EXPORT.ToString());
                if (this.PixieHelper.IsFeatureEnabled[PixieFeatureenum.EFFECT_COMPOSITION_EXPORT.ToString()] == false)
                {
                    return false;
                }
            }
            return this.IsClipModelValid;
        }

        // Correction Copy
        public ICommand CorrectionCopyAllCommand
        {
            get
            {
                return this._correctionCopyAllCommand;
            }
        }

        private void ExecuteCorrectionCopyAll(object parameter)
        {
            this.ClipModel.SequenceModel.DoEditAction(EditActions.COPY_ALL_CORRECTIONS, EditActionType.DoIt, new EditActionParameterTrackClipIndex(this.ClipModel.ClipIndex, this.ClipModel.TrackIndex));
        }

        private bool CanExecuteCorrectionCopyAll(object parameter)
        {
            if (this.PixieHelper != null)
            {
                this.PixieHelper.IsFeatureEnabled.RaiseFeaturePropertyChanged(PixieFeatureenum.EFFECT_CUT.ToString());
                if (this.PixieHelper.IsFeatureEnabled[PixieFeatureenum.EFFECT_CUT.ToString()] == false)
                {
                    return false;
                }
            }
            return this.IsClipModelValid;
        }

        public ICommand ColorEditCommand
        {
            get
            {
                return this._colorEditCommand;
            }
        }

        private void ExecuteColorEdit(object parameter)
        {
            // When the sequence is in trim mode, the trim point is cleared before the timeline is
            // notified.
            if (_clipModel.SequenceModel.IsTrimMode)
            {
                _clipModel.SequenceModel.DoEditAction(EditActions.TRIM_POINT_CLEAR);
            }

            // The "EditColor" notification is sent only when the sequence model is a
            // TimelineModel; for any other model only the trim clearing happens.
            var tlModel = _clipModel.SequenceModel as TimelineModel;
            if (null != tlModel)
            {
                tlModel.NotifyChanged("EditColor");
            }
        }

        private bool CanExecuteColorEdit(object parameter)
        {
            return true;
        }

        // Color Copy
        public ICommand ColorCopyCommand
        {
            get
            {
                return this._colorCopyCommand;
            }
        }

        private void ExecuteColorCopy(object parameter)
        {
            this.ClipModel.SequenceModel.DoEditAction(EditActions.COPY_COLOR, EditActionType.DoIt, new EditActionParameterTrackClipIndex(this.ClipModel.ClipIndex, this.ClipModel.TrackIndex));
        }

        private bool CanExecuteColorCopy(object parameter)
        {
            if (this.PixieHelper != null)
            {
                this.PixieHelper.IsFeatureEnabled.RaiseFeaturePropertyChanged(PixieFeatureenum.EFFECT_CUT.ToString());
                if (this.PixieHelper.IsFeatureEnabled[PixieFeatureenum.EFFECT_CUT.ToString()] == false)
                {
                    return false;
                }
            }
            return this.IsClipModelValid;
        }

        // Color Delete
        public ICommand ColorDeleteCommand
        {
            get
            {
                return this._colorDeleteCommand;
            }
        }

        private void ExecuteColorDelete(object parameter)
        {
            // The clip is removed through the effect collection handler instead of DoEditAction,
            // and all EFFECT_TYPE_EDIT effects are recorded in the timeline's command sequence.
            // Nothing happens unless the sequence model is a TimelineModel.
            var cc = this._clipModel.BaseClip.As<PinnacleServices.ISource>();
            var tlModel = this._clipModel.SequenceModel as TimelineModel;
            if (null == tlModel)
            {
                return;
            }
            // The sequence is kept in the public field and handed to the handler, which records
            // the removal in it.
            _seq = tlModel.CommandSequence;
            EffectCollectionHandler.RemoveAllEffect(cc, PinnacleServices.EffectUsage.EFFECT_TYPE_EDIT, _seq);
        }

        private bool CanExecuteColorDelete(object parameter)
        {
            return true;
        }

        public ICommand PanoramaCopyCommand
        {
            get
            {
                return _panoramaCopyCommand;
            }
        }

        private void ExecutePanoramaCopy(object parameter)
        {
            this.ClipModel.SequenceModel.DoEditAction(EditActions.COPY_PANORAMA, EditActionType.DoIt, new EditActionParameterTrackClipIndex(this.ClipModel.ClipIndex, this.ClipModel.TrackIndex));
        }

        private bool CanExecutePanoramaCopy(object parameter)
        {
            if (this.PixieHelper != null)
            {
                this.PixieHelper.IsFeatureEnabled.RaiseFeaturePropertyChanged(PixieFeatureenum.EFFECT_CUT.ToString());
                if (this.PixieHelper.IsFeatureEnabled[PixieFeatureenum.EFFECT_CUT.ToString()] == false)
                {
                    return false;
                }
            }
            return this.IsClipModelValid;
        }
        #endregion


        #region Private Methods

        /// <summary>
        /// Each item is inserted at the front, which reverses EffectList again and so restores the
        /// track's order. For example, EffectList [C, B, P, A] with P as the property effect yields
        /// [A, B, C].
        /// </summary>
        private IEnumerable<IEffectItemModel> CreateNoPropertyEffectList()
        {
            IList<IEffectItemModel> effectItemList = new List<IEffectItemModel>();

            foreach (var effectItemModel in this.EffectList)
            {
                if (effectItemModel.ID != BraverenStudio.PropertyEffectID)
                {
                    effectItemList.Insert(0, effectItemModel);
                }
            }

            return effectItemList;
        }

        /// <summary>
        /// Items are inserted at the front, so the list runs in reverse track order while each item
        /// keeps its original index. For example, effects [A, B, C] become [C(2), B(1), A(0)]. A
        /// null effect collection yields an empty list, not null.
        /// </summary>
        private IEnumerable<IEffectItemModel> CreateEffectList()
        {
            if (!this.IsClipModelValid)
            {
                return null;
            }

            IList<IEffectItemModel> effectItemList = new List<IEffectItemModel>();

            var effectCollection = this.ClipModel.Track.GetClipEffects(this.ClipModel.ClipIndex);
            if (effectCollection != null)
            {
                for (int i = 0; i < effectCollection.Count; i++)
                {
                    effectItemList.Insert(0, new EffectItemModel(this.ClipModel, effectCollection[i], i));
                }
            }

            return effectItemList;
        }

        /// <summary>
        /// Clears the caches before raising notifications, so bindings that re-read EffectList or
        /// the visibility flags rebuild them from the new clip. The listed commands are also told
        /// to re-query CanExecute.
        /// </summary>
        private void Refresh()
        {
            _effectList = null;
            _noPropertyEffectList = null;

            _panAndZoomDeleteCommand.OnCanExecuteChanged();
            this._effectCutAllCommand.OnCanExecuteChanged();
            this._effectCopyAllCommand.OnCanExecuteChanged();
            this._effectDeleteAllCommand.OnCanExecuteChanged();
            this._effectSaveEffectCollectionCommand.OnCanExecuteChanged();
            this._colorDeleteCommand.OnCanExecuteChanged();
            this._colorEditCommand.OnCanExecuteChanged();

            this.OnPropertyChanged("IsEffectsVisible");
            this.OnPropertyChanged("IsEffectsMenuVisible");
            this.OnPropertyChanged("EffectList");
            this.OnPropertyChanged("NoPropertyEffectList");
            this.OnPropertyChanged("IsEffectsCutVisible");
            this.OnPropertyChanged("IsEffectsDeleteVisible");
            this.OnPropertyChanged("IsEffectsSaveAsVisible");
            this.OnPropertyChanged("IsEditEffectAssignedNoProperty");
            this.OnPropertyChanged("IsColorEditVisible");
            this.OnPropertyChanged("IsColorDeleteVisible");
            this.OnPropertyChanged("IsCorrectionsVisible");
            this.OnPropertyChanged("IsPanAndZoomVisible");
            this.OnPropertyChanged("Is360VideoVisible");
            this.OnPropertyChanged("IsColorVisible");
            this.OnPropertyChanged("IsEffectsEditVisible");
        }

        #endregion
    }
}
