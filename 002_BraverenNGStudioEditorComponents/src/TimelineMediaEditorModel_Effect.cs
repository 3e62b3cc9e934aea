/*
 * Connects the timeline media editor model to its effect and transition editors. It configures the
 * transition editor and routes custom-UI, stabilize and morphing requests outward through
 * delegateEvent. It also converts between composite editor controls (EQ bands, white balance) and
 * an operator's separate numeric parameters. Color-picking and selective-color edits record the
 * current document version, protect it, and later purge the versions made since then before
 * removing the protection. Parameter changes become commands that run on CommandSequence only when
 * its context lock is obtained. Timeline and transport changes refresh transition timing, mark
 * properties and audio meters, and waveform data comes from a nearby wave file or a waveform
 * object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Interop;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands.Sequence;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TimelineMediaEditorModel : EditorModel, IMediaEditorKeyframeContentModel
    {
        /// <summary>
        /// Raised by EffectEditor_EffectColorSelectArea when a color-area pick starts, after the
        /// document version is protected and the selected effect is deactivated.
        /// </summary>
        public event EffectColorSelectAreaEventHandler EffectColorSelectArea;

        /// <summary>
        /// Raised by EffectEditor_EffectColorBasicWhiteBalance when a white-balance pick starts,
        /// after the document version is protected and _fxColor[0] is deactivated.
        /// </summary>
        public event EffectColorBasicWhiteBalanceEventHandler EffectColorBasicWhiteBalance;

        /// <summary>
        /// Raised by EffectEditor_ColorHSLAdjust, and only for the "HSLAdjust" property name.
        /// </summary>
        public event ColorHSLAdjustEventHandler ColorHSLAdjust;

        /// <summary>
        /// With no transition editor, the method only clears IsEditSeamlessTransition. Otherwise it
        /// sets keyframes, duration, frame length and stereoscopic environment on the editor before
        /// handing it the transition. A null transition still goes through that setup and ends with
        /// the seamless flag cleared.
        /// </summary>
        protected void EditTransition(ITransition transition)
        {
            if (M_TransitionEditor == null)
            {
                this.IsEditSeamlessTransition = false;
                return;
            }

            ConditionEnvironment conditionEnvironment = new ConditionEnvironment();
            MTime frameLength = (MTime)this.FrameLength;
            conditionEnvironment.Stereoscopic = this.VideoFormat.StereoscopicType.Value;
            this.M_TransitionEditor.AllowKeyframes = EffectModelKeyframeMode.Enabled;
            this.M_TransitionEditor.ExtendedParameters = true;
            this.M_TransitionEditor.Duration = (MTime)this.Duration;
            this.M_TransitionEditor.FrameLength = frameLength;
            this.M_TransitionEditor.Environment = conditionEnvironment;
            this.M_TransitionEditor.TheTransition = transition;
            // Applies the model's current keyframe-expand state to the editor's property bag.
            // TheBag is read after TheTransition has been assigned.
            this.SetValuePropertyKeyframeExpand(this.M_TransitionEditor.TheBag, IsKeyframeExpand);
            // The video-category property identifies the transition type. When its ID equals
            // m_SeamlessTransitionID, editing is handed to SeamlessTransition with the editor's
            // duration.
            IOperatorProperty operatorProperty = (transition == null) ? null : transition.GetProperty(SourceCategories.Video);
            if (operatorProperty != null && m_SeamlessTransitionID == operatorProperty.ID)
            {
                this.SeamlessTransition.Edit(transition, this.CommandSequence, this.M_TransitionEditor.Duration);
                this.IsEditSeamlessTransition = true;
                return;
            }
            this.IsEditSeamlessTransition = false;
        }

        /// <summary>
        /// Returns the effect's object and operator IDs when sender is an effect model with an
        /// effect. Failing that, it returns the transition's IDs. When neither is present it
        /// returns false, with a null objectID and a default operatorID. An effect model wins if
        /// sender implements both interfaces.
        /// </summary>
        private bool GetIDs(object sender, out ID objectID, out OperatorId operatorID)
        {
            IEffectModel effectModel = sender as IEffectModel;
            ITransitionModel transitionModel = sender as ITransitionModel;
            if (effectModel != null && effectModel.TheEffect != null)
            {
                objectID = effectModel.TheEffect.ObjectId;
                operatorID = effectModel.TheEffectProperty.ID;
            }
            else
            {
                if (transitionModel == null || transitionModel.TheTransition == null)
                {
                    objectID = null;
                    operatorID = default(OperatorId);
                    return false;
                }
                objectID = transitionModel.TheTransition.ObjectId;
                operatorID = transitionModel.TheTransitionProperty.ID;
            }
            return true;
        }

        /// <summary>
        /// Writes a property chosen in a custom UI back to the sender's model. It returns false for
        /// a null property, or when sender is neither an effect model nor a transition model. As in
        /// GetIDs, the effect branch is checked first.
        /// </summary>
        private bool ApplyProperty(object sender, IOperatorProperty iOP)
        {
            if (iOP == null)
            {
                return false;
            }
            IEffectModel effect = sender as IEffectModel;
            ITransitionModel transition = sender as ITransitionModel;
            if (effect != null)
            {
                effect.TheEffectProperty = iOP;
            }
            else if (transition != null)
            {
                transition.TheTransitionProperty = iOP;
            }
            else
            {
                return false;
            }
            return true;
        }

        private void OnEffectEditorQueryCustomUI(object sender, EventArgs e)
        {
            ID objectID;
            OperatorId operatorID;
            if (!this.GetIDs(sender, out objectID, out operatorID))
            {
                return;
            }
            // The first active window in Application.Current.Windows becomes the owner whose
            // handle goes into the query args. The main window is used when no window is active.
            Window window = Application.Current.MainWindow;
            foreach (Window openWindow in Application.Current.Windows)
            {
                if (openWindow.IsActive)
                {
                    window = openWindow;
                    break;
                }
            }
            WindowInteropHelper windowInteropHelper = new WindowInteropHelper(window);
            EffectEditorQueryCustomUIArgs effectEditorQueryCustomUIArgs = new EffectEditorQueryCustomUIArgs(objectID, operatorID, windowInteropHelper.Handle);

            // Nothing happens without a delegateEvent handler or an IDesktop service. Studio input
            // is disabled while the handler runs synchronously, then re-enabled after any returned
            // property has been applied.
            if (this.delegateEvent != null)
            {
                IDesktop idesktop = PublicInterface.Get<IDesktop>();
                if (idesktop != null)
                {
                    idesktop.DisableStudio();
                    this.delegateEvent(effectEditorQueryCustomUIArgs);
                    // res is set by the handler; null means nothing was chosen, and the model
                    // stays unchanged.
                    if (effectEditorQueryCustomUIArgs.res != null)
                    {
                        this.ApplyProperty(sender, effectEditorQueryCustomUIArgs.res);
                    }
                    idesktop.EnableStudio();
                }
            }
        }

        private void OnEffectQueryStabilize(object sender, EventArgs e)
        {
            // The stabilize request carries no data, and no result is read back here.
            EffectQueryStabilizeArgs effectsStabilize = new EffectQueryStabilizeArgs();

            if (this.delegateEvent != null)
            {
                this.delegateEvent(effectsStabilize);
            }
        }

        private void OnMorphingTransitionEdit(object sender, EventArgs e)
        {
            // Runs only while a transition is edited. The In/Out choice below follows
            // IsEditTransIn.
            if (this.CurEditEffect != CurEditEffectType.TransitionIn && this.CurEditEffect != CurEditEffectType.TransitionOut)
            {
                return;
            }
            TransitionType transitionType;
            if (this.IsEditTransIn)
            {
                transitionType = TransitionType.FadeIn;
            }
            else
            {
                transitionType = TransitionType.FadeOut;
            }
            // The request names the clip by track and clip index plus the fade direction chosen
            // above.
            MorphingTransitionEditArgs morphingTransitionEditArgs = new MorphingTransitionEditArgs(this.TrackIndex, this.ClipIndex, transitionType);
            if (this.delegateEvent != null)
            {
                this.delegateEvent(morphingTransitionEditArgs);
            }
        }

        /// <summary>
        /// Reacts only to the four navigator and visible-range properties, and only while this
        /// model is active and editing a transition. Transition time is refreshed first, then the
        /// transition properties that depend on it are updated.
        /// </summary>
        private void TimelineModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string propertyName = e.PropertyName;
            if (propertyName != null && (propertyName == "NavigatorStartTime" || propertyName == "NavigatorTimespan" || propertyName == "VisibleStartTime" || propertyName == "VisibleTimespan"))
            {
                if (this.IsActive && (this.CurEditEffect == TimelineMediaEditorModel.CurEditEffectType.TransitionIn || this.CurEditEffect == TimelineMediaEditorModel.CurEditEffectType.TransitionOut))
                {
                    this.RefreshTransitionTime(false);
                    this.UpdateTransitionProperties();
                }
            }
        }

        /// <summary>
        /// MarkIn and MarkOut changes are re-raised together with their clip-relative forms.
        /// "Peaks" builds a two-channel level meter from the first two player peaks. "PeaksFA"
        /// builds a 32-band spectrum. Any other name is ignored. sender is expected to be an
        /// ITransportModel for the peak cases.
        /// </summary>
        private void TransportChanged(object sender, PropertyChangedEventArgs e)
        {
            ITransportModel transportModel = sender as ITransportModel;
            string propertyName = e.PropertyName;
            if (propertyName != null)
            {
                if (propertyName != "MarkIn")
                {
                    if (propertyName != "MarkOut")
                    {
                        if (propertyName == "Peaks")
                        {
                            this.AudioLevels = new AudioMeterLevels(new double[]
                            {
                                transportModel.Player.Peaks[0],
                                transportModel.Player.Peaks[1]
                            });
                            return;
                        }
                        if (propertyName != "PeaksFA")
                        {
                            return;
                        }
                        // The spectrum uses a fixed 32 bands taken from indices 0 to 31 of
                        // Player.Peaks, so that array must hold at least 32 entries when "PeaksFA"
                        // is raised.
                        double[] bands = new double[32];

                        for (int i = 0; i < 32; i++)
                        {
                            double peak = transportModel.Player.Peaks[i];
                            bands[i] = peak + ((peak != 0.0 && peak == bands[i]) ? 0.0001 : 0.0);
                        }
                        this.Spectrum = new AudioMeterLevels(bands);
                        return;
                    }
                    else
                    {
                        this.OnPropertyChanged("MarkOut");
                        this.OnPropertyChanged("MarkOutClipRel");
                    }
                }
                else
                {
                    this.OnPropertyChanged("MarkIn");
                    this.OnPropertyChanged("MarkInClipRel");
                    return;
                }
            }
        }

        /// <summary>
        /// Converts a timeline position to a clip-source position by removing the clip's timeline
        /// start and adding its source mark-in. For example, position 12 with RecIn 10 and MarkIn 3
        /// gives 5.
        /// </summary>
        private MTime GetPosInClip(MTime posInTimeline)
        {
            return posInTimeline - (MTime)this.RecIn + (MTime)this.MarkIn;
        }

        /// <summary>
        /// Looks for a wave file named after the video. First it drops the last 4 characters (the
        /// extension) and appends "_1.wav", so "clip.mp4" becomes "clip_1.wav". If that file is
        /// missing, it drops the last 6 characters and appends "A0.wav", so "clipV0.mp4" becomes
        /// "clipA0.wav". A name shorter than these lengths makes Substring throw.
        /// </summary>
        private void GetWaveData(string VideoFileName)
        {
            WaveStream waveStream = null;
            string path = VideoFileName.Substring(0, VideoFileName.Length - 4) + "_1.wav";
            if (!File.Exists(path))
            {
                path = VideoFileName.Substring(0, VideoFileName.Length - 6) + "A0.wav";
            }
            if (File.Exists(path))
            {
                // A file that cannot be opened as a wave stream is treated like a missing one. The
                // exception is swallowed and WavData keeps its previous value.
                try
                {
                    waveStream = new WaveStream(path);
                }
                catch (Exception)
                {
                }
            }
            if (waveStream == null)
            {
                return;
            }
            // Builds WaveData with 1000 as its second argument, then closes the stream, so
            // WaveData is expected to have read what it needs during construction.
            this.WavData = new WaveData(waveStream, 1000);
            waveStream.Close();
        }

        /// <summary>
        /// Sets WavData from a waveform object, spanning the clip's timeline extent including its
        /// overlaps. A null waveform leaves WavData unchanged. Without a track or source, both
        /// points stay at their default values.
        /// </summary>
        private void GetWaveData(IWavform wf)
        {
            if (wf == null)
            {
                return;
            }
            MTime itemSourceTimelineINPoint = default(MTime);
            MTime itemSourceTimelineOUTPoint = default(MTime);

            if (this._track != null && this._source != null)
            {
                uint clipIndex = this._track.GetClipIndex(this._source.ObjectId);
                MTime overlapIn = this._track.GetOverlapIn(clipIndex);
                MTime overlapOut = this._track.GetOverlapOut(clipIndex);
                // The span runs from RecIn minus overlap-in to RecIn plus duration plus
                // overlap-out, and is rebased to start at zero. For example, RecIn 10, duration 5,
                // overlap-in 1 and overlap-out 2 give a start of 9, an end of 17, and points 0 and
                // 8.
                MTime spanStart = this._track.GetRecIn(clipIndex) - overlapIn;
                MTime spanEnd = this._track.GetRecIn(clipIndex) + this._track.GetDuration(clipIndex) + overlapOut;
                itemSourceTimelineINPoint = (MTime)0.0;
                itemSourceTimelineOUTPoint = spanEnd - spanStart;
            }

            this.WavData = new Wavform2Wavedata(wf, itemSourceTimelineINPoint, itemSourceTimelineOUTPoint);
        }

        /// <summary>
        /// Replaces the editor's default controls for certain operator controls and sets Handled so
        /// the default is not used. Controls that match no case keep the default, because Handled
        /// is not touched.
        /// </summary>
        private void OnEffectEditorDefaultPropCreated(object sender, PropertyCreatedArgs e)
        {
            string controlType = e.ControlDescription.GetAttribute(OperatorXMLTags.UIDesc_Editor_Control_Type);
            string controlDescription = e.ControlDescription.GetAttribute(OperatorXMLTags.UIDesc_Editor_Control_Description);
            if (this.EffectCategories == SourceCategories.Audio)
            {
                // In audio effects every double-valued property gets the "AudioDouble" control.
                // This check comes before the EqBand test, so it takes priority.
                if (e.ValueProperty is ValuePropertyDouble)
                {
                    e.ValueProperty.CustomizedControlType = "AudioDouble";
                    e.Handled = true;
                    return;
                }
                if (controlType == "EqBand")
                {
                    // An EqBand control combines three numeric parameters of one control
                    // description: index 0 is frequency in Hz, index 1 is Q, and index 2 is gain
                    // in dB. OnEffectEditorPropertySetted and OnEffectEditorPropertyQueried rely
                    // on this same index order.
                    ValuePropertyBase frequencyProperty = OperatorPropertyBag.CreateNumericProperty(e.OperatorProperties, e.ControlDescription, "", 0, false, controlDescription);
                    frequencyProperty.Unit = StringTranslator.GetString("MediaEditor_Hz");
                    ValuePropertyBase qProperty = OperatorPropertyBag.CreateNumericProperty(e.OperatorProperties, e.ControlDescription, "", 1, false, controlDescription);
                    ValuePropertyBase gainProperty = OperatorPropertyBag.CreateNumericProperty(e.OperatorProperties, e.ControlDescription, "", 2, false, controlDescription);
                    gainProperty.Unit = StringTranslator.GetString("MediaEditor_dB");
                    e.ValueProperty = new EqBandValueProperty(e.ControlID, e.ControlDescription.name, frequencyProperty, qProperty, gainProperty);
                    e.ValueProperty.Hint = controlDescription;
                    e.Handled = true;
                    return;
                }
            }
            else
            {
                // A white-balance control needs exactly three parameter IDs (Cb, Cr, rotation).
                // Only the default values are kept; min, max and step are overwritten by each call
                // and then ignored.
                if (controlType == "WhiteBalanceControl" && e.ControlDescription.ParameterIDs.Count == 3)
                {
                    double defaultCb;
                    double defaultCr;
                    double defaultRotation;
                    double min;
                    double max;
                    double step;
                    e.OperatorProperties.GetNumericParameterInfo(e.ControlDescription.ParameterIDs[0], out min, out max, out defaultCb, out step);
                    e.OperatorProperties.GetNumericParameterInfo(e.ControlDescription.ParameterIDs[1], out min, out max, out defaultCr, out step);
                    e.OperatorProperties.GetNumericParameterInfo(e.ControlDescription.ParameterIDs[2], out min, out max, out defaultRotation, out step);
                    WhiteBalanceValue whiteBalance = new WhiteBalanceValue(defaultCb, defaultCr, defaultRotation);
                    e.ValueProperty = new WhiteBalanceValueProperty(e.ControlID, e.ControlDescription.name, controlDescription, whiteBalance);
                    e.ValueProperty.NameVisible = false;
                    e.Handled = true;
                    return;
                }
                // The selector variant needs exactly two parameter IDs. Its double defaults are
                // truncated to int for the selector value.
                if (controlType == "WhiteBalanceSelectorControl" && e.ControlDescription.ParameterIDs.Count == 2)
                {
                    double defaultCb;
                    double defaultCr;
                    double min;
                    double max;
                    double step;
                    e.OperatorProperties.GetNumericParameterInfo(e.ControlDescription.ParameterIDs[0], out min, out max, out defaultCb, out step);
                    e.OperatorProperties.GetNumericParameterInfo(e.ControlDescription.ParameterIDs[1], out min, out max, out defaultCr, out step);
                    WhiteBalanceSelectorValue selectorValue = new WhiteBalanceSelectorValue((int)defaultCb, (int)defaultCr);
                    e.ValueProperty = new WhiteBalanceSelectorValueProperty(e.ControlID, e.ControlDescription.name, controlDescription, selectorValue);
                    e.ValueProperty.NameVisible = false;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Synchronizes the composite properties with operator parameters at e.Position. EQ bands
        /// write their three values into parameters 0 to 2. White-balance properties instead read
        /// the interpolated parameter values back into the property value. Other property types
        /// leave Handled unset.
        /// </summary>
        private void OnEffectEditorPropertySetted(object sender, PropertySettedArgs e)
        {
            if (e.ValueProperty is EqBandValueProperty)
            {
                OperatorPropertyBag.SetNumericProperty(e.OperatorProperties, e.ControlDescription.ParameterIDs[0], e.Position, (e.ValueProperty as EqBandValueProperty).ValueFreq);
                OperatorPropertyBag.SetNumericProperty(e.OperatorProperties, e.ControlDescription.ParameterIDs[1], e.Position, (e.ValueProperty as EqBandValueProperty).ValueQ);
                OperatorPropertyBag.SetNumericProperty(e.OperatorProperties, e.ControlDescription.ParameterIDs[2], e.Position, (e.ValueProperty as EqBandValueProperty).ValueGain);
                e.Handled = true;
                return;
            }
            if (e.ValueProperty is WhiteBalanceValueProperty)
            {
                WhiteBalanceValueProperty whiteBalanceValueProperty = e.ValueProperty as WhiteBalanceValueProperty;
                // The casts assume the parameters hold doubles. A different stored type makes the
                // cast null, and reading Value then throws.
                double cb = (e.OperatorProperties.GetParameter(e.ControlDescription.ParameterIDs[0]).InterpolatedValue(e.Position) as TypedParameterValue<double>).Value;
                double cr = (e.OperatorProperties.GetParameter(e.ControlDescription.ParameterIDs[1]).InterpolatedValue(e.Position) as TypedParameterValue<double>).Value;
                ((ValueProperty<WhiteBalanceValue>)whiteBalanceValueProperty).Value.CBCR = new WhiteBalanceValue_CBCR(cb, cr);
                ((ValueProperty<WhiteBalanceValue>)whiteBalanceValueProperty).Value.Rotation = (e.OperatorProperties.GetParameter(e.ControlDescription.ParameterIDs[2]).InterpolatedValue(e.Position) as TypedParameterValue<double>).Value;
                e.Handled = true;
                return;
            }
            if (e.ValueProperty is WhiteBalanceSelectorValueProperty)
            {
                WhiteBalanceSelectorValueProperty whiteBalanceSelectorValueProperty = e.ValueProperty as WhiteBalanceSelectorValueProperty;
                // The selector reads its two parameters as ints, which matches the Int32 values
                // produced in OnEffectEditorPropertyQueried.
                int cb = (e.OperatorProperties.GetParameter(e.ControlDescription.ParameterIDs[0]).InterpolatedValue(e.Position) as TypedParameterValue<int>).Value;
                int cr = (e.OperatorProperties.GetParameter(e.ControlDescription.ParameterIDs[1]).InterpolatedValue(e.Position) as TypedParameterValue<int>).Value;
                ((ValueProperty<WhiteBalanceSelectorValue>)whiteBalanceSelectorValueProperty).Value.CBCR = new WhiteBalanceSelectorValue_CBCR(cb, cr);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Builds the parameter values for a composite property in parameter-ID order. That order
        /// is frequency, Q, gain for EQ; Cb, Cr, rotation as doubles for white balance; and Cb, Cr
        /// as Int32 for the selector.
        /// </summary>
        private void OnEffectEditorPropertyQueried(object sender, PropertyQueriedArgs e)
        {
            if (e.ValueProperty is EqBandValueProperty)
            {
                e.ValuesList = new List<ParameterValue>();
                e.ValuesList.Add(OperatorPropertyBag.NumericValuePropertyToParameterValue((e.ValueProperty as EqBandValueProperty).ValueFreq));
                e.ValuesList.Add(OperatorPropertyBag.NumericValuePropertyToParameterValue((e.ValueProperty as EqBandValueProperty).ValueQ));
                e.ValuesList.Add(OperatorPropertyBag.NumericValuePropertyToParameterValue((e.ValueProperty as EqBandValueProperty).ValueGain));
                e.Handled = true;
                return;
            }
            if (e.ValueProperty is WhiteBalanceValueProperty)
            {
                WhiteBalanceValueProperty whiteBalanceValueProperty = e.ValueProperty as WhiteBalanceValueProperty;
                e.ValuesList = new List<ParameterValue>();
                e.ValuesList.Add(new TypedParameterValue<double>(ParameterType.eParmType_Double, ((ValueProperty<WhiteBalanceValue>)whiteBalanceValueProperty).Value.CB));
                e.ValuesList.Add(new TypedParameterValue<double>(ParameterType.eParmType_Double, ((ValueProperty<WhiteBalanceValue>)whiteBalanceValueProperty).Value.CR));
                e.ValuesList.Add(new TypedParameterValue<double>(ParameterType.eParmType_Double, ((ValueProperty<WhiteBalanceValue>)whiteBalanceValueProperty).Value.Rotation));
                e.Handled = true;
                return;
            }
            if (e.ValueProperty is WhiteBalanceSelectorValueProperty)
            {
                WhiteBalanceSelectorValueProperty whiteBalanceSelectorValueProperty = e.ValueProperty as WhiteBalanceSelectorValueProperty;
                e.ValuesList = new List<ParameterValue>();
                e.ValuesList.Add(new TypedParameterValue<int>(ParameterType.eParmType_Int32, ((ValueProperty<WhiteBalanceSelectorValue>)whiteBalanceSelectorValueProperty).Value.CB));
                e.ValuesList.Add(new TypedParameterValue<int>(ParameterType.eParmType_Int32, ((ValueProperty<WhiteBalanceSelectorValue>)whiteBalanceSelectorValueProperty).Value.CR));
                e.Handled = true;
            }
        }

        /// <summary>
        /// A three-step exchange that shares _colorBeginDocumentVersion. The start step protects
        /// the current version and deactivates the selected effect before forwarding. The revert
        /// step reactivates the effect. The complete step reactivates it, purges versions made
        /// since the start, and removes the protection. Complete must follow start, and only one
        /// color session can be open at a time, because EffectEditor_EffectColorBasicWhiteBalance
        /// uses the same field.
        /// </summary>
        private void EffectEditor_EffectColorSelectArea(object sender, EffectColorSelectAreaEventArgs e)
        {
            if (e.PropertyName == "ColorSelectArea")
            {
                _colorBeginDocumentVersion = this.Document.DocumentVersion;
                this.Document.SetVersionProtection(_colorBeginDocumentVersion, true);

                FxEffect[SelectedEffectIdx].IsActive = false;
                if (this.EffectColorSelectArea != null)
                {
                    this.EffectColorSelectArea(sender, e);
                }
            }
            else if (e.PropertyName == "ColorSelectAreaRevertIsActiveChange")
            {
                FxEffect[SelectedEffectIdx].IsActive = true;
            }
            else if (e.PropertyName == "CompleteColorSelectArea")
            {
                FxEffect[SelectedEffectIdx].IsActive = true;
                Document.PurgeBetween(_colorBeginDocumentVersion, Document.DocumentVersion);
                Document.SetVersionProtection(_colorBeginDocumentVersion, false);
            }
        }

        /// <summary>
        /// Follows the same start, revert and complete steps as the color-area pick. It always
        /// targets _fxColor[0] rather than the selected effect.
        /// </summary>
        private void EffectEditor_EffectColorBasicWhiteBalance(object sender, EffectColorBasicWhiteBalanceEventArgs e)
        {
            if (e.PropertyName == "ColorBasicWhiteBalance")
            {
                _colorBeginDocumentVersion = this.Document.DocumentVersion;
                this.Document.SetVersionProtection(_colorBeginDocumentVersion, true);
                _fxColor[0].IsActive = false;
                if (this.EffectColorBasicWhiteBalance != null)
                {
                    this.EffectColorBasicWhiteBalance(sender, e);
                }
            }
            else if (e.PropertyName == "ColorBasicWhiteBalanceRevertIsActiveChange")
            {
                _fxColor[0].IsActive = true;
            }
            else if (e.PropertyName == "CompleteColorBasicWhiteBalance")
            {
                _fxColor[0].IsActive = true;

                Document.PurgeBetween(_colorBeginDocumentVersion, Document.DocumentVersion);
                this.Document.SetVersionProtection(_colorBeginDocumentVersion, false);
            }
        }

        private void EffectEditor_ColorHSLAdjust(object sender, ColorHSLAdjustEventArgs e)
        {
            if (e.PropertyName == "HSLAdjust")
            {
                if (this.ColorHSLAdjust != null)
                {
                    this.ColorHSLAdjust(sender, e);
                }
            }
        }

        /// <summary>
        /// Runs a whole add-another-color or delete edit between a protected version and a purge,
        /// so its commands leave no intermediate document versions. Deletes are applied before key
        /// additions, and interpolation actions run last.
        /// </summary>
        private void EffectEditor_SelectiveColorAdjust(object sender, EffectSelectiveColorEventArgs e)
        {
            _addAnotherColorAndDeleteBeginDocumentVersion = this.Document.DocumentVersion;
            this.Document.SetVersionProtection(_addAnotherColorAndDeleteBeginDocumentVersion, true);

            object interpolationActions;
            object addKeyIds;
            object deleteIds;
            this.EffectEditor.EffectPropertyBag.GetActionsForAddAnotherColorAndDelete(e.ValueProperty, e.PropertyName, out interpolationActions, out addKeyIds, out deleteIds);

            // Both parameter commands use time zero as the position, though only ADD_KEY uses it.
            // If the bag's output is not an int[], the "as" cast passes null as the ID list.
            this.OnEffectParametersChangedForEffect2(OperatorParameterAction.DELETE, new MTime(0.0), deleteIds as int[]);
            this.OnEffectParametersChangedForEffect2(OperatorParameterAction.ADD_KEY, new MTime(0.0), addKeyIds as int[]);
            if (interpolationActions is OperatorInterpolationAction[])
            {
                // The interpolation is committed only once the property has stopped changing;
                // while it is still changing the command runs as a simulation.
                OnEffectParametersChangedForEffect(interpolationActions as OperatorInterpolationAction[], !e.ValueProperty.Changing);
            }
            Document.PurgeBetween(_addAnotherColorAndDeleteBeginDocumentVersion, Document.DocumentVersion);
            this.Document.SetVersionProtection(_addAnotherColorAndDeleteBeginDocumentVersion, false);
        }

        /// <summary>
        /// Builds an interpolation command for the edited effect. Keys snap within one frame, and
        /// the effect duration is RecOut minus RecIn, so RecIn 2 and RecOut 7 give 5. Nothing runs
        /// if the action list is empty, the sequence or track is missing, or the context lock is
        /// not obtained.
        /// </summary>
        private void OnEffectParametersChangedForEffect(OperatorInterpolationAction[] actions, bool commit)
        {
            if (actions.Length == 0 || this._seq == null || this._track == null)
            {
                return;
            }
            ICommandRegistry commandRegistry = PublicInterface.Get<ICommandRegistry>();
            IEffectInterpolationCommand effectInterpolationCommand = commandRegistry.CreateCommand<IEffectInterpolationCommand>();
            effectInterpolationCommand.EffectId = this.EffectEditor.TheEffect.ObjectId;
            effectInterpolationCommand.SetActions(actions);
            effectInterpolationCommand.KeySnapTolerance = (MTime)this.FrameLength;
            effectInterpolationCommand.Simulate = !commit;
            effectInterpolationCommand.SyncKeyframes = false;
            effectInterpolationCommand.EffectDuration = (MTime)(this.RecOut - this.RecIn);
            // TryLockContext is called with 0, and the command is dropped when the lock is not
            // obtained. A commit runs synchronously through Execute; a simulation goes through
            // ExecuteAsync.
            if (this.CommandSequence.TryLockContext(effectInterpolationCommand, 0))
            {
                if (commit)
                {
                    this.CommandSequence.Execute(effectInterpolationCommand);
                    return;
                }
                this.CommandSequence.ExecuteAsync(effectInterpolationCommand, null, null);
            }
        }

        /// <summary>
        /// Builds a single parameter command (add key or delete) for the edited effect's parameter
        /// IDs, with keyframes not synced. Nothing runs if the sequence or track is missing, the
        /// registry returns no command, or the context lock is not obtained.
        /// </summary>
        private void OnEffectParametersChangedForEffect2(OperatorParameterAction action, MTime cur_pos, int[] parameter_ids)
        {
            if (this._seq == null || this._track == null)
            {
                return;
            }
            ICommandRegistry commandRegistry = PublicInterface.Get<ICommandRegistry>();
            IEffectPropertyParameterCommand effectPropertyParameterCommand = commandRegistry.CreateCommand<IEffectPropertyParameterCommand>();
            if (effectPropertyParameterCommand == null)
            {
                return;
            }
            effectPropertyParameterCommand.EffectId = this.EffectEditor.TheEffect.ObjectId;
            effectPropertyParameterCommand.SetAction(action);
            effectPropertyParameterCommand.SetParameterIDs(parameter_ids);
            effectPropertyParameterCommand.EffectDuration = (MTime)(this.RecOut - this.RecIn);
            effectPropertyParameterCommand.SyncKeyframes = false;
            // Only key additions need a position; a delete acts on the parameter IDs alone.
            if (action == OperatorParameterAction.ADD_KEY)
            {
                effectPropertyParameterCommand.SetPosition(cur_pos);
            }
            if (this.CommandSequence.TryLockContext(effectPropertyParameterCommand, 0))
            {
                this.CommandSequence.Execute(effectPropertyParameterCommand);
            }
        }
    }
}
