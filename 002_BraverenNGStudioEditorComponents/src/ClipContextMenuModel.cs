/*
 * Backs the right-click menu of a timeline clip: it exposes one ICommand per menu action, plus the
 * boolean and text properties the menu binds to for visibility, enabled and checked state. Every
 * property and command reads the current ISequenceClipModel, and many return false early through
 * IsClipModelValid when the clip, its base clip or its track is missing. Assigning ClipModel calls
 * Refresh, which drops the cached effect lists, hands the clip to the four sub-menu models and
 * raises CanExecuteChanged and PropertyChanged so the bound menu queries everything again. Most
 * actions are edit actions sent to the clip's sequence model, editors opened through
 * OpenEditorCore, or an interpolation command that rewrites a rotation keyframe. Multi-camera
 * items map a camera number to a virtual track and search it for an overlapping clip that can
 * replace the target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

using Braveren.NGStudio.Api;
using Braveren.NGStudio.JohanssonTools;

using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands.Sequence;
using Braveren.PinnacleServices.AssetDb;
using Braveren.NGStudio.TimelineComponents;

using Cyrofen.PinnacleServices.MultiCam;

using UEIPCS;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
   /// <summary>
   /// The model for the right click context menu.
   /// </summary>
   public class ClipContextMenuModel : Model, IClipContextMenuModel
   {
      #region Constructor Dtor
      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="clipModel">the model to use when building the menu.</param>
      public ClipContextMenuModel(ISequenceClipModel clipModel)
      {
         // The context menu targets a clip, store that clip off.
         _clipModel = clipModel;

         // Create submodels that we have to delegate to
         FadeInModel = new ClipTransitionMenuModel(ClipModel, TransitionType.FadeIn);
         // The sub-menu models read ClipModel, which at this point returns the _clipModel field
         // assigned just above, so the field must be set before they are built. Refresh hands them
         // the clip again whenever ClipModel is later set to a non-null value.
         FadeOutModel = new ClipTransitionMenuModel(ClipModel, TransitionType.FadeOut);
         ClipEffectsModel = new ClipEffectsMenuModel(ClipModel);
         ClipMontageSpecialPasteModel = new ClipMontageSpecialPasteMenuModel(ClipModel);

         // Create the commands
         _editClipCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteEditClip),
             new ModelCommandCanExecute(CanExecuteEditClip));

         // The constructor stores the clip through the field, not the ClipModel setter, so Refresh
         // does not run and no PropertyChanged is raised during construction; every command below
         // pairs an execute method of this class with a can-execute method or with null.
         _openMotionTrackEditorCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteOpenMotionTrackEditor),
             new ModelCommandCanExecute(CanExecuteOpenMotionTrackEditor));
         _openMotion3DTrackEditorCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteOpenMotion3DTrackEditor),
             new ModelCommandCanExecute(CanExecuteOpenMotion3DTrackEditor));
         // The montage template, photo correction and 360 editor commands are built with null as
         // the can-execute delegate; their state is exposed separately through
         // IsEditMontageTemplateEnabled, IsOpenPhotoCorrectionVisible and IsOpen360EditorVisible.
         _openMontageTemplateEditorCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteOpenMontageTemplateEditorCommand),
             null);
         _openPhotoCorrectionCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteOpenPhotoCorrectionCommand),
             null);
         _open360EditorCommand = new ModelCommand(
            new ModelCommandExecute(ExecuteOpen360EditorCommand),
            null);

         _openEffectsEditorCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteOpenEffectsEditor),
             new ModelCommandCanExecute(CanExecuteOpenEffectsEditor));

         _openPanAndZoomEditorCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteOpenPanAndZoomEditor),
             new ModelCommandCanExecute(CanExecuteOpenPanAndZoomEditor));

         // Edit speed changes nothing by itself: ExecuteEditSpeed raises an EditSpeed notification
         // on the timeline model, whereas remove speed sends CLIP_SPEED_DELETE directly.
         _editSpeedCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteEditSpeed),
             new ModelCommandCanExecute(CanExecuteEditSpeed));
         _AudioDuckingCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteAudioDucking),
             new ModelCommandCanExecute(CanExecuteAudioDucking));

         _ResetVolumeCommand = new ModelCommand(
            new ModelCommandExecute(ExecuteResetVolume),
            new ModelCommandCanExecute(CanExecuteResetVolume));


         _removeSpeedCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteRemoveSpeed),
             new ModelCommandCanExecute(CanExecuteRemoveSpeed));

         // The five scaling and alpha commands all go through SetScalingCore; each one changes
         // either the aspect mode or the alpha mode and reads the other from the clip's current
         // formatter so that setting is kept.
         _setFitScalingCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteSetFitScaling),
             new ModelCommandCanExecute(CanExecuteSetFitScaling));

         _setFillScalingCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteSetFillScaling),
             new ModelCommandCanExecute(CanExecuteSetFillScaling));

         _keepAlphaScalingCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteKeepAlphaScaling),
             new ModelCommandCanExecute(CanExecuteKeepAlphaScaling));

         _removeAlphaScalingCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteRemoveAlphaScaling),
             new ModelCommandCanExecute(CanExecuteRemoveAlphaScaling));

         _generateAlphaScalingCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteGenerateAlphaScaling),
             new ModelCommandCanExecute(CanExecuteGenerateAlphaScaling));

         // These two are cross-linked: activating video is enabled while the audio stream is on,
         // and activating audio while the video stream is on, as their can-execute methods show.
         _activateVideoStreamCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteActivateVideoStream),
             new ModelCommandCanExecute(CanExecuteActivateVideoStream));

         _activateAudioStreamCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteActivateAudioStream),
             new ModelCommandCanExecute(CanExecuteActivateAudioStream));

         _adjustDurationCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteAdjustDuration),
             new ModelCommandCanExecute(CanExecuteAdjustDuration));

         _detachAudioCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteDetachAudio),
             new ModelCommandCanExecute(CanExecuteDetachAudio));

         _findSourceCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteFindSource),
             new ModelCommandCanExecute(CanExecuteFindSourceCommand));

         _showExplorerCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteShowExplorer),
             new ModelCommandCanExecute(CanExecuteShowExplorerCommand));

         _displayInformationCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteDisplayInformation),
             new ModelCommandCanExecute(CanExecuteDisplayInformation));

         // Cut, copy, paste and delete send selection-level edit actions without clip or track
         // indices, so the sequence model picks what they act on; paste alone is gated by a
         // CanDoEditAction query on the clip's track.
         _cutCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteCut),
             new ModelCommandCanExecute(CanExecuteCut));
         _copyCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteCopy),
             new ModelCommandCanExecute(CanExecuteCopy));
         _pasteCommand = new ModelCommand(
             new ModelCommandExecute(ExecutePaste),
             new ModelCommandCanExecute(CanExecutePaste));
         _deleteCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteDelete),
             new ModelCommandCanExecute(CanExecuteDelete));

         // The three ripple commands share CanRippleTransitionCore as their gate and differ in the
         // TransitionType handed to RippleTransitionCore.
         _removeRippleTransitionCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteRemoveRippleTransition),
             new ModelCommandCanExecute(CanExecuteRemoveRippleTransition));
         _rippleFadeInTransitionCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteRippleFadeInTransition),
             new ModelCommandCanExecute(CanExecuteRippleFadeInTransition));
         _rippleFadeOutTransitionCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteRippleFadeOutTransition),
             new ModelCommandCanExecute(CanExecuteRippleFadeOutTransition));
         _rippleSingleTransitionCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteRippleSingleTransition),
             new ModelCommandCanExecute(CanExecuteRippleSingleTransition));

         _groupCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteGroup),
             new ModelCommandCanExecute(CanExecuteGroup));
         // Group as project has no can-execute delegate; IsGroupAsProjectEnabled carries its
         // state, combining a feature flag with a GROUP_AS_PROJECT query.
         _groupAsProjectCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteGroupAsProject),
             null);
         _ungroupCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteUngroup),
             new ModelCommandCanExecute(CanExecuteUngroup));

         _closeGapsCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteCloseGaps),
             new ModelCommandCanExecute(CanExecuteCloseGaps));

         _rotateRightCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteRotateRight),
             new ModelCommandCanExecute(CanExecuteRotateRight));
         _rotateLeftCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteRotateLeft),
             new ModelCommandCanExecute(CanExecuteRotateLeft));
         _customizeCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteCustomize),
             new ModelCommandCanExecute(CanExecuteCustomize));

         _ungroupCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteUngroup),
             new ModelCommandCanExecute(CanExecuteUngroup));

         // The six camera commands differ only in the camera number; their can-execute methods
         // return true, and the real gating lives in IsCamera1Visible to IsCamera6Visible and in
         // the early return of each execute method.
         _executeCamera1Command = new ModelCommand(
             new ModelCommandExecute(ExecuteCamera1),
             new ModelCommandCanExecute(CanExecuteCamera1));

         _executeCamera2Command = new ModelCommand(
             new ModelCommandExecute(ExecuteCamera2),
             new ModelCommandCanExecute(CanExecuteCamera2));

         _executeCamera3Command = new ModelCommand(
             new ModelCommandExecute(ExecuteCamera3),
             new ModelCommandCanExecute(CanExecuteCamera3));

         _executeCamera4Command = new ModelCommand(
             new ModelCommandExecute(ExecuteCamera4),
             new ModelCommandCanExecute(CanExecuteCamera4));

         _executeCamera5Command = new ModelCommand(
             new ModelCommandExecute(ExecuteCamera5),
             new ModelCommandCanExecute(CanExecuteCamera5));

         _executeCamera6Command = new ModelCommand(
             new ModelCommandExecute(ExecuteCamera6),
             new ModelCommandCanExecute(CanExecuteCamera6));

          // The 360 commands toggle: each execute method reads the matching IsXxxChecked property
          // and either deletes or adds the panorama effect described by one of the static
          // patterns.
          _panoramaViewCommand = new ModelCommand(
             new ModelCommandExecute(ExecutePanoramaViewCommand),
             new ModelCommandCanExecute(CanExecutePanoramaViewCommand));

         _SingleFisheyeToStandardCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteSingleFisheyeToStandardCommand),
             new ModelCommandCanExecute(CanExecuteSingleFisheyeToStandardCommand));

         _DualFisheyeToStandardCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteDualFisheyeToStandardCommand),
             new ModelCommandCanExecute(CanExecuteDualFisheyeToStandardCommand));

         _SingleFisheyeToEquirectangularCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteSingleFisheyeToEquirectangularCommand),
             new ModelCommandCanExecute(CanExecuteSingleFisheyeToEquirectangularCommand));

         _DualFisheyeToEquirectangularCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteDualFisheyeToEquirectangularCommand),
             new ModelCommandCanExecute(CanExecuteDualFisheyeToEquirectangularCommand));

        _EquirectangularToSphericalPanoramaCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteEquirectangularToSphericalPanoramaCommand),
             new ModelCommandCanExecute(CanExecuteEquirectangularToSphericalPanoramaCommand));

         _panoramaConvertCommand = new ModelCommand(
             new ModelCommandExecute(ExecutePanoramaConvertCommand),
             new ModelCommandCanExecute(CanExecutePanoramaConvertCommand));

         // Reset property applies the "Effect_Default" preset for the same operator GUID that
         // IsPropertyEffectAdded and EffectRotate look for.
         _resetPropertyCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteResetPropertyCommand),
             new ModelCommandCanExecute(CanExecuteResetPropertyCommand));
         _timeFreezeCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteTimeFreezeCommand),
             new ModelCommandCanExecute(CanExecuteTimeFreezeCommand));
         // Time freeze delete has no can-execute delegate; IsDeleteTimeFreezeEnabled calls
         // CanExecuteTimeFreezeDeleteCommand directly so the menu can still bind to the
         // TIME_FREEZE_DELETE query.
         _timeFreezeDeleteCommand = new ModelCommand(
             new ModelCommandExecute(ExecuteTimeFreezeDeleteCommand),
             null);
      }
      #endregion

      #region Public Properties
      /// <summary>
      /// The model for the menu to travers.
      /// </summary>
      public ISequenceClipModel ClipModel
      {
         get { return _clipModel; }
         set
         {
            // Null is accepted: the field is cleared and PropertyChanged still fires, but Refresh
            // is skipped, so the cached effect lists, sub-menu models and command states stay as
            // they were for the previous clip until a non-null clip is assigned.
            _clipModel = value;

            if (_clipModel != null)
            {
               Refresh();
            }

            // Raised after Refresh, so listeners that react to ClipModel already see the updated
            // sub-models and cleared caches.
            OnPropertyChanged("ClipModel");
         }
      }

      /// <summary>
      /// Forces an update of the command states.
      /// </summary>
      void Refresh()
      {
         // The caches are dropped first so that the next read of EffectList or
         // NoPropertyEffectList rebuilds from the new clip instead of returning the previous
         // clip's effects.
         _effectList = null;
         _noPropertyEffectList = null;

         // The sub-menu models are mutable and shared for the lifetime of this model, so each one
         // is retargeted here rather than recreated.
         FadeInModel.ClipModel = ClipModel;
         FadeOutModel.ClipModel = ClipModel;
         ClipEffectsModel.ClipModel = ClipModel;
         ClipMontageSpecialPasteModel.ClipModel = ClipModel;
         
         // CanExecuteChanged makes the bound menu items call the can-execute delegates again,
         // since those delegates read ClipModel and now see a different clip.
         _editClipCommand.OnCanExecuteChanged();
         _openMotionTrackEditorCommand.OnCanExecuteChanged();
         _openEffectsEditorCommand.OnCanExecuteChanged();
         _editSpeedCommand.OnCanExecuteChanged();
         _AudioDuckingCommand.OnCanExecuteChanged();
         _ResetVolumeCommand.OnCanExecuteChanged();
         _removeSpeedCommand.OnCanExecuteChanged();
         _setFitScalingCommand.OnCanExecuteChanged();
         _setFillScalingCommand.OnCanExecuteChanged();
         _keepAlphaScalingCommand.OnCanExecuteChanged();
         _removeAlphaScalingCommand.OnCanExecuteChanged();
         _generateAlphaScalingCommand.OnCanExecuteChanged();
         _activateVideoStreamCommand.OnCanExecuteChanged();
         _activateAudioStreamCommand.OnCanExecuteChanged();
         _adjustDurationCommand.OnCanExecuteChanged();
         _detachAudioCommand.OnCanExecuteChanged();
         _findSourceCommand.OnCanExecuteChanged();
         _displayInformationCommand.OnCanExecuteChanged();
         _cutCommand.OnCanExecuteChanged();
         _copyCommand.OnCanExecuteChanged();
         _pasteCommand.OnCanExecuteChanged();
         _deleteCommand.OnCanExecuteChanged();
         _removeRippleTransitionCommand.OnCanExecuteChanged();
         _rippleFadeInTransitionCommand.OnCanExecuteChanged();
         _rippleFadeOutTransitionCommand.OnCanExecuteChanged();
         _rippleSingleTransitionCommand.OnCanExecuteChanged();
         _groupCommand.OnCanExecuteChanged();
         _rotateRightCommand.OnCanExecuteChanged();
         _rotateLeftCommand.OnCanExecuteChanged();
         _customizeCommand.OnCanExecuteChanged();
         _ungroupCommand.OnCanExecuteChanged();

         _executeCamera1Command.OnCanExecuteChanged();
         _executeCamera2Command.OnCanExecuteChanged();
         _executeCamera3Command.OnCanExecuteChanged();
         _executeCamera4Command.OnCanExecuteChanged();
         _executeCamera5Command.OnCanExecuteChanged();
         _executeCamera6Command.OnCanExecuteChanged();

         // PropertyChanged is raised by literal name, so a renamed property must be renamed here
         // too, or its binding keeps showing the value computed for the previous clip.
         OnPropertyChanged("IsEditClipVisible");
         OnPropertyChanged("IsOpenPhotoCorrectionVisible");
         OnPropertyChanged("IsOpen360EditorVisible");
         OnPropertyChanged("IsOpenPanAndZoomEditorVisible");
         OnPropertyChanged("IsOpenMotionTrackEditorVisible");
         OnPropertyChanged("IsOpen3DMotionTrackEditorVisible");
         OnPropertyChanged("IsOpenEffectsEditorVisible");
         OnPropertyChanged("IsSpeedVisible");
         OnPropertyChanged("IsAudioDuckingVisible");
         OnPropertyChanged("IsResetVolumeVisible");
         OnPropertyChanged("IsScalingVisible");
         OnPropertyChanged("IsActiveStreamsVisible");
         OnPropertyChanged("IsDetachAudioVisible");
         OnPropertyChanged("IsFindInLibVisible");
         OnPropertyChanged("IsShowExplorerVisible");
         OnPropertyChanged("IsRippleBothTransitionsVisible");
         OnPropertyChanged("IsRippleSingleTransitionVisible");
         OnPropertyChanged("IsRemoveTransitionsVisible");
         OnPropertyChanged("IsFadeInTransitionAssigned");
         OnPropertyChanged("IsFadeOutTransitionAssigned");
         OnPropertyChanged("IsActivateVideoStreamChecked");
         OnPropertyChanged("IsActivateAudioStreamChecked");
         OnPropertyChanged("IsSetFitScalingChecked");
         OnPropertyChanged("IsSetFillScalingChecked");
         OnPropertyChanged("IsGenerateAlphaScalingChecked");
         OnPropertyChanged("IsKeepAlphaScalingChecked");
         OnPropertyChanged("IsRemoveAlphaScalingChecked");
         OnPropertyChanged("SpeedActionText");
         OnPropertyChanged("EditClipText");
         OnPropertyChanged("IsGroupMenuEnabled");
         OnPropertyChanged("IsGroupAsProjectEnabled");
         OnPropertyChanged("IsGroupEnabled");
         OnPropertyChanged("IsUngroupEnabled");
         OnPropertyChanged("IsRotateRightVisible");
         OnPropertyChanged("IsRotateLeftVisible");
         OnPropertyChanged("IsCustomizeVisible");
         OnPropertyChanged("IsRotationVisible");
         OnPropertyChanged("IsPanAndZoomVisible");
         OnPropertyChanged("IsAdjustDurationVisible");

         // The camera names cover both visibility and check marks; the Checked getters decide
         // which camera source the clip currently comes from.
         OnPropertyChanged("IsChangeCameraVisible");
         OnPropertyChanged("IsCamera1Visible");
         OnPropertyChanged("IsCamera2Visible");
         OnPropertyChanged("IsCamera3Visible");
         OnPropertyChanged("IsCamera4Visible");
         OnPropertyChanged("IsCamera5Visible");
         OnPropertyChanged("IsCamera6Visible");
         OnPropertyChanged("IsCamera1Checked");
         OnPropertyChanged("IsCamera2Checked");
         OnPropertyChanged("IsCamera3Checked");
         OnPropertyChanged("IsCamera4Checked");
         OnPropertyChanged("IsCamera5Checked");
         OnPropertyChanged("IsCamera6Checked");
         // These names cover the 360 items, whose enabled and checked states depend on the clip
         // type, a feature flag and the panorama effects on the clip.
         OnPropertyChanged("Is360VideoVisible");
         OnPropertyChanged("Is360ToStandardEnabled");
         OnPropertyChanged("IsSingleFisheyeToStandardEnabled");
         OnPropertyChanged("IsDualFisheyeToStandardEnabled");
         OnPropertyChanged("IsSingleFisheyeToEquirectangularEnabled");
         OnPropertyChanged("IsDualFisheyeToEquirectangularEnabled");
         OnPropertyChanged("IsEquirectangularToSphericalPanoramaEnabled");
         OnPropertyChanged("IsPanoramaViewChecked");
         OnPropertyChanged("IsSingleFisheyeToStandardChecked");
         OnPropertyChanged("IsDualFisheyeToStandardChecked");
         OnPropertyChanged("IsSingleFisheyeToEquirectangularChecked");
         OnPropertyChanged("IsDualFisheyeToEquirectangularChecked");
         OnPropertyChanged("IsEquirectangularToSphericalPanoramaChecked");
         OnPropertyChanged("IsPanoramaConvertChecked");
         OnPropertyChanged("IsEditMontageTemplateEnabled");
         OnPropertyChanged("IsDeleteTimeFreezeEnabled");
      }

      /// <summary>
      /// Indicates if the model of the target clip is valid.
      /// </summary>
      bool IsClipModelValid
      {
         // The guard that most getters run first: a clip model with no base clip or no track
         // counts as invalid, and the getters then return false or a default text.
         get { return (ClipModel != null && ClipModel.BaseClip != null && ClipModel.Track != null); }
      }

      /// <summary>
      /// Check if th eproivided track is a virtual track.
      /// </summary>
      /// <param name="trackIndex">the track index.</param>
      /// <returns>true if the track is virtual.</returns>
      bool IsTrackSourceCategoriesVirtual(uint trackIndex)
      {
         // Returns false for an invalid clip model, so it is safe to call before other checks; any
         // track index of the sequence can be tested, which ClipCanRepalceMultiCameraTrack uses to
         // test the computed camera track.
         return IsClipModelValid && (ClipModel.Sequence.GetTrackSourceCategories(trackIndex) == SourceCategories.Virtual);
      }

      /// <summary>
      /// Returns a list of effects present on the target clip.
      /// </summary>
      public IEnumerable<IEffectItemModel> EffectList { get { return _effectList ?? (_effectList = CreateEffectList()); } }
      /// <summary>
      /// Returns null rather than an empty list for an invalid clip; the ?? cache in EffectList
      /// treats null as not built, so an invalid clip is checked again on each read.
      /// </summary>
      IEnumerable<IEffectItemModel> CreateEffectList()
      {
         if (!IsClipModelValid)
         {
            return null;
         }

         IList<IEffectItemModel> effectList = new List<IEffectItemModel>();

         IEffectCollection effectCollection = ClipModel.Track.GetClipEffects(ClipModel.ClipIndex);
         if (effectCollection != null)
         {
            for (int i = 0; i < effectCollection.Count; i++)
            {
               // Inserting at position 0 reverses the collection order while each item keeps its
               // original index. Example: effects A, B, C at indices 0, 1, 2 produce the list
               // C(2), B(1), A(0).
               effectList.Insert(0, new EffectItemModel(ClipModel, effectCollection[i], i));
            }
         }

         return effectList;
      }

      /// <summary>
      /// The effect list without the property effect.
      /// </summary>
      public IEnumerable<IEffectItemModel> NoPropertyEffectList { get { return _noPropertyEffectList ?? (_noPropertyEffectList = CreateNoPropertyEffectList()); } }
      IEnumerable<IEffectItemModel> CreateNoPropertyEffectList()
      {
         // Requires a valid clip model: with an invalid one EffectList is null and the foreach
         // cannot run, so callers check IsClipModelValid first.
         IList<IEffectItemModel> noPropertyEffectList = new List<IEffectItemModel>();
         foreach (IEffectItemModel effectItemModel in EffectList)
         {
            if (effectItemModel.ID != BraverenStudio.PropertyEffectID)
            {
               // Inserting at position 0 again reverses the already reversed EffectList, restoring
               // collection order. Example: collection A, P, C where P is the property effect
               // gives EffectList C, P, A, and this list A, C.
               noPropertyEffectList.Insert(0, effectItemModel);
            }
         }

         return noPropertyEffectList;
      }

      /// <summary>
      /// the model to use to populate the fade in menu items.
      /// </summary>
      public IClipTransitionMenuModel FadeInModel { get; private set; }

      /// <summary>
      /// the model to use to populate the fade out menu items.
      /// </summary>
      public IClipTransitionMenuModel FadeOutModel { get; private set; }

      /// <summary>
      /// the model to use to populate the product effects list menu items.
      /// </summary>
      public IClipEffectsMenuModel ClipEffectsModel { get; private set; }


      /// <summary>
      /// the model to use to populate the paste as montage special menu items.
      /// </summary>
      public ClipMontageSpecialPasteMenuModel ClipMontageSpecialPasteModel { get; private set; }

      #region Group

      /// <summary>
      /// Indicate if the group menu would be enabled.
      /// </summary>
      public bool IsGroupMenuEnabled
      {
         // The || operator stops at the first true operand, so IsUngroupEnabled and
         // IsGroupAsProjectEnabled are queried only when the earlier checks are false.
         get {return IsGroupEnabled || IsUngroupEnabled || IsGroupAsProjectEnabled ;} 
      }

      public bool IsGroupAsProjectEnabled
      {
         get
         {
            // The EnableGroupAsProject feature flag is checked before the edit-action query, so a
            // disabled feature never reaches the sequence model.
            IPixieHandler pixieMgr = PublicInterface.Get<IPixieHandler>();
            if (!pixieMgr.IsFeatureEnabled(PixieFeatureenum.EnableGroupAsProject))
               return false;

            return ClipModel.SequenceModel.CanDoEditAction(EditActions.GROUP_AS_PROJECT).CanDo;
         }
      }
      /// <summary>
      /// Check to see if the group operator can be done.
      /// </summary>
      public bool IsGroupEnabled
      {
         get
         {
            // The query goes through DoEditAction with IS_GROUP and a parameter carrying the clip
            // and track index with TransitionType.None; only the CanDo flag of the result is used.
            // There is no IsClipModelValid guard, so ClipModel must be set.
            return ClipModel.SequenceModel.DoEditAction(EditActions.IS_GROUP, new EditActionParameterCopyTransition(ClipModel.ClipIndex, ClipModel.TrackIndex, TransitionType.None)).CanDo;
         }
      }
      /// <summary>
      /// Check to see if the ungroup operator can be done.
      /// </summary>
      public bool IsUngroupEnabled
      {
         get
         {
            // Same query shape as IsGroupEnabled with IS_UNGROUP; the CanDo flag decides whether
            // ungroup is offered.
            return ClipModel.SequenceModel.DoEditAction(EditActions.IS_UNGROUP, new EditActionParameterCopyTransition(ClipModel.ClipIndex, ClipModel.TrackIndex, TransitionType.None)).CanDo;
         }
      }
      
      #endregion

      /// <summary>
      /// Indicates if the group item should be visible.
      /// </summary>
      public bool IsGroupVisible
      {
         get
         {
            // Any valid clip on a non-virtual track shows the group item; whether grouping can
            // actually run is decided by IsGroupEnabled.
            if (!IsClipModelValid)
            {
               return false;
            }

            if (IsTrackSourceCategoriesVirtual(ClipModel.TrackIndex))
            {
               return false; // A Virtual Clip can't be grouped.
            }

            return true;
         }
      }

      /// <summary>
      /// Indicates if the close gaps item should be visible.
      /// </summary>
      public bool IsCloseGapsVisible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            ObjectType objectType = ClipModel.BaseClip.ObjectType;

            // Outside the multi-camera view every valid clip shows the item; inside it, the clip
            // must be a Sequence object on a non-virtual track. Example: a MovieSource clip gives
            // true in the normal view and false in the multi-camera view.
            return (!BraverenStudio.IsMultiCameraView ||
                (objectType == ObjectType.Sequence && !IsTrackSourceCategoriesVirtual(ClipModel.TrackIndex)));
         }
      }

      /// <summary>
      /// Indicates if the cut item should be visible.
      /// </summary>
      public bool IsCutVisible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            ObjectType objectType = ClipModel.BaseClip.ObjectType;

            // Same rule as IsCloseGapsVisible: always true outside the multi-camera view,
            // otherwise a Sequence clip on a non-virtual track.
            return (!BraverenStudio.IsMultiCameraView ||
                (objectType == ObjectType.Sequence && !IsTrackSourceCategoriesVirtual(ClipModel.TrackIndex)));
         }
      }

      /// <summary>
      /// Indicates if the copy item should be visible.
      /// </summary>
      public bool IsCopyVisible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            ObjectType objectType = ClipModel.BaseClip.ObjectType;

            // Same rule as IsCutVisible, so the cut/copy/paste group is shown or hidden as one
            // unit.
            return (!BraverenStudio.IsMultiCameraView ||
                (objectType == ObjectType.Sequence && !IsTrackSourceCategoriesVirtual(ClipModel.TrackIndex)));
         }
      }

      /// <summary>
      /// Indicates if the paste item should be visible.
      /// </summary>
      public bool IsPasteVisible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            ObjectType objectType = ClipModel.BaseClip.ObjectType;

            // Same rule as IsCutVisible; whether paste can run is decided separately by
            // CanExecutePaste.
            return (!BraverenStudio.IsMultiCameraView ||
                (objectType == ObjectType.Sequence && !IsTrackSourceCategoriesVirtual(ClipModel.TrackIndex)));
         }
      }

      /// <summary>
      /// Indicates if the delete item should be visible.
      /// </summary>
      public bool IsDeleteVisible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            if (IsTrackSourceCategoriesVirtual(ClipModel.TrackIndex))
            {
               return false; // A Virtual Clip can't be deleted.
            }

            // Checked after the virtual-track test; a valid clip in a project that SequenceHelper
            // reports as an edit split-screen project gets no delete item.
            if (SequenceHelper.IsEditSplitScreenProject(ClipModel.Sequence) )          
            {
               return false;
            }

            return true;
         }
      }

      /// <summary>
      /// Indicates if the edit clip item should be visible.
      /// </summary>
      public bool IsEditClipVisible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            ObjectType objectType = ClipModel.BaseClip.ObjectType;

            // Excludes four object types; any other type, Montage included, shows the edit item,
            // whose text comes from EditClipText and whose command is gated by CanOpenEditorCore.
            return (objectType != ObjectType.Image &&
                objectType != ObjectType.MovieSource &&
                objectType != ObjectType.Sequence &&
                objectType != ObjectType.Picture);
         }
      }

      /// <summary>
      /// Indicates if the group separator should be visible.
      /// </summary>
      public bool IsGroupSeparatorVisible { get { return IsGroupVisible || IsCloseGapsVisible; } }

      /// <summary>
      /// Indicates if the cut/copy/paste separator should be visible.
      /// </summary>
      public bool IsCutSeparatorVisible { get { return IsCutVisible || IsCopyVisible || IsPasteVisible; } }

      /// <summary>
      /// Indicates if the transition separator should be visible.
      /// </summary>
      public bool IsTransitionSeparatorVisible { get { return IsTransitionInVisible || IsTransitionOutVisible; } }

      /// <summary>
      /// Indicates if the transition in item should be visible.
      /// </summary>
      public bool IsTransitionInVisible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            // Transition in and out share one rule, any valid clip on a non-virtual track, so
            // IsTransitionSeparatorVisible follows from either.
            if (IsTrackSourceCategoriesVirtual(ClipModel.TrackIndex))
            {
               return false; // A Virtual Clip can't have transition in.
            }

            return true;
         }
      }

      /// <summary>
      /// Indicates if the transition out item should be visible.
      /// </summary>
      public bool IsTransitionOutVisible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            if (IsTrackSourceCategoriesVirtual(ClipModel.TrackIndex))
            {
               return false; // A Virtual Clip can't have transition out.
            }

            return true;
         }
      }

      

      /// <summary>
      /// Indicates if the effect cut all item should be visible.
      /// </summary>
      public bool IsEffectCutAllVisible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            if (IsTrackSourceCategoriesVirtual(ClipModel.TrackIndex))
            {
               return false; // A Virtual Clip should not have effect.
            }

            IPixieHandler pixieMgr = PublicInterface.Get<IPixieHandler>();
            // When PublicInterface returns a feature handler, the G3D flag alone decides; the
            // clip's assigned effects and NoPropertyEffectList are consulted only when no handler
            // is available.
            if (pixieMgr != null)
               return pixieMgr.IsFeatureEnabled(PixieFeatureenum.G3D);

            // Count() forces NoPropertyEffectList, and through it EffectList, to be built and
            // cached until the next Refresh.
            return (IsClipModelValid && ClipModel.IsEditEffectAssigned && NoPropertyEffectList.Count() > 0);
         }
      }

      /// <summary>
      /// Indicates if the effect copy all item should be visible.
      /// </summary>
      public bool IsEffectCopyAllVisible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            if (IsTrackSourceCategoriesVirtual(ClipModel.TrackIndex))
            {
               return false; // A Virtual Clip should not have effect.
            }

            IPixieHandler pixieMgr = PublicInterface.Get<IPixieHandler>();
            // With a handler present the G3D flag decides; without one the item is shown for any
            // valid clip on a non-virtual track.
            if (pixieMgr != null)
               return pixieMgr.IsFeatureEnabled(PixieFeatureenum.G3D);

            return true;
         }
      }

      /// <summary>
      /// Indicates if the effect save effect collection item should be visible.
      /// </summary>
      public bool IsEffectSaveEffectCollectionVisible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            if (IsTrackSourceCategoriesVirtual(ClipModel.TrackIndex))
            {
               return false; // A Virtual Clip should not have effect.
            }

            IPixieHandler pixieMgr = PublicInterface.Get<IPixieHandler>();
            // Gated by the EffectPresets flag when a handler exists; without a handler it falls
            // back to true.
            if (pixieMgr != null)
               return pixieMgr.IsFeatureEnabled(PixieFeatureenum.EffectPresets);

            return true;
         }
      }

      /// <summary>
      /// Indicates if the open motion track editor item should be visible.
      /// </summary>
      public bool IsOpenMotionTrackEditorVisible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            IPixieHandler pixieMgr = PublicInterface.Get<IPixieHandler>();
            // The FX_MotionTracking flag must be on; then Image, MovieSource and Montage clips
            // qualify, while the command itself is gated by a MOTION_TRACK_EDITOR_ENABLED query.
            if(!pixieMgr.IsFeatureEnabled(PixieFeatureenum.FX_MotionTracking))
               return false;

            ObjectType objectType = ClipModel.BaseClip.ObjectType;

            return objectType == ObjectType.Image || objectType == ObjectType.MovieSource || objectType == ObjectType.Montage;
         }
      }

      /// <summary>
      /// Indicates if the open 3D motion track editor item should be visible.
      /// </summary>
      public bool IsOpen3DMotionTrackEditorVisible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            IPixieHandler pixieMgr = PublicInterface.Get<IPixieHandler>();
            // Same clip types as IsOpenMotionTrackEditorVisible, gated by the FX_Motion3D flag
            // instead.
            if (!pixieMgr.IsFeatureEnabled(PixieFeatureenum.FX_Motion3D))
                return false;

            ObjectType objectType = ClipModel.BaseClip.ObjectType;

            return objectType == ObjectType.Image || objectType == ObjectType.MovieSource || objectType == ObjectType.Montage;
         }
      }

      /// <summary>
      /// Indicates if the open photo correction item should be visible.
      /// </summary>
      public bool IsOpenPhotoCorrectionVisible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            ObjectType objectType = ClipModel.BaseClip.ObjectType;

            // Picture is the only object type offered photo correction; the command opens the
            // editor with the "Corrections" hint.
            return objectType == ObjectType.Picture;
         }
      }

      /// <summary>
      /// Indicates if the open 360 effect editor item should be visible.
      /// </summary>
      public bool IsOpen360EditorVisible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            IDbObject clipDbObject = SequenceHelper.GetClipDbObject(ClipModel.BaseClip);
            IAssetTypeRegistry assetTypeRegistry = PublicInterface.Get<IAssetTypeRegistry>();
            // A clip whose database record has the "Picture" asset type never shows the 360
            // editor, even if it carries a panorama effect; a clip with no database object skips
            // this test.
            if (clipDbObject != null && clipDbObject.Record.AssetType == assetTypeRegistry.GetTypeIdByName("Picture"))
               return false;

            // Otherwise the item appears when any of the seven 360 effect checks finds its effect
            // on the clip, the same checks the Checked properties use one at a time.
            return SequenceHelper.IsDualFisheyeToStandardEffect(ClipModel.Track, ClipModel.ClipIndex)
                || SequenceHelper.IsDualFisheyeToEquirectangularEffect(ClipModel.Track, ClipModel.ClipIndex)
                || SequenceHelper.IsSingleFisheyeToEquirectangularEffect(ClipModel.Track, ClipModel.ClipIndex)
                || SequenceHelper.IsSingleFisheyeToStandardEffect(ClipModel.Track, ClipModel.ClipIndex)
                || SequenceHelper.IsPanoramaViewEffect(ClipModel.Track, ClipModel.ClipIndex)
                || SequenceHelper.IsPanoramaConvertEffect(ClipModel.Track, ClipModel.ClipIndex)
                || SequenceHelper.IsEquirectangularToSphericalPanoramaEffect(ClipModel.Track, ClipModel.ClipIndex);
         }
      }

      public bool IsOpenEffectsEditorVisible
      {
         get
         {
           // Returns true even with no clip model; CanExecuteOpenEffectsEditor decides whether the
           // command can run.
           return true;
         }
      }

      /// <summary>
      /// Indicates if the pan and zoom editor item should be visible.
      /// </summary>
      public bool IsOpenPanAndZoomEditorVisible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            ObjectType objectType = ClipModel.BaseClip.ObjectType;

            // Pan and zoom also covers the two motion freeze-frame types, unlike the rotation
            // items, which are limited to Image, MovieSource and Picture.
            return (objectType == ObjectType.Image ||
                objectType == ObjectType.MovieSource ||
                objectType == ObjectType.Montage ||
                objectType == ObjectType.Picture ||
                objectType == ObjectType.MotionStartFreezeFrame ||
                objectType == ObjectType.MotionEndFreezeFrame);
         }
      }

      /// <summary>
      /// Indicates if the speed item should be visible.
      /// </summary>
      public bool IsSpeedVisible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            ObjectType objectType = ClipModel.BaseClip.ObjectType;

            if (BraverenStudio.IsMultiCameraView)
            {
               // In the multi-camera view only Sequence clips get the speed item; in the normal
               // view Image and MovieSource clips qualify too.
               return (objectType == ObjectType.Sequence);
            }

            return (objectType == ObjectType.Image ||
                objectType == ObjectType.MovieSource ||
                objectType == ObjectType.Sequence);
         }
      }

      /// <summary>
      /// Indicates if the audio ducking item should be visible.
      /// </summary>
      public bool IsAudioDuckingVisible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            if (IsTrackSourceCategoriesVirtual(ClipModel.TrackIndex))
            {
               return false; // A Virtual Clip should not have audio.
            }

            ObjectType objectType = ClipModel.BaseClip.ObjectType;
            IPixieHandler pixieMgr = PublicInterface.Get<IPixieHandler>();
            // Needs both the AudioDucking flag and one of four object types; Picture and the
            // freeze-frame types never get audio ducking.
            return pixieMgr.IsFeatureEnabled(PixieFeatureenum.AudioDucking) &&
                   (objectType == ObjectType.Image || objectType == ObjectType.MovieSource ||
                    objectType == ObjectType.Sequence || objectType == ObjectType.Montage);
         }
      }

      /// <summary>
      /// Indicates if the Remove Audio Levels should be visible.
      /// </summary>
      public bool IsResetVolumeVisible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            IPixieHandler pixieMgr = PublicInterface.Get<IPixieHandler>();
            if (!pixieMgr.IsFeatureEnabled(PixieFeatureenum.AudioDucking))
            {
               return false;
            }

            // Asks CanDoEditAction with the same REMOVE_VOLUME parameters that ExecuteResetVolume
            // later passes, so the item is visible exactly when the sequence model reports the
            // reset as possible.
            IEditActionResult res = ClipModel.SequenceModel.CanDoEditAction(EditActions.REMOVE_VOLUME, EditActionType.DoIt, 
               new EditActionParameterSelectIndex(ClipModel.TrackIndex, ClipModel.ClipIndex, SelectionType.None));
            return res.CanDo;
         }
      }
      
      /// <summary>
      /// Indicates if the Detach Audio item should be visible.
      /// </summary>
      public bool IsDetachAudioVisible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }
            else if (BraverenStudio.IsMultiCameraView)
            {
               // Detaching audio is never offered in the multi-camera view; elsewhere Image and
               // MovieSource clips qualify, and CanExecuteDetachAudio adds the stream checks.
               return false;
            }
            else
            {
               ObjectType objectType = ClipModel.BaseClip.ObjectType;
               return (objectType == ObjectType.Image ||
                   objectType == ObjectType.MovieSource);
            }
         }
      }

      /// <summary>
      /// Indicates if the find in lib item should be visible.
      /// </summary>
      public bool IsFindInLibVisible
      {
         // Any valid clip qualifies; CanExecuteFindSourceCommand narrows it for linear freeze
         // frames.
         get { return (IsClipModelValid); }
      }

      /// <summary>
      /// Indicates if the show in explorer item should be visible.
      /// </summary>
      public bool IsShowExplorerVisible
      {
         get
         {
            // With no valid clip there is no file to show, as in the other visibility checks.
            if (!IsClipModelValid)
            {
               return false;
            }

            ObjectType objectType = ClipModel.BaseClip.ObjectType;

            // Only these four object types are backed by a file that ExecuteShowExplorer can
            // locate through the clip's database record.
            return (objectType == ObjectType.Image ||
                objectType == ObjectType.Picture ||
                objectType == ObjectType.MovieSource ||
                objectType == ObjectType.Sequence);
         }
      }

      /// <summary>
      /// indicate if the clip is allowed to rotate.
      /// </summary>
      public bool IsRotateRightVisible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            ObjectType objectType = ClipModel.BaseClip.ObjectType;

            // Identical to IsRotateLeftVisible and IsRotationVisible, and the same three types
            // SelectTrackAndClip filters on before rotating.
            return (objectType == ObjectType.Image ||
                objectType == ObjectType.MovieSource ||
                objectType == ObjectType.Picture);
         }
      }

      /// <summary>
      /// indicate if the clip is allowed to rotate.
      /// </summary>
      public bool IsRotateLeftVisible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            ObjectType objectType = ClipModel.BaseClip.ObjectType;

            return (objectType == ObjectType.Image ||
                objectType == ObjectType.MovieSource ||
                objectType == ObjectType.Picture);
         }
      }

      public bool IsCustomizeVisible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            // The IS_CUSTOM query is sent before the object type test, so the sequence model is
            // queried even for clip types that then return false.
            bool bEditActionResult = ClipModel.SequenceModel.DoEditAction(EditActions.IS_CUSTOM, new EditActionParameterCopyTransition(ClipModel.ClipIndex, ClipModel.TrackIndex, TransitionType.None)).CanDo;

            ObjectType objectType = ClipModel.BaseClip.ObjectType;
            if ((objectType == ObjectType.Image) || (objectType == ObjectType.MovieSource) || (objectType == ObjectType.Picture) )
            {
               return bEditActionResult;
            }

            return false;
        }
      }

      /// <summary>
      /// Indicates if the rotation item should be visible.
      /// </summary>
      public bool IsRotationVisible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            ObjectType objectType = ClipModel.BaseClip.ObjectType;

            return (objectType == ObjectType.Image ||
                objectType == ObjectType.MovieSource ||
                objectType == ObjectType.Picture);
         }
      }

      /// <summary>
      /// Indicates if the scaling item should be visible.
      /// </summary>
      public bool IsScalingVisible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            ObjectType objectType = ClipModel.BaseClip.ObjectType;

            // Every object type except the three freeze-frame kinds can have its scaling changed.
            return (objectType != ObjectType.LinearFreezeFrame &&
                    objectType != ObjectType.MotionEndFreezeFrame &&
                    objectType != ObjectType.MotionStartFreezeFrame);
         }
      }

      public bool IsTimeFreezeVisible
      {
         get
         {
            // Any valid clip on a non-virtual track; the command then works out which clip lies
            // under the scrubber.
            if (!IsClipModelValid)
            {
               return false;
            }
            if (IsTrackSourceCategoriesVirtual(ClipModel.TrackIndex))
            {
               return false;
            }
            return true;
         }
      }

      /// <summary>
      /// Indicates if the active streams item should be visible.
      /// </summary>
      public bool IsActiveStreamsVisible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            ObjectType objectType = ClipModel.BaseClip.ObjectType;
            if (IsTrackSourceCategoriesVirtual(ClipModel.TrackIndex))
            {
               return false; // Virtual clip should not modify the active stream.
            }
            // Freeze frames and Picture clips have no stream routing to change, so the active
            // stream items are hidden for them as well as for virtual clips.
            return (objectType != ObjectType.LinearFreezeFrame &&
                    objectType != ObjectType.MotionEndFreezeFrame &&
                    objectType != ObjectType.MotionStartFreezeFrame &&
                    objectType != ObjectType.Picture);
         }
      }

      /// <summary>
      /// Indicates if the adjust duration item should be visible.
      /// </summary>
      public bool IsAdjustDurationVisible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            // Any valid clip on a non-virtual track; the dialog opened by the command starts from
            // the clip's current duration.
            if (IsTrackSourceCategoriesVirtual(ClipModel.TrackIndex))
            {
               return false; // A Virtual Clip should not be changed the duration.
            }

            return true;
         }
      }

      /// <summary>
      /// Checks if the clip being operated is a MultiCam clip.
      /// </summary>
      /// <param name="clip">The clip to be checked.</param>
      /// <returns>Indicates if the clip being operated is a MultiCam clip.</returns>
      private bool IsClipMultiCameraMedia(IBaseClip clip)
      {
         // A clip counts as multi-camera media when it exposes IMediaExtern with a real extern
         // track index, is backed by a DbFileRecord, and has an entry in the virtual track list
         // for its record GUID and that track index.
         if (!IsClipModelValid || (clip == null))
         {
            return false;
         }

         IMediaExtern clipExtern = clip.As<IMediaExtern>();
         // uint.MaxValue marks a missing extern track here and in the lookup helpers, so it is
         // never a usable index.
         if (clipExtern == null || (clipExtern.TrackIndex == uint.MaxValue))
         {
            return false;
         }

         IDbObject clipDbObject = SequenceHelper.GetClipDbObject(clip);
         if (clipDbObject == null || clipDbObject.Record == null)
         {
            return false;
         }
         else if (!(clipDbObject.Record is DbFileRecord))
         {
            // MultiCam clips are created on thr fly, the underlying object type is not what we are looking for.
            return false;
         }

         uint index = GetMediaVirtualTrackIndex(clipDbObject.Record.Guid, clipExtern.TrackIndex);

         // GetMediaVirtualTrackIndex returns uint.MaxValue when no entry matches, which makes the
         // clip plain media.
         return (index != uint.MaxValue);
      }

      /// <summary>
      /// Checks if the clip being operated has a source from the MultiCam track.
      /// </summary>
      /// <param name="cameraTrackIndex">The MultiCam track being checked.</param>
      /// <param name="clip">The clip to be checked.</param>
      /// <returns>Indicates if the clip being operated has a source from the MultiCam track.</returns>
      private bool ClipSourceMultiCameraTrack(uint cameraTrackIndex, IBaseClip clip)
      {
         if (!IsClipModelValid || (clip == null))
         {
            return false;
         }


         IMediaExtern clipExtern = clip.As<IMediaExtern>();
         if (clipExtern == null || (clipExtern.TrackIndex == uint.MaxValue))
         {
            return false;
         }

         IDbObject clipDbObject = SequenceHelper.GetClipDbObject(clip);
         if (clipDbObject == null || clipDbObject.Record == null)
         {
            return false;
         }
         else if (!(clipDbObject.Record is DbFileRecord))
         {
            // MultiCam clips are created on thr fly, the underlying object type is not what we are looking for.
            return false;
         }

         // Same checks as IsClipMultiCameraMedia, but the resolved index must equal the camera
         // number. Example: a clip whose extern TrackIndex is 3 and whose record appears in the
         // virtual track list with track 3 is checked for camera 3.
         return (GetMediaVirtualTrackIndex(clipDbObject.Record.Guid, clipExtern.TrackIndex) == cameraTrackIndex);
      }

      /// <summary>
      /// Gets the virtual track index of the media file, if the media file is not used in a MultiCam virtual track, uint.MaxValue is returned.
      /// </summary>
      /// <param name="fGuid">The Guid of the media file.</param>
      /// <param name="trackIndex">The track index of the media file.</param>
      /// <returns>The virtual track index of the media file</returns>
      private uint GetMediaVirtualTrackIndex(Guid fGuid, uint trackIndex)
      {
         // Linear scan of the shared virtual track list; the first entry matching both the GUID
         // and the track index wins.
         foreach (BraverenStudio.VirtualTrackInfo vtInfo in BraverenStudio.VirtualTrackList)
         {
            if (vtInfo.masterClipID == fGuid && vtInfo.trackIndex == trackIndex)
            {
               // The match requires vtInfo.trackIndex to equal trackIndex, so a hit returns the
               // passed trackIndex itself; the lookup only tells whether such an entry exists.
               return vtInfo.trackIndex;
            }
         }

         return uint.MaxValue;
      }

      /// <summary>
      /// Gets the real virtual track index, since only 3rd, 4th, 5th, 6th virtual tracks are MultiCam track.
      /// </summary>
      /// <param name="trackIndex">The track index of the virtual track.</param>
      /// <returns>The real virtual track index</returns>
      private uint GetRealTrackIndex(uint trackIndex)
      {
         // Returns the position of trackIndex in VirtualTrackNum, or uint.MaxValue when absent.
         // Example: if the list held 3, 4, 5, 6, camera 5 would map to 2 and camera 1 to
         // uint.MaxValue.
         for (int iIndex = 0; iIndex < BraverenStudio.VirtualTrackNum.Count; iIndex++)
         {
            if (trackIndex == BraverenStudio.VirtualTrackNum[iIndex])
            {
               return (uint)iIndex;
            }
         }

         return uint.MaxValue;
      }

      /// <summary>
      /// Checks if the clip being operated can be replaced with another clip from the MultiCam track
      /// </summary>
      /// <param name="cameraTrackIndex">The MultiCam track being checked.</param>
      /// <param name="trackIndex">The video track index of the clip to be checked</param>
      /// <param name="clipIndex">The clip index of the clip to be checked</param>
      /// <param name="srcTrackIndex">The track index of the clip can be replaced</param>
      /// <param name="srcClipIndex">The clip index of the clip can be replaced</param>
      /// <returns>Indicates if the clip being operated can be replaced with anohter clip from the MultiCam track</returns>
      private bool ClipCanRepalceMultiCameraTrack(uint cameraTrackIndex, uint trackIndex, uint clipIndex, out uint srcTrackIndex, out uint srcClipIndex)
      {
         // The out values are set to 0 before any check so every false return leaves them defined;
         // callers use them only after a true return.
         srcTrackIndex = 0;
         srcClipIndex = 0;
         if (!IsClipModelValid)
         {
            return false;
         }

         // The camera number becomes a list position, and then a track index below the clip's
         // track. Example: position 2 for a clip on track 1 gives 2 + 1 + 1 = 4.
         cameraTrackIndex = GetRealTrackIndex(cameraTrackIndex);
         if (cameraTrackIndex == uint.MaxValue)
         {
            return false;
         }

         // for the video track, there is always an audio track bellow it, so the index should be added.
         cameraTrackIndex = cameraTrackIndex + trackIndex + 1;

         // Both the clip's track and the computed camera track must exist in the sequence;
         // GetTrackCount is read once for both tests.
         uint iTrackCount = ClipModel.Sequence.GetTrackCount();
         if (trackIndex >= iTrackCount || cameraTrackIndex >= iTrackCount)
         {
            return false;
         }

         // The computed track must be a virtual track, otherwise the camera number does not name a
         // multi-camera source.
         if (!IsTrackSourceCategoriesVirtual(cameraTrackIndex))
         {
            return false;
         }

         ITrack track = ClipModel.Sequence.GetTrack(trackIndex);
         if (track == null)
         {
            return false;
         }

         // The target clip's mark-in and mark-out are read once and compared against every clip on
         // the camera track.
         double trackInTime = track.GetClipTime(clipIndex, (int)e_HILO_AB_TAG.TT_MARK_IN);
         double trackOutTime = track.GetClipTime(clipIndex, (int)e_HILO_AB_TAG.TT_MARK_OUT);

         track = ClipModel.Sequence.GetTrack(cameraTrackIndex);
         if (track == null)
         {
            return false;
         }

         uint iVirtualTrackClipCount = track.GetClipCount();
         for (uint clipNum = 0; clipNum < iVirtualTrackClipCount; clipNum++)
         {
            double cmClipInTime = track.GetClipTime(clipNum, (int)e_HILO_AB_TAG.TT_MARK_IN);
            double cmClipOutTime = track.GetClipTime(clipNum, (int)e_HILO_AB_TAG.TT_MARK_OUT);

            // 3.0 is the fallback margin used when the sequence model has no project settings;
            // otherwise the project's default transition duration is read, once per camera clip.
            double transDuration = 3.0;
            if (ClipModel.SequenceModel != null && ClipModel.SequenceModel.ProjectSettings != null)
            {
               transDuration = ClipModel.SequenceModel.ProjectSettings.DefaultTransitionsDuration;
            }

            // Matches when cmOut > trackIn + d and cmIn < trackOut - d. Example with d = 3 and a
            // target spanning 10 to 20: a camera clip 5 to 15 matches (15 > 13, 5 < 17), while one
            // spanning 12 to 13 does not (13 is not greater than 13).
            if (!((trackInTime - cmClipOutTime) >= (-transDuration)) && !((cmClipInTime - trackOutTime) >= (-transDuration)))
            {
               srcTrackIndex = cameraTrackIndex;
               srcClipIndex = clipNum;
               // The first matching camera clip is returned, even if a later clip overlaps the
               // target more.
               return true;
            }

         }
         return false;
      }
      /// <summary>
      /// Indicates if the change camera item should be visible.
      /// </summary>
      public bool IsChangeCameraVisible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }


            // The two multi-camera guards run only in the multi-camera view; outside it they pass,
            // and the final expression then returns false because it requires that view.
            if (BraverenStudio.IsMultiCameraView && !ClipModel.Sequence.IsSubVirtualTrack(ClipModel.TrackIndex))
            {
               return false; // Multicam mode should only allow sub track to change, other track shouldn't change.
            }

            if (BraverenStudio.IsMultiCameraView && !IsClipMultiCameraMedia(ClipModel.BaseClip))
            {
               return false; // Multicam mode should only change the multicam media, other kind of media shouldn't change the camera.
            }

            ObjectType objectType = ClipModel.BaseClip.ObjectType;

            // In the multi-camera view the item is shown for Image and MovieSource clips on a
            // non-virtual sub track that are multi-camera media.
            return (BraverenStudio.IsMultiCameraView &&
                !IsTrackSourceCategoriesVirtual(ClipModel.TrackIndex) &&
                (objectType == ObjectType.Image || objectType == ObjectType.MovieSource));
         }
      }


      /// <summary>
      /// Indicates if the 1st MultiCam item should be visible.
      /// </summary>
      public bool IsCamera1Visible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }


            // Every camera item repeats these guards: outside the multi-camera view the item stays
            // hidden, and inside it the clip must sit on a sub virtual track and be multi-camera
            // media.
            if (BraverenStudio.IsMultiCameraView && !ClipModel.Sequence.IsSubVirtualTrack(ClipModel.TrackIndex))
            {
               return false; // Multicam mode should only allow sub track to change, other track shouldn't change.
            }

            if (BraverenStudio.IsMultiCameraView && !IsClipMultiCameraMedia(ClipModel.BaseClip))
            {
               return false; // Multicam mode should only change the multicam media, other kind of media shouldn't change the camera.
            }

            uint srcTrackIndex;
            uint srcClipIndex;

            // Camera 1 appears only if ClipCanRepalceMultiCameraTrack finds an overlapping clip on
            // the mapped track; the found indices are discarded here and recomputed when the
            // command runs.
            return (BraverenStudio.IsMultiCameraView && !IsTrackSourceCategoriesVirtual(ClipModel.TrackIndex) && ClipCanRepalceMultiCameraTrack(1, ClipModel.TrackIndex, ClipModel.ClipIndex, out srcTrackIndex, out srcClipIndex));
         }
      }

      /// <summary>
      /// Indicates if the 2nd MultiCam item should be visible.
      /// </summary>
      public bool IsCamera2Visible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }


            if (BraverenStudio.IsMultiCameraView && !ClipModel.Sequence.IsSubVirtualTrack(ClipModel.TrackIndex))
            {
               return false; // Multicam mode should only allow sub track to change, other track shouldn't change.
            }

            if (BraverenStudio.IsMultiCameraView && !IsClipMultiCameraMedia(ClipModel.BaseClip))
            {
               return false; // Multicam mode should only change the multicam media, other kind of media shouldn't change the camera.
            }

            uint srcTrackIndex;
            uint srcClipIndex;

            // Same as IsCamera1Visible for camera number 2.
            return (BraverenStudio.IsMultiCameraView && !IsTrackSourceCategoriesVirtual(ClipModel.TrackIndex) && ClipCanRepalceMultiCameraTrack(2, ClipModel.TrackIndex, ClipModel.ClipIndex, out srcTrackIndex, out srcClipIndex));
         }
      }


      /// <summary>
      /// Indicates if the 3rd MultiCam item should be visible.
      /// </summary>
      public bool IsCamera3Visible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }


            if (BraverenStudio.IsMultiCameraView && !ClipModel.Sequence.IsSubVirtualTrack(ClipModel.TrackIndex))
            {
               return false; // Multicam mode should only allow sub track to change, other track shouldn't change.
            }

            if (BraverenStudio.IsMultiCameraView && !IsClipMultiCameraMedia(ClipModel.BaseClip))
            {
               return false; // Multicam mode should only change the multicam media, other kind of media shouldn't change the camera.
            }

            uint srcTrackIndex;
            uint srcClipIndex;

            // Same as IsCamera1Visible for camera number 3.
            return (BraverenStudio.IsMultiCameraView && !IsTrackSourceCategoriesVirtual(ClipModel.TrackIndex) && ClipCanRepalceMultiCameraTrack(3, ClipModel.TrackIndex, ClipModel.ClipIndex, out srcTrackIndex, out srcClipIndex));
         }
      }


      /// <summary>
      /// Indicates if the 4th MultiCam item should be visible.
      /// </summary>
      public bool IsCamera4Visible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }


            if (BraverenStudio.IsMultiCameraView && !ClipModel.Sequence.IsSubVirtualTrack(ClipModel.TrackIndex))
            {
               return false; // Multicam mode should only allow sub track to change, other track shouldn't change.
            }

            if (BraverenStudio.IsMultiCameraView && !IsClipMultiCameraMedia(ClipModel.BaseClip))
            {
               return false; // Multicam mode should only change the multicam media, other kind of media shouldn't change the camera.
            }

            uint srcTrackIndex;
            uint srcClipIndex;

            // Same as IsCamera1Visible for camera number 4.
            return (BraverenStudio.IsMultiCameraView && !IsTrackSourceCategoriesVirtual(ClipModel.TrackIndex) && ClipCanRepalceMultiCameraTrack(4, ClipModel.TrackIndex, ClipModel.ClipIndex, out srcTrackIndex, out srcClipIndex));
         }
      }

      /// <summary>
      /// Indicates if the 5th MultiCam item should be visible.
      /// </summary>
      public bool IsCamera5Visible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }


            if (BraverenStudio.IsMultiCameraView && !ClipModel.Sequence.IsSubVirtualTrack(ClipModel.TrackIndex))
            {
               return false; // Multicam mode should only allow sub track to change, other track shouldn't change.
            }

            if (BraverenStudio.IsMultiCameraView && !IsClipMultiCameraMedia(ClipModel.BaseClip))
            {
               return false; // Multicam mode should only change the multicam media, other kind of media shouldn't change the camera.
            }

            uint srcTrackIndex;
            uint srcClipIndex;

            // Same as IsCamera1Visible for camera number 5.
            return (BraverenStudio.IsMultiCameraView && !IsTrackSourceCategoriesVirtual(ClipModel.TrackIndex) && ClipCanRepalceMultiCameraTrack(5, ClipModel.TrackIndex, ClipModel.ClipIndex, out srcTrackIndex, out srcClipIndex));
         }
      }


      /// <summary>
      /// Indicates if the 6th MultiCam item should be visible.
      /// </summary>
      public bool IsCamera6Visible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }


            if (BraverenStudio.IsMultiCameraView && !ClipModel.Sequence.IsSubVirtualTrack(ClipModel.TrackIndex))
            {
               return false; // Multicam mode should only allow sub track to change, other track shouldn't change.
            }

            if (BraverenStudio.IsMultiCameraView && !IsClipMultiCameraMedia(ClipModel.BaseClip))
            {
               return false; // Multicam mode should only change the multicam media, other kind of media shouldn't change the camera.
            }

            uint srcTrackIndex;
            uint srcClipIndex;

            // Same as IsCamera1Visible for camera number 6.
            return (BraverenStudio.IsMultiCameraView && !IsTrackSourceCategoriesVirtual(ClipModel.TrackIndex) && ClipCanRepalceMultiCameraTrack(6, ClipModel.TrackIndex, ClipModel.ClipIndex, out srcTrackIndex, out srcClipIndex));
         }
      }


      /// <summary>
      /// Indicates if the 1st MultiCam source is checked.
      /// </summary>
      public bool IsCamera1Checked
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }


            if (BraverenStudio.IsMultiCameraView && !ClipModel.Sequence.IsSubVirtualTrack(ClipModel.TrackIndex))
            {
               return false; // Multicam mode should only allow sub track to change, other track shouldn't change.
            }

            if (BraverenStudio.IsMultiCameraView && !IsClipMultiCameraMedia(ClipModel.BaseClip))
            {
               return false; // Multicam mode should only change the multicam media, other kind of media shouldn't change the camera.
            }

            ObjectType objectType = ClipModel.BaseClip.ObjectType;

            // Checked when the clip's own source maps to camera 1 through
            // ClipSourceMultiCameraTrack; ExecuteCamera1 reads this to skip replacing a clip with
            // the camera it already uses.
            return (BraverenStudio.IsMultiCameraView &&
                !IsTrackSourceCategoriesVirtual(ClipModel.TrackIndex) &&
                ClipSourceMultiCameraTrack(1, ClipModel.BaseClip));
         }
      }

      /// <summary>
      /// Indicates if the 2nd MultiCam source is checked.
      /// </summary>
      public bool IsCamera2Checked
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }


            if (BraverenStudio.IsMultiCameraView && !ClipModel.Sequence.IsSubVirtualTrack(ClipModel.TrackIndex))
            {
               return false; // Multicam mode should only allow sub track to change, other track shouldn't change.
            }

            if (BraverenStudio.IsMultiCameraView && !IsClipMultiCameraMedia(ClipModel.BaseClip))
            {
               return false; // Multicam mode should only change the multicam media, other kind of media shouldn't change the camera.
            }

            ObjectType objectType = ClipModel.BaseClip.ObjectType;

            // Same as IsCamera1Checked for camera number 2.
            return (BraverenStudio.IsMultiCameraView &&
                !IsTrackSourceCategoriesVirtual(ClipModel.TrackIndex) &&
                ClipSourceMultiCameraTrack(2, ClipModel.BaseClip));
         }
      }

      /// <summary>
      /// Indicates if the 3rd MultiCam source is checked.
      /// </summary>
      public bool IsCamera3Checked
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }


            if (BraverenStudio.IsMultiCameraView && !ClipModel.Sequence.IsSubVirtualTrack(ClipModel.TrackIndex))
            {
               return false; // Multicam mode should only allow sub track to change, other track shouldn't change.
            }

            if (BraverenStudio.IsMultiCameraView && !IsClipMultiCameraMedia(ClipModel.BaseClip))
            {
               return false; // Multicam mode should only change the multicam media, other kind of media shouldn't change the camera.
            }

            ObjectType objectType = ClipModel.BaseClip.ObjectType;

            // Same as IsCamera1Checked for camera number 3.
            return (BraverenStudio.IsMultiCameraView &&
                !IsTrackSourceCategoriesVirtual(ClipModel.TrackIndex) &&
                ClipSourceMultiCameraTrack(3, ClipModel.BaseClip));
         }
      }

      /// <summary>
      /// Indicates if the 4th MultiCam source is checked.
      /// </summary>
      public bool IsCamera4Checked
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }


            if (BraverenStudio.IsMultiCameraView && !ClipModel.Sequence.IsSubVirtualTrack(ClipModel.TrackIndex))
            {
               return false; // Multicam mode should only allow sub track to change, other track shouldn't change.
            }

            if (BraverenStudio.IsMultiCameraView && !IsClipMultiCameraMedia(ClipModel.BaseClip))
            {
               return false; // Multicam mode should only change the multicam media, other kind of media shouldn't change the camera.
            }

            ObjectType objectType = ClipModel.BaseClip.ObjectType;

            // Same as IsCamera1Checked for camera number 4.
            return (BraverenStudio.IsMultiCameraView &&
                !IsTrackSourceCategoriesVirtual(ClipModel.TrackIndex) &&
                ClipSourceMultiCameraTrack(4, ClipModel.BaseClip));
         }
      }

      /// <summary>
      /// Indicates if the 5th MultiCam source is checked.
      /// </summary>
      public bool IsCamera5Checked
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }


            if (BraverenStudio.IsMultiCameraView && !ClipModel.Sequence.IsSubVirtualTrack(ClipModel.TrackIndex))
            {
               return false; // Multicam mode should only allow sub track to change, other track shouldn't change.
            }

            if (BraverenStudio.IsMultiCameraView && !IsClipMultiCameraMedia(ClipModel.BaseClip))
            {
               return false; // Multicam mode should only change the multicam media, other kind of media shouldn't change the camera.
            }

            ObjectType objectType = ClipModel.BaseClip.ObjectType;

            // Same as IsCamera1Checked for camera number 5.
            return (BraverenStudio.IsMultiCameraView &&
                !IsTrackSourceCategoriesVirtual(ClipModel.TrackIndex) &&
                ClipSourceMultiCameraTrack(5, ClipModel.BaseClip));
         }
      }

      /// <summary>
      /// Indicates if the 6th MultiCam source is checked.
      /// </summary>
      public bool IsCamera6Checked
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }


            if (BraverenStudio.IsMultiCameraView && !ClipModel.Sequence.IsSubVirtualTrack(ClipModel.TrackIndex))
            {
               return false; // Multicam mode should only allow sub track to change, other track shouldn't change.
            }

            if (BraverenStudio.IsMultiCameraView && !IsClipMultiCameraMedia(ClipModel.BaseClip))
            {
               return false; // Multicam mode should only change the multicam media, other kind of media shouldn't change the camera.
            }

            ObjectType objectType = ClipModel.BaseClip.ObjectType;

            // Same as IsCamera1Checked for camera number 6.
            return (BraverenStudio.IsMultiCameraView &&
                !IsTrackSourceCategoriesVirtual(ClipModel.TrackIndex) &&
                ClipSourceMultiCameraTrack(6, ClipModel.BaseClip));
         }
      }
  

      public bool Is360ToStandardEnabled
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            IPixieHandler pixieMgr = PublicInterface.Get<IPixieHandler>();
            if (pixieMgr == null)
               return false;

            ObjectType objectType = ClipModel.BaseClip.ObjectType;
            // Needs the Video360 flag and an Image or MovieSource clip; a missing feature handler
            // returns false here, unlike some effect items that fall back to true.
            return pixieMgr.IsFeatureEnabled(PixieFeatureenum.Video360) &&
                ((objectType == ObjectType.Image) || (objectType == ObjectType.MovieSource));
         }
      }

      /// <summary>
      /// Indicates if the 360 To Standard item should be visible.
      /// </summary>
      public bool Is360VideoVisible
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            IPixieHandler pixieMgr = PublicInterface.Get<IPixieHandler>();
            if (pixieMgr == null)
               return false;

            ObjectType objectType = ClipModel.BaseClip.ObjectType;
            // Wider than Is360ToStandardEnabled: Picture and MotionStartFreezeFrame clips also
            // show the 360 submenu, matching IsEquirectangularToSphericalPanoramaEnabled.
            return pixieMgr.IsFeatureEnabled(PixieFeatureenum.Video360) &&
                ((objectType == ObjectType.Image) || (objectType == ObjectType.MovieSource) ||
                (objectType == ObjectType.Picture) || (objectType == ObjectType.MotionStartFreezeFrame));
         }
      }

      public bool IsEditMontageTemplateEnabled
      {
         get
         {
            if (!IsClipModelValid || ClipModel == null || ClipModel.BaseClip == null)
               return false;

            IDbObject clipDbObject = SequenceHelper.GetClipDbObject(ClipModel.BaseClip);
            if (clipDbObject == null || clipDbObject.Record == null)
               return false;

            IAssetTypeRegistry assetTypeRegistry = PublicInterface.Get<IAssetTypeRegistry>();
            // The clip's database record must carry the montage template asset type looked up by
            // name in the asset type registry; any other asset type disables the item.
            if (clipDbObject.Record.AssetType != assetTypeRegistry.GetTypeIdByName(ProjectFileTypes.ProjectMontageTemplateAssetName))
               return false;

            ISequence clipSequence = ClipModel.BaseClip.As<ISequence>();
            // The clip's base clip is viewed as a sequence, and the item is enabled when that
            // nested sequence is an edit split-screen project.
            return SequenceHelper.IsEditSplitScreenProject(clipSequence) ;
         }
      }
      
      /// <summary>
      /// Indicates if the Single Fisheye To Standard item should be enabled.
      /// </summary>
      public bool IsSingleFisheyeToStandardEnabled
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            IPixieHandler pixieMgr = PublicInterface.Get<IPixieHandler>();
            if (pixieMgr == null)
               return false;

            ObjectType objectType = ClipModel.BaseClip.ObjectType;
            // Same gate as Is360ToStandardEnabled: the Video360 flag plus an Image or MovieSource
            // clip.
            return pixieMgr.IsFeatureEnabled(PixieFeatureenum.Video360) &&
                ((objectType == ObjectType.Image) || (objectType == ObjectType.MovieSource));
         }
      }

      /// <summary>
      /// Indicates if the Single Fisheye To Equirectangular item should be enabled.
      /// </summary>
      public bool IsSingleFisheyeToEquirectangularEnabled
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            IPixieHandler pixieMgr = PublicInterface.Get<IPixieHandler>();
            if (pixieMgr == null)
               return false;

            ObjectType objectType = ClipModel.BaseClip.ObjectType;
            // Same gate as Is360ToStandardEnabled.
            return pixieMgr.IsFeatureEnabled(PixieFeatureenum.Video360) &&
                ((objectType == ObjectType.Image) || (objectType == ObjectType.MovieSource));
         }
      }

      /// <summary>
      /// Indicates if the DualFisheye To Equirectangular item should be enabled.
      /// </summary>
      public bool IsDualFisheyeToEquirectangularEnabled
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            IPixieHandler pixieMgr = PublicInterface.Get<IPixieHandler>();
            if (pixieMgr == null)
               return false;

            ObjectType objectType = ClipModel.BaseClip.ObjectType;
            // Same gate as Is360ToStandardEnabled.
            return pixieMgr.IsFeatureEnabled(PixieFeatureenum.Video360) &&
                ((objectType == ObjectType.Image) || (objectType == ObjectType.MovieSource));
         }
      }

      /// <summary>
      /// Indicates if the Equirectangular To Spherical Panorama item should be enabled.
      /// </summary>
      public bool IsEquirectangularToSphericalPanoramaEnabled
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            IPixieHandler pixieMgr = PublicInterface.Get<IPixieHandler>();
            if (pixieMgr == null)
               return false;

            ObjectType objectType = ClipModel.BaseClip.ObjectType;
            // Also allows Picture and MotionStartFreezeFrame clips, matching Is360VideoVisible.
            return pixieMgr.IsFeatureEnabled(PixieFeatureenum.Video360) &&
                ((objectType == ObjectType.Image) || (objectType == ObjectType.MovieSource) ||
                (objectType == ObjectType.Picture) || (objectType == ObjectType.MotionStartFreezeFrame));
         }
      }

      /// <summary>
      /// Indicates if the Dual Fisheye To Standard item should be enabled.
      /// </summary>
      public bool IsDualFisheyeToStandardEnabled
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            IPixieHandler pixieMgr = PublicInterface.Get<IPixieHandler>();
            if (pixieMgr == null)
               return false;

            ObjectType objectType = ClipModel.BaseClip.ObjectType;
            // Same gate as Is360ToStandardEnabled.
            return pixieMgr.IsFeatureEnabled(PixieFeatureenum.Video360) &&
                ((objectType == ObjectType.Image) || (objectType == ObjectType.MovieSource));
         }
      }

      /// <summary>
      /// Indicates if the video stream is active.
      /// </summary>
      public bool IsActivateVideoStreamChecked
      {
         // Check mark for the video stream; also the condition that enables the activate-audio
         // command.
         get { return (IsClipModelValid && SequenceHelper.IsClipActiveTrackVideoOn(ClipModel.Track, ClipModel.ClipIndex)); }
      }

      /// <summary>
      /// Indicates if the audio stream is active.
      /// </summary>
      public bool IsActivateAudioStreamChecked
      {
         // Check mark for the audio stream; also the condition that enables the activate-video
         // command.
         get { return (IsClipModelValid && SequenceHelper.IsClipActiveTrackAudioOn(ClipModel.Track, ClipModel.ClipIndex)); }
      }

      /// <summary>
      /// Indicates if the fit scaling is set.
      /// </summary>
      public bool IsSetFitScalingChecked
      {
         // The fit and fill check marks read the clip's current formatter, which SetScalingCore
         // changes.
         get { return (IsClipModelValid && SequenceHelper.IsClipFitAspectChecked(ClipModel.Track, ClipModel.ClipIndex)); }
      }

      /// <summary>
      /// Indicates if the fill scaling is set.
      /// </summary>
      public bool IsSetFillScalingChecked
      {
         get { return (IsClipModelValid && SequenceHelper.IsClipFitAspectCropChecked(ClipModel.Track, ClipModel.ClipIndex)); }
      }

      /// <summary>
      /// Indicates if the generate alpha scaling is set.
      /// </summary>
      public bool IsGenerateAlphaScalingChecked
      {
         // The three alpha check marks read the same formatter state that the scaling commands
         // write.
         get { return (IsClipModelValid && SequenceHelper.IsClipAlphaGenerateChecked(ClipModel.Track, ClipModel.ClipIndex)); }
      }

      /// <summary>
      /// Indicates if the keep alpha scaling is set.
      /// </summary>
      public bool IsKeepAlphaScalingChecked
      {
         get { return (IsClipModelValid && SequenceHelper.IsClipAlphaKeepChecked(ClipModel.Track, ClipModel.ClipIndex)); }
      }

      /// <summary>
      /// Indicates if the remove alpha scaling is set.
      /// </summary>
      public bool IsRemoveAlphaScalingChecked
      {
         get { return (IsClipModelValid && SequenceHelper.IsClipAlphaRemoveChecked(ClipModel.Track, ClipModel.ClipIndex)); }
      }

      /// <summary>
      /// Indicates if the Panorama View (Equirectangular to Standard) item should be check.
      /// </summary>
      public bool IsPanoramaViewChecked
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            // Each 360 Checked property asks SequenceHelper about one effect kind; the matching
            // execute method reads it to decide between adding and deleting.
            return SequenceHelper.IsPanoramaViewEffect(ClipModel.Track, ClipModel.ClipIndex);
         }
      }

      /// <summary>
      /// Indicates if the Single Fisheye to Standard item should be check.
      /// </summary>
      public bool IsSingleFisheyeToStandardChecked
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            return SequenceHelper.IsSingleFisheyeToStandardEffect(ClipModel.Track, ClipModel.ClipIndex);
         }
      }

      /// <summary>
      /// Indicates if the Dual Fisheye to Standard item should be check.
      /// </summary>
      public bool IsDualFisheyeToStandardChecked
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            return SequenceHelper.IsDualFisheyeToStandardEffect(ClipModel.Track, ClipModel.ClipIndex);
         }
      }

      /// <summary>
      /// Indicates if the Single Fisheye To Equirectangular item should be check.
      /// </summary>
      public bool IsSingleFisheyeToEquirectangularChecked
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            return SequenceHelper.IsSingleFisheyeToEquirectangularEffect(ClipModel.Track, ClipModel.ClipIndex);
         }
      }

      /// <summary>
      /// Indicates if the Dual Fisheye To Equirectangular item should be check.
      /// </summary>
      public bool IsDualFisheyeToEquirectangularChecked
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            return SequenceHelper.IsDualFisheyeToEquirectangularEffect(ClipModel.Track, ClipModel.ClipIndex);
         }
      }

      /// <summary>
      /// Indicates if the Equirectangular To Spherical Panorama item should be check.
      /// </summary>
      public bool IsEquirectangularToSphericalPanoramaChecked
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            return SequenceHelper.IsEquirectangularToSphericalPanoramaEffect(ClipModel.Track, ClipModel.ClipIndex);
         }
      }

      /// <summary>
      /// Indicates if the Insert as 360 item should be check.
      /// </summary>
      public bool IsPanoramaConvertChecked
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            return SequenceHelper.IsPanoramaConvertEffect(ClipModel.Track, ClipModel.ClipIndex);
         }
      }

      /// <summary>
      /// Indicates if the fade in transition is assigned.
      /// </summary>
      public bool IsFadeInTransitionAssigned
      {
         // Fade-in maps to the left transition and fade-out to the right one, the same mapping
         // ExecuteRippleSingleTransition uses.
         get { return (IsClipModelValid && ClipModel.IsLeftTransitionAssigned); }
      }

      /// <summary>
      /// Indicates if the fade out transition is assigned.
      /// </summary>
      public bool IsFadeOutTransitionAssigned
      {
         get { return (IsClipModelValid && ClipModel.IsRightTransitionAssigned); }
      }

      /// <summary>
      /// Indicates if the ripple both transition item should be visible.
      /// </summary>
      public bool IsRippleBothTransitionsVisible
      {
         // Both transitions must be present for the ripple-both item.
         get { return (IsClipModelValid && ClipModel.IsLeftTransitionAssigned && ClipModel.IsRightTransitionAssigned); }
      }

      /// <summary>
      /// Indicates if the ripple single transition item should be visible.
      /// </summary>
      public bool IsRippleSingleTransitionVisible
      {
         // Exclusive or: exactly one side assigned. Example: left true and right false gives true,
         // both true gives false, so this item and IsRippleBothTransitionsVisible are never both
         // shown.
         get { return (IsClipModelValid && (ClipModel.IsLeftTransitionAssigned ^ ClipModel.IsRightTransitionAssigned)); }
      }

      /// <summary>
      /// Indicates if the remove transition item should be visible.
      /// </summary>
      public bool IsRemoveTransitionsVisible
      {
         // Either side assigned is enough to offer removal.
         get { return (IsClipModelValid && (ClipModel.IsLeftTransitionAssigned || ClipModel.IsRightTransitionAssigned)); }
      }

      /// <summary>
      /// Indicates if the Remove Property is added.
      /// </summary>
      public bool IsPropertyEffectAdded
      {
         get
         {
            if (!IsClipModelValid)
            {
               return false;
            }

            // Fetches the track from the sequence by TrackIndex rather than using ClipModel.Track,
            // then scans all of the clip's effects.
            ITrack track = ClipModel.Sequence.GetTrack(ClipModel.TrackIndex);
            if (track == null)
            {
               return false;
            }

            IEffectCollection iEffectCollection = track.GetClipEffects(ClipModel.ClipIndex);
            if (iEffectCollection == null)
            {
               return false;
            }

            foreach (IEffect iEffect in iEffectCollection)
            {
               // Compares each effect's operator GUID with the one EffectRotate and
               // ExecuteResetPropertyCommand use; the first match returns true.
               if (iEffect.GetProperty(iEffect.Categories).ID.Operator.Equals(new Guid("1AA2AED0-17F4-460C-B1B8-E71DC489EC7D")))
               {
                  return true;
               }
            }

            return false;
         }
      }

      /// <summary>
      /// Gets the text to display for the speed menu item.
      /// </summary>
      public string SpeedActionText
      {
         get
         {
            // An invalid clip gets the add text, as does a valid clip without an assigned speed.
            if (!IsClipModelValid || !ClipModel.IsSpeedAssigned)
            {
               return StringTranslator.GetString("MECNS.ClipContextMenu.SpeedAdd");
            }
            else
            {
               return StringTranslator.GetString("MECNS.ClipContextMenu.SpeedEdit");
            }
         }
      }

      /// <summary>
      /// Gets the text to display for the edit clip menu item.
      /// </summary>
      public string EditClipText
      {
         get
         {
            // Starts from the translated edit text; with an invalid clip that text is returned
            // alone.
            string editClipText = StringTranslator.GetString("MNS.Timeline.Edit");
            string editorName = "";

            if (!IsClipModelValid)
            {
               return editClipText;
            }

            ID[] objectIds = new ID[] { ClipModel.BaseClip.ObjectId, ClipModel.Sequence.ObjectId, ClipModel.Track.ObjectId };
            ObjectsInDocument objectsInDoc = new ObjectsInDocument(ClipModel.SequenceModel.Document, objectIds);
            IEditorModelManager editorModelManager = PublicInterface.Get<IEditorModelManager>();
            // Built from the clip, sequence and track IDs in the sequence model's document, the
            // same query CanOpenEditorCore uses, so the text and enabled state come from the same
            // editor.
            IList<IEditorModelFactory> matchEditors = editorModelManager.GetMatchingEditors(objectsInDoc, null);
            if ((matchEditors != null) && (matchEditors.Count != 0))
            {
               editorName = matchEditors[0].DataName; // change to the name from the editor actually.
               // When the first matching editor's name equals the translated "MovieEditor.Movie"
               // string, the nested-editor text replaces the whole label.
               if (editorName == StringTranslator.GetString("MovieEditor.Movie"))
               {
                  return StringTranslator.GetString("OpeninNestedEditorString");
               }
            }
            // Otherwise the label is the edit text, a space and the first editor's name; with no
            // matching editor the name stays empty, leaving a trailing space.
            return string.Format("{0} {1}", editClipText, editorName);
         }
      }
      #endregion

      #region UI Commands

      /// <summary>
      /// common method that can be call to invoke opening a specific editor.
      /// this is a method that ies not a command so as such can be call from many, many places.
      /// </summary>
      /// <param name="id">the ID of the object that we are opening, ID.Invalid indicates the root clip.</param>
      /// <param name="hint">the hint to open the editor but default to the root object.</param>
      void OpenEditorCore(ID id, string hint)
      {
         // the standard timeline editor has to first be exit from trim mode, and then open the editor base
         // on whatever the current mode happens to be at that time
         if (ClipModel.SequenceModel.IsTrimMode)
         {
            ClipModel.SequenceModel.DoEditAction(EditActions.TRIM_POINT_CLEAR);
         }
         
         // Trim points are cleared before opening, so the editor opens from the timeline's normal
         // mode; the hint picks the editor page and the ID the object to open.
         ClipModel.SequenceModel.OpenEditor(ClipModel.TrackIndex, ClipModel.ClipIndex, id, hint);
      }

      /// <summary>
      /// Queries to see current context to determine if an editor can be open for editing
      /// </summary>
      /// <returns>true if there is an editor for the current selection.</returns>
      bool CanOpenEditorCore()
      {
         if (!IsClipModelValid)
         {
            return false;
         }

         // The sequence model's CanEditClip check comes before the editor lookup, so a clip it
         // rejects is never matched against editors.
         if (!ClipModel.SequenceModel.CanEditClip(ClipModel.TrackIndex, ClipModel.ClipIndex))
         {
         return false;
         }

         ID[] objectIds = new ID[] { ClipModel.BaseClip.ObjectId, ClipModel.Sequence.ObjectId, ClipModel.Track.ObjectId };
         ObjectsInDocument objectsInDoc = new ObjectsInDocument(ClipModel.SequenceModel.Document, objectIds);
         IEditorModelManager editorModelManager = PublicInterface.Get<IEditorModelManager>();
         IList<IEditorModelFactory> matchEditors = editorModelManager.GetMatchingEditors(objectsInDoc, null);
         // Only the first matching editor is asked whether it can open from the context menu;
         // later matches are ignored.
         return (matchEditors!= null) && 
                (matchEditors.Count != 0) && 
                matchEditors[0].CanOpenFromContextMenu(ClipModel.BaseClip, null);
      }

      #region Edit Clip Command

      public ICommand EditClipCommand { get { return _editClipCommand; } }
      void ExecuteEditClip(object parameter)
      {
         // Passes null for both ID and hint, while the other editor commands pass ID.InvalidId
         // with a named hint.
         OpenEditorCore(null, null);
      }
      bool CanExecuteEditClip(object parameter)
      {
         // CanOpenEditorCore already tests IsClipModelValid; the outer test only short-circuits
         // earlier.
         return (IsClipModelValid && CanOpenEditorCore());
      }

      #endregion

      #region Open Motion Track Editor Command

      public ICommand OpenMotionTrackEditorCommand { get { return _openMotionTrackEditorCommand; } }
      void ExecuteOpenMotionTrackEditor(object parameter)
      {
         OpenEditorCore(ID.InvalidId, "MotionTrack");
      }
      bool CanExecuteOpenMotionTrackEditor(object parameter)
      {
         // The query uses SelectionType.ClipClick and has no IsClipModelValid guard, so it relies
         // on ClipModel being set.
         return (ClipModel.SequenceModel.DoEditAction(EditActions.MOTION_TRACK_EDITOR_ENABLED, new EditActionParameterSelectIndex(ClipModel.TrackIndex, ClipModel.ClipIndex, SelectionType.ClipClick)).CanDo);
      }

      #endregion

      #region Open 3D Motion Track Editor Command

      public ICommand OpenMotion3DTrackEditorCommand { get { return _openMotion3DTrackEditorCommand; } }
      void ExecuteOpenMotion3DTrackEditor(object parameter)
      {
         OpenEditorCore(ID.InvalidId, "Motion3DTrack");
      }
      bool CanExecuteOpenMotion3DTrackEditor(object parameter)
      {
         // The 3D command is gated by the same MOTION_TRACK_EDITOR_ENABLED query as the 2D one;
         // the two differ only in the hint passed to OpenEditorCore.
         return (ClipModel.SequenceModel.DoEditAction(EditActions.MOTION_TRACK_EDITOR_ENABLED, new EditActionParameterSelectIndex(ClipModel.TrackIndex, ClipModel.ClipIndex, SelectionType.ClipClick)).CanDo);
      }

      #endregion

      #region Open Montage Template Editor Command

      public ICommand OpenMontageTemplateEditorCommand { get { return _openMontageTemplateEditorCommand; } }
      void ExecuteOpenMontageTemplateEditorCommand(object parameter)
      {
         // The "MontageTemplate" hint selects the editor page; IsEditMontageTemplateEnabled
         // decides when this item is usable.
         OpenEditorCore(ID.InvalidId, "MontageTemplate");
      }
      #endregion

      #region Open Photo Correction Command

      public ICommand OpenPhotoCorrectionCommand { get { return _openPhotoCorrectionCommand; } }
      void ExecuteOpenPhotoCorrectionCommand(object parameter)
      {
         // Opens the clip's editor with the "Corrections" hint.
         OpenEditorCore(ID.InvalidId, "Corrections");
      }

      #endregion

      #region Open 360 Effect Editor Command

      public ICommand Open360EditorCommand { get { return _open360EditorCommand; } }
      void ExecuteOpen360EditorCommand(object parameter)
      {
         // Opens the clip's editor with the "Video360" hint.
         OpenEditorCore(ID.InvalidId, "Video360");
      }

      #endregion
      
      #region Open Effects Editor Command
      public ICommand OpenEffectsEditorCommand { get { return _openEffectsEditorCommand; } }
      void ExecuteOpenEffectsEditor(object parameter)
      {
         // A null hint lets the editor choose its default page, as the customize command also
         // does.
         OpenEditorCore(ID.InvalidId, null);
      }
      bool CanExecuteOpenEffectsEditor(object parameter)
      {
         return (IsClipModelValid);
      }
      #endregion

      #region Open Pan and Zoom Editor Command

      public ICommand OpenPanAndZoomEditorCommand { get { return _openPanAndZoomEditorCommand; } }
      void ExecuteOpenPanAndZoomEditor(object parameter)
      {
         // Opens the clip's editor with the "PanAndZoom" hint; the visibility getter limits it to
         // six object types.
         OpenEditorCore(ID.InvalidId, "PanAndZoom");
      }
      bool CanExecuteOpenPanAndZoomEditor(object parameter)
      {
         return (IsClipModelValid);
      }

      #endregion

      #region Reset Volume Command

      public ICommand ResetVolumeCommand { get { return _ResetVolumeCommand; } }
      void ExecuteResetVolume(object parameter)
      {
         // Same edit action and parameters as the IsResetVolumeVisible query, now run with DoIt.
         ClipModel.SequenceModel.DoEditAction(EditActions.REMOVE_VOLUME, EditActionType.DoIt, 
            new EditActionParameterSelectIndex(ClipModel.TrackIndex, ClipModel.ClipIndex, SelectionType.None));
      }
      bool CanExecuteResetVolume(object parameter)
      {
         return (IsClipModelValid);
      }

      #endregion

      #region Audio Ducking Command

      public ICommand AudioDuckingCommand { get { return _AudioDuckingCommand; } }
      void ExecuteAudioDucking(object parameter)
      {
         // The dialog receives the clip model together with its track and clip index.
         AudioDuckingDialog.RunDialog(ClipModel, ClipModel.TrackIndex, ClipModel.ClipIndex);
      }
      bool CanExecuteAudioDucking(object parameter)
      {
         return (IsClipModelValid);
      }

      #endregion

      #region Edit Speed Command

      public ICommand EditSpeedCommand { get { return _editSpeedCommand; } }
      void ExecuteEditSpeed(object parameter)
      {
         // The cast yields null when the sequence model is not a TimelineModel, and then the
         // command does nothing.
         TimelineModel timelineModel = ClipModel.SequenceModel as TimelineModel;

         if (timelineModel != null)
         {
            timelineModel.NotifyChanged("EditSpeed");
         }
      }
      bool CanExecuteEditSpeed(object parameter)
      {
         return (IsClipModelValid);
      }

      #endregion

      #region Remove Speed Command

      public ICommand RemoveSpeedCommand { get { return _removeSpeedCommand; } }
      void ExecuteRemoveSpeed(object parameter)
      {
         // The parameter takes the clip index before the track index, the reverse of
         // EditActionParameterSelectIndex used elsewhere.
         ClipModel.SequenceModel.DoEditAction(EditActions.CLIP_SPEED_DELETE, EditActionType.DoIt, new EditActionParameterTrackClipIndex(ClipModel.ClipIndex, ClipModel.TrackIndex));
      }
      bool CanExecuteRemoveSpeed(object parameter)
      {
         // Removing speed needs an assigned speed, which is also what switches SpeedActionText to
         // its edit wording.
         return (IsClipModelValid && ClipModel.IsSpeedAssigned);
      }

      #endregion

      #region Scaling

      /// <summary>
      /// Applies the alpha and scaling modes to the target clip and the related clips.
      /// </summary>
      /// <param name="alphaMode">the alpha mode to apply.</param>
      /// <param name="aspectMode">the scaling mode to apply.</param>
      /// <returns>true if the modes were applied.</returns>
      bool SetScalingCore(FormatterAlphaModes alphaMode, FormatterScalerModes aspectMode)
      {
         IList<uint> tracks;
         IList<uint> clipIds;

         // On a virtual track the clip list comes from the virtual track helper for this clip;
         // elsewhere it is the timeline selection, and either helper failing aborts with false
         // before any edit.
         if (IsTrackSourceCategoriesVirtual(ClipModel.TrackIndex))
         {
            if (!SequenceHelper.CreateVirtualTrackClipLists(ClipModel.Sequence, ClipModel.TrackIndex, ClipModel.ClipIndex, out tracks, out clipIds))
            {
               return false;
            }
         }
         else if (!SequenceHelper.CreateSelectedLists(ClipModel.Sequence, out tracks, out clipIds))
         {
            return false;
         }

         // The target clip is appended to the list, so it is included even when it was not
         // selected; if it is already selected it appears twice.
         tracks.Add(ClipModel.TrackIndex);
         clipIds.Add(ClipModel.ClipIndex);
         // A single CLIP_SET_FORMATTER action carries both modes and the parallel track and clip
         // lists, so all listed clips change together.
         ClipModel.SequenceModel.DoEditAction(EditActions.CLIP_SET_FORMATTER, EditActionType.DoIt, new EditActionParameterClipSetFormatter(alphaMode, aspectMode, tracks, clipIds));
         return true;
      }

      #endregion

      #region Set Fit Scaling Command

      public ICommand SetFitScalingCommand { get { return _setFitScalingCommand; } }
      void ExecuteSetFitScaling(object parameter)
      {
         // Fit changes only the aspect mode; the current alpha mode is read from the clip and
         // passed back unchanged.
         SetScalingCore(SequenceHelper.GetClipCurrentFormatterAlphaMode(ClipModel.Track, ClipModel.ClipIndex), FormatterScalerModes.Fit);
      }
      bool CanExecuteSetFitScaling(object parameter)
      {
         return (IsClipModelValid);
      }

      #endregion

      #region Set Fill Scaling Command

      public ICommand SetFillScalingCommand { get { return _setFillScalingCommand; } }
      void ExecuteSetFillScaling(object parameter)
      {
         // Fill likewise keeps the clip's current alpha mode.
         SetScalingCore(SequenceHelper.GetClipCurrentFormatterAlphaMode(ClipModel.Track, ClipModel.ClipIndex), FormatterScalerModes.Fill);
      }
      bool CanExecuteSetFillScaling(object parameter)
      {
         return (IsClipModelValid);
      }

      #endregion

      #region Keep Alpha Scaling Command

      public ICommand KeepAlphaScalingCommand { get { return _keepAlphaScalingCommand; } }
      void ExecuteKeepAlphaScaling(object parameter)
      {
         // Keep alpha changes only the alpha mode and passes the current scaler mode back
         // unchanged.
         SetScalingCore(FormatterAlphaModes.AlwaysKeep, SequenceHelper.GetClipCurrentFormatterScalerModes(ClipModel.Track, ClipModel.ClipIndex));
      }
      bool CanExecuteKeepAlphaScaling(object parameter)
      {
         return (IsClipModelValid);
      }

      #endregion

      #region Remove Alpha Scaling Command

      public ICommand RemoveAlphaScalingCommand { get { return _removeAlphaScalingCommand; } }
      void ExecuteRemoveAlphaScaling(object parameter)
      {
         // Remove alpha keeps the current scaler mode.
         SetScalingCore(FormatterAlphaModes.NeverKeep, SequenceHelper.GetClipCurrentFormatterScalerModes(ClipModel.Track, ClipModel.ClipIndex));
      }
      bool CanExecuteRemoveAlphaScaling(object parameter)
      {
         return (IsClipModelValid);
      }

      #endregion

      #region Generate Alpha Scaling Command

      public ICommand GenerateAlphaScalingCommand { get { return _generateAlphaScalingCommand; } }
      void ExecuteGenerateAlphaScaling(object parameter)
      {
         // Generate alpha keeps the current scaler mode.
         SetScalingCore(FormatterAlphaModes.AutoGenerate, SequenceHelper.GetClipCurrentFormatterScalerModes(ClipModel.Track, ClipModel.ClipIndex));
      }
      bool CanExecuteGenerateAlphaScaling(object parameter)
      {
         return (IsClipModelValid);
      }

      #endregion

      #region Activate Stream

      /// <summary>
      /// Changes the active stream of the target clip.
      /// </summary>
      /// <param name="streamCategory">the stream category to route.</param>
      void ActivateStreamCore(SourceCategories streamCategory)
      {
         // Sends CLIP_ROUTING with the chosen stream category and this clip's indices.
         ClipModel.SequenceModel.DoEditAction(EditActions.CLIP_ROUTING, EditActionType.DoIt, new EditActionParameterClipRouting(streamCategory, ClipModel.ClipIndex, ClipModel.TrackIndex));
      }

      #endregion

      #region Activate Video Stream Command

      public ICommand ActivateVideoStreamCommand { get { return _activateVideoStreamCommand; } }
      void ExecuteActivateVideoStream(object parameter)
      {
         ActivateStreamCore(SourceCategories.Video);
      }
      bool CanExecuteActivateVideoStream(object parameter)
      {
         // Video activation is enabled by the audio stream being on, not by video being off;
         // IsActivateVideoStreamChecked shows the video state itself.
         return (IsClipModelValid && SequenceHelper.IsClipActiveTrackAudioOn(ClipModel.Track, ClipModel.ClipIndex));
      }

      #endregion

      #region Activate Audio Stream Command

      public ICommand ActivateAudioStreamCommand { get { return _activateAudioStreamCommand; } }
      void ExecuteActivateAudioStream(object parameter)
      {
         ActivateStreamCore(SourceCategories.Audio);
      }
      bool CanExecuteActivateAudioStream(object parameter)
      {
         // Audio activation is enabled by the video stream being on.
         return (IsClipModelValid && SequenceHelper.IsClipActiveTrackVideoOn(ClipModel.Track, ClipModel.ClipIndex));
      }

      #endregion

      #region Adjust Duration Command

      public ICommand AdjustDurationCommand { get { return _adjustDurationCommand; } }
      void ExecuteAdjustDuration(object parameter)
      {
         // The dialog starts from the clip's current duration and the sequence frame rate; an
         // unassigned result means no edit is made.
         MTime duration = TimeFreezeControlDialog.GetDuration(ClipModel.Track.GetDuration(ClipModel.ClipIndex), ClipModel.SequenceModel.FrameRate);
         if (duration.IsAssigned)
         {
            // this timing needs to be passed to the operation
            ClipModel.SequenceModel.DoEditAction(EditActions.CLIP_SET_DURATION, EditActionType.DoIt,
                                     new EditActionParameterTime((double)duration));
         }
      }
      bool CanExecuteAdjustDuration(object parameter)
      {
         return (IsClipModelValid);
      }

      #endregion

      #region Detach Audio Command

      public ICommand DetachAudioCommand { get { return _detachAudioCommand; } }
      void ExecuteDetachAudio(object parameter)
      {
         ClipModel.SequenceModel.DoEditAction(EditActions.DetachAudio);
      }
      bool CanExecuteDetachAudio(object parameter)
      {
         // Detaching needs the DetachAudio query to pass and both streams active on the clip.
         return (IsClipModelValid &&
                 ClipModel.SequenceModel.CanDoEditAction(EditActions.DetachAudio).CanDo &&
                 SequenceHelper.IsClipActiveTrackVideoOn(ClipModel.Track, ClipModel.ClipIndex) &&
                 SequenceHelper.IsClipActiveTrackAudioOn(ClipModel.Track, ClipModel.ClipIndex));
      }

      #endregion

      #region Find Source Command

      public ICommand FindSourceCommand { get { return _findSourceCommand; } }
      void ExecuteFindSource(object parameter)
      {
         // Navigates to the clip's media GUID together with its scene offset within that media.
         ClipModel.SequenceModel.OnNavigateToDbGuid(SequenceHelper.GetClipMediaGuid(ClipModel.Track, ClipModel.ClipIndex),
                                                 SequenceHelper.GetSceneOffset(ClipModel.Track, ClipModel.ClipIndex));
      }

      #endregion
      
      #region Show Explorer Command

      public ICommand ShowExplorerCommand { get { return _showExplorerCommand; } }
      void ExecuteShowExplorer(object parameter)
      {
         // The file record comes from the clip's database object directly or, for a sub-record,
         // from its parent record; with neither the method returns without starting anything.
         IDbObject objRecord = SequenceHelper.GetClipDbObject(ClipModel.BaseClip);
         DbFileRecord tempRecord = objRecord.Record as DbFileRecord;
         if (tempRecord == null)
         {
            DbSubRecord tempSubRecord = objRecord.Record as DbSubRecord;
            if (tempSubRecord != null)
               tempRecord = tempSubRecord.SuperRecord as DbFileRecord;
         }
         if (tempRecord == null)
         {
            return;
         }

         String cmd = "explorer.exe";
         // Forward slashes become backslashes and the path is quoted after /select, so Explorer
         // opens the folder with the file highlighted. Example: a/b.mp4 becomes /select,"a\b.mp4".
         String args = "/select,\"" + tempRecord.FullLocation.Replace('/', '\\') + "\"";

         //Start the explorer
         System.Diagnostics.Process.Start(cmd, args);
      }
      bool CanExecuteShowExplorerCommand(object parameter)
      {
         return true;
      }

      #endregion                        
      #region Find Source Command

      bool CanExecuteFindSourceCommand(object parameter)
      {
         // Linear freeze frames qualify only when they resolve to a media GUID; every other valid
         // clip qualifies.
         return (IsClipModelValid && ((ClipModel.BaseClip.ObjectType != ObjectType.LinearFreezeFrame) ||
                                     (SequenceHelper.GetClipMediaGuid(ClipModel.Track, ClipModel.ClipIndex) != Guid.Empty)));
      }

      #endregion

      #region Display Information Command

      public ICommand DisplayInformationCommand { get { return _displayInformationCommand; } }
      void ExecuteDisplayInformation(object parameter)
      {
         // Same GUID and scene offset as ExecuteFindSource, sent to the show-information
         // navigation instead.
         ClipModel.SequenceModel.OnNavigateShowDbGuidInfo(SequenceHelper.GetClipMediaGuid(ClipModel.Track, ClipModel.ClipIndex),
                                                       SequenceHelper.GetSceneOffset(ClipModel.Track, ClipModel.ClipIndex));
      }
      bool CanExecuteDisplayInformation(object parameter)
      {
         // Needs a non-empty media GUID for every clip type.
         return (IsClipModelValid && SequenceHelper.GetClipMediaGuid(ClipModel.Track, ClipModel.ClipIndex) != Guid.Empty);
      }

      #endregion

      #region Cut Command

      public ICommand CutCommand { get { return _cutCommand; } }
      void ExecuteCut(object parameter)
      {
         ClipModel.SequenceModel.DoEditAction(EditActions.SELECTION_CUT);
      }
      bool CanExecuteCut(object parameter)
      {
         return (IsClipModelValid);
      }

      #endregion

      #region Copy Command

      public ICommand CopyCommand { get { return _copyCommand; } }
      void ExecuteCopy(object parameter)
      {
         ClipModel.SequenceModel.DoEditAction(EditActions.SELECTION_COPY);
      }
      bool CanExecuteCopy(object parameter)
      {
         return (IsClipModelValid);
      }

      #endregion

      #region Paste Command

      public ICommand PasteCommand { get { return _pasteCommand; } }
      void ExecutePaste(object parameter)
      {
         // Nothing is pasted when the clipboard has no data object.
         IDataObject data = ClipboardWrapper.GetDataObject();

         if (data == null)
         {
            return; // Not clipboard data
         }

         bool containsEffects = false;
         if (data.GetDataPresent(DragDropFormats.Braveren_PinnacleServices_IClipboardObject))
         {
            //
            // unwrap the ID from the data
            //
            IClipboardObject iclip = DataObjectHelper.GetData(data, DragDropFormats.Braveren_PinnacleServices_IClipboardObject) as IClipboardObject;
            // Effects are looked for only when the clipboard holds the application's clipboard
            // object format; other data is pasted without the warning.
            if (iclip != null)
            {
               containsEffects = ClipModel.Sequence.IsCopyedEffects(iclip);
            }
         }

         // The warning applies only when more than one clip is selected on this clip's track and
         // the copied data carries effects.
         if (ClipModel.Track.GetSelectClipCount() > 1)
         {
            if (containsEffects)
            {
               // if something selected already and there is effect, warn user that effects will be lost
               string dontAsk = "multipleClipsPasteDontAskAgain";
               // The string passed first is the key under which the message box keeps its
               // do-not-ask-again choice; any result other than OK cancels the paste.
               MessageBoxResult resMB = BraverenMessageBox.Show(dontAsk,
                           MessageBoxResult.OK,
                           Application.Current.MainWindow,
                           StringTranslator.GetString("ClipContextMenuModel.MultipleClipsPaste.Message"),
                           StringTranslator.GetString("ClipContextMenuModel.MultipleClipsPaste.Caption"),
                           MessageBoxButton.OKCancel,
                           MessageBoxResult.OK);
               if (resMB != MessageBoxResult.OK)
               {
                  return;
               }
            }
         }

         ClipModel.SequenceModel.DoEditAction(EditActions.SELECTION_PASTE);
      }
      bool CanExecutePaste(object parameter)
      {
         // Asks whether SELECTION_PASTE can run on this clip's track; there is no IsClipModelValid
         // guard, so ClipModel must be set.
         return ClipModel.SequenceModel.CanDoEditAction(EditActions.SELECTION_PASTE, EditActionType.DoIt, new EditActionParameterTrackIndex(ClipModel.TrackIndex)).CanDo;
      }

      #endregion

      #region Delete Command

      public ICommand DeleteCommand { get { return _deleteCommand; } }
      void ExecuteDelete(object parameter)
      {
         // No indices are passed, so the sequence model decides which clips CLIP_DELETE removes.
         ClipModel.SequenceModel.DoEditAction(EditActions.CLIP_DELETE);
      }
      bool CanExecuteDelete(object parameter)
      {
         return (IsClipModelValid);
      }

      #endregion

      #region Remove Ripple Transition Command

      public ICommand RemoveRippleTransitionCommand { get { return _removeRippleTransitionCommand; } }
      void ExecuteRemoveRippleTransition(object parameter)
      {
         ClipModel.SequenceModel.DoEditAction(EditActions.REMOVE_TRANSITION);
      }
      bool CanExecuteRemoveRippleTransition(object parameter)
      {
         // Enabled when the sequence model reports REMOVE_TRANSITION as possible; the visibility
         // getter separately requires at least one assigned transition.
         return (IsClipModelValid && ClipModel.SequenceModel.CanDoEditAction(EditActions.REMOVE_TRANSITION).CanDo);
      }

      #endregion

      #region Ripple Transition Command

      bool CanRippleTransitionCore()
      {
         if (FeatureService != null)
         {
            // The ACES_COLOR flag's change notification is raised before the flag is read; when
            // the flag is off every ripple command is disabled.
            FeatureService.IsFeatureEnabled.RaiseFeaturePropertyChanged(PixieFeatureenum.ACES_COLOR.ToString());
            if (!FeatureService.IsFeatureEnabled[PixieFeatureenum.ACES_COLOR.ToString()])
            {
               return false;
            }
         }

         // A sequence model that does not expose IFeatureService skips the flag gate and goes
         // straight to this query, made with TransitionType.None.
         return (IsClipModelValid &&
                 ClipModel.SequenceModel.CanDoEditAction(
                           EditActions.RIPPLE_TRANSITION,
                           EditActionType.DoIt,
                           new EditActionParameterCopyTransition(ClipModel.ClipIndex, ClipModel.TrackIndex, TransitionType.None)).CanDo);
      }
      void RippleTransitionCore(TransitionType transitionType)
      {
         // The same parameter shape as the query, now carrying the chosen transition type.
         ClipModel.SequenceModel.DoEditAction(
                    EditActions.RIPPLE_TRANSITION,
                    EditActionType.DoIt,
                    new EditActionParameterCopyTransition(ClipModel.ClipIndex, ClipModel.TrackIndex, transitionType));
      }

      #region Ripple Fade In

      public ICommand RippleFadeInTransitionCommand { get { return _rippleFadeInTransitionCommand; } }
      void ExecuteRippleFadeInTransition(object parameter)
      {
         RippleTransitionCore(TransitionType.FadeIn);
      }
      bool CanExecuteRippleFadeInTransition(object parameter)
      {
         return CanRippleTransitionCore();
      }

      #endregion

      #region Ripple Fade Out

      public ICommand RippleFadeOutTransitionCommand { get { return _rippleFadeOutTransitionCommand; } }
      void ExecuteRippleFadeOutTransition(object parameter)
      {
         RippleTransitionCore(TransitionType.FadeOut);
      }
      bool CanExecuteRippleFadeOutTransition(object parameter)
      {
         return CanRippleTransitionCore();
      }

      #endregion

      #region Single Ripple Transition

      public ICommand RippleSingleTransitionCommand { get { return _rippleSingleTransitionCommand; } }
      /// <summary>
      /// Picks FadeIn when the left transition is assigned and FadeOut otherwise, relying on
      /// IsRippleSingleTransitionVisible having shown the item only when exactly one side is
      /// assigned.
      /// </summary>
      void ExecuteRippleSingleTransition(object parameter)
      {
         // if we get here, then one transition can assume one is us
         RippleTransitionCore(ClipModel.IsLeftTransitionAssigned ? TransitionType.FadeIn : TransitionType.FadeOut);
      }
      bool CanExecuteRippleSingleTransition(object parameter)
      {
         return CanRippleTransitionCore();
      }

      #endregion

      #endregion

      #region Group Command

      public ICommand GroupCommand { get {return _groupCommand; } }
      void ExecuteGroup(object parameter)
      {
         // Grouping acts on the selection, with no clip indices passed; the can-execute method
         // returns true and IsGroupEnabled carries the real state.
         ClipModel.SequenceModel.DoEditAction(EditActions.SELECTION_GROUP);
      }
      public ICommand GroupAsProjectCommand { get {return _groupAsProjectCommand; } }
      void ExecuteGroupAsProject(object parameter)
      {
         // Runs GROUP_AS_PROJECT without a parameter; IsGroupAsProjectEnabled queries the same
         // action.
         ClipModel.SequenceModel.DoEditAction(EditActions.GROUP_AS_PROJECT);
      }

      bool CanExecuteGroup(object parameter)
      {
         return true;
      }

      #endregion

      #region Rotate Commands

      /// <summary>
      /// rotate command right click
      /// </summary>
      public ICommand RotateRightCommand { get { return _rotateRightCommand; } }
      void ExecuteRotateRight(object parameter)
      {
         // true means rotate right, adding 90 to the current angle; ExecuteRotateLeft passes
         // false.
         SelectTrackAndClip(true);
      }

      /// <summary>
      /// select track and clip for roatation effect
      /// </summary>
      /// <param name="rightAndLeft">if clip is right or left rotation</param>
      void SelectTrackAndClip(bool rightAndLeft)
      {
         IList<uint> tracks;
         IList<uint> clipIds;
         bool canDoEdit = false;

         // Clips on a virtual track are rotated through their extern effects in ExtrenEffectRotate
         // instead of the selection loop.
         if (IsTrackSourceCategoriesVirtual(ClipModel.TrackIndex))
         {
            ExtrenEffectRotate(rightAndLeft);
            return;
         }

         // When the selection lists cannot be built nothing is rotated.
         canDoEdit = SequenceHelper.CreateSelectedLists(ClipModel.Sequence, out tracks, out clipIds);
         if (canDoEdit)
         {
            // Only Image, Picture and MovieSource clips in the selection are rotated; other types
            // are skipped. A true rightAndLeft means rotate right (+1).
            for (int i = tracks.Count, index = 0; index < i; index++)
            {
               // The track and clip lists are parallel, one pair per selected clip.
               uint track = tracks[index];
               uint clipId = clipIds[index];
               ITrack myTrack = ClipModel.Sequence.GetTrack(track);
               if (myTrack != null)
               {
                  IBaseClip selectedClip = myTrack.GetClip(clipId);
                  // Only Image, Picture and MovieSource clips are rotated; other selected clips
                  // are skipped without error.
                  if ((selectedClip.ObjectType == ObjectType.Image) || (selectedClip.ObjectType == ObjectType.Picture) || (selectedClip.ObjectType == ObjectType.MovieSource))
                  {
                     EffectRotate(rightAndLeft ? 1 : -1, myTrack, clipId, track);
                  }
               }
            }
         }
      }

      /// <summary>
      /// calculate the rotate angle of effect and clip for rotate with multi-clip rotation
      /// </summary>
      /// <param name="rightOrLeft">if clip is right or left rotation</param>
      void ExtrenEffectRotate(bool rightOrLeft)
      {
         // Stays false for every EffectRotate call here, so each interpolation command is executed
         // as a top-level command.
         bool SubCommand = false;                                                              // flag for subcommand

         IList<uint> tracks;
         IList<uint> clipIds;
         // The helper's return value is not checked; a null track list makes the loop below run
         // zero times.
         SequenceHelper.CreateVirtualTrackClipLists(ClipModel.Sequence, ClipModel.TrackIndex, ClipModel.ClipIndex, out tracks, out clipIds);

         // ADD_ROTATION_EXTERN is sent before any angle is read, so the extern effects the loop
         // rotates are in place first.
         ClipModel.SequenceModel.DoEditAction(EditActions.ADD_ROTATION_EXTERN, new EditActionParameterExternEffectClipList(ClipModel.TrackIndex, ClipModel.ClipIndex, tracks, clipIds));
         ITrack myTrack;
         IBaseClip selectedClip;
         for (int i = tracks == null ? 0 : tracks.Count, index = 0; index < i; index++)
         {
            uint track = tracks[index];
            uint clipId = clipIds[index];

            myTrack = ClipModel.Sequence.GetTrack(track);
            if (myTrack != null)
            {
               selectedClip = myTrack.GetClip(clipId);
               if ((selectedClip.ObjectType == ObjectType.Image) || (selectedClip.ObjectType == ObjectType.Picture) || (selectedClip.ObjectType == ObjectType.MovieSource))
               {
                  // The listed clips are rotated through their extern effect collections
                  // (isExternEffect true).
                  EffectRotate(rightOrLeft ? 1 : -1, myTrack, clipId, track, true, SubCommand);
               }
            }
         }

         myTrack = ClipModel.Sequence.GetTrack(ClipModel.TrackIndex);
         if (myTrack == null)
         {
            return;
         }
         selectedClip = myTrack.GetClip(ClipModel.ClipIndex);
         if ((selectedClip.ObjectType == ObjectType.Image) || (selectedClip.ObjectType == ObjectType.Picture) || (selectedClip.ObjectType == ObjectType.MovieSource))
         {
            // The target clip itself is rotated through its own effect collection, after the
            // listed clips.
            EffectRotate(rightOrLeft ? 1 : -1, myTrack, ClipModel.ClipIndex, ClipModel.TrackIndex, false, SubCommand);
         }

         // Refresh actions run last, after every rotation command has executed.
         EffectRefresh(tracks, clipIds);

      }

      /// <summary>
      /// effect refresh for probe draw
      /// </summary>
      /// <param name="tracks">selected tracks list</param>
      /// <param name="clips">selected clips list</param>
      void EffectRefresh(IList<uint> tracks, IList<uint> clips)
      {
         // Nothing is refreshed when either list is missing.
         if ((clips == null) || (tracks == null))
         {
            return;
         }
         // Walks the track list and indexes the clip list in parallel, so the clip list must be at
         // least as long.
         for (int i = 0; i < tracks.Count; i++)
         {
            uint trackId = tracks[i];
            uint clipId = clips[i];
            // Each refresh uses the copy-transition parameter with TransitionType.None and its
            // extra flag set to true.
            ClipModel.SequenceModel.DoEditAction(EditActions.EFFECT_REFRESH, new EditActionParameterCopyTransition(clipId, trackId, TransitionType.None, true));
         }
      }

      /// <summary>
      /// get the clip effect collection add decide it is clip or extern effect
      /// </summary>
      /// <param name="track">the track to get clip effect from</param>
      /// <param name="clipIndex">the clip index</param>
      /// <param name="isExternEffect">if it is extern effect collection or normal effect collection</param>
      /// <returns>the effect collection</returns>
      IEffectCollection GetClipEffectCollection(ITrack track, uint clipIndex, bool isExternEffect)
      {
         // Chooses between the extern and the normal effect collection of the clip; a null track
         // gives null.
         if (track != null)
         {
            if (isExternEffect)
            {
               return track.GetClipExternEffects(clipIndex);
            }
            return track.GetClipEffects(clipIndex);
         }
         return null;
      }

      /// <summary>
      /// Refresh and caclulate the rotate angle 
      /// </summary>
      /// <param name="rightOrLeft">if clip(effect) is right or left rotation</param>
      /// <param name="track">track</param>
      /// <param name="clipIndex">clip index</param>
      /// <param name="trackIndex">track index</param>
      /// <param name="isExternEffect">if effect is extern</param>
      /// <param name="SubCommand">if subcommand it is not the first command</param>
      void EffectRotate(int rightOrLeft, ITrack track, uint clipIndex, uint trackIndex, bool isExternEffect = false, bool SubCommand = false)
      {
         if (track == null)
         {
            return;
         }
         int effectIndex = 0;

         IEffectCollection effectCollection = GetClipEffectCollection(track, clipIndex, isExternEffect);

         effectCollection = GetClipEffectCollection(track, clipIndex, isExternEffect);
         // Only effect index 0 is considered; a clip with no effects is left unrotated.
         if (effectCollection == null || effectCollection.Count == 0)
         {
            return;
         }

         // check if it is a rotation effect or not
         if (!effectCollection[effectIndex].GetProperty(effectCollection[effectIndex].Categories).ID.Operator.Equals(new Guid("{1AA2AED0-17F4-460C-B1B8-E71DC489EC7D}")))
         {
            return;
         }
         object actions;
         string tempXML = effectCollection[effectIndex].GetProperty(effectCollection[effectIndex].Categories).XML.InnerXml;       // the effect value read from xml
         // The current angle comes from parsing the effect property's inner XML text, not from a
         // typed accessor.
         double Value = GetRotationValue(tempXML);      // the effect value readed from the xml

         // Wraps before the step: above 630 while turning right, or below -630 while turning left,
         // the angle moves by 720. Example: 660 turning right becomes -60, and the +90 step gives
         // 30; -660 turning left becomes 60, then -30.
         if ((Value > 630) && (rightOrLeft == 1))
         {
            Value = Value - 720;
         }
         else if ((Value < -630) && (rightOrLeft == -1))
         {
            Value = Value + 720;
         }

         // The new angle, current plus rightOrLeft times 90, is packed into one interpolation
         // action.
         GetActionsForModifiedValueProperty(Value, out actions, rightOrLeft);
         ICommandRegistry cmdReg = PublicInterface.Get<ICommandRegistry>();
         IEffectInterpolationCommand cmd = cmdReg.CreateCommand<IEffectInterpolationCommand>();
         cmd.EffectId = effectCollection[effectIndex].ObjectId;
         cmd.SetActions(actions as OperatorInterpolationAction[]);
         // Keyframe snapping tolerance is one frame of the sequence, and the effect duration is
         // the clip's duration.
         cmd.KeySnapTolerance = (MTime)ClipModel.SequenceModel.FrameLength;
         cmd.Simulate = false;
         cmd.EffectDuration = track.GetDuration(clipIndex);
         cmd.SubCommand = SubCommand;
         // Executing through the sequence model's command sequence runs the rotation as a real
         // edit (Simulate false).
         ClipModel.SequenceModel.CommandSequence.Execute(cmd);
      }

      /// <summary>
      /// get rotataion value from string xml(convert string to double)
      /// </summary>
      /// <param name="str">the effect xml</param>
      /// <returns>the effect value</returns>
      double GetRotationValue(string str)
      {
         // The XML is flattened into an @-separated string by removing closers and quotes and
         // marking each <Parameter with @.
         str = str.Replace("/>", "").Replace("<Parameter", "@").Replace("\"", "").Replace("<Property>", "");
         string[] xmlItems = str.Split(new char[] { '@' });
         // The seventh piece is split again at spaces, and the seventh token of that is split at
         // =; the second part is the number parsed.
         str = xmlItems[6].Replace(" ", "@");
         xmlItems = str.Split(new char[] { '@' });
         str = xmlItems[6].Replace("\"", "").Replace("=", "@");
         xmlItems = str.Split(new char[] { '@' });
         double returnValue = 0;
         // Parsed with en-US culture so a dot decimal separator works in any UI culture; a failed
         // parse leaves 0. Each split must yield at least seven pieces, or the indexing throws.
         double.TryParse(xmlItems[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.GetCultureInfo("en-US"), out returnValue);
         return returnValue;
      }

      /// <summary>
      /// GetActionsForModifiedValueProperty
      /// convert the calculated value to interpolate action
      /// </summary>
      /// <param name="Value">the calculated value</param>
      /// <param name="actions">the action</param>
      /// <param name="index">add or cut angle index</param>
      void GetActionsForModifiedValueProperty(double Value, out object actions, int index)
      {
         // index is +1 or -1, so the stored angle moves by exactly 90. Example: 180 rotated left
         // becomes 90.
         Value = Value + index * 90;
         IList<ParameterValue> parameterValues = new List<ParameterValue>();
         ParameterValue parameterValue = null;
         parameterValue = new TypedParameterValue<double>(ParameterType.eParmType_Double, Value);
         parameterValues.Add(parameterValue);
         List<OperatorInterpolationAction> actionsList = new List<OperatorInterpolationAction>();
         MTime paraTime = MTime.Zero;

         OperatorInterpolationAction keyAction = new OperatorInterpolationAction();
         keyAction.type = OperatorInterpolationActionType.AddNodeAction;
         // A single keyframe at time zero holds the new angle; the effect is a constant rotation
         // rather than an animated one.
         keyAction.key = new Keyframe(new ParameterPoint(parameterValues[0], paraTime));
         keyAction.ParameterID = 5;
         // The type assigned last, EditNodeAction, is the one the action carries into the command.
         keyAction.type = OperatorInterpolationActionType.EditNodeAction;
         actionsList.Add(keyAction);

         // Returned as object; EffectRotate casts it back to OperatorInterpolationAction[] before
         // handing it to the command.
         actions = actionsList.ToArray();
      }

      bool CanExecuteRotateRight(object parameter)
      {
         return (true);
      }
      /// <summary>
      /// rotate command left click
      /// </summary>
      public ICommand RotateLeftCommand { get { return _rotateLeftCommand; } }
      void ExecuteRotateLeft(object parameter)
      {
         SelectTrackAndClip(false);
      }
      bool CanExecuteRotateLeft(object parameter)
      {
         return (true);
      }

      /// <summary>
      /// customize command click
      /// </summary>
      public ICommand CustomizeCommand { get { return _customizeCommand; } }
      void ExecuteCustomize(object parameter)
      {
         // Customize opens the clip's editor with no hint, the same call the effects editor
         // command makes; IsCustomizeVisible decides when it is shown.
         OpenEditorCore(ID.InvalidId, null);
      }
      bool CanExecuteCustomize(object parameter)
      {
         return (true);
      }
      #endregion

      #region Ungroup Command

      public ICommand UngroupCommand { get { return _ungroupCommand; } }
      void ExecuteUngroup(object parameter)
      {
         // Ungroups the selection without indices; IsUngroupEnabled holds the real state.
         ClipModel.SequenceModel.DoEditAction(EditActions.SELECTION_UNGROUP);
      }
      bool CanExecuteUngroup(object parameter)
      {
         return (true);  
      }

      #endregion

      #region Close Gaps Command

      public ICommand CloseGapsCommand { get { return _closeGapsCommand; } }
      void ExecuteCloseGaps(object parameter)
      {
         // Close gaps passes this clip and its track with TransitionType.None.
         ClipModel.SequenceModel.DoEditAction(EditActions.SELECTION_CLOSE_GAPS, new EditActionParameterCopyTransition(ClipModel.ClipIndex, ClipModel.TrackIndex, TransitionType.None));
      }
      bool CanExecuteCloseGaps(object parameter)
      {
         return (true);        // decided in the action
      }
      #endregion

      #region Execute Camera1 Command

      public ICommand ExecuteCamera1Command { get { return _executeCamera1Command; } }
      void ExecuteCamera1(object parameter)
      {
         // if MultiCam is selected, just simply return
         if (IsCamera1Checked)
         {
            // Choosing the camera the clip already uses is a no-op.
            return;
         }

         uint srcTrackIndex;
         uint srcClipIndex;
         SourceCategories sourceCategories = SourceCategories.None;
         // When the clip's audio stream is not active, the replacement is requested with the Audio
         // category; otherwise with None.
         if(IsClipModelValid && (!SequenceHelper.IsClipActiveTrackAudioOn(ClipModel.Track, ClipModel.ClipIndex)))
         {
            sourceCategories = SourceCategories.Audio;
         }
         if (ClipCanRepalceMultiCameraTrack(1, ClipModel.TrackIndex, ClipModel.ClipIndex, out srcTrackIndex, out srcClipIndex))
         {
            // Replaces the clip with the overlapping camera clip found by
            // ClipCanRepalceMultiCameraTrack; the last argument repeats the camera number.
            ClipModel.SequenceModel.DoEditAction(EditActions.CLIP_REPLACE, new EditActionParameterClipReplace(ClipModel.TrackIndex, ClipModel.ClipIndex, srcTrackIndex, srcClipIndex, sourceCategories, 1));
         }
      }
      bool CanExecuteCamera1(object parameter)
      {
         return (true);
      }

      #endregion

      #region Execute Camera2 Command

      public ICommand ExecuteCamera2Command { get { return _executeCamera2Command; } }
      void ExecuteCamera2(object parameter)
      {
         // if MultiCam is selected, just simply return
         if (IsCamera2Checked)
         {
            // Same flow as ExecuteCamera1 with camera number 2.
            return;
         }

         uint srcTrackIndex;
         uint srcClipIndex;
         SourceCategories sourceCategories = SourceCategories.None;
         if(IsClipModelValid && (!SequenceHelper.IsClipActiveTrackAudioOn(ClipModel.Track, ClipModel.ClipIndex)))
         {
            sourceCategories = SourceCategories.Audio;
         }
         if (ClipCanRepalceMultiCameraTrack(2, ClipModel.TrackIndex, ClipModel.ClipIndex, out srcTrackIndex, out srcClipIndex))
         {
            ClipModel.SequenceModel.DoEditAction(EditActions.CLIP_REPLACE, new EditActionParameterClipReplace(ClipModel.TrackIndex, ClipModel.ClipIndex, srcTrackIndex, srcClipIndex, sourceCategories, 2));
         }

      }
      bool CanExecuteCamera2(object parameter)
      {
         return (true);
      }

      #endregion

      #region Execute Camera3 Command

      public ICommand ExecuteCamera3Command { get { return _executeCamera3Command; } }
      void ExecuteCamera3(object parameter)
      {
         // if MultiCam is selected, just simply return
         if (IsCamera3Checked)
         {
            // Same flow as ExecuteCamera1 with camera number 3.
            return;
         }

         uint srcTrackIndex;
         uint srcClipIndex;
         SourceCategories sourceCategories = SourceCategories.None;
         if (IsClipModelValid && (!SequenceHelper.IsClipActiveTrackAudioOn(ClipModel.Track, ClipModel.ClipIndex)))
         {
            sourceCategories = SourceCategories.Audio;
         }
         if (ClipCanRepalceMultiCameraTrack(3, ClipModel.TrackIndex, ClipModel.ClipIndex, out srcTrackIndex, out srcClipIndex))
         {
            ClipModel.SequenceModel.DoEditAction(EditActions.CLIP_REPLACE, new EditActionParameterClipReplace(ClipModel.TrackIndex, ClipModel.ClipIndex, srcTrackIndex, srcClipIndex, sourceCategories, 3));
         }
      }
      bool CanExecuteCamera3(object parameter)
      {
         return (true);
      }

      #endregion

      #region Execute Camera4 Command

      public ICommand ExecuteCamera4Command { get { return _executeCamera4Command; } }
      void ExecuteCamera4(object parameter)
      {
         // if MultiCam is selected, just simply return
         if (IsCamera4Checked)
         {
            // Same flow as ExecuteCamera1 with camera number 4.
            return;
         }

         uint srcTrackIndex;
         uint srcClipIndex;
         SourceCategories sourceCategories = SourceCategories.None;
         if (IsClipModelValid && (!SequenceHelper.IsClipActiveTrackAudioOn(ClipModel.Track, ClipModel.ClipIndex)))
         {
            sourceCategories = SourceCategories.Audio;
         }
         if (ClipCanRepalceMultiCameraTrack(4, ClipModel.TrackIndex, ClipModel.ClipIndex, out srcTrackIndex, out srcClipIndex))
         {
            ClipModel.SequenceModel.DoEditAction(EditActions.CLIP_REPLACE, new EditActionParameterClipReplace(ClipModel.TrackIndex, ClipModel.ClipIndex, srcTrackIndex, srcClipIndex, sourceCategories, 4));
         }
      }
      bool CanExecuteCamera4(object parameter)
      {
         return (true);
      }

      #endregion

      #region Execute Camera5 Command

      public ICommand ExecuteCamera5Command { get { return _executeCamera5Command; } }
      void ExecuteCamera5(object parameter)
      {
         // if MultiCam is selected, just simply return
         if (IsCamera5Checked)
         {
            // Same flow as ExecuteCamera1 with camera number 5.
            return;
         }

         uint srcTrackIndex;
         uint srcClipIndex;
         SourceCategories sourceCategories = SourceCategories.None;
         if (IsClipModelValid && (!SequenceHelper.IsClipActiveTrackAudioOn(ClipModel.Track, ClipModel.ClipIndex)))
         {
            sourceCategories = SourceCategories.Audio;
         }
         if (ClipCanRepalceMultiCameraTrack(5, ClipModel.TrackIndex, ClipModel.ClipIndex, out srcTrackIndex, out srcClipIndex))
         {
            ClipModel.SequenceModel.DoEditAction(EditActions.CLIP_REPLACE, new EditActionParameterClipReplace(ClipModel.TrackIndex, ClipModel.ClipIndex, srcTrackIndex, srcClipIndex, sourceCategories, 5));
         }
      }
      bool CanExecuteCamera5(object parameter)
      {
         return (true);
      }

      #endregion

      #region Execute Camera6 Command

      public ICommand ExecuteCamera6Command { get { return _executeCamera6Command; } }
      void ExecuteCamera6(object parameter)
      {
         // if MultiCam is selected, just simply return
         if (IsCamera6Checked)
         {
            // Same flow as ExecuteCamera1 with camera number 6.
            return;
         }

         uint srcTrackIndex;
         uint srcClipIndex;
         SourceCategories sourceCategories = SourceCategories.None;
         if (IsClipModelValid && (!SequenceHelper.IsClipActiveTrackAudioOn(ClipModel.Track, ClipModel.ClipIndex)))
         {
            sourceCategories = SourceCategories.Audio;
         }
         if (ClipCanRepalceMultiCameraTrack(6, ClipModel.TrackIndex, ClipModel.ClipIndex, out srcTrackIndex, out srcClipIndex))
         {
            ClipModel.SequenceModel.DoEditAction(EditActions.CLIP_REPLACE, new EditActionParameterClipReplace(ClipModel.TrackIndex, ClipModel.ClipIndex, srcTrackIndex, srcClipIndex, sourceCategories, 6));
         }
      }
      bool CanExecuteCamera6(object parameter)
      {
         return (true);
      }

      #endregion

      #region Panorama View (Equirectangular to Standard) Command
      public ICommand PanoramaViewCommand { get { return _panoramaViewCommand; } }
      public ICommand SingleFisheyeToStandardCommand { get { return _SingleFisheyeToStandardCommand; } }
      public ICommand DualFisheyeToStandardCommand { get { return _DualFisheyeToStandardCommand; } }
      public ICommand SingleFisheyeToEquirectangularCommand { get { return _SingleFisheyeToEquirectangularCommand; } }
      public ICommand DualFisheyeToEquirectangularCommand { get { return _DualFisheyeToEquirectangularCommand; } }
      public ICommand EquirectangularToSphericalPanoramaCommand { get { return _EquirectangularToSphericalPanoramaCommand; } }
      public ICommand PanoramaConvertCommand { get { return _panoramaConvertCommand; } }

      void ExecuteSingleFisheyeToStandardCommand(object parameter)
      {
         // Toggles on the check mark: a present single-fisheye-to-standard effect is deleted,
         // otherwise it is added.
         if(IsSingleFisheyeToStandardChecked)
         {
            UEIPAdapter.Trace("360Effects", "Single Fisheye to Standard, Remove");
            DeletePanoramaEffect(SingleFisheyeToStandardPattern);
         }
         else
         {
            UEIPAdapter.Trace("360Effects", "Single Fisheye to Standard, Add");
            AddPanoramaEffect(SingleFisheyeToStandardPattern);
         }
      }

      bool CanExecuteSingleFisheyeToStandardCommand(object parameter)
      {
         return (true);
      }

      void ExecuteDualFisheyeToStandardCommand(object parameter)
      {
         // Toggles the dual-fisheye-to-standard effect using its check mark.
         if (IsDualFisheyeToStandardChecked)
         {
            UEIPAdapter.Trace("360Effects", "Double Fisheye to Standard, Remove");
            DeletePanoramaEffect(DualFisheyeToStandardPattern);
         }
         else
         {
            UEIPAdapter.Trace("360Effects", "Double Fisheye to Standard, Add");
            AddPanoramaEffect(DualFisheyeToStandardPattern);
         }
      }
      bool CanExecuteDualFisheyeToStandardCommand(object parameter)
      {
         return (true);
      }


      void ExecuteSingleFisheyeToEquirectangularCommand(object parameter)
      {
         // Toggles the single-fisheye-to-equirectangular effect using its check mark.
         if (IsSingleFisheyeToEquirectangularChecked)
         {
            UEIPAdapter.Trace("360Effects", "Single Fisheye to Equirectangular, Remove");
            DeletePanoramaEffect(SingleFisheyeToEquirectangularPattern);
         }
         else
         {
            UEIPAdapter.Trace("360Effects", "Single Fisheye to Equirectangular, Add");
            AddPanoramaEffect(SingleFisheyeToEquirectangularPattern);
         }
      }

      bool CanExecuteSingleFisheyeToEquirectangularCommand(object parameter)
      {
         return (true);
      }

      void ExecuteDualFisheyeToEquirectangularCommand(object parameter)
      {
         // Toggles the dual-fisheye-to-equirectangular effect using its check mark.
         if (IsDualFisheyeToEquirectangularChecked)
         {
            UEIPAdapter.Trace("360Effects", "Double Fisheye to Equirectangular, Remove");
            DeletePanoramaEffect(DualFisheyeToEquirectangularPattern);
         }
         else
         {
            UEIPAdapter.Trace("360Effects", "Double Fisheye to Equirectangular, Add");
            AddPanoramaEffect(DualFisheyeToEquirectangularPattern);
         }
      }

      void ExecuteEquirectangularToSphericalPanoramaCommand(object parameter)
      {
         // Removing takes the plain delete path; adding also may change the project video format.
         if (IsEquirectangularToSphericalPanoramaChecked)
         {
            UEIPAdapter.Trace("360Effects", "Equirectangular To Spherical Panorama, Remove");
            DeletePanoramaEffect(EquirectangularToSphericalPanoramaPattern);
         }
         else
         {
            // The document version before the edit is kept in a field and protected, so the steps
            // below can be purged as one span afterwards.
            _equirectangularToSphericalPanoramaBeginDocumentVersion = _clipModel.SequenceModel.Document.DocumentVersion;
            _clipModel.SequenceModel.Document.SetVersionProtection(_equirectangularToSphericalPanoramaBeginDocumentVersion, true);

            uint CLIPS_NUM = _clipModel.SequenceModel.Sequence.GetTrackCount();
            uint iClips = 0;
            // Counts clips across every track of the sequence.
            for (uint i = 0; i < CLIPS_NUM; i++)
            {
               iClips += _clipModel.SequenceModel.Sequence.GetTrack(i).GetClipCount();
            }

            // When the whole sequence holds a single clip, the project is switched to a square
            // format before the effect is added.
            if (iClips == 1)
            {
               SetVideoFormat(VideoFormatType.SQUARE_ASPECT_RATIO);
            }

            UEIPAdapter.Trace("360Effects", "Equirectangular To Spherical Panorama, Add");
            AddPanoramaEffect(EquirectangularToSphericalPanoramaPattern);

            // Versions created between the protected starting version and now are purged, then
            // protection is lifted, in that order.
            _clipModel.SequenceModel.Document.PurgeBetween(_equirectangularToSphericalPanoramaBeginDocumentVersion, _clipModel.SequenceModel.Document.DocumentVersion);
            _clipModel.SequenceModel.Document.SetVersionProtection(_equirectangularToSphericalPanoramaBeginDocumentVersion, false);
         }
      }

      void SetVideoFormat(VideoFormatType type)
      {
         VideoSourceInfo error;
         IResolution ires = _clipModel.BaseClip.As<IResolution>();
         // The clip's source format is read at its ClipIn time through IResolution; the out value
         // named error is where it is stored.
         ires.GetVideoSourceInfo(_clipModel.BaseClip.ClipIn, out error);
         VideoFormat format = error.VideoFormat;

         VideoFormat outformat;
         outformat = new VideoFormat();

         bool bFirst = true;
         for (int i = 0; i < VideoFormatPresets.Presets.Count; i++)
         {
            VideoFormat compareFormat = VideoFormatPresets.Presets[i].VideoSourceInfo.VideoFormat;
            // && binds tighter than ||, so a preset matches when it is square and square was asked
            // for, or 21:9 widescreen and that was asked for.
            if (VideoFormatPresets.IsSuqare(compareFormat) && type == VideoFormatType.SQUARE_ASPECT_RATIO ||
               VideoFormatPresets.IsWideScreen21(compareFormat) && type == VideoFormatType.WIDESCREEN21_ASPECT_RATIO)
            {
               // The first matching preset seeds the result, so a source smaller than every
               // matching preset still gets the first one.
               if (bFirst)
                  outformat = compareFormat;
               bFirst = false;
               // Keeps the tallest matching preset whose PixelY does not exceed the source.
               // Example: source 1080 and square presets 720, 1080, 2160 in that order give 1080.
               if (compareFormat.PixelY <= format.PixelY && compareFormat.PixelY != null && format.PixelY != null)
               {
                  if (compareFormat.PixelY > outformat.PixelY && compareFormat.PixelY != null && outformat.PixelY != null)
                  {
                     outformat = compareFormat;
                  }
               }
            }
         }

         // If no preset matches, the default-constructed VideoFormat is sent.
         _clipModel.SequenceModel.DoEditAction(EditActions.SET_VIDEO_FORMAT, EditActionType.DoIt, new EditActionParameterVideoFormat(outformat, false));
      }

      bool CanExecuteEquirectangularToSphericalPanoramaCommand(object parameter)
      {
         return (true);
      }

      bool CanExecuteDualFisheyeToEquirectangularCommand(object parameter)
      {
         return (true);
      }

      void ExecutePanoramaViewCommand(object parameter)
      {
         if (IsPanoramaViewChecked)
         {
            UEIPAdapter.Trace("360Effects", "Equirectangular to Standard, Remove");
            // Toggles the panorama view effect using its check mark.
            DeletePanoramaEffect(PanoramaViewPattern);
         }
         else
         {
            UEIPAdapter.Trace("360Effects", "Equirectangular to Standard, Add");
            AddPanoramaEffect(PanoramaViewPattern);
         }
      }

      bool CanExecutePanoramaViewCommand(object parameter)
      {
         return (true);
      }

      void ExecutePanoramaConvertCommand(object parameter)
      {
         if (IsPanoramaConvertChecked)
         {
            UEIPAdapter.Trace("360Effects", "Insert as 360, Remove");
            // Removing the convert effect leaves the project format as it is.
            DeletePanoramaEffect(PanoramaConvertPattern);
         }
         else
         {
            UEIPAdapter.Trace("360Effects", "Insert as 360, Add");
            AddPanoramaEffect(PanoramaConvertPattern);
            // After adding, the project is switched to a 21:9 widescreen format picked by
            // SetVideoFormat.
            SetVideoFormat(VideoFormatType.WIDESCREEN21_ASPECT_RATIO);
         }
      }

      void DeletePanoramaEffect(DbFxRecordKeyPattern pattern)
      {
         // Works on the clip's single panorama effect; without one nothing happens.
         IEffect panoramaEffect = ClipModel.Track.GetClipPanoramaEffect(ClipModel.ClipIndex);
         if (panoramaEffect == null)
         {
            return;
         }
         IOperatorProperty operatorProperty = panoramaEffect.GetProperty(panoramaEffect.Categories);
         if (operatorProperty != null)
         {
            OperatorId operatorId = operatorProperty.ID;
            Guid operatorGUID = operatorId.Operator;
            // Deletes only when that effect's operator matches the pattern's OperatorId, so a
            // toggle never removes a different 360 effect.
            if (operatorProperty.ID.Operator.Equals(pattern.OperatorId))
            {
               ClipModel.SequenceModel.DoEditAction(EditActions.DeletePanoramaEffect, EditActionType.DoIt, new EditActionParameterPanoramaEffectDelete(ClipModel.TrackIndex, ClipModel.ClipIndex));
            }
         }
      }

      void AddPanoramaEffect(DbFxRecordKeyPattern pattern)
      {
         // The effect is placed one frame after the clip's mark-in so the position falls inside
         // this clip.
         double position = ClipModel.Track.GetClipTime(ClipModel.ClipIndex, (int)e_HILO_AB_TAG.TT_MARK_IN) + ClipModel.SequenceModel.FrameLength;
         // The pattern's three GUIDs become the effect's OperatorId.
         ClipModel.SequenceModel.DoEditAction(EditActions.AddPanoramaEffect, EditActionType.DoIt, new EditActionParameterPanoramaEffectAdd(ClipModel.TrackIndex, position, new OperatorId(pattern.EngineId, pattern.OperatorId, pattern.UIId)));
         TimelineModel timelineModel = ClipModel.SequenceModel as TimelineModel;
         if (timelineModel != null)
         {
            timelineModel.NotifyChanged("Add360");
            // A TimelineModel is notified with "Add360" and switched to the Edl edit mode; other
            // sequence models are left as they are.
            timelineModel.PipEditMode = PipEditMode.Edl;
         }
      }

      bool CanExecutePanoramaConvertCommand(object parameter)
      {
         return (true);
      }
      #endregion

      #region Reset Property Command

      public ICommand ResetPropertyCommand { get { return _resetPropertyCommand; } }

      #endregion

      #region Time Freeze Commands
      /// <summary>
      /// The time freeze command
      /// </summary>
      public ICommand TimeFreezeCommand { get { return _timeFreezeCommand; } }
      bool CanExecuteTimeFreezeCommand(object parameter)
      {
         return true;
      }
      void ExecuteTimeFreezeCommand(object parameter)
      {
         // Defaults to the clicked clip in case the scrubber lies over no clip on this track.
         uint iTrackClipIndex = ClipModel.ClipIndex;
         uint iClipCount = 0;
         for (iClipCount = 0; iClipCount < ClipModel.Track.GetClipCount();iClipCount++)
         {
             double dMarkIn = 0;
             double dMarkOut = 0;
             dMarkIn = ClipModel.Track.GetClipTime(iClipCount, (int)e_HILO_AB_TAG.TT_MARK_IN);
             dMarkOut = ClipModel.Track.GetClipTime(iClipCount,(int)e_HILO_AB_TAG.TT_MARK_OUT);
             // The first clip whose mark-in to mark-out span contains the scrubber time is the one
             // frozen; bounds are inclusive on both ends.
             if (ClipModel.SequenceModel.ScrubberTime >= dMarkIn && ClipModel.SequenceModel.ScrubberTime <= dMarkOut)
             {
                iTrackClipIndex = iClipCount;
                break;
             }
         }

         //trim the ad-offset and overlap-in
         MTime baseClipin = ClipModel.Track.GetOverlapIn(iTrackClipIndex);
         // Mark-in minus overlap-in gives how far the clip is trimmed into its source.
         MTime cliptrimed = ClipModel.Track.GetMarkIn(iTrackClipIndex) - baseClipin;
         double trimedTime = ClipModel.SequenceModel.ScrubberTime - ClipModel.Track.GetClipTime(iTrackClipIndex, (int)e_HILO_AB_TAG.TT_MARK_IN);
         // Scrubber offset within the clip plus the trim gives a source-relative time. Example:
         // clip starting at 20 s with 4 s of trim and the scrubber at 25 s gives 5 s.
         double dTime = (double)((MTime)trimedTime + cliptrimed);
         //get the current time except time frozen
         TimeFreezeItem[] timeFreezeArr = SequenceHelper.GetTimeFreeze(ClipModel.Track, iTrackClipIndex);
         // Existing freezes stretch the clip, so the time is mapped back to unfrozen source time.
         if (timeFreezeArr != null && timeFreezeArr.Length > 0)
         {
             bool isInFreezeRange = false;
             double iPreviousFreeze = 0;
             for (int i = 0; i < timeFreezeArr.Length; i++)
             {
                 // A freeze's start on the stretched clip is its stored start plus the durations
                 // of earlier freezes. Example: freezes at 2 s (1 s long) and 5 s (2 s long) start
                 // at 2 and 6.
                 double currentStart = timeFreezeArr[i].Start + iPreviousFreeze;
                 if (dTime >= currentStart && dTime <= currentStart + timeFreezeArr[i].Duration)
                 {
                     isInFreezeRange = true;
                     // Inside a freeze, the new freeze goes at that freeze's own source start.
                     // Example: time 2.5 falls in 2 to 3 and becomes 2.
                     dTime = timeFreezeArr[i].Start;
                     break;
                 }
                 iPreviousFreeze += timeFreezeArr[i].Duration;
             }
             if (!isInFreezeRange)
             {
                 double iBeforetimeFreeze = 0;
                 iPreviousFreeze = 0;
                 for (int timefreezeNums = 0; timefreezeNums < timeFreezeArr.Length; timefreezeNums++)
                 {
                     double currentStart = timeFreezeArr[timefreezeNums].Start + iPreviousFreeze;
                     if (currentStart < dTime)
                     {
                         iBeforetimeFreeze += timeFreezeArr[timefreezeNums].Duration;
                     }
                     iPreviousFreeze += timeFreezeArr[timefreezeNums].Duration;
                 }
                 // Otherwise the durations of all freezes starting earlier are subtracted. Example
                 // with the freezes above: 4 becomes 3 and 9 becomes 6.
                 dTime = dTime - iBeforetimeFreeze;
             }
         }

         // The dialog proposes 3.0 as the default freeze length; cancelling leaves the timeline
         // untouched.
         MTime duration = TimeFreezeControlDialog.GetDuration((MTime)3.0, ClipModel.SequenceModel.FrameRate);
         if (duration.IsAssigned)
         {
            // this timing needs to be passed to the operation
            ClipModel.SequenceModel.DoEditAction(EditActions.TIME_FREEZE, EditActionType.DoIt,
                                     new EditActionParameterTimeFreezeTime(dTime, (double)duration, ClipModel.TrackIndex, iTrackClipIndex));
         }
      }

      /// <summary>
      /// The time freeze delete Command
      /// </summary>
      public ICommand TimeFreezeDeleteCommand { get { return _timeFreezeDeleteCommand; } }
      public bool IsDeleteTimeFreezeEnabled { get { return CanExecuteTimeFreezeDeleteCommand(null); } }
      bool CanExecuteTimeFreezeDeleteCommand(object parameter)
      {
         // Asks whether TIME_FREEZE_DELETE can run for this clip; also backs
         // IsDeleteTimeFreezeEnabled.
         IEditActionResult check = ClipModel.SequenceModel.CanDoEditAction(EditActions.TIME_FREEZE_DELETE, EditActionType.DoIt, new EditActionParameterTrackClipIndex(ClipModel.ClipIndex, ClipModel.TrackIndex));
         return check.CanDo;
      }
      void ExecuteTimeFreezeDeleteCommand(object parameter)
      {
         //set the original duration to destination clip
         MTime datTrimmedDuration = ClipModel.Track.GetDuration(ClipModel.ClipIndex);
         // The clip's duration without freezes is its current duration minus every freeze.
         // Example: a 10 s clip with 1 s and 2 s freezes gets 7 s.
         TimeFreezeItem[] timeFreezeArr = SequenceHelper.GetTimeFreeze(ClipModel.Track, ClipModel.ClipIndex);
         foreach (TimeFreezeItem timeFreezeItem in timeFreezeArr)
         {
             datTrimmedDuration = datTrimmedDuration - (MTime)timeFreezeItem.Duration;
         }
         uint documentVersion = ClipModel.SequenceModel.Document.DocumentVersion;
         // The current version is protected so the duration change and freeze deletion can be
         // purged as one span.
         ClipModel.SequenceModel.Document.SetVersionProtection(documentVersion, true);
         // The duration is set before the freezes are deleted, with a duration computed from the
         // freeze list read earlier.
         ClipModel.SequenceModel.DoEditAction(EditActions.CLIP_SET_DURATION, EditActionType.DoIt, new EditActionParameterTime((double)datTrimmedDuration));
         ClipModel.SequenceModel.DoEditAction(EditActions.TIME_FREEZE_DELETE, EditActionType.DoIt, new EditActionParameterTrackClipIndex(ClipModel.ClipIndex, ClipModel.TrackIndex));
         // Purges versions between the protected one and now, then lifts the protection, as in the
         // spherical panorama command.
         ClipModel.SequenceModel.Document.PurgeBetween(documentVersion, ClipModel.SequenceModel.Document.DocumentVersion); 
         ClipModel.SequenceModel.Document.SetVersionProtection(documentVersion, false);
      }

      void ExecuteResetPropertyCommand(object parameter)
      {
         // Applies the preset named by the translated "Effect_Default" string for the same
         // operator GUID used by IsPropertyEffectAdded.
         ClipModel.SequenceModel.DoEditAction(EditActions.EFFECT_APPLY_PRESET, EditActionType.DoIt, new EditActionParameterEffectApplyPreset(StringTranslator.GetString("Effect_Default"), new Guid("{1AA2AED0-17F4-460C-B1B8-E71DC489EC7D}"), ClipModel.TrackIndex, ClipModel.ClipIndex));
      }
      bool CanExecuteResetPropertyCommand(object parameter)
      {
         return (true);
      }

      #endregion

      #endregion

      /// <summary>
      /// Exposes the FeatureService if the model can support it, null if not.
      /// </summary>
      public IFeatureService FeatureService
      {
         get
         {
            IFeatureService featureSvc = null;
            if (_clipModel != null)
            {
               // The sequence model serves as the feature service when it implements
               // IFeatureService; otherwise this is null and ripple commands skip the feature
               // gate.
               featureSvc = ClipModel.SequenceModel as IFeatureService;
            }

            return featureSvc;
         }
      }

      /// <summary>
      /// Property holding the sequence edit mode of the movie
      /// </summary>
      public SequenceEditMode EditMode { get; set; }

      #region Private Properties

      /// <summary>
      /// Each pattern names one 360 effect by three GUIDs that AddPanoramaEffect turns into an
      /// OperatorId; DeletePanoramaEffect matches on OperatorId alone.
      /// </summary>
      private static readonly DbFxRecordKeyPattern PanoramaConvertPattern = new DbFxRecordKeyPattern(
                                                                                    new Guid("{92983A6D-9BFE-4753-96A4-1C7A633EC8EB}"),
                                                                                    new Guid("{050D0C35-B9DB-40CD-97CA-7E14693A5109}"),
                                                                                    new Guid("{25DF2B66-E542-45CF-A600-9207213B9D84}"));

      private static readonly DbFxRecordKeyPattern PanoramaViewPattern = new DbFxRecordKeyPattern(
                                                                                    new Guid("{92983A6D-9BFE-4753-96A4-1C7A633EC8EB}"),
                                                                                    new Guid("{DE117428-A3E9-4BC8-A446-1DD8DB62B986}"),
                                                                                    new Guid("{E03D2BC9-7917-4A85-BE5D-C3CEF5D0DA6C}"));

      private static readonly DbFxRecordKeyPattern SingleFisheyeToStandardPattern = new DbFxRecordKeyPattern(
                                                                                    new Guid("{92983A6D-9BFE-4753-96A4-1C7A633EC8EB}"),
                                                                                    new Guid("{17B05C3A-82E5-4BC3-977C-250CF63B00AB}"),
                                                                                    new Guid("{E03D2BC9-7917-4A85-BE5D-C3CEF5D0DA6C}"));

      private static readonly DbFxRecordKeyPattern DualFisheyeToStandardPattern = new DbFxRecordKeyPattern(
                                                                                    new Guid("{92983A6D-9BFE-4753-96A4-1C7A633EC8EB}"),
                                                                                    new Guid("{9C932A64-D31A-4995-809A-A479964B2B6B}"),
                                                                                    new Guid("{E03D2BC9-7917-4A85-BE5D-C3CEF5D0DA6C}"));

      private static readonly DbFxRecordKeyPattern SingleFisheyeToEquirectangularPattern = new DbFxRecordKeyPattern(
                                                                                    new Guid("{92983A6D-9BFE-4753-96A4-1C7A633EC8EB}"),
                                                                                    new Guid("{A5C63242-8721-4C11-9C87-FF951E3420FE}"),
                                                                                    new Guid("{25DF2B66-E542-45CF-A600-9207213B9D84}"));

      private static readonly DbFxRecordKeyPattern DualFisheyeToEquirectangularPattern = new DbFxRecordKeyPattern(
                                                                                    new Guid("{92983A6D-9BFE-4753-96A4-1C7A633EC8EB}"),
                                                                                    new Guid("{9AFAFF53-C297-4314-8D7C-750F8CDF09F2}"),
                                                                                    new Guid("{25DF2B66-E542-45CF-A600-9207213B9D84}"));

      private static readonly DbFxRecordKeyPattern EquirectangularToSphericalPanoramaPattern = new DbFxRecordKeyPattern(
                                                                                    new Guid("{92983A6D-9BFE-4753-96A4-1C7A633EC8EB}"),
                                                                                    new Guid("{7C61A739-44F5-4B7A-847D-AD1C28B8818E}"),
                                                                                    new Guid("{79562A76-688B-4E71-8068-02BFC0E3543E}"));

      /// <summary>
      /// SetVideoFormat compares only SQUARE_ASPECT_RATIO and WIDESCREEN21_ASPECT_RATIO; any other
      /// value leaves the default VideoFormat.
      /// </summary>
      private enum VideoFormatType
      {
         STANDARD_ASPECT_RATIO = 0,
         WIDESCREEN_ASPECT_RATIO = 1,
         WIDESCREEN21_ASPECT_RATIO = 2,
         SQUARE_ASPECT_RATIO = 3,
      }

      #endregion

      #region Private Fields

      /// <summary>
      /// The clip every getter and command reads; set by the constructor and the ClipModel setter.
      /// </summary>
      ISequenceClipModel _clipModel;

      ModelCommand _openPanAndZoomEditorCommand;
      ModelCommand _editClipCommand;
      ModelCommand _openMotion3DTrackEditorCommand;
      ModelCommand _openMotionTrackEditorCommand;
      ModelCommand _openMontageTemplateEditorCommand;
      ModelCommand _openPhotoCorrectionCommand;
      ModelCommand _open360EditorCommand;
      ModelCommand _openEffectsEditorCommand;
      ModelCommand _editSpeedCommand;
      ModelCommand _AudioDuckingCommand;
      ModelCommand _ResetVolumeCommand;
      ModelCommand _removeSpeedCommand;
      ModelCommand _setFitScalingCommand;
      ModelCommand _setFillScalingCommand;
      ModelCommand _keepAlphaScalingCommand;
      ModelCommand _removeAlphaScalingCommand;
      ModelCommand _generateAlphaScalingCommand;
      ModelCommand _activateVideoStreamCommand;
      ModelCommand _activateAudioStreamCommand;
      ModelCommand _adjustDurationCommand;
      ModelCommand _detachAudioCommand;
      ModelCommand _findSourceCommand;
      ModelCommand _showExplorerCommand;
      ModelCommand _displayInformationCommand;
      ModelCommand _cutCommand;
      ModelCommand _copyCommand;
      ModelCommand _pasteCommand;
      ModelCommand _deleteCommand;
      ModelCommand _removeRippleTransitionCommand;
      ModelCommand _rippleFadeInTransitionCommand;
      ModelCommand _rippleFadeOutTransitionCommand;
      ModelCommand _rippleSingleTransitionCommand;
      ModelCommand _groupCommand;
      ModelCommand _groupAsProjectCommand;
      ModelCommand _rotateRightCommand;
      ModelCommand _rotateLeftCommand;
      ModelCommand _customizeCommand;
      ModelCommand _ungroupCommand;
      ModelCommand _closeGapsCommand;

      ModelCommand _executeCamera1Command;
      ModelCommand _executeCamera2Command;
      ModelCommand _executeCamera3Command;
      ModelCommand _executeCamera4Command;
      ModelCommand _executeCamera5Command;
      ModelCommand _executeCamera6Command;

      ModelCommand _panoramaViewCommand;
      ModelCommand _panoramaConvertCommand;

      ModelCommand _SingleFisheyeToStandardCommand;
      ModelCommand _DualFisheyeToStandardCommand;
      ModelCommand _SingleFisheyeToEquirectangularCommand;
      ModelCommand _DualFisheyeToEquirectangularCommand;
      ModelCommand _EquirectangularToSphericalPanoramaCommand;

      ModelCommand _resetPropertyCommand;
      ModelCommand _timeFreezeCommand;
      ModelCommand _timeFreezeDeleteCommand;

      /// <summary>
      /// Lazy caches for EffectList and NoPropertyEffectList, cleared by Refresh.
      /// </summary>
      IEnumerable<IEffectItemModel> _effectList;
      IEnumerable<IEffectItemModel> _noPropertyEffectList;

      /// <summary>
      /// Version recorded at the start of the spherical panorama add, used afterwards to purge and
      /// unprotect that span.
      /// </summary>
      uint _equirectangularToSphericalPanoramaBeginDocumentVersion;

      #endregion
   }
}
