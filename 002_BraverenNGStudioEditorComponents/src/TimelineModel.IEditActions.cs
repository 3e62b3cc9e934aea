/*
 * Adds timeline editing actions to the TimelineModel partial class; most of them build a command
 * object, fill it from the current Sequence, and hand it to ExecuteCommand or the CommandSequence.
 * Audio ducking reads the samples of a chosen main track and turns them into begin/end time items.
 * It then writes volume keyframes onto the clips of the other eligible tracks. Panorama view
 * editing finds the effect on the clip under the scrubber and parses its parameter XML into
 * PreviewContentControlModel. It applies the user's pan, tilt and field-of-view deltas and sends a
 * simulated interpolation command. Other helpers nudge the selection, change clip property
 * effects, check a 3D title install in the registry, and resolve mark types.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands.Sequence;
using Braveren.PinnacleServices.Serialization;
using Braveren.PinnacleServices.Commands;
using Braveren.PinnacleServices.AssetWatcherService;
using Braveren.PinnacleServices.Storage;
using Braveren.NGStudio.JohanssonTools;
using Braveren.NGStudio.EditorComponents.MediaBrowserComponents;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.AppFramework;
using Braveren.PinnacleServices.Storage.BasicAsset;
using System.Windows;
using System.Globalization;
using System.Collections;
using Braveren.PinnacleServices.Utility;
using System.Xml;
using System.Windows.Controls;
using Braveren.NGStudio.EditorComponents.Util;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TimelineModel : SequenceModel, ITimelineModel, IModel, IEditActions, ICommandSequenceHolder, INestedObjectEditorHost, IStuffInsert, IVolumeOperator, INotifyPropertyChanged, IResolutionSettings
    {
        /// <summary>
        /// Static, so the mark mode flag and the current mark in/out values are shared by every
        /// TimelineModel instance rather than held per timeline.
        /// </summary>
        public static bool isMarkMode = false;
        public static double curMarkIn = 0;
        public static double curMarkOut = 0;
   
        /// <summary>
        /// One span produced from the main track's samples, held as timeline begin and end times;
        /// the keyframe loop compares these directly against each target clip's timeline mark in
        /// and mark out.
        /// </summary>
        private struct AudioDuckingTimeItem
        {
            public MTime tmbg;   //begin  time
            public MTime tmed;   //end  time
            public AudioDuckingTimeItem(MTime Tmbg, MTime Tmed)
            {
                tmbg = Tmbg;
                tmed = Tmed;
            }
        };

        /// <summary>
        /// Builds and runs one ducking command for the given sequence; it returns early when the
        /// model has no sequence or the event names a different one, so events for other timelines
        /// are ignored.
        /// </summary>
        internal void OnAudioDuckingEvent(int DuckingLevel, int Sensitivity, double Attack, double Decay, double StartShift, double EndShift, uint MainTrackIndex, ISequence ADSequence, bool IsApplyToSelectedClips)
        {
            if ((Sequence == null) || (ADSequence != Sequence))
            {
                return;
            }
            // Keeps the index as the caller gave it, counted among non-audio-category tracks only,
            // because MainTrackIndex itself is overwritten with the absolute track index once the
            // matching track is found.
            _AudioDuckingLastMasterTrack = (int)MainTrackIndex;
            //根据设置的noiseGate进行加工
            Sensitivity = 100 - Sensitivity;//reverse the noiseGate value
            
            uint ntrackcnt = Sequence.GetTrackCount();//the number of count
            ITrack tarck2 = null;
            uint nCount1 = 0;
            uint i, j;

            //first: get track
            for (i = 0; i < ntrackcnt; ++i)
            {
                // Counts only tracks whose category is not Audio: with tracks [audio, other,
                // other] and MainTrackIndex 1, track 0 is skipped, track 1 raises nCount1 to 1,
                // and track 2 is chosen with MainTrackIndex rewritten to 2.
                if (Sequence.GetTrackSourceCategories(i) != SourceCategories.Audio)
                {
                    if (nCount1 == MainTrackIndex)
                    {
                        tarck2 = Sequence.GetTrack(i);
                        MainTrackIndex = i;
                        break;
                    }
                    else
                    {
                        nCount1++;
                    }
                }
            }
            // No track matched the requested position, so nothing is ducked and no command is
            // created.
            if (tarck2 == null)
            {
                return;
            }

            // second: get AudioDuckingTimeItem list
            uint nclipcnt = tarck2.GetClipCount();
            List<AudioDuckingTimeItem> itemlist = new List<AudioDuckingTimeItem>();
            for (j = 0; j < nclipcnt; ++j)
            {
                IBaseClip baseclip = tarck2.GetClip(j);
                // Each clip of the main track is read as a waveform source; clips whose ducking
                // samples cannot be fetched are skipped and contribute no time items.
                Wavform2Wavedata wav = new Wavform2Wavedata((IWavform)baseclip.As<ISource>());
                WaveFormat tmpwf = new WaveFormat();
                if (!wav.GetAudioDuckingSamples(ref tmpwf, 0, 0))
                {
                    continue;
                }
                // Copies every channel buffer into a fresh jagged array, so the noise removal,
                // which receives it by ref, works on its own bytes rather than on the buffers held
                // by wav.
                byte[][] bytearray = new byte[wav.m_pSamples.m_pSamples.Count<byte[]>()][];
                for (int nchanl = 0; nchanl < wav.m_pSamples.m_pSamples.Count<byte[]>(); nchanl++)
                {
                    bytearray[nchanl] = new byte[wav.m_pSamples.m_pSamples[nchanl].Count<byte>()];
                    System.Array.Copy(wav.m_pSamples.m_pSamples[nchanl], 0, bytearray[nchanl], 0, wav.m_pSamples.m_pSamples[nchanl].Count<byte>());
                }
                // Bytes per sample is the bit depth divided by 8, so 16-bit gives 2; the reversed
                // sensitivity is passed as the noise gate level, e.g. an input of 30 arrives as
                // 70.
                if (RemoveNoise(ref bytearray, (int)tmpwf.nChannels, (int)tmpwf.wBitsPerSample / 8, Sensitivity) == false)
                {//if failed, used original value
                    continue;
                }
                //e_HILO_AB_TAG index 1 is end mark
                GetAudioDuckingTimeItemFromSamples(bytearray, tarck2.GetClipTime(j, (int)e_HILO_AB_TAG.TT_MARK_IN), itemlist, tmpwf, (double)tarck2.GetMarkIn(j), (double)tarck2.GetMarkOut(j), (double)baseclip.ClipOut, Attack, Decay, StartShift, EndShift);
            }

            IEditActionResult result = EditActionResultBase.ErrorResult; // assume error

            // One command carries the keyframes for all target clips, so the whole ducking pass
            // runs as a single command.
            ISequenceAudioDuckingCommand CreateDuckCmd = CreateCommand<ISequenceAudioDuckingCommand>();
            List<DuckingItem> DuckItemlist = new List<DuckingItem>();
            double MinVol = -56;
            double MaxVol = 12;
            // Maps 0 dB within the -56..12 dB range onto a 0..1 volume: 56 / 68 gives about 0.8235
            // as the normal level; a ducked level is that times (1 - DuckingLevel/100), so a
            // DuckingLevel of 50 gives about 0.4118.
            double Levelfactor = -MinVol/(MaxVol-MinVol);
            // convert dB to 0~1   value = -MinVol/(Max-Min)
            for (i = 0; i < ntrackcnt; ++i)
            {
                // Target tracks exclude the main track itself, protected tracks, and tracks whose
                // category is Audio.
                if (i == MainTrackIndex)
                {
                    continue;
                }
                if (Sequence.IsTrackProtected(i))
                {
                    continue;
                }
                if (Sequence.GetTrackSourceCategories(i) == SourceCategories.Audio)
                {
                    continue;
                }
                //Step 2: GetAudioTransparency
                ITrack srctrack= Sequence.GetTrack(i);
                nclipcnt = srctrack.GetClipCount();
                for (j = 0; j < nclipcnt; ++j)
                {
                    // When applying to selected clips only, unselected clips are skipped;
                    // otherwise every clip on the track gets a DuckingItem, even one that ends up
                    // with no keyframes.
                    if(! srctrack.IsSelected(j) && IsApplyToSelectedClips)
                    {
                        continue;
                    }
                    // Identifies the target by track and clip index, so these indexes must still
                    // match the sequence when the command runs.
                    DuckingItem duckitem = new DuckingItem();
                    duckitem.uTrackIndex = i;
                    duckitem.uClipIndex = j;
                    duckitem.TimeValueList = new List<DuckingTimeAndValue>();
                    
                    IBaseClip curbaseitem = srctrack.GetClip(j);
                    MTime markin = srctrack.GetMarkIn(j);
                    DuckingTimeAndValue tmpduckvalue;
                    // The break below stops at the first item starting at or after the clip's
                    // timeline mark out, so items are all visited only when itemlist is in
                    // ascending begin order.
                    foreach (AudioDuckingTimeItem item in itemlist)
                    {
                        tmpduckvalue = new DuckingTimeAndValue();
                        if (item.tmbg >= srctrack.GetClipTime(j, (int)e_HILO_AB_TAG.TT_MARK_OUT))
                        {
                            break;
                        }
                        // Items ending at or before the clip's timeline mark in do not overlap it
                        // and are passed over.
                        if (item.tmed <= srctrack.GetClipTime(j, (int)e_HILO_AB_TAG.TT_MARK_IN))
                        {
                            continue;
                        }
                        //begin ======== correct item according the curritem mark ================
                        if (item.tmbg >= srctrack.GetClipTime(j, (int)e_HILO_AB_TAG.TT_MARK_IN))
                        { // begin < item begin
                            // Converts a timeline time to the clip's source time by subtracting
                            // the clip's timeline mark in and adding its source mark in: a clip at
                            // 10 s with source mark in 2 s and a span starting at 12 s gives 4 s.
                            tmpduckvalue.position = (double)(item.tmbg - srctrack.GetClipTime(j, (int)e_HILO_AB_TAG.TT_MARK_IN) + markin);
                            tmpduckvalue.volume = Levelfactor;//set default value
                            duckitem.TimeValueList.Add(tmpduckvalue);
                            // Ramps down after the span begins: a full-level key sits at the begin
                            // and a ducked key one attack later, with the attack floored at
                            // MinKeyFrameSpan so the two keys never coincide.
                            double AttScale = Math.Max(MinKeyFrameSpan, Attack);
                            tmpduckvalue.position = (double)(item.tmbg + (MTime)(AttScale) - srctrack.GetClipTime(j, (int)e_HILO_AB_TAG.TT_MARK_IN) + markin);
                            tmpduckvalue.volume = Levelfactor - Levelfactor * DuckingLevel / 100;
                            duckitem.TimeValueList.Add(tmpduckvalue);
                        }
                        if (item.tmed <= srctrack.GetClipTime(j, (int)e_HILO_AB_TAG.TT_MARK_OUT))
                        {//end > mark out
                            // Mirrors the start: a full-level key sits at the span end and a
                            // ducked key one decay earlier, with the decay floored at
                            // MinKeyFrameSpan, so the volume is back to normal by the end.
                            tmpduckvalue.position = (double)(item.tmed - srctrack.GetClipTime(j, (int)e_HILO_AB_TAG.TT_MARK_IN) + markin);
                            tmpduckvalue.volume = Levelfactor;
                            duckitem.TimeValueList.Add(tmpduckvalue);

                            double Decscale = Math.Max(MinKeyFrameSpan, Decay);

                            tmpduckvalue.position = (double)(item.tmed - srctrack.GetClipTime(j, (int)e_HILO_AB_TAG.TT_MARK_IN) - (MTime)(Decscale) + markin);
                            tmpduckvalue.volume = Levelfactor - Levelfactor * DuckingLevel / 100;
                            duckitem.TimeValueList.Add(tmpduckvalue);

                        }
                        // A span covering the whole clip adds ducked keys at the clip's source
                        // start and at that start plus the clip's timeline length, holding the
                        // duck across the clip.
                        if (item.tmbg <= srctrack.GetClipTime(j, (int)e_HILO_AB_TAG.TT_MARK_IN) && item.tmed >= srctrack.GetClipTime(j, (int)e_HILO_AB_TAG.TT_MARK_OUT))
                        {//mark begin & end both in duck beat
                            tmpduckvalue.position = (double)(0 + markin);
                            tmpduckvalue.volume = Levelfactor - Levelfactor * DuckingLevel / 100;
                            duckitem.TimeValueList.Add(tmpduckvalue);

                            tmpduckvalue.position = (double)((MTime)((srctrack.GetClipTime(j, (int)e_HILO_AB_TAG.TT_MARK_OUT) - srctrack.GetClipTime(j, (int)e_HILO_AB_TAG.TT_MARK_IN))) + markin);
                            tmpduckvalue.volume = Levelfactor - Levelfactor * DuckingLevel / 100;
                            duckitem.TimeValueList.Add(tmpduckvalue);
                        }
                    }
                    DuckItemlist.Add(duckitem);
                }
            }

            // The command receives the sequence, the current edit mode and the collected items
            // before it is executed through ExecuteCommand.
            CreateDuckCmd.SetSequence(GetSequence());
            CreateDuckCmd.SetEditMode(EditMode);
            CreateDuckCmd.DuckingItemList = DuckItemlist;
            result.CanDo = ExecuteCommand(CreateDuckCmd, false, false);    ;

            return;
        }
        /// <summary>
        /// Scans tracks in index order and returns the first clip lying in the one-frame window
        /// starting at ScrubberTime; when no track has a clip there, it outputs null and
        /// uint.MaxValue and returns false.
        /// </summary>
        private bool GetTimeLineCurClip(out ITrack clipTrack, out uint clipIndex)
        {
            if (Sequence != null)
            {
                uint trackCount = Sequence.GetTrackCount();
                for (uint i = 0; i < trackCount; i++)
                {
                    ITrack track = Sequence.GetTrack(i);
                    if (track != null)
                    {
                        uint clipCount = track.GetClipCount();
                        uint endClipIndex;
                        uint startClipIndex;
                        track.GetRange(ScrubberTime, ScrubberTime + FrameLength, out startClipIndex, out endClipIndex);
                        // GetRange gives a start/end index pair; a non-empty pair whose start is a
                        // valid clip index means a clip sits under the scrubber.
                        if (startClipIndex < endClipIndex && startClipIndex < clipCount)
                        {
                            clipTrack = track;
                            clipIndex = startClipIndex;
                            return true;
                        }
                    }
                }
            }
            clipTrack = null;
            clipIndex = uint.MaxValue;
            return false;
        }

        private IEffectCollection GetClipEffectCollection(ITrack track, uint clipIndex)
        {
            // Returns null when there is no track or the index is past the last clip, as with the
            // uint.MaxValue from a failed lookup.
            if (track != null && clipIndex < track.GetClipCount())
            {
                return track.GetClipEffects(clipIndex);
            }
            return null;
        }

        private IEffect GetPanoramaViewEffect()
        {
            // Looks for the panorama view effect, identified by a fixed operator GUID, on the clip
            // under the scrubber. Along the way it stores that clip's duration in
            // _curClipDuration, which UpdatePanoramaViewEffectParameters later passes to the
            // command.
            ITrack clipTrack;
            uint clipIndex;
            if (GetTimeLineCurClip(out clipTrack, out clipIndex))
            {
                IEffectCollection clipEffectCollection = GetClipEffectCollection(clipTrack, clipIndex);
                _curClipDuration = clipTrack.GetDuration(clipIndex);
                if (clipEffectCollection == null)
                {
                    return null;
                }
                for (int i = 0; i < clipEffectCollection.Count; i++)
                {
                    IOperatorProperty property = clipEffectCollection[i].GetProperty(clipEffectCollection[i].Categories);
                    if (property != null && property.ID.Operator.Equals(new Guid("{DE117428-A3E9-4BC8-A446-1DD8DB62B986}")))
                    {
                        return clipEffectCollection[i];
                    }
                }
            }
            return null;
        }

        private double GetPan(double value, double x, double min, double max)
        {
            // Adds a fifth of the horizontal delta and wraps once around the range: with min -180
            // and max 180, a value of 170 plus x of 100 gives 190, which wraps to -170, and -190
            // wraps to 170.
            double pan = value + x * 0.2;
            if (pan > max)
            {
                pan = pan - max + min;
            }
            else if (pan < min)
            {
                pan = max + (pan - min);
            }
            return pan;
        }

        private double GetTilt(double value, double y, double min, double max)
        {
            // Adds a tenth of the vertical delta and clamps rather than wraps: 80 plus 200 gives
            // 100, which is clamped to a max of 90.
            double tilt = value + y * 0.1;
            tilt = Math.Min(tilt, max);
            return Math.Max(tilt, min);
        }

        private double GetFov(double value, double angle, double min, double max)
        {
            // Adds the angle delta unscaled and clamps the result to [min, max].
            double fov = value + angle;
            fov = Math.Min(fov, max);
            return Math.Max(fov, min);
        }

        private void AnalyticalEffectXML(XmlDocument xmlDoc)
        {
            if (xmlDoc == null)
            {
                return;
            }
            // Expects a root element named Property whose children are the effect's parameter
            // nodes; each child is passed to GetPanoramaViewEffectParameter in document order.
            XmlNode propertyNode = xmlDoc.SelectSingleNode("Property");
            XmlNodeList childNodes = propertyNode.ChildNodes;
            IEnumerator enumerator = childNodes.GetEnumerator();
            while (enumerator.MoveNext())
            {
                XmlNode parameterNode = (XmlNode)enumerator.Current;
                GetPanoramaViewEffectParameter(parameterNode);
            }
        }

        private double ConvertStringToDouble(string str)
        {
            double result;
            // Parses with en-US culture and NumberStyles.Any, so "1,234.5" reads as 1234.5; any
            // unparseable text yields 0, which cannot be told apart from a real zero.
            if (double.TryParse(str, NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out result))
            {
                return result;
            }
            return 0;
        }

        private void GetPanoramaViewEffectParameter(XmlNode xml)
        {
            if (xml == null)
            {
                return;
            }
            // Routes a parameter node by its id attribute: 0 is pan, 1 is tilt and 2 is field of
            // view, each supplying min, max and the current value to PreviewContentControlModel;
            // other ids are ignored.
            if (xml.Attributes["id"].Value == "0")
            {
                PreviewContentControlModel.MinPan = ConvertStringToDouble(xml.Attributes["min"].Value);
                PreviewContentControlModel.MaxPan = ConvertStringToDouble(xml.Attributes["max"].Value);
                PreviewContentControlModel.Pan = ConvertStringToDouble(xml.Attributes["value"].Value);
            }
            else if (xml.Attributes["id"].Value == "1")
            {
                PreviewContentControlModel.MinTilt = ConvertStringToDouble(xml.Attributes["min"].Value);
                PreviewContentControlModel.MaxTilt = ConvertStringToDouble(xml.Attributes["max"].Value);
                PreviewContentControlModel.Tilt = ConvertStringToDouble(xml.Attributes["value"].Value);
            }
            else if (xml.Attributes["id"].Value == "2")
            {
                PreviewContentControlModel.MinFov = ConvertStringToDouble(xml.Attributes["min"].Value);
                PreviewContentControlModel.MaxFov = ConvertStringToDouble(xml.Attributes["max"].Value);
                PreviewContentControlModel.Fov = ConvertStringToDouble(xml.Attributes["value"].Value);
            }
        }

        private OperatorInterpolationAction[] CreatePanoramaViewEffectActions(double pan, double tilt, double fov)
        {
            // Builds three Set actions at time zero, one per panorama parameter, so all three
            // values are written as a single keyframe at the effect's start.
            OperatorInterpolationAction[] actions = new OperatorInterpolationAction[]
            {
                default(OperatorInterpolationAction),
                default(OperatorInterpolationAction),
                default(OperatorInterpolationAction)
            };
            for (int i = 0; i < 3; i++)
            {
                actions[i].type = OperatorInterpolationActionType.Set;
            }
            MTime keyframeTime = MTime.Zero;
            actions[0].ParameterID = (int)PanoramaViewEffectParameter.Pan;
            actions[0].key = new Keyframe(
                new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, pan), keyframeTime), null,
                InterpolationTypes.Default, TimeInterpolation.Default);
            actions[1].ParameterID = (int)PanoramaViewEffectParameter.Tilt;
            actions[1].key = new Keyframe(
                new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, tilt), keyframeTime), null,
                InterpolationTypes.Default, TimeInterpolation.Default);
            actions[2].ParameterID = (int)PanoramaViewEffectParameter.Fov;
            actions[2].key = new Keyframe(
                new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, fov), keyframeTime), null,
                InterpolationTypes.Default, TimeInterpolation.Default);
            return actions;
        }

        public bool ContainPanoramaViewEffect()
        {
            IEffect panoramaViewEffect = GetPanoramaViewEffect();
            return panoramaViewEffect != null;
        }

        public void UpdatePanoramaViewEffectParameters()
        {
            // Order matters: the effect lookup refreshes _curClipDuration, the XML parse refreshes
            // the current values and ranges, and only then are the user's deltas applied before
            // the simulated command is sent.
            IEffect panoramaViewEffect = GetPanoramaViewEffect();
            if (panoramaViewEffect != null)
            {
                AnalyticalEffectXML(panoramaViewEffect.GetProperty(panoramaViewEffect.Categories).XML);
                double pan = GetPan(PreviewContentControlModel.Pan, PreviewContentControlModel.Horizontal, PreviewContentControlModel.MinPan, PreviewContentControlModel.MaxPan);
                double tilt = GetTilt(PreviewContentControlModel.Tilt, PreviewContentControlModel.Vertical, PreviewContentControlModel.MinTilt, PreviewContentControlModel.MaxTilt);
                double fov = GetFov(PreviewContentControlModel.Fov, PreviewContentControlModel.Angle, PreviewContentControlModel.MinFov, PreviewContentControlModel.MaxFov);
                OperatorInterpolationAction[] actions = CreatePanoramaViewEffectActions(pan, tilt, fov);
                EffectParametersCommand(panoramaViewEffect, actions, _curClipDuration);
            }
        }

        private void EffectParametersCommand(IEffect effect, OperatorInterpolationAction[] actions, MTime duration)
        {
            // Sends a simulated interpolation command asynchronously; it runs only when the
            // command context can be locked, and otherwise the update is dropped without any
            // error.
            if (Sequence == null)
            {
                return;
            }
            ICommandRegistry commandRegistry = PublicInterface.Get<ICommandRegistry>();
            if (commandRegistry == null)
            {
                return;
            }
            IEffectInterpolationCommand effectInterpolationCommand = commandRegistry.CreateCommand<IEffectInterpolationCommand>();
            if (effectInterpolationCommand == null)
            {
                return;
            }
            effectInterpolationCommand.EffectId = (effect).ObjectId;
            effectInterpolationCommand.SetActions(actions);
            effectInterpolationCommand.KeySnapTolerance = FrameLength;
            effectInterpolationCommand.Simulate = true;
            effectInterpolationCommand.EffectDuration = duration;
            if (CommandSequence.TryLockContext(effectInterpolationCommand, 0))
            {
                CommandSequence.ExecuteAsync(effectInterpolationCommand, null, null);
            }
        }

        //[effect] effect is clip level
        private IEffect GetEffect(uint uTrackIndex, uint uClipIndex, Guid effectid)
        {
            // Clip-level lookup that returns the first effect on the clip whose operator ID equals
            // effectid, or null when the track, clip or collection is missing.
            ITrack srctrack = Sequence.GetTrack(uTrackIndex);
            if (srctrack == null)
            {
                return null;
            }
            IBaseClip srcbaseitem = srctrack.GetClip(uClipIndex);
            IEffectCollection effectcollection = srctrack.GetClipEffects(uClipIndex);

            if (effectcollection == null || srcbaseitem == null)
            {
                return null;
            }

            foreach (IEffect ef in effectcollection)
            {
                if( ef.GetProperty(ef.Categories).ID.Operator.Equals(effectid))
                {
                    return ef;
                }
            }

            return null;
        }

        private IEffect GetEffect(uint uTrackIndex, Guid effectid)
        {
            // Track-level counterpart that searches the track's own effect list instead of a
            // clip's.
            ITrack srctrack = Sequence.GetTrack(uTrackIndex);
            if (srctrack == null)
            {
                return null;
            }
            IEffectCollection effectcollection = srctrack.Effects;

            if (effectcollection == null)
            {
                return null;
            }

            foreach (IEffect ef in effectcollection)
            {
                if (ef.GetProperty(ef.Categories).ID.Operator.Equals(effectid))
                {
                    return ef;
                }
            }

            return null;
        }

        private void ExecutePropertyChange(OperatorInterpolationAction[] actions, IEffect property, MTime duration, bool commit)
        {
            ICommandRegistry commandRegistry = PublicInterface.Get<ICommandRegistry>();
            if (commandRegistry == null)
            {
                return;
            }
            IEffectInterpolationCommand command = commandRegistry.CreateCommand<IEffectInterpolationCommand>();
            if (command == null)
            {
                return;
            }
            // A false commit runs the command as a simulation for previews; true executes it for
            // real through ExecuteCommand.
            command.Simulate = !commit;
            command.EffectId = property.ObjectId;
            command.SetActions(actions);
            command.KeySnapTolerance = FrameLength;
            command.EffectDuration = duration;
            ExecuteCommand(command, commit);
        }

        private void ExecutePropertyEffectChange(OperatorInterpolationAction[] actions, IEffect property, MTime duration, PropertyType type, bool commit)
        {
            // Builds a property-changed command around parameter 6: an Area change targets only
            // that parameter, and a Rect change targets every other parameter.
            IOperatorProperty operatorProperty = property.GetProperty(property.Categories);
            if (operatorProperty == null)
            {
                return;
            }
            ICommandRegistry commandRegistry = PublicInterface.Get<ICommandRegistry>();
            if (commandRegistry == null)
            {
                return;
            }

            int dRightTopCornerX = 6;
            MTime position = (MTime)0;
            int[] parameterIDs = null;
            OperatorParameterAction action = OperatorParameterAction.Error;

            if (type == PropertyType.Area)
            {
                // For Area, keyframes are enabled on parameter 6 when they are off; otherwise the
                // action stays Error.
                parameterIDs = new int[] { dRightTopCornerX };
                if (!operatorProperty.Parameters[dRightTopCornerX].KeyframesEnabled)
                {
                    action = OperatorParameterAction.eUserPropActn_Enable_Keyframe;
                }
            }
            else if (type == PropertyType.Rect)
            {
                // Sized one less than the parameter count, so it fits only when exactly one
                // parameter has ID 6; for Rect, the enable-keyframe action is chosen when
                // parameter 6 already has keyframes.
                parameterIDs = new int[operatorProperty.Parameters.Count() - 1];
                int i = 0;
                foreach (IParameter parameter in operatorProperty.Parameters)
                {
                    if (parameter.ID != dRightTopCornerX)
                    {
                        parameterIDs[i++] = parameter.ID;
                    }
                }
                if (operatorProperty.GetParameter(dRightTopCornerX).KeyframesEnabled)
                {
                    action = OperatorParameterAction.eUserPropActn_Enable_Keyframe;
                }
            }


            // The command position comes from the first action's key time when that action is a
            // Set, and is zero otherwise; it is then aligned to the frame grid.
            if (actions[0].type == OperatorInterpolationActionType.Set)
            {
                position = actions[0].key.key.Time;
            }

            IPropertyChangedCommand command = commandRegistry.CreateCommand<IPropertyChangedCommand>();
            command.Simulate = !commit;
            command.EffectId = property.ObjectId;
            command.SetAction(action);
            command.SetParameterIDs(parameterIDs);
            command.EffectDuration = duration;
            command.SetPosition(position.Align(FrameLength));
            command.ChangeType = type;
            command.SetActions(actions);
            command.KeySnapTolerance = FrameLength;

            ExecuteCommand(command, commit);

            {
                // The runtime is recompiled after every execution, simulated or committed.
                IRuntime service = PublicInterface.Get<IRuntime>();
                service.Recompile();
            }
        }

        public void OnClipPropertyChanged(uint uTrackIndex, uint uClipIndex, object obj, bool commit)
        {
            // Expects obj to be an OperatorInterpolationAction array. Any other object, a missing
            // track, or a clip without the effect matching the fixed GUID returns with no change.
            // The clip's duration is passed as the effect duration.
            OperatorInterpolationAction[] actions = obj as OperatorInterpolationAction[];
            if (actions == null)
            {
                return;
            }
            ITrack track = Sequence.GetTrack(uTrackIndex);
            if (track == null)
            {
                return;
            }
            IEffect property = GetEffect(uTrackIndex, uClipIndex, new Guid("1AA2AED0-17F4-460C-B1B8-E71DC489EC7D"));
            if (property == null)
            {
                return;
            }
            ExecutePropertyEffectChange(actions, property, track.GetDuration(uClipIndex), PropertyType.Rect, commit);
        }


        public void NotifyChanged(string name)
        {
            OnPropertyChanged(name);
        }

        private void Check3DTitleInstall()
        {
            object objInstallDir = null;
            // Shows the 3D title button only when both registry values under New3DTitleKey are
            // strings and their plain concatenation names an existing file, so InstallDir must end
            // with a path separator.
            objInstallDir = Microsoft.Win32.Registry.GetValue(New3DTitleKey, "InstallDir", null);
            if (null == objInstallDir || !(objInstallDir is string))
            {
                IsShow3DTitleButton = false; 
                return;
            }

            string strInstallDir = objInstallDir.ToString();
            objInstallDir = null;
            objInstallDir = Microsoft.Win32.Registry.GetValue(New3DTitleKey, "ApplicationName", null);
            if (null == objInstallDir || !(objInstallDir is string))
            {
                IsShow3DTitleButton = false;
                return;
            }
            string strAppName = objInstallDir.ToString();

            string strTotalPath=strInstallDir+strAppName;
            IsShow3DTitleButton = File.Exists(strTotalPath);
        }

        private void NudgeClipOneFrame(bool bLeft)
        {
            ISequenceMoveSelectedCommand command = this.CreateCommand<ISequenceMoveSelectedCommand>();
            // Moves the selected clips by exactly one frame of the current video format, left when
            // bLeft is true, without changing tracks.
            command.TimeShift = bLeft ? (MTime)(-1.0) * this.VideoFormat.FrameLength : this.VideoFormat.FrameLength;
            command.TrackShift = 0;
            command.SnapFrames = 0;
            command.SetEditMode(EditMode);
            command.SetSequence(GetSequence());
            command.EditTool = TimelineEditTool;
            this.ExecuteCommand(command, false, false);

        }

        #region Handle Delegate
        public delegate System.Windows.Point TranslateValueHandler(MTime value);
        public delegate bool CanRefreshMarkHandler();
        #endregion
        #region Private_MarkMode

        private MarkType GetMarkType(bool isMarkIn)
        {
            // A false MarkInState or MarkOutState gives a Point mark and true gives a Range;
            // isMarkIn picks which of the two states is read.
            if (isMarkIn)
            {
                if (MarkInState == false)
                {
                    return MarkType.Point;
                }
                else
                {
                    return MarkType.Range;
                }
             }
            else 
            {
                if (MarkOutState == false)
                {
                    return MarkType.Point;
                }
                else
                {
                    return MarkType.Range;
                }
            }
        }
        #endregion

        public void EditCurrentSelectedClipEffect(int effectIndex)
        {
            // Forwards the index to the CurrentSelectedClipEffectEdit callback when one is set;
            // otherwise nothing happens.
            if (CurrentSelectedClipEffectEdit != null)
            {
                CurrentSelectedClipEffectEdit(effectIndex);
            }
        }

        private struct ClipInfo
        {
            public uint trackIndex;
            public uint clipIndex;
        }
        /// <summary>
        /// Static, so these collections are shared by all TimelineModel instances.
        /// </summary>
        private static List<ClipInfo> _selectAllClip = new List<ClipInfo>();
        private static Queue<uint> _queue = new Queue<uint>();
        private static ArrayList _arrayGroup = new ArrayList();

        private bool IsMaskClip(uint trackIndex, uint clipIndex)
        {
            // A clip counts as a mask clip when it exposes IEffectSource; a missing track or clip
            // gives false.
            ITrack track = Sequence.GetTrack(trackIndex);
            if (track != null)
            {
                IBaseClip basicItem = track.GetClip(clipIndex);
                IEffectSource effectSrc = basicItem == null ? null : basicItem.As<IEffectSource>();
                return effectSrc != null;
            }
            return false;
        }

        // CTarck::ExportSpliceScreenFormat whit take effect
        public bool AsyncSplitScreenVideoFormat(uint trackIndex, double time, bool isStuffInsert = false)
        {
            bool result = false;
            // For a stuffing insert, the target track index drops by one, stopping at 0, for each
            // clip on it that contains time or starts within 10 time units after it; for example,
            // time 5 with a clip starting at 12 matches because 15 >= 12.
            double x = 10;
            if (isStuffInsert)
            {
                ITrack track = Sequence.GetTrack(trackIndex);
                uint nClipCount = track.GetClipCount();
                for (uint i = 0; i < nClipCount; ++i)
                {
                    MTime clipbegin = track.GetRecIn(i);
                    MTime clipend = track.GetRecIn(i) + track.GetDuration(i);
                    if (((MTime)time >= clipbegin && (MTime)time < clipend) ||
                        ((MTime)time < clipbegin && (MTime)(time + x) >= clipbegin))
                    {
                        if (trackIndex > 0)
                        {
                            --trackIndex;
                        }
                    }
                }
            }


            uint clipbegin2, clipend2;
            // Finds the clip index at time on the resolved track; the command then applies the
            // model's VideoFormat to that clip and track of the sequence.
            Sequence.GetRange(trackIndex, (MTime)time, (MTime)time, out clipbegin2, out clipend2);

            ISetVideoFormatCommand setformatcmd = CreateCommand<ISetVideoFormatCommand>();
            setformatcmd.VideoFormat = VideoFormat;
            setformatcmd.SetObject(Sequence.ObjectId);
            setformatcmd.ClipIndex = clipbegin2;
            setformatcmd.TrackIndex = trackIndex;
            result = ExecuteCommand(setformatcmd, false, false);

            return result;
        }
        #region Sub-Project

        protected override bool OpenSubModel(IObjectsInDocument ids, ICommandSequence commandSeqeuce)
        {
            // Opening a sub-project is handled by the OpenSubProject callback. It returns false when none is
            // set.
            return OpenSubProject != null && OpenSubProject(ids);
        }

        #endregion Sub-Project
    }
}
