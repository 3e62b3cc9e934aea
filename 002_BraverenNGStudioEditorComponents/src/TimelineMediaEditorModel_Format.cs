/*
 * Handles the pan-and-zoom formatter part of the editor. The edit mode selects one of three stored
 * formatter properties. RefreshPAZEditMode raises the dependent notifications, applies that
 * property through SetPropertyPCLE, and sets the preset and size visibilities. Property and preset
 * changes are sent as commands created from _cmdRegistry and run on CommandSequence once its
 * context is locked. InitPanAndZoom clears the stored properties and picks the starting mode from
 * the size-list visibility.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls.Primitives;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands.ClipFunctions;
using Braveren.PinnacleServices.Commands.CommandHelpers;
using Braveren.PinnacleServices.Commands.Format;
using Braveren.PinnacleServices.Commands.Frame;
using Braveren.PinnacleServices.Commands.Markers;
using Braveren.PinnacleServices.Commands.Sequence;
using Braveren.PinnacleServices.Commands.Utility;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.PluginManager;
using Braveren.NGStudio.EditorComponents.UserControls.Behaviors;
using Braveren.NGStudio.EditorComponents.JohanssonTools.ControlTools;
using Braveren.NGStudio.EditorComponents.UserControls;
using Braveren.NGStudio.EditorComponents.Util.KeyFunction;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TimelineMediaEditorModel
    {
        public IList<IOperatorPreset> FormatterPresets
        {
            get
            {
                return _formatOpBag != null ? _formatOpBag.Presets : null;
            }
        }

        /// <summary>
        /// Setting a non-null preset applies it at once through a preset command; setting null only
        /// notifies. SetPropertyPCLE sets this to null before sending its own command, so a direct
        /// property edit deselects the preset.
        /// </summary>
        public IOperatorPreset CurrentFormatterPreset
        {
            get { return _CurrentFormatterPreset; }
            set
            {
                if (_CurrentFormatterPreset != value)
                {
                    _CurrentFormatterPreset = value;
                    if (_CurrentFormatterPreset != null)
                    {
                        SetFormatterPresetPCLE();
                    }
                    OnPropertyChanged("CurrentFormatterPreset");
                }
            }
        }

        #region PanAndZoonkeyFrame

        /// <summary>
        /// Each real change goes through RefreshPAZEditMode with isSetProperty true, so the stored
        /// property of the new mode is applied.
        /// </summary>
        public PanAndZoomEditMode EditMode
        {
            get { return _editMode; }
            set
            {
                if (_editMode != value)
                {
                    _editMode = value;
                    RefreshPAZEditMode(true);
                }
            }
        }

        public Visibility PresetVis
        {
            get { return _presetVis; }
            set
            {
                if (_presetVis != value)
                {
                    _presetVis = value;
                    OnPropertyChanged("PresetVis");
                }
            }
        }

        public Visibility PresetSizeVis
        {
            get { return _presetSizeVis; }
            set
            {
                if (_presetSizeVis != value)
                {
                    _presetSizeVis = value;
                    OnPropertyChanged("PresetSizeVis");
                }
            }
        }

        public ObservableCollection<string> PresetSizeList
        {
            get { return _presetSizeList; }
            set
            {
                if (_presetSizeList != value)
                {
                    _presetSizeList = value;
                    OnPropertyChanged("PresetSizeList");
                }
            }
        }

        /// <summary>
        /// Each recognised label applies the matching PresetSize action after notifying. Any other
        /// string is stored and notified but applies nothing.
        /// </summary>
        public string CurrentPresetSize
        {
            get
            {
                return _currentPresetSize;
            }
            set
            {
                if (_currentPresetSize != value)
                {
                    _currentPresetSize = value;
                    OnPropertyChanged("CurrentPresetSize");
                    switch (_currentPresetSize)
                    {
                        case "Default":
                            SetPropertyPCLEByAction(GetAction(PresetSize.Default));
                            break;
                        case "480P":
                            SetPropertyPCLEByAction(GetAction(PresetSize._480P));
                            break;
                        case "720P":
                            SetPropertyPCLEByAction(GetAction(PresetSize._720P));
                            break;
                        case "1080P":
                            SetPropertyPCLEByAction(GetAction(PresetSize._1080P));
                            break;
                        case "2K":
                            SetPropertyPCLEByAction(GetAction(PresetSize._2K));
                            break;
                        case "4K":
                            SetPropertyPCLEByAction(GetAction(PresetSize._4K));
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Hidden only in StayInTheArea mode; RefreshPAZEditMode raises its notification when the
        /// mode changes.
        /// </summary>
        public Visibility IsShowPAZCountDownRadioButton
        {
            get
            {
                if (_editMode == PanAndZoomEditMode.StayInTheArea)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public bool IsPAZCountDownOn
        {
            get { return _isPAZCountDownOn; }
            set
            {
                if (_isPAZCountDownOn != value)
                {
                    _isPAZCountDownOn = value;
                    OnPropertyChanged("IsPAZCountDownOn");
                }
            }
        }

        public bool IsStayIn
        {
            get { return _isStayIn; }
            set
            {
                if (_isStayIn != value)
                {
                    _isStayIn = value;
                    // The raised name matches the property name.
                    OnPropertyChanged("IsStayIn");
                }
            }
        }

        /// <summary>
        /// Can flicker formatter smooth interpolation
        /// </summary>
        public bool CanSmoothInterpolation
        {
            // True only in Animated mode; its notification is raised from RefreshPAZEditMode.
            get { return _editMode == PanAndZoomEditMode.Animated; }
        }

        /// <summary>
        /// Raises notifications for all mode-dependent properties, then applies the mode's
        /// specifics. isSetProperty only gates StayInTheArea: InitPanAndZoom passes false so that
        /// mode is shown without sending its stored property, while Animated and OnTheFly always
        /// send theirs. The setters used below notify only when their values change.
        /// </summary>
        private void RefreshPAZEditMode(bool isSetProperty)
        {
            OnPropertyChanged("EditMode");
            OnPropertyChanged("CanSmoothInterpolation");
            OnPropertyChanged("IsShowPAZCountDownRadioButton");
            OnPropertyChanged("TheFormatBag");
            IsOnTheFlyEditMode(_editMode == PanAndZoomEditMode.OnTheFly);
            switch (_editMode)
            {
                default:
                    break;
                case PanAndZoomEditMode.StayInTheArea://Static-1.No countdown.
                    if (isSetProperty)
                    {
                        SetPropertyPCLE(_staticFormat);
                    }
                    PresetVis = Visibility.Visible;
                    PresetSizeVis = Visibility.Collapsed;
                    IsPAZCountDownOn = false;
                    break;
                case PanAndZoomEditMode.Animated:
                    SetPropertyPCLE(_animatedFormat);
                    PresetVis = Visibility.Visible;
                    PresetSizeVis = Visibility.Collapsed;
                    IsPAZCountDownOn = true;
                    break;
                case PanAndZoomEditMode.OnTheFly:
                    SetPropertyPCLE(_onTheFlyFormat);
                    PresetVis = Visibility.Collapsed;
                    PresetSizeVis = Visibility.Visible;
                    IsPAZCountDownOn = true;
                    break;
            }
        }

        public ValuePropertyBag TheFormatBag
        {
            get
            {
                // The first bag entry is hidden in OnTheFly mode and shown otherwise. The flag is
                // reapplied on every read, which is why RefreshPAZEditMode raises TheFormatBag's
                // notification.
                if (_formatOpBag.TheBag != null && _formatOpBag.TheBag.Count > 0)
                {
                    if (_editMode == PanAndZoomEditMode.OnTheFly)
                    {
                        _formatOpBag.TheBag[0].Visible = false;
                    }
                    else
                    {
                        _formatOpBag.TheBag[0].Visible = true;
                    }
                }
                return _formatOpBag.TheBag;
            }
        }

        public int GetParameterIDForValueProperty(ValuePropertyBase BagItem)
        {
            return _formatOpBag.GetParameterIDForValueProperty(BagItem);
        }
        #endregion

        #region Member Functions
        /// <summary>
        /// Assigning raises no notification; UpdateFormatterParameter and
        /// PZParameterFromIOperatorProperty read the field directly.
        /// </summary>
        public IOperatorProperty FormatterProperty
        {
            get { return _FormatterProperty; }
            set { if (_FormatterProperty != value) _FormatterProperty = value; }
        }

        /// <summary>
        /// Samples the formatter at the playhead relative to the clip start (Position minus RecIn)
        /// and caches the result. Does nothing without a formatter property.
        /// </summary>
        private void UpdateFormatterParameter()
        {
            if (_FormatterProperty == null)
            {
                return;
            }

            _FormatterParameter = PZParameterFromIOperatorProperty(Position - RecIn);
        }


        /// <summary>
        /// Reads parameters 0 to 3 as zoom, x, y and r, each interpolated at pos and cast to a
        /// double value. The property must have at least four double parameters in that order; with
        /// no property, a default PZParameter is returned.
        /// </summary>
        private PZParameter PZParameterFromIOperatorProperty(MTime pos)
        {
            PZParameter retParameter = new PZParameter();
            if (_FormatterProperty == null)
            {
                return retParameter;
            }

            retParameter.zoom = ((TypedParameterValue<double>)_FormatterProperty.Parameters[0].InterpolatedValue(pos)).Value;
            retParameter.x = ((TypedParameterValue<double>)_FormatterProperty.Parameters[1].InterpolatedValue(pos)).Value;
            retParameter.y = ((TypedParameterValue<double>)_FormatterProperty.Parameters[2].InterpolatedValue(pos)).Value;
            retParameter.r = ((TypedParameterValue<double>)_FormatterProperty.Parameters[3].InterpolatedValue(pos)).Value;
            return retParameter;
        }

        /// <summary>
        /// Initialises the custom formatter support service with the frame size, the pixel aspect
        /// and a display width of PixelX times PixelAspect, using Fit scaling. For example, 720 x
        /// 576 at aspect 1.0667 gives a width of about 768. Does nothing when the service is not
        /// registered.
        /// </summary>
        private void InitFormatterMaths()
        {
            // Init CustomFormatterSupport

            iCFS = PublicInterface.Get<ICustomFormatterSupport>();

            VideoFormat vf = VideoFormat;

            if (iCFS == null)
                return;

            iCFS.Init(vf.PixelX.Value, vf.PixelY.Value, vf.PixelAspect.Value, vf.PixelX.Value * vf.PixelAspect.Value, vf.PixelY.Value, FormatterScalerModes.Fit);
        }

        /// <summary>
        /// Sends NewProp to the current clip's formatter as a single command. Returns false when
        /// the model is inactive, a dependency or NewProp is missing, the command cannot be
        /// created, or the context lock fails. CheckPanAndZoomEffect runs before the null checks.
        /// </summary>
        private bool SetPropertyPCLE(IOperatorProperty NewProp, bool bSimulate = false)
        {
            if (!IsActive)
                return false;
            CheckPanAndZoomEffect();

            if (_cmdRegistry == null || _seq == null || _track == null || NewProp == null)
            {
                return false;
            }

            #region Create Command

            // Clearing the preset goes through the setter, which only notifies when the value is
            // null.
            CurrentFormatterPreset = null;
            IFormatterPropertySetCommand cmd = _cmdRegistry.CreateCommand<IFormatterPropertySetCommand>();

            if (cmd == null)
            {
                return false;
            }

            // The command targets a single frame of this sequence's track and clip and carries the
            // clip Duration.
            cmd.SetEditMode(SequenceEditMode.SingleFrame);
            cmd.SetSequence(_seq.ObjectId);
            cmd.TrackIndex = _trackIndex;
            cmd.ClipIndex = _clipIndex;
            cmd.Simulate = bSimulate;

            cmd.EffectDuration = Duration;
            cmd.SetNewProp(NewProp);
            #endregion

            // The command runs only after CommandSequence locks its context; a failed lock returns
            // false without executing.
            if (!CommandSequence.TryLockContext(cmd))
                return false;
            // A simulated command is queued asynchronously with no callbacks and reported as
            // successful without waiting for its outcome.
            if (bSimulate)
            {
                //模拟时没必要更新UI(All Edit等待所有都执行完毕才换页，否则超时，但模拟是肯定会返回的)
                CommandSequence.ExecuteAsync(cmd, null, null);
                return true;
            }

            return CommandSequence.Execute(cmd);
        }

        /// <summary>
        /// Applies the selected preset by name, with the same targeting as SetPropertyPCLE, never
        /// simulated and without the IsActive check. Returns false on the same missing-dependency,
        /// command-creation or lock failures.
        /// </summary>
        private bool SetFormatterPresetPCLE()
        {
            CheckPanAndZoomEffect();

            if (_cmdRegistry == null || _seq == null || _track == null || _CurrentFormatterPreset == null)
            {
                return false;
            }

            IFormatterPropertyPresetCommand cmd = _cmdRegistry.CreateCommand<IFormatterPropertyPresetCommand>();
            if (cmd == null)
                return false;

            cmd.SetEditMode(SequenceEditMode.SingleFrame);
            cmd.SetSequence(_seq.ObjectId);
            cmd.TrackIndex = _trackIndex;
            cmd.ClipIndex = _clipIndex;
            cmd.Simulate = false;
            cmd.EffectDuration = Duration;

            cmd.SetPresetName(_CurrentFormatterPreset.PresetName);

            if (!CommandSequence.TryLockContext(cmd))
                return false;
            return CommandSequence.Execute(cmd);
        }

        /// <summary>
        /// Clears the stored mode properties, then picks OnTheFly when the size combobox is visible
        /// and StayInTheArea otherwise. The field is set directly, bypassing the EditMode setter.
        /// With all stored properties null, the SetPropertyPCLE calls made by RefreshPAZEditMode
        /// return false without sending a command. SetPresetSizeCombobox fills the size list last.
        /// </summary>
        private void InitPanAndZoom()
        {
            _staticFormat = null;
            _animatedFormat = null;
            _onTheFlyFormat = null;
            FormatterProperty = null;

            if (_presetSizeVis == Visibility.Visible)
            {
                _editMode = PanAndZoomEditMode.OnTheFly;
            }
            else
            {
                _editMode = PanAndZoomEditMode.StayInTheArea;
            }
            RefreshPAZEditMode(false);
            SetPresetSizeCombobox();
        }

        #endregion
    }
}
