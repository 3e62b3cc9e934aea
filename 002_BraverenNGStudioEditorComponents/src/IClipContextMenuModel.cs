/*
 * The view model a clip context menu binds to. It extends IBaseClipContextMenuModel, so it carries
 * the ISequenceClipModel being acted on and raises property change notifications. On top of that
 * it exposes read-only flags that decide which items and separators show, which check marks are on
 * and which items are enabled. It also exposes two caption strings and one ICommand per menu
 * action. The fade-in and fade-out transition submenus are handed out as separate
 * IClipTransitionMenuModel instances, not as flags or commands here.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interface for ClipContextMenu.
    /// </summary>
    public interface IClipContextMenuModel : IBaseClipContextMenuModel
    {

        /// <summary>
        /// Visibility flags for the editor entries; each getter decides whether its entry is shown.
        /// </summary>
        bool IsEditClipVisible
        {
            get;
        }
        bool IsOpenMotionTrackEditorVisible
        {
            get;
        }
        bool IsOpen3DMotionTrackEditorVisible
        {
            get;
        }
        bool IsOpenEffectsEditorVisible
        {
            get;
        }

        /// <summary>
        /// Visibility of clip operation entries such as speed, scaling, streams, audio detach and
        /// transitions.
        /// </summary>
        bool IsSpeedVisible
        {
            get;
        }
        bool IsScalingVisible
        {
            get;
        }
        bool IsActiveStreamsVisible
        {
            get;
        }
        bool IsDetachAudioVisible
        {
            get;
        }
        bool IsRippleBothTransitionsVisible
        {
            get;
        }
        bool IsRippleSingleTransitionVisible
        {
            get;
        }
        bool IsRemoveTransitionsVisible
        {
            get;
        }
        bool IsAdjustDurationVisible
        {
            get;
        }
        bool IsTimeFreezeVisible
        {
            get;
        }
        bool IsGroupVisible
        {
            get;
        }
        bool IsCloseGapsVisible
        {
            get;
        }
        bool IsCutVisible
        {
            get;
        }
        bool IsCopyVisible
        {
            get;
        }
        bool IsPasteVisible
        {
            get;
        }
        bool IsDeleteVisible
        {
            get;
        }
        /// <summary>
        /// Separators have their own flags, so each one can be hidden independently of its
        /// neighbouring items.
        /// </summary>
        bool IsGroupSeparatorVisible
        {
            get;
        }
        bool IsCutSeparatorVisible
        {
            get;
        }
        bool IsTransitionSeparatorVisible
        {
            get;
        }
        /// <summary>
        /// The fade-in and fade-out transition entries are shown or hidden independently.
        /// </summary>
        bool IsTransitionInVisible
        {
            get;
        }
        bool IsTransitionOutVisible
        {
            get;
        }
        /// <summary>
        /// Visibility of the whole-clip effect actions: cut all, copy all and save effect
        /// collection.
        /// </summary>
        bool IsEffectCutAllVisible
        {
            get;
        }
        bool IsEffectCopyAllVisible
        {
            get;
        }
        bool IsEffectSaveEffectCollectionVisible
        {
            get;
        }
        /// <summary>
        /// IsChangeCameraVisible, plus one visibility flag for each of the six camera entries.
        /// </summary>
        bool IsChangeCameraVisible
        {
            get;
        }
        bool IsCamera1Visible
        {
            get;
        }
        bool IsCamera2Visible
        {
            get;
        }
        bool IsCamera3Visible
        {
            get;
        }
        bool IsCamera4Visible
        {
            get;
        }
        bool IsCamera5Visible
        {
            get;
        }
        bool IsCamera6Visible
        {
            get;
        }
        /// <summary>
        /// Report whether a fade-in or fade-out transition is already on the clip.
        /// </summary>
        bool IsFadeInTransitionAssigned
        {
            get;
        }
        bool IsFadeOutTransitionAssigned
        {
            get;
        }
        /// <summary>
        /// Check-mark states: active streams, fit or fill scaling, and the three alpha options.
        /// </summary>
        bool IsActivateVideoStreamChecked
        {
            get;
        }
        bool IsActivateAudioStreamChecked
        {
            get;
        }
        bool IsSetFitScalingChecked
        {
            get;
        }
        bool IsSetFillScalingChecked
        {
            get;
        }
        bool IsGenerateAlphaScalingChecked
        {
            get;
        }
        bool IsKeepAlphaScalingChecked
        {
            get;
        }
        bool IsRemoveAlphaScalingChecked
        {
            get;
        }
        /// <summary>
        /// Camera check marks, numbered one through six like the camera visibility flags above.
        /// </summary>
        bool IsCamera1Checked
        {
            get;
        }
        bool IsCamera2Checked
        {
            get;
        }
        bool IsCamera3Checked
        {
            get;
        }
        bool IsCamera4Checked
        {
            get;
        }
        bool IsCamera5Checked
        {
            get;
        }
        bool IsCamera6Checked
        {
            get;
        }
        /// <summary>
        /// Enabled states are separate from visibility, so an item can show yet be disabled.
        /// </summary>
        bool IsGroupMenuEnabled
        {
            get;
        }
        bool IsGroupEnabled
        {
            get;
        }
        bool IsUngroupEnabled
        {
            get;
        }
        /// <summary>
        /// Captions for the speed and edit clip entries, supplied by the model as strings.
        /// </summary>
        string SpeedActionText
        {
            get;
        }
        string EditClipText
        {
            get;
        }
        /// <summary>
        /// Commands bound to menu items, one per action; each is a read-only ICommand.
        /// </summary>
        ICommand OpenMontageTemplateEditorCommand
        {
            get;
        }
        ICommand OpenPanAndZoomEditorCommand
        {
            get;
        }
        ICommand EditClipCommand
        {
            get;
        }
        ICommand OpenMotionTrackEditorCommand
        {
            get;
        }
        ICommand OpenEffectsEditorCommand
        {
            get;
        }
        ICommand EditSpeedCommand
        {
            get;
        }
        ICommand RemoveSpeedCommand
        {
            get;
        }
        /// <summary>
        /// The scaling and alpha commands pair with the Is...ScalingChecked flags above.
        /// </summary>
        ICommand SetFitScalingCommand
        {
            get;
        }
        ICommand SetFillScalingCommand
        {
            get;
        }
        ICommand KeepAlphaScalingCommand
        {
            get;
        }
        ICommand RemoveAlphaScalingCommand
        {
            get;
        }
        ICommand GenerateAlphaScalingCommand
        {
            get;
        }
        /// <summary>
        /// The stream activation commands pair with IsActivate...StreamChecked.
        /// </summary>
        ICommand ActivateVideoStreamCommand
        {
            get;
        }
        ICommand ActivateAudioStreamCommand
        {
            get;
        }
        ICommand AdjustDurationCommand
        {
            get;
        }
        ICommand DetachAudioCommand
        {
            get;
        }
        ICommand FindSourceCommand
        {
            get;
        }
        ICommand DisplayInformationCommand
        {
            get;
        }
        ICommand CutCommand
        {
            get;
        }
        ICommand CopyCommand
        {
            get;
        }
        ICommand PasteCommand
        {
            get;
        }
        ICommand DeleteCommand
        {
            get;
        }
        /// <summary>
        /// Transition ripple commands: remove, fade in, fade out, and a single-transition ripple.
        /// </summary>
        ICommand RemoveRippleTransitionCommand
        {
            get;
        }
        ICommand RippleFadeInTransitionCommand
        {
            get;
        }
        ICommand RippleFadeOutTransitionCommand
        {
            get;
        }
        ICommand RippleSingleTransitionCommand
        {
            get;
        }
        /// <summary>
        /// Group and ungroup match IsGroupEnabled and IsUngroupEnabled.
        /// </summary>
        ICommand GroupCommand
        {
            get;
        }
        ICommand UngroupCommand
        {
            get;
        }
        /// <summary>
        /// Rotation commands, right and left.
        /// </summary>
        ICommand RotateRightCommand
        {
            get;
        }
        ICommand RotateLeftCommand
        {
            get;
        }
        ICommand CustomizeCommand
        {
            get;
        }
        /// <summary>
        /// returns the hidden transition component off the clipContextMenu;
        /// </summary>
        IClipTransitionMenuModel FadeInModel
        {
            // The returned model is itself an IBaseClipContextMenuModel, with its own ClipModel
            // property and change notifications.
            get;
        }
        /// <summary>
        /// returns the show  transition component off the clipContextMenu;
        /// </summary>
        IClipTransitionMenuModel FadeOutModel
        {
            get;
        }
    }
}
