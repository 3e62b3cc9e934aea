/*
 * Keeps the pan-and-zoom formatter of one clip on a track in step with its editor UI. It holds
 * three candidate formats (static, animated, on-the-fly), picks one by the edit mode, and feeds it
 * into a property bag that drives the controls. Bag change events are turned into effect commands
 * run through CommandSequence. RebuildPanAndZoom sorts the stored formatter and fills default
 * formats, using GetRects for a random start/end rectangle pair; RebuildEffectEditor_PanAndZoom
 * then picks the active format and passes it to InitOrUpdateFormat. OnBagChanged routes each bag
 * change by property name, and most routes end in ModifyFormatterInterpolationPCLE,
 * OnEffectParametersChanged or OnEffectParametersChanged2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.EditorComponents;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.JohanssonTools;
using Braveren.LocalizationTools;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands;
using Braveren.PinnacleServices.Commands.Sequence;
using Braveren.PinnacleServices.Commands.Systems;
using Braveren.PinnacleServices.Types;
using Braveren.AppFramework;
using Braveren.AppFramework.Commands;
using Braveren.AppFramework.CommandSupport;
using Braveren.AppFramework.CommandSupport.Commands;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework.PersistentSettings;
using BraverenDNA.Interop.Util;
using Braveren.NGStudio.WindowsUtilities;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TimelineMediaEditorModel : EditorModel, IMediaEditorKeyframeContentModel
    {
        /// <summary>
        /// Gives the first keyframe of each of parameters 0 to 3 the current time interpolation,
        /// but only where that parameter has keyframes enabled. All resulting modify actions are
        /// sent in one call, and an empty array is still sent when none are enabled. Only index 0
        /// of each keyframe list is read, so later keyframes keep their old time interpolation.
        /// </summary>
        private void UpdateTimeInterpolation()
        {
            TimeInterpolation type = GetCurTimeInterpolation();
            List<OperatorInterpolationAction> actions = new List<OperatorInterpolationAction>();
            if (_FormatterProperty.GetParameter(0).KeyframesEnabled)
            {
                OperatorInterpolationAction action = new OperatorInterpolationAction();
                action.ParameterID = 0;
                Keyframe key = _FormatterProperty.Parameters[0].Keyframes[0];
                action.key = key;
                // The replacement copies the key point, anchor points and spatial interpolation
                // from the old keyframe and changes only the fourth argument, the time
                // interpolation. The old keyframe stays in action.key beside the replacement in
                // ModifiedKey.
                action.ModifiedKey = new Keyframe(key.key, key.AnchorPoints, key.Interpolation, type);
                action.type = OperatorInterpolationActionType.ModifyAction;
                actions.Add(action);
            }
            
            if (_FormatterProperty.GetParameter(1).KeyframesEnabled)
            {
                OperatorInterpolationAction action = new OperatorInterpolationAction();
                action.ParameterID = 1;
                Keyframe key = _FormatterProperty.Parameters[1].Keyframes[0];
                action.key = key;
                action.ModifiedKey = new Keyframe(key.key, key.AnchorPoints, key.Interpolation, type);
                action.type = OperatorInterpolationActionType.ModifyAction;
                actions.Add(action);
            }

            if (_FormatterProperty.GetParameter(2).KeyframesEnabled)
            {
                OperatorInterpolationAction action = new OperatorInterpolationAction();
                action.ParameterID = 2;
                Keyframe key = _FormatterProperty.Parameters[2].Keyframes[0];
                action.key = key;
                action.ModifiedKey = new Keyframe(key.key, key.AnchorPoints, key.Interpolation, type);
                action.type = OperatorInterpolationActionType.ModifyAction;
                actions.Add(action);
            }

            if (_FormatterProperty.GetParameter(3).KeyframesEnabled)
            {
                OperatorInterpolationAction action = new OperatorInterpolationAction();
                action.ParameterID = 3;
                Keyframe key = _FormatterProperty.Parameters[3].Keyframes[0];
                action.key = key;
                action.ModifiedKey = new Keyframe(key.key, key.AnchorPoints, key.Interpolation, type);
                action.type = OperatorInterpolationActionType.ModifyAction;
                actions.Add(action);
            }
            this.ModifyFormatterInterpolationPCLE(actions.ToArray(), true);
        }

        /// <summary>
        /// Sorts the clip's stored formatter into one of three slots. Any parameter with keyframes
        /// makes it animated, or on-the-fly if that mode is already selected; no keyframes forces
        /// static mode. Slots that stay empty are filled with default formats (the animated and
        /// on-the-fly ones stay null while the source size is unknown), and each format present is
        /// given the clip duration (RecOut - RecIn).
        /// </summary>
        private void RebuildPanAndZoom()
        {
            // Clip length used as the duration of every format that is present at the end, e.g.
            // RecIn 2 s and RecOut 7 s give 5 s.
            double dFrom = RecOut - RecIn;
            IEffectPropertyHelper pHelper = AppFramework.PublicInterface.Get<IEffectPropertyHelper>();
            // A null result means the clip has no formatter of its own, which sends control to the
            // else branch that clears all three slots.
            IOperatorProperty iop = _track.GetFormatterCustomProperty(_clipIndex);
			
			if (iop != null)
            {
                bool hasKeyframe = false;

                foreach (IParameter p in iop.Parameters)
				{
					if (p.KeyframesEnabled)
					{                    
                    hasKeyframe = true;
					break;
					}
				}

                if (hasKeyframe)
                {                    
                    // A keyframed formatter goes to the on-the-fly slot only if that mode is
                    // already selected; otherwise it forces Animated mode. In both cases the other
                    // slots keep whatever they held from earlier calls.
                    if (_editMode != PanAndZoomEditMode.OnTheFly)
                    {
                        _animatedFormat = iop;                        
                        _editMode = PanAndZoomEditMode.Animated;
                    }
                    else
                    {
                        _onTheFlyFormat = iop;
                    }
                }
                else if (!hasKeyframe)
                {
                    _staticFormat = iop;                    
                    _editMode = PanAndZoomEditMode.Static;
                    RefreshPAZEditMode(false);
                }

                // Runs after the mode is settled, so it sees the final mode rather than the one on
                // entry.
                IsOnTheFlyEditMode(_editMode == PanAndZoomEditMode.OnTheFly);

                OnPropertyChanged("EditMode");

                OnPropertyChanged("CanSmoothInterpolation");
                OnPropertyChanged("TheFormatBag");
			}
            else
            {
                _staticFormat = null;
                _animatedFormat = null;
                _onTheFlyFormat = null;
                _editMode = PanAndZoomEditMode.Static;
                RefreshPAZEditMode(false);
                CurrentFormatterPreset = null;
            }

			if (_staticFormat == null)
			{
				_staticFormat = pHelper.GetDefaultFormat();
			}
			if (_animatedFormat == null)
			{
                // iop is reused here as a scratch variable; the clip's own formatter, if any, has
                // already been stored in a slot.
                iop = pHelper.GetDefaultFormat();
                // GetRects returns null when the source size cannot be read. The animated slot
                // then stays null, which is why the Duration assignments below check for null.
                var rcs = GetRects();
                if (rcs != null && rcs.Length >= 2)                
                {
                    _animatedFormat = iCFS.SetStartEndFrame(iop, rcs[0], rcs[1], 0.0, 0.0, GetCurTimeInterpolation());
                }
			}
            if (_onTheFlyFormat == null)
            {
                iop = pHelper.GetDefaultFormat();
                // GetRects is called again rather than reusing the earlier pair, and its start/end
                // order is random on each call. The animated and on-the-fly defaults can therefore
                // zoom in opposite directions.
                var rcs = GetRects();
                if (rcs != null && rcs.Length >= 2)
                {
                    _onTheFlyFormat =
                                iCFS.SetStartEndFrameOnTheFly(iop, rcs[0], rcs[1], 0.0, 0.0, GetCurTimeInterpolation());
                }
            }

            // Static mode has no motion, so the pan-and-zoom count-down display is switched off.
            if (_editMode == PanAndZoomEditMode.Static)
            {
                IsPAZCountDownOn = false;
            }
            _staticFormat.Duration = (MTime)dFrom;
            if (_animatedFormat != null)
                _animatedFormat.Duration = (MTime)dFrom;
            if (_onTheFlyFormat != null)
                _onTheFlyFormat.Duration = (MTime)dFrom;
            
        }


        /// <summary>
        /// Asks each ExtendedParameterValueProperty in the bag to reload its keyframes and skips
        /// other entries. Does nothing when the bag or its value list is missing.
        /// </summary>
        private void RefreshPAZKeyframe()
        {
            if (_formatOpBag != null && _formatOpBag.TheBag != null && _formatOpBag.TheBag.ValuePropertyList != null)
            {
                for (int i = 0; i < _formatOpBag.TheBag.ValuePropertyList.Count; i++)
                {
                    ExtendedParameterValueProperty val = _formatOpBag.TheBag.ValuePropertyList[i] as ExtendedParameterValueProperty;
                    if (val != null)
                        val.RefreshKeyframes();
                }
            }
        }

        /// <summary>
        /// Builds a default zoom move as two rectangles. rcFull is the full usable frame and rc is
        /// a tighter crop centred in it; both are laid out on a fixed device canvas and returned as
        /// fractions of that canvas (0 to 1) in random order. Returns null when the source has no
        /// IResolution, has no video info at time 0, or lacks either pixel dimension. The source's
        /// real pixel size is used only for the portrait test and the IsStandard check.
        /// </summary>
        private Rect[] GetRects()
        {
            IResolution res = ((IQueryInterface)_source).As<IResolution>();
            if (res == null)
                return null;

            VideoSourceInfo info;
            if (!res.GetVideoSourceInfo((MTime)0.0, out info))
                return null;
            if (!info.VideoFormat.PixelX.HasValue || !info.VideoFormat.PixelY.HasValue)
                return null;

            // Portrait source: taller than it is wide.
            bool bIsLongAspect = info.VideoFormat.PixelY > info.VideoFormat.PixelX;

            bool bIsSD = VideoFormatPresets.IsStandard(info.VideoFormat);
            // The geometry uses a fixed canvas of 640x480 for standard formats and 1280x720
            // otherwise, not the source's own pixel size.
            double dDevWidth = bIsSD ? 640 : 1280;
            double dDevHeight = bIsSD ? 480 : 720;
            Point _sourceCenter = new Point(dDevWidth / 2, dDevHeight / 2);
            // _stayInMiddle equals _sourceCenter, so every shift of the form (_stayInMiddle -
            // centre) below is zero and the rectangles stay centred on the canvas, e.g. (640, 360)
            // for 1280x720.
            Point _stayInMiddle = new Point(_sourceCenter.X, _sourceCenter.Y);

            Rect rcSource = new Rect(0, 0, Convert.ToDouble(dDevWidth), Convert.ToDouble(dDevHeight));

            // auto_speed is fixed at 10, so each "auto_speed < 8" branch below is skipped.
            // rcFull.Left keeps the 2/5 factor and auto_duration keeps 28.
            double auto_speed = 10;

            // The sequence aspect ratio matches the canvas: 640/480 is 4/3 and 1280/720 is 16/9.
            double dSequenceAR = bIsSD ? 4 / 3.0 : 16 / 9.0;

            MRect rc = new MRect();
            MRect rcFull = new MRect();
            if (bIsLongAspect)
            {
                double dSourceWidth = dDevWidth, dSourceHeight = dDevHeight;
                // rcSource is the canvas itself, so dSourceAR is the canvas ratio and width equals
                // dSourceWidth. For 1280x720: width = 720 * 16/9 = 1280, rc.Left = 0, and rc is
                // the whole canvas. rcFull then also comes out as 0,0 to 1280,720.
                double dSourceAR = 1.0 * (rcSource.Right - rcSource.Left) / (rcSource.Bottom - rcSource.Top);
                double width = dSourceHeight * dSourceAR;
                rc.Left = (dSourceWidth - width) / 2;
                rc.Right = dSourceWidth - rc.Left;
                rc.Top = 0;
                rc.Bottom = dSourceHeight;

                rcFull.Left = rc.Left * 2 / 5.0;
                if (auto_speed < 8)
                    rcFull.Left = (auto_speed < 6) ? (rc.Left * 4 / 5.0) : (rc.Left * 3 / 5.0);
                rcFull.Right = dSourceWidth - rcFull.Left;
                rcFull.Top = _stayInMiddle.Y - _sourceCenter.Y;
                rcFull.Bottom = 1.0 * (rcFull.Right - rcFull.Left) / dSourceAR;
                rcFull.Bottom += (_stayInMiddle.Y - _sourceCenter.Y);

                // Moves rcFull vertically to fit within the source height while keeping its
                // height. Only one side is corrected.
                if (rcFull.Top < 0)
                {
                    rcFull.Bottom -= rcFull.Top;
                    rcFull.Top = 0;
                }
                else if (rcFull.Bottom > dSourceHeight)
                {
                    rcFull.Top -= (rcFull.Bottom - dSourceHeight);
                    rcFull.Bottom = dSourceHeight;
                }
            }
            else
            {
                double dSourceFrameAR = 1.0 * dDevWidth / dDevHeight;

                // Ratios within 0.05 of each other count as equal. Since both ratios come from the
                // canvas, the difference is 0 here and rcFull becomes the whole canvas; the two
                // branches below handle a larger mismatch.
                if (dSequenceAR - dSourceFrameAR <= 0.05 && dSequenceAR - dSourceFrameAR >= -0.05)
                {
                    rcFull.Left = 0;
                    rcFull.Right = dDevWidth;
                    rcFull.Top = 0;
                    rcFull.Bottom = dDevHeight;
                }
                else if (dSequenceAR > dSourceFrameAR)
                {
                    // The sequence is wider than the frame: keep the full width, set height =
                    // width / ratio, and centre it vertically (letterbox).
                    double dWidth = dDevWidth;
                    double dHeight = dDevHeight;
                    double dSeqHeight = 1.0 * dWidth / dSequenceAR;
                    rcFull.Top = (dHeight - dSeqHeight) / 2;
                    rcFull.Bottom = dHeight - rcFull.Top;
                    rcFull.Left = 0;
                    rcFull.Right = dWidth;
                }
                else
                {
                    // The sequence is narrower than the frame: keep the full height, set width =
                    // height * ratio, and centre it horizontally (pillarbox).
                    double dWidth = dDevWidth;
                    double dHeight = dDevHeight;
                    double dSeqWidth = 1.0 * dHeight * dSequenceAR;
                    rcFull.Left = (dWidth - dSeqWidth) / 2;
                    rcFull.Right = dWidth - rcFull.Left;
                    rcFull.Top = 0;
                    rcFull.Bottom = dHeight;
                }

                // auto_duration is a percentage of rcFull removed in total, half from each side:
                // 28 trims 14% per edge.
                double auto_duration = 28;
                if (auto_speed < 8)
                    auto_duration = (auto_speed < 6) ? 8 : 16;

                double dHeight1 = rcFull.Bottom - rcFull.Top;
                double dWidth1 = rcFull.Right - rcFull.Left;
                double dCenterX = rcFull.Left + dWidth1 / 2;
                double dCenterY = rcFull.Top + dHeight1 / 2;

                // For 1280x720: Left = 1280*0.14 = 179.2, Top = 720*0.14 = 100.8, Right =
                // 1280*0.86 = 1100.8, Bottom = 720*0.86 = 619.2. The centring shift that follows
                // is zero.
                rc.Left = dWidth1 * (auto_duration / 2) / 100;
                rc.Top = dHeight1 * (auto_duration / 2) / 100;
                rc.Right = dWidth1 * (100 - auto_duration / 2) / 100;
                rc.Bottom = dHeight1 * (100 - auto_duration / 2) / 100;

                rc.Left += _stayInMiddle.X - dCenterX;
                rc.Top += _stayInMiddle.Y - dCenterY;
                rc.Right += _stayInMiddle.X - dCenterX;
                rc.Bottom += _stayInMiddle.Y - dCenterY;

                // Each clamp below moves rc without resizing it, first into the source and then
                // into rcFull, horizontally then vertically. Only one edge per axis is checked in
                // each step.
                if (rc.Left < rcSource.Left)
                {
                    rc.Right -= (rc.Left - rcSource.Left);
                    rc.Left = rcSource.Left;
                }
                else if (rc.Right > rcSource.Right)
                {
                    rc.Left -= (rc.Right - rcSource.Right);
                    rc.Right = rcSource.Right;
                }

                if (rc.Left < rcFull.Left)
                {
                    rc.Right -= (rc.Left - rcFull.Left);
                    rc.Left = rcFull.Left;
                }
                else if (rc.Right > rcFull.Right)
                {
                    rc.Left -= (rc.Right - rcFull.Right);
                    rc.Right = rcFull.Right;
                }

                if (rc.Top < rcSource.Top)
                {
                    rc.Bottom -= (rc.Top - rcSource.Top);
                    rc.Top = rcSource.Top;
                }
                else if (rc.Bottom > rcSource.Bottom)
                {
                    rc.Top -= (rc.Bottom - rcSource.Bottom);
                    rc.Bottom = rcSource.Bottom;
                }

                if (rc.Top < rcFull.Top)
                {
                    rc.Bottom -= (rc.Top - rcFull.Top);
                    rc.Top = rcFull.Top;
                }
                else if (rc.Bottom > rcFull.Bottom)
                {
                    rc.Top -= (rc.Bottom - rcFull.Bottom);
                    rc.Bottom = rcFull.Bottom;
                }
            }

            // Snaps edges down to multiples of 4 horizontally and 2 vertically. Double % keeps
            // fractions, so 179.2 becomes 176, 1100.8 becomes 1100, 100.8 becomes 100 and 619.2
            // becomes 618.
            rc.Left -= rc.Left % 4;
            rc.Right -= rc.Right % 4;
            rc.Top -= rc.Top % 2;
            rc.Bottom -= rc.Bottom % 2;

            rcFull.Left -= rcFull.Left % 4;
            rcFull.Right -= rcFull.Right % 4;
            rcFull.Top -= rcFull.Top % 2;
            rcFull.Bottom -= rcFull.Bottom % 2;

            Rect[] rcArray = new Rect[2];
            // A fresh Random on each call gives a coin flip. When bLittleFirst is true the tight
            // crop comes first and the move zooms out; otherwise it zooms in.
            Random rnSeed = new Random();
            bool bLittleFirst = rnSeed.Next() % 2 == 1;
            if (bLittleFirst)
            {
                // Rect takes x, y, width and height as canvas fractions. The snapped example gives
                // (176/1280, 100/720, 924/1280, 518/720), about (0.1375, 0.139, 0.722, 0.719).
                rcArray[0] = new Rect(rc.Left / dDevWidth, rc.Top / dDevHeight, (rc.Right - rc.Left) / dDevWidth, (rc.Bottom - rc.Top) / dDevHeight);
                rcArray[1] = new Rect(rcFull.Left / dDevWidth, rcFull.Top / dDevHeight, (rcFull.Right - rcFull.Left) / dDevWidth, (rcFull.Bottom - rcFull.Top) / dDevHeight);
            }
            else
            {
                rcArray[0] = new Rect(rcFull.Left / dDevWidth, rcFull.Top / dDevHeight, (rcFull.Right - rcFull.Left) / dDevWidth, (rcFull.Bottom - rcFull.Top) / dDevHeight);
                rcArray[1] = new Rect(rc.Left / dDevWidth, rc.Top / dDevHeight, (rc.Right - rc.Left) / dDevWidth, (rc.Bottom - rc.Top) / dDevHeight);
            }
            return rcArray;
        }

		/// <summary>
		/// Selects the format slot that matches _editMode. Any other mode leaves FormatterProperty
		/// as it was. It then pushes _FormatterProperty into the bag and raises change
		/// notifications for the bag and the property.
		/// </summary>
		private void RebuildEffectEditor_PanAndZoom()
        {
			if (_editMode == PanAndZoomEditMode.Static)
			{
				FormatterProperty = _staticFormat;
			}
			else if (_editMode == PanAndZoomEditMode.Animated)
			{
				FormatterProperty = _animatedFormat;
			}
			else if (_editMode == PanAndZoomEditMode.OnTheFly)
			{
                FormatterProperty = _onTheFlyFormat;
			}
           
            InitOrUpdateFormat(_FormatterProperty);
			OnPropertyChanged("TheFormatBag");
			OnPropertyChanged("FormatterProperty");
		}

        /// <summary>
        /// Does nothing while the model is inactive. The first call builds the bag and wires its
        /// events; later calls only push new values. _isInitFormatOpBag keeps the BagChanged
        /// subscription and the first-preset selection to that first call. Both paths then reapply
        /// the keyframe expand state and refresh the formatter parameter.
        /// </summary>
        public void InitOrUpdateFormat(IOperatorProperty iop)
        {
            if (!this.IsActive)
                return;

            if (_isInitFormatOpBag)
            {
                _formatOpBag.UpdateValues(iop);
            }
            else
            {
                _formatOpBag.Init(iop, 0, true);
                _isInitFormatOpBag = true;

                // To avoid the collapsed plus button displaced after add Keyframe Text box.
                if (_formatOpBag.TheBag != null && _formatOpBag.TheBag.ValuePropertyList != null && _formatOpBag.TheBag.ValuePropertyList.Count > 4 && _formatOpBag.TheBag.ValuePropertyList[4] is ExtendedParameterValueProperty)
                {
                    ExtendedParameterValueProperty studio = _formatOpBag.TheBag.ValuePropertyList[4] as ExtendedParameterValueProperty;
                    studio.IsKeyframesEnabled = false;
                }

                _formatOpBag.BagChanged += OnBagChanged;
                // Removing before adding means that running this block again does not add a second
                // OnPAZSetCustom subscription.
                PAZViewFrame.PAZSetCustomEvent -= OnPAZSetCustom;
                PAZViewFrame.PAZSetCustomEvent += OnPAZSetCustom;
                // Sets the backing field rather than the property, and only FormatterPresets is
                // announced as changed.
                _CurrentFormatterPreset = FormatterPresets[0];
                OnPropertyChanged("FormatterPresets");
            }
            SetValuePropertyKeyframeExpand(_formatOpBag.TheBag, IsKeyframeExpand);
            UpdateFormatterParameter();
        }

        /// <summary>
        /// Always refreshes the bag. A simulated update stops there, so SetPropertyPCLE is only
        /// reached with bSimulate false.
        /// </summary>
        public void UpdateProperty(IOperatorProperty iop, bool bSimulate = false)
        {
            InitOrUpdateFormat(iop);
            if (bSimulate)
                return;
            SetPropertyPCLE(iop, bSimulate);

        }
 
        /// <summary>
        /// Runs only when the track exists and the clip has no formatter custom property. It then
        /// executes, for real (Simulate false), a command that puts this track and clip into Track
        /// edit mode with the TopModule scaler, and refreshes the document.
        /// </summary>
        private void CheckPanAndZoomEffect()
        {
            if (_track == null)
                return;
            IOperatorProperty iop = _track.GetFormatterCustomProperty(ClipIndex);

            if (iop == null)
            {
                // Set Track as Source on Sequence if would have been otherwise Virtual
                ISetFormatterModesCommand cmd = _cmdRegistry.CreateCommand<ISetFormatterModesCommand>();
                if (cmd == null)
                    return;
                cmd.SetEditMode(Braveren.PinnacleServices.SequenceEditMode.Track);
                cmd.SetSequence(_seq.ObjectId);
                cmd.TrackIndex = _trackIndex;
                cmd.ClipIndex = _clipIndex;
                cmd.Simulate = false;
                cmd.ScalerMode = FormatterScalerModes.TopModule;
                CommandSequence.Execute(cmd);
                Document.Refresh();
            }
        }

        private void OnBagChanged(AppFramework.ValuePropertyBase sender, string propertyName)
        {
            if (propertyName != "Visible") // If the Sequence Effect is Virtual and the Trimmer Effect is expanded and then you drag the CTI (not due to deferred PAUZ as of now)
                CheckPanAndZoomEffect();   // then EE will throw up its hands here and look for Track. Stop it here and just set Track as Sequence because we want to enable PAZ on that Track, not default to Sequence

            // Keyframing switched on or off for a whole parameter. The value property is mapped to
            // its parameter IDs, and the clip length (RecOut - RecIn) is passed as the position.
            if (propertyName == "KeyframesEnabled" && sender is ExtendedParameterValueProperty)
            {
                // process keyframe action
                AppFramework.ValuePropertyBase source_valueProperty = (sender as ExtendedParameterValueProperty).ValueProperty;
                OperatorParameterAction action = (sender as ExtendedParameterValueProperty).KeyframesEnabled ? OperatorParameterAction.eUserPropActn_Enable_Keyframe : OperatorParameterAction.eUserPropActn_Disable_Keyframe;
                int[] ids = _formatOpBag.GetPropertyIDs(source_valueProperty);
                OnEffectParametersChanged2(action, RecOut - RecIn, ids);
            }
            else if (propertyName == "Position" && sender is ExtendedParameterValueProperty) // Slider or TextBox. KeyframesState's Position handled internally
            {
                // create request to parameter position event
                Position = (sender as ExtendedParameterValueProperty).Position + RecIn;
				UpdateFormatterParameter();
			}
			else if (propertyName == "ToggleKeyframe" && sender is ExtendedParameterValueProperty)
			{
				object actions;
                object action;
                // Only the actions array is used; the single action returned beside it is ignored.
                _formatOpBag.GetToggleKeyframeAction(sender as ExtendedParameterValueProperty, out actions, out action);
				if (actions is OperatorInterpolationAction[])
				{
					ToggleKeyframe(actions as OperatorInterpolationAction[]);
				}
			}
			else if ((propertyName == "DragKeyframeDelta" || propertyName == "EndDragKeyframe") && sender is ExtendedParameterValueProperty)
			{
				object actions;
                // While a drag is still Changing, commit is false and the command runs simulated
                // and asynchronously. EndDragKeyframe with Changing false commits it.
                _formatOpBag.DealDragKeyframe(propertyName, sender as ExtendedParameterValueProperty, out actions);
                if (actions is OperatorInterpolationAction[])
                    OnEffectParametersChanged(actions as OperatorInterpolationAction[], !sender.Changing);
			}
			else if (propertyName == "CopyKeyframe" && sender is ExtendedParameterValueProperty)
			{
				// Copying only fills the bag's own clipboard; no command is run.
				_formatOpBag.CopyKeyframe(sender as ExtendedParameterValueProperty);
			}
			else if (propertyName == "PasteKeyframe" && sender is ExtendedParameterValueProperty)
			{
                object actions;
                _formatOpBag.PasteKeyframe(sender as ExtendedParameterValueProperty, out actions);
				if (actions is OperatorInterpolationAction[])
				{
					OnEffectParametersChanged(actions as OperatorInterpolationAction[], !sender.Changing);
				}
			}
			else if (propertyName == "CanPasteKeyframe" && sender is ExtendedParameterValueProperty)
			{
				(sender as ExtendedParameterValueProperty).CanPasteKeyframe = _formatOpBag.CanPasteKeyframe(sender as ExtendedParameterValueProperty);
			}
            else // User has moved Slider or TextBox OR Changed a menu option, e.g. Resize Mode
			{
				object actions;
                object oIds;
                // Generic path. The bag returns either an interpolation-action array or one
                // parameter action together with its parameter IDs in oIds.
                _formatOpBag.GetActionsForModifiedProperty(sender, out actions, out oIds);
                if (actions is OperatorInterpolationAction[])
				{
					Dragging = sender.Changing;

					OperatorInterpolationAction[] actionArray = actions as OperatorInterpolationAction[];

					// Runs in this order: CalcParameter may replace keys for the stay-in case,
					// then the helper adjusts for smooth interpolation and for the current edit
					// mode and position, and then the batch is committed with true even while
					// dragging.
					CalcParameter(ref actionArray);
					IPAZHelper helper = AppFramework.PublicInterface.Get<IPAZHelper>();
					helper.CheckOperatorInterpolationActionsForSmooth(actionArray, GetCurTimeInterpolation());
					helper.ChangeOperatorInterpolationActionsForKeyframsMode(EditMode, Position - RecIn, _FormatterParameter,
						FormatterProperty, GetCurTimeInterpolation(), FrameLength, ref actionArray);
					ModifyFormatterInterpolationPCLE(actionArray, true);
				}
				else if (actions is OperatorParameterAction)
				{
                    // Unlike the KeyframesEnabled route, this passes the playhead's clip-relative
                    // position, not the clip length.
                    OnEffectParametersChanged2((OperatorParameterAction)actions, Position - RecIn, oIds as int[]);
				}
			}
		}


		/// <summary>
		/// Acts only when _isStayIn is set. It copies x from any parameter 1 action and y from any
		/// parameter 2 action into pzp, asks PAZCreateActionEvent for actions built from zoom, x, y
		/// and r, and then replaces the key of every incoming action whose ParameterID matches the
		/// first or second returned action.
		/// </summary>
		private void CalcParameter(ref OperatorInterpolationAction[] interpolationActions)
		{
			if (_isStayIn)
			{
				OperatorInterpolationAction[] tempActions = null;
				PZParameter pzp = _FormatterParameter;
				if (interpolationActions != null && interpolationActions.Length > 0)
				{
					for (int i = 0; i < interpolationActions.Count(); i++)
					{
						if (interpolationActions[i].ParameterID == 1)
						{
							ParameterPoint pp = interpolationActions[i].key.key;
							// The cast requires the value to be a TypedParameterValue<double>; any
							// other type throws InvalidCastException.
							pzp.x = ((TypedParameterValue<double>)pp.Value).Value;
						}
						if (interpolationActions[i].ParameterID == 2)
						{
							pzp.y = ((TypedParameterValue<double>)interpolationActions[i].key.key.Value).Value;
						}
                    }
                }
                PAZCreateActionEvent(ref tempActions, pzp.zoom, pzp.x, pzp.y, pzp.r);
                if (tempActions != null && tempActions.Length > 0)
                {
                    if (interpolationActions != null && interpolationActions.Length > 0)
                        for (int i = 0; i < interpolationActions.Count(); i++)
                        {
                            // Both returned actions are read whenever the returned array is
                            // non-empty, so at least two entries are relied on here.
                            if (interpolationActions[i].ParameterID == tempActions[0].ParameterID)
                            {
                                interpolationActions[i].key = tempActions[0].key;
                            }
                            if (interpolationActions[i].ParameterID == tempActions[1].ParameterID)
                            {
                                interpolationActions[i].key = tempActions[1].key;
                            }
                        }
                }
			}
		}


        /// <summary>
        /// The type of the first action decides the path for the whole array. An empty array does
        /// nothing.
        /// </summary>
        private void ToggleKeyframe(OperatorInterpolationAction[] actions)
		{
			if (actions.Length == 0)
				return;

			IPAZHelper helper = AppFramework.PublicInterface.Get<IPAZHelper>();
			if (actions[0].type == OperatorInterpolationActionType.AddNodeAction)
			{
                // An added node exactly at the clip end (time equal to RecOut - RecIn) is
                // committed as it is, without the helper rewrite below.
                if (actions[0].key.key.Time == RecOut - RecIn)
                {
                    ModifyFormatterInterpolationPCLE(actions, true);
                    return;
                }
                // Other add actions are rewritten by the helper against the playhead's
                // clip-relative position before committing. ToArray sends a copy of the rewritten
                // array.
                helper.ChangeOperatorInterpolationActionsForRemoveKeyframe(Position - RecIn, FormatterProperty, ref actions);
				ModifyFormatterInterpolationPCLE(actions.ToArray(), true);
			}
			else
			{
                // Non-add actions get the same smooth check and edit-mode rewrite as the generic
                // path in OnBagChanged.
                helper.CheckOperatorInterpolationActionsForSmooth(actions, GetCurTimeInterpolation());
				helper.ChangeOperatorInterpolationActionsForKeyframsMode(EditMode, Position - RecIn, _FormatterParameter,
					FormatterProperty, GetCurTimeInterpolation(), FrameLength, ref actions);
				ModifyFormatterInterpolationPCLE(actions, true);
			}
		}

		/// <summary>
		/// Ignores an empty array, a missing sequence or track, and tracks whose source categories
		/// are virtual. The snap tolerance is one frame. The command runs only if the context lock
		/// is taken: a commit runs synchronously, while a non-commit runs asynchronously as a
		/// simulation.
		/// </summary>
		private void OnEffectParametersChanged(OperatorInterpolationAction[] actions, bool commit)
        {
			if (actions.Length == 0 || _seq == null || _track == null)
                return;

            if (EffectCollectionHandler.IsTrackSourceCategoriesVirtual(_seq, _trackIndex))
                return;

            IEffectInterpolationCommand command = _cmdRegistry.CreateCommand<IEffectInterpolationCommand>();
            command.EffectId = _track.GetFormatterEffectID(_clipIndex);
            command.SetActions(actions);
            command.KeySnapTolerance = FrameLength;
            command.Simulate = !commit;
            command.EffectDuration = RecOut - RecIn;

			if (CommandSequence.TryLockContext(command, (int)SequenceLockFlags.None))
			{
				if (commit)
					CommandSequence.Execute(command);
				else
					CommandSequence.ExecuteAsync(command);
			}
        }

        /// <summary>
        /// Enabling keyframes goes to EnablePanAndZoomKeyframe, which needs a position. Every other
        /// action is sent without a position, so cur_pos matters only for enabling. A null command
        /// does nothing.
        /// </summary>
        private void OnEffectParametersChanged2(OperatorParameterAction action, MTime cur_pos, int[] parameter_ids)
        {
            if (action == OperatorParameterAction.eUserPropActn_Enable_Keyframe)
            {
                EnablePanAndZoomKeyframe(action, cur_pos, parameter_ids);
                return;
            }

            ICommandRegistry cmd_registry = AppFramework.PublicInterface.Get<ICommandRegistry>();
            IEffectPropertyParameterCommand command = cmd_registry.CreateCommand<IEffectPropertyParameterCommand>();
            if (command != null)
            {
                command.EffectId = _track.GetFormatterEffectID(_clipIndex);
                command.SetAction(action);
                command.SetParameterIDs(parameter_ids);
                command.EffectDuration = RecOut - RecIn;
                command.SyncKeyframes = false;

                if (CommandSequence.TryLockContext(command, (int)SequenceLockFlags.None))
                    CommandSequence.Execute(command);
            }
        }
        
        /// <summary>
        /// Runs the enable command as a sub-command at cur_pos with no lock attempt, then refreshes
        /// the document and reads the formatter again. It then sets every keyframe of the listed
        /// parameters to TCB spatial interpolation with the current time interpolation, committed
        /// as one batch.
        /// </summary>
        private void EnablePanAndZoomKeyframe(OperatorParameterAction parameterAction, MTime cur_pos, int[] parameter_ids)
        {
            ICommandRegistry cmd_registry = AppFramework.PublicInterface.Get<ICommandRegistry>();
            IEffectPropertyParameterCommand command = cmd_registry.CreateCommand<IEffectPropertyParameterCommand>();
            command.EffectId = _track.GetFormatterEffectID(_clipIndex);
            command.SetAction(OperatorParameterAction.eUserPropActn_Enable_Keyframe);
            command.SetParameterIDs(parameter_ids);
            command.EffectDuration = RecOut - RecIn;
            command.SyncKeyframes = false;
            command.SubCommand = true;
            command.SetPosition(cur_pos);
            CommandSequence.Execute(command);

            Document.Refresh();

            IOperatorProperty prop = _track.GetFormatterCustomProperty(_clipIndex);
            List<OperatorInterpolationAction> actions = new List<OperatorInterpolationAction>();

            // get the keyframe list
            // change all existing keyframe to smooth
            foreach (int id in parameter_ids)
            {
                IParameter p = prop.GetParameter(id);
                if (p != null && p.KeyframesEnabled)
                {
                    foreach (Keyframe k in p.Keyframes)
                    {
                        OperatorInterpolationAction action = new OperatorInterpolationAction();
                        action.ParameterID = id;
                        action.type = OperatorInterpolationActionType.ModifyAction;
                        action.key = k;
                        // Unlike UpdateTimeInterpolation, this replaces the spatial interpolation
                        // too (TCB) and covers all keyframes, not just the first.
                        action.ModifiedKey = new Keyframe(k.key, k.AnchorPoints, InterpolationTypes.eInterp_TCB, GetCurTimeInterpolation());

                        actions.Add(action);
                    }
                }
            }
            // update to DB
            ModifyFormatterInterpolationPCLE(actions.ToArray(), true);
        }
    }
}
