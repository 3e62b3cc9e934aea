/*
 * Holds the operator identifiers and editing enums of the timeline media editor model, and drives
 * a clip's playback speed through sequence speed commands. Speed-property changes, keyframe-list
 * actions from the panel, keyframe drags and clipboard copy and paste all end in
 * ExcuteSpeedCommand. That method wraps one or more SpeedSetCommandBase entries in an
 * ISequenceSpeedCommand for the current sequence, track and clip. A committed call runs
 * synchronously, and an uncommitted one runs as an asynchronous simulation, which is what is sent
 * while a value is still being dragged. The drag state _moveKeyframe and _moveKeyframeIndex is set
 * by BeginDragKeyframe and read and cleared by DealDrag, and a nonzero _updateSpeedCount stops
 * every speed command from being sent.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Linq;
using System.Xml;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands.Sequence;
using Braveren.AppFramework;
using Braveren.AppFramework.Packages.Language;
using Braveren.AppFramework.WPF;
using UserInterfaceLayout;
using Braveren.NGStudio.JohanssonTools;
using Braveren.NGStudio.Api;
using Braveren.AppFramework.Tools.Impl;
using Braveren.NGStudio.EditorComponents.MediaBrowserComponents;
using Braveren.AppFramework.Windows;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TimelineMediaEditorModel : EditorModel, IMediaEditorKeyframeContentModel
    {
        #region drivers
        #region panorama driver
        /// <summary>
        /// Each OperatorId below is built from three GUIDs, and within this panorama group the
        /// first GUID is the same for every entry.
        /// </summary>
        public static OperatorId InsertAs360ID = new OperatorId(new Guid("92983A6D-9BFE-4753-96A4-1C7A633EC8EB"), new Guid("050D0C35-B9DB-40CD-97CA-7E14693A5109"), new Guid("25DF2B66-E542-45CF-A600-9207213B9D84"));
        public static OperatorId Convert360ToStandardID = new OperatorId(new Guid("92983A6D-9BFE-4753-96A4-1C7A633EC8EB"), new Guid("DE117428-A3E9-4BC8-A446-1DD8DB62B986"), new Guid("E03D2BC9-7917-4A85-BE5D-C3CEF5D0DA6C"));
        public static OperatorId SingleFisheyeToStandardID = new OperatorId(new Guid("92983A6D-9BFE-4753-96A4-1C7A633EC8EB"), new Guid("17B05C3A-82E5-4BC3-977C-250CF63B00AB"), new Guid("E03D2BC9-7917-4A85-BE5D-C3CEF5D0DA6C"));
        public static OperatorId DoubleFisheyeToStandardID = new OperatorId(new Guid("92983A6D-9BFE-4753-96A4-1C7A633EC8EB"), new Guid("9C932A64-D31A-4995-809A-A479964B2B6B"), new Guid("E03D2BC9-7917-4A85-BE5D-C3CEF5D0DA6C"));
        public static OperatorId SingleFisheyeToEquirectangularID = new OperatorId(new Guid("92983A6D-9BFE-4753-96A4-1C7A633EC8EB"), new Guid("A5C63242-8721-4C11-9C87-FF951E3420FE"), new Guid("25DF2B66-E542-45CF-A600-9207213B9D84"));
        public static OperatorId DoubleFisheyeToEquirectangularID = new OperatorId(new Guid("92983A6D-9BFE-4753-96A4-1C7A633EC8EB"), new Guid("9AFAFF53-C297-4314-8D7C-750F8CDF09F2"), new Guid("25DF2B66-E542-45CF-A600-9207213B9D84"));
        public static OperatorId EquirectangularToSphericalPanoramaID = new OperatorId(new Guid("92983A6D-9BFE-4753-96A4-1C7A633EC8EB"), new Guid("7C61A739-44F5-4B7A-847D-AD1C28B8818E"), new Guid("79562A76-688B-4E71-8068-02BFC0E3543E"));
        #endregion
        #region corrections drivers
        /// <summary>
        /// These two corrections identifiers are private, so only code of this class can reach
        /// them.
        /// </summary>
        private static OperatorId redEyeID = new OperatorId(new Guid("35E7CE00-4872-11d0-90C3-0000E8CE8250"), new Guid("4a011f30-3ab4-413a-8fcf-4d9f1d46c85b"), new Guid("4a011f30-3ab4-413a-8fcf-4d9f1d46c85b"));
        private static OperatorId image2DID = new OperatorId(new Guid("92983A6D-9BFE-4753-96A4-1C7A633EC8EB"), new Guid("6103BF2A-3B70-4aa8-A13D-25FED93B1530"), new Guid("6103BF2A-3B70-4aa8-A13D-25FED93B1530"));
        #endregion
        #region color correction driver
        public static OperatorId enhanceID = new OperatorId(new Guid("92983A6D-9BFE-4753-96A4-1C7A633EC8EB"), new Guid("CFE6A5A6-1761-47ca-A78D-D3ACF95B73F9"), new Guid("181C1E99-DFFD-4138-8322-8E4D77E062A4"));
        private static OperatorId LesID = new OperatorId(new Guid("92983A6D-9BFE-4753-96A4-1C7A633EC8EB"), new Guid("79705E28-C80D-40AE-9A8B-1757A34710AC"), new Guid("67041C31-AE03-4B1A-A152-E250A5BAB347"));
        public static OperatorId ToneCurveID = new OperatorId(new Guid("92983A6D-9BFE-4753-96A4-1C7A633EC8EB"), new Guid("E09CE52D-21A1-4A22-80AF-19BD4A3E6539"), new Guid("71E276BE-0DBE-4D38-8661-A690535C2BED"));
        public static OperatorId HSLTuningID = new OperatorId(new Guid("92983A6D-9BFE-4753-96A4-1C7A633EC8EB"), new Guid("11589D16-8366-4784-88DD-A342CB72BD00"), new Guid("DC0010E6-53DB-4469-9245-69CBEC1A1ABE"));
        public static OperatorId ColorWheelID = new OperatorId(new Guid("92983A6D-9BFE-4753-96A4-1C7A633EC8EB"), new Guid("9EF95FD3-F3DD-4C6D-B2EE-CD945E4F5987"), new Guid("B56619F7-0091-4409-BA35-9FACFBB5CA7A"));
        #endregion
        #region audio mixing drivers
        /// <summary>
        /// The audio-mixing identifiers share a first GUID that differs from the one used by most
        /// video operators, and all six use the same third GUID.
        /// </summary>
        private static OperatorId channelMixerID = new OperatorId(new Guid("1E033E48-0FCA-433e-A45E-2FFF730C6269"), new Guid("863C4711-4C4A-4679-AC26-1444ED4807D3"), new Guid("00000000-0000-0000-0000-000000000001"));
        private static OperatorId equalizerID = new OperatorId(new Guid("1E033E48-0FCA-433e-A45E-2FFF730C6269"), new Guid("AE9D4C1F-7826-405e-A839-B0A0215C9BD8"), new Guid("00000000-0000-0000-0000-000000000001"));
        private static OperatorId compressorID = new OperatorId(new Guid("1E033E48-0FCA-433e-A45E-2FFF730C6269"), new Guid("AB2475E7-0E82-479e-ACE1-429B45D0DB0A"), new Guid("00000000-0000-0000-0000-000000000001"));
        private static OperatorId expanderID = new OperatorId(new Guid("1E033E48-0FCA-433e-A45E-2FFF730C6269"), new Guid("36E0FECC-3BB6-4bb7-B853-057B75756C8B"), new Guid("00000000-0000-0000-0000-000000000001"));
        private static OperatorId deEsserID = new OperatorId(new Guid("1E033E48-0FCA-433e-A45E-2FFF730C6269"), new Guid("7300E325-0E97-4cd2-A609-67B49933E520"), new Guid("00000000-0000-0000-0000-000000000001"));
        private static OperatorId denoiseID = new OperatorId(new Guid("1E033E48-0FCA-433e-A45E-2FFF730C6269"), new Guid("628662FD-AAF5-429c-8419-CF1070958FBA"), new Guid("00000000-0000-0000-0000-000000000001"));
        #endregion
        #region TimeRemapping drivers
        private static OperatorId stabilizeID = new OperatorId(new Guid("92983A6D-9BFE-4753-96A4-1C7A633EC8EB"), new Guid("776A7F08-937B-465e-8C98-2802047FDCD5"), new Guid("776A7F08-937B-465e-8C98-2802047FDCD5"));
        #endregion
        #endregion

        private static OperatorId lensCorrectionID = new OperatorId(new Guid("92983A6D-9BFE-4753-96A4-1C7A633EC8EB"), new Guid("79705E28-C80D-40AE-9A8B-1757A34710AC"), new Guid("67041C31-AE03-4B1A-A152-E250A5BAB347"));
        /// <summary>
        /// m_AdjustmentsID and m_AudioAdjustmentsID have the same second and third GUIDs and differ
        /// only in the first, where the audio one uses the audio group's first GUID.
        /// </summary>
        static OperatorId m_AdjustmentsID = new OperatorId(new Guid("92983A6D-9BFE-4753-96A4-1C7A633EC8EB"),
            new Guid("7893BF2A-3B70-8AA4-A13D-75FED93B1530"),
            new Guid("7893BF2A-3B70-8AA4-A13D-75FED93B1530"));
        static OperatorId m_AudioAdjustmentsID = new OperatorId(new Guid("1E033E48-0FCA-433e-A45E-2FFF730C6269"),
            new Guid("7893BF2A-3B70-8AA4-A13D-75FED93B1530"),
            new Guid("7893BF2A-3B70-8AA4-A13D-75FED93B1530"));
        static OperatorId m_SeamlessTransitionID = new OperatorId(new Guid("92983A6D-9BFE-4753-96A4-1C7A633EC8EB"),
            new Guid("BF18F9E5-B62D-4C19-8665-FE73ACEDC38A"),
            new Guid("DE619E94-A7C5-46CC-B3DE-D165996B63BB"));
        /// <summary>
        /// Explicit values fix each member's integer, so casts to and from int stay stable, and
        /// None at -1 sits outside the 0-based range of the real edit types.
        /// </summary>
        public enum CurEditEffectType
        {
            None = -1,
            Property = 0,
            Corrections = 1,
            Color = 2,
            Effect = 3,
            PanAndZoom = 4,
            TransitionIn = 5,
            TransitionOut = 6,
            TimeRemapping = 7,
            ChannelMixer = 8,
            Panorama = 9
        }

        /// <summary>
        /// Members after None take consecutive values, so Enhance_Video is 1 and RedEye is 13.
        /// </summary>
        public enum CorrectionsType
        {
            None = 0,
            Enhance_Video,
            Adjustments_Video,
            Stabilize,
            LensCorrection,
            Equalize,
            Adjustments_Audio,
            Compressor,
            Expander,
            DeEsser,
            NoiseReduction,
            Crop,
            Straighten,
            RedEye
        }

        public enum ColorType
        {
            None = 0,
            Basic_Video,
            ToneCurve_Video,
            HSLTuning,
            ColorWheel
        }

        /// <summary>
        /// The member names after None match the panorama OperatorId fields above, in the same
        /// order.
        /// </summary>
        public enum PanoramaType
        {
            None = 0,
            InsertAs360,
            Convert360ToStandard,
            SingleFisheyeToStandard,
            DoubleFisheyeToStandard,
            SingleFisheyeToEquirectangular,
            DoubleFisheyeToEquirectangular,
            EquirectangularToSphericalPanorama
        }

        public enum BufferType
        {
            BufferTypeInvalid = 0,
            BufferTypeMode1,
            BufferTypeMode2,
            BufferTypeMode3
        }

        /// <summary>
        /// actions is passed by ref, so an implementation may replace the array itself and not only
        /// fill its elements.
        /// </summary>
        public delegate void CreateAction(ref OperatorInterpolationAction[] actions, double zoom, double x, double y, double r);
        public delegate void DelegateEvent(RoutedEventArgs args);
        public delegate void ExitDrawingModeHandler();
        public delegate void InitVectorColorHandler();
        public delegate void RefreshVectorColorHandler(bool isForceUpdateOne);
        public delegate void ShowVectorColorCanvasEventHandler(bool isShow);

        /// <summary>
        /// With no access modifier this nested enum is private to the class, and so is
        /// VideoFormatType below.
        /// </summary>
        enum VideoScopeType
        {
            WaveForm = 0,
            VectorColor,
            Histogram,
            RGBParade
        };

        enum VideoFormatType
        {
            STANDARD_ASPECT_RATIO = 0,  // 4:3 
            WIDESCREEN_ASPECT_RATIO,    // 16:9 
            WIDESCREEN21_ASPECT_RATIO,  // 21:9 
            SQUARE_ASPECT_RATIO         // 1:1 
        }

        /// <summary>
        /// The leading underscores are needed because a C# identifier cannot begin with a digit.
        /// </summary>
        public enum PresetSize
        {
            Default = 0,
            _480P,
            _720P,
            _1080P,
            _2K,
            _4K
        }

        #region Speed keyframes
        #region speed
        /// <summary>
        /// Turns edits of the speed property into speed commands. Only CurSpeedProperty is handled,
        /// and only its Value and Changing notifications. A Changing notification gets through only
        /// once Changing has gone back to false, which marks the end of an interactive edit.
        /// </summary>
        private void ChangeEventHandler(ValuePropertyBase sender, string propertyName)
        {
            if (sender.Name == "CurSpeedProperty")
            {
                // While _updateSpeedCount is nonzero the handler does nothing, so property values
                // set during that time are not sent back as commands.
                if (0 != _updateSpeedCount)
                {
                    return;
                }
                if ("Changing" == propertyName && _curSpeedProperty.Changing)
                {
                    return;
                }
                if ("Changing" != propertyName && "Value" != propertyName)
                {
                    return;
                }
                // In keyframe mode the value becomes a keyframe at SpeedPosition, and otherwise it
                // sets the single constant speed.
                if (_speedKeyframesEnabled)
                {
                    // This sets a new speed for the current Ppt position
                    ISpeedKeyframe keyframe = ClassTypeImplementingInterface.CreateInstance<ISpeedKeyframe>();
                    keyframe.TLPos = SpeedPosition;
                    keyframe.Speed = _curSpeedProperty.Value;
                    SpeedSetCommandKeyframeSet cmd = new SpeedSetCommandKeyframeSet();
                    if (null != _speed)
                    {
                        // Matching uses exact equality of TLPos and SpeedPosition, unlike the
                        // FrameLength tolerance used by drag and paste.
                        foreach (ISpeedKeyframe i in _speed.Keyframes)
                        {
                            if (i.TLPos == SpeedPosition)
                            {
                                // An existing keyframe is changing
                                cmd.action = KeyframeSetAction.Modify;
                                cmd.Key = i;
                                cmd.ModifyKey = keyframe;
                                // While Changing is true the command goes out uncommitted, as an
                                // asynchronous simulation, and the value is committed when the
                                // Changing notification with Changing false arrives.
                                ExcuteSpeedCommand(cmd, !_curSpeedProperty.Changing);
                                return;
                            }
                        }
                    }

                    // Create a new keyframe
                    cmd.action = KeyframeSetAction.Add;
                    cmd.Key = keyframe;
                    ExcuteSpeedCommand(cmd, !_curSpeedProperty.Changing);
                }
                else
                {
                    // Simple speed control
                    SpeedSetCommandDoubleSet cmd = new SpeedSetCommandDoubleSet();
                    cmd.Type = SpeedDoubleSetType.Speed;
                    cmd.value = _curSpeedProperty.Value;
                    ExcuteSpeedCommand(cmd, !_curSpeedProperty.Changing);
                }
            }
        }

        /// <summary>
        /// Wraps a single command in a list so that both overloads share one execution path.
        /// </summary>
        private void ExcuteSpeedCommand(SpeedSetCommandBase cmd, bool commit = true)
        {
            List<SpeedSetCommandBase> list = new List<SpeedSetCommandBase>();
            list.Add(cmd);
            ExcuteSpeedCommand(list, commit);
        }

        /// <summary>
        /// Builds one ISequenceSpeedCommand that carries the whole list, so several keyframe
        /// changes, such as the add and remove of a cut and paste, travel together. It returns
        /// silently if _updateSpeedCount is nonzero or the registry yields no command.
        /// </summary>
        private void ExcuteSpeedCommand(IList<SpeedSetCommandBase> commandList, bool commit = true)
        {
            if (0 != _updateSpeedCount)
            {
                return;
            }
            ISequenceSpeedCommand cmd = _cmdRegistry.CreateCommand<ISequenceSpeedCommand>();
            if (null == cmd)
            {
                return;
            }
            cmd.SetEditMode(SequenceEditMode.eEmExecute);
            cmd.SetSequence(_seq.ObjectId);
            cmd.TrackIndex = _trackIndex;
            cmd.ClipIndex = _clipIndex;
            // Position is made relative to the clip by subtracting _recIn, so _position 12 and
            // _recIn 10 give 2.
            cmd.Position = _position - _recIn;
            cmd.Duration = Duration;
            cmd.CommandList = commandList;
            // Simulate mirrors commit, so an uncommitted call is marked as a simulation.
            cmd.Simulate = !commit;

            // A commit runs CommandSequence.Execute synchronously; otherwise ExecuteAsync is
            // called with null for both remaining arguments.
            if (commit)
            {
                // One-off
                CommandSequence.Execute(cmd);
            }
            else
            {
                // Quick
                CommandSequence.ExecuteAsync(cmd, null, null);
            }
        }

        /// <summary>
        /// Dispatches keyframe-list actions from the panel to the speed curve. The panel value is
        /// converted with panelValueToKeyValue once here, so the helpers receive key values, and
        /// the keyframe at position is looked up up front although only the Add branch uses it.
        /// </summary>
        private void OnVolumeKeyFrameListAction(ViewKeyFrameListAction action, MTime position, MTime shift, double value, EditActionType actionType)
        {
            ViewKeyFrame frame = GetSpeedKeyframeByTime(position);
            value = panelValueToKeyValue(value);
            if (action == ViewKeyFrameListAction.Add)
            {
                OnVolumeKeyFrameListAction_Set(position, frame, value);
                return;
            }
            else if (action == ViewKeyFrameListAction.Move)
            {
                OnVolumeKeyFrameListAction_Move(position, shift, value, actionType);
                return;
            }
            else if (action == ViewKeyFrameListAction.Adjust)
            {
                // Adjust only changes the constant speed; in keyframe mode an Adjust is ignored
                // here.
                if (SpeedKeyframesEnabled == false)
                {
                    // change the speed
                    SpeedSetCommandDoubleSet cmd = new SpeedSetCommandDoubleSet();
                    cmd.Type = SpeedDoubleSetType.Speed;
                    cmd.value = value;
                    // The command commits only when actionType is DoIt, and any other action type
                    // sends an uncommitted simulation.
                    ExcuteSpeedCommand(cmd, actionType == EditActionType.DoIt);
                }
            }
        }

        /// <summary>
        /// In constant-speed mode the first Add does not create a keyframe; it only moves
        /// SpeedPosition and turns keyframe mode on.
        /// </summary>
        private void OnVolumeKeyFrameListAction_Set(MTime position, ViewKeyFrame key, double value)
        {
            if (false == SpeedKeyframesEnabled)
            {
                // Set the position
                SpeedPosition = position;
                SpeedKeyframesEnabled = true;
                return;
            }
            // With no keyframe at position a new one is added, and otherwise the existing one is
            // modified.
            if (null == key)
            {
                SpeedSetCommandKeyframeSet cmd = new SpeedSetCommandKeyframeSet();
                cmd.action = KeyframeSetAction.Add;
                ISpeedKeyframe keyframe = ClassTypeImplementingInterface.CreateInstance<ISpeedKeyframe>();
                keyframe.TLPos = position;
                keyframe.Speed = value;
                cmd.Key = keyframe;
                ExcuteSpeedCommand(cmd, true);
            }
            else
            {
                // The Key to modify is rebuilt from position and the view keyframe's value,
                // converted the same way as value was, and ModifyKey carries the new speed at the
                // same position.
                SpeedSetCommandKeyframeSet cmd = new SpeedSetCommandKeyframeSet();
                cmd.action = KeyframeSetAction.Modify;
                ISpeedKeyframe keyframe = ClassTypeImplementingInterface.CreateInstance<ISpeedKeyframe>();
                keyframe.TLPos = position;
                keyframe.Speed = panelValueToKeyValue(key.Value);
                cmd.Key = keyframe;
                keyframe = ClassTypeImplementingInterface.CreateInstance<ISpeedKeyframe>();
                keyframe.TLPos = position;
                keyframe.Speed = value;
                cmd.ModifyKey = keyframe;
                ExcuteSpeedCommand(cmd, true);
            }
        }

        /// <summary>
        /// A drag looks up its keyframe only on the first Move after _moveKeyframe was cleared. If
        /// no keyframe lies within FrameLength of position, each later Move tries again and nothing
        /// moves. The target time is position plus shift.
        /// </summary>
        private void OnVolumeKeyFrameListAction_Move(MTime position, MTime shift, double value, EditActionType actionType)
        {
            if (_moveKeyframe == null)
            {
                BeginDragKeyframe(position);
            }
            if (_moveKeyframeIndex == -1)
            {
                return;
            }
            // A DoIt action commits, and DealDrag then clears _moveKeyframe, which ends this drag.
            DealDrag(position + shift, actionType == EditActionType.DoIt, value);
        }

        /// <summary>
        /// When we are in speed keyframe mode, we only allow dragging for keyframes instead 
        /// of adding a new keyframe.
        /// </summary>
        private ViewKeyFrameListAction OnAskForFaderKeyCallback(ref MTime position, MTime snap)
        {
            // Outside keyframe mode, or with no speed data, a click always adds.
            if (null == _speed || _speed.SpeedType != SpeedTypes.Keyframe)
            {
                return ViewKeyFrameListAction.Add;
            }
            int before = -1;
            int after = -1;
            // before ends as the last index whose Time is below position, and after as the first
            // index whose Time is above it.
            for (int i = 0; i < SpeedKeyframeList.Count; ++i)
            {
                if (SpeedKeyframeList[i].Time < position)
                {
                    before = i;
                }
                if (SpeedKeyframeList[i].Time > position && after == -1)
                {
                    after = i;
                }
            }
            // Move comes back only when position lies between two keyframes at least 0.01 apart.
            // For example, keyframes at 1.0 and 3.0 with position 2.0 give before 0, after 1 and a
            // gap of 2, so the result is Move. A position before the first or after the last
            // keyframe leaves one index at -1 and yields Add.
            if (before != -1 && after != -1 && Math.Abs(SpeedKeyframeList[before].Time - SpeedKeyframeList[after].Time) >= 0.01)
            {
                return ViewKeyFrameListAction.Move;
            }
            return ViewKeyFrameListAction.Add;
        }

        /// <summary>
        /// Records as the drag target the first keyframe whose TLPos is strictly within one
        /// FrameLength of time. When none matches, _moveKeyframe stays null and _moveKeyframeIndex
        /// stays -1, which DealDrag and the Move handler treat as no drag. _speed must be set
        /// before this is called.
        /// </summary>
        public void BeginDragKeyframe(double time)
        {
            _moveKeyframe = null;
            _moveKeyframeIndex = -1;
            for (int i = 0; i < _speed.Keyframes.Count; ++i)
            {
                if (Math.Abs(_speed.Keyframes[i].TLPos - time) < FrameLength)
                {
                    _moveKeyframeIndex = i;
                    _moveKeyframe = _speed.Keyframes[i];
                    break;
                }
            }
        }

        /// <summary>
        /// Moves the dragged keyframe to time, clamped so it stays at least one FrameLength after
        /// its left neighbour and before its right neighbour, never below 0 and never past
        /// SpeedRangeEnd. Returns the clamped time, or time unchanged when no drag is active, in
        /// which case no command is sent.
        /// </summary>
        public double DealDrag(double time, bool commit, double? value = null)
        {
            if (null == _moveKeyframe)
            {
                return time;
            }
            double min = 0;
            double max = Double.MaxValue;
            if (_moveKeyframeIndex > 0)
            {
                min = _speed.Keyframes[_moveKeyframeIndex - 1].TLPos + FrameLength;
            }
            if (_moveKeyframeIndex < _speed.Keyframes.Count - 1)
            {
                max = _speed.Keyframes[_moveKeyframeIndex + 1].TLPos - FrameLength;
            }
            // Handle a special case where only a single keyframe to the left exists
            max = Math.Min(max, SpeedRangeEnd);

            // With FrameLength 0.04 and neighbours at 1.0 and 2.0, a drag to 2.5 gives max 1.96
            // and so correctedtime 1.96, while a drag to 0.5 gives 1.04.
            double correctedtime = Math.Min(max, Math.Max(min, time));
            SpeedSetCommandKeyframeSet cmd = new SpeedSetCommandKeyframeSet();
            cmd.action = KeyframeSetAction.Modify;
            ISpeedKeyframe keyframe = ClassTypeImplementingInterface.CreateInstance<ISpeedKeyframe>();
            keyframe.TLPos = correctedtime;
            // Without a value the keyframe keeps its speed, and only its time changes.
            keyframe.Speed = value == null ? _moveKeyframe.Speed : (double)value;
            // Key is the keyframe captured when the drag began, and it stays so for every
            // uncommitted step until the commit.
            cmd.Key = _moveKeyframe;
            cmd.ModifyKey = keyframe;
            ExcuteSpeedCommand(cmd, commit);
            // Clearing _moveKeyframe on commit ends the drag, so the next Move starts a new
            // lookup.
            if (commit)
            {
                _moveKeyframe = null;
            }
            // SpeedPosition follows the keyframe, so the current position stays on it.
            SpeedPosition = correctedtime;
            return correctedtime;
        }

        /// <summary>
        /// Puts only a time and a cut flag on the clipboard, as a small XML element. The speed is
        /// not stored, so paste reads it from whichever keyframe sits at that time when pasting.
        /// </summary>
        public void CopySpeedKeyframe(bool isCut = false)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement el = doc.CreateElement(@"SpeedCopyKey");
            // The time is stored as an absolute position, as paste compares it directly
            // to keyframe TLPos values.
            MTime copyTime = SpeedPosition;
            el.SetAttribute(@"CopyTime", copyTime.ToString());
            el.SetAttribute(@"IsCut", isCut.ToString());
            doc.AppendChild(el);

            // IsCut is written with bool.ToString, which bool.Parse in CanPasteSpeedKeyframe reads
            // back, and the XML text replaces whatever text the clipboard held.
            ClipboardWrapper.SetText(doc.OuterXml);
        }

        /// <summary>
        /// Checks the clipboard for exactly one SpeedCopyKey element with a CopyTime attribute and,
        /// on success, writes its time and cut flag to the ref arguments. A missing IsCut attribute
        /// leaves isCut as the caller passed it.
        /// </summary>
        public bool CanPasteSpeedKeyframe(ref double copyTime, ref bool isCut)
        {
            string content = ClipboardWrapper.GetText();
            if (string.IsNullOrEmpty(content))
            {
                return false;
            }
            XmlDocument doc = new XmlDocument();
            // A null XmlResolver stops LoadXml from fetching external resources, such as a DTD,
            // that the clipboard text refers to.
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(content);
            }
            catch (XmlException)
            {
                //ignore this exception.
            }

            // If the text was not XML, doc stays empty, so this finds no element and the method
            // returns false.
            XmlNodeList nodelist = doc.GetElementsByTagName(@"SpeedCopyKey");
            if (nodelist == null || nodelist.Count != 1)
            {
                return false;
            }
            XmlElement el = nodelist[0] as XmlElement;
            if (el == null || !el.HasAttribute(@"CopyTime"))
            {
                return false;
            }
            if (el.HasAttribute(@"IsCut"))
            {
                isCut = bool.Parse(el.GetAttribute(@"IsCut"));
            }
            // CopyTime is read with Double.Parse, so the stored text must parse as a double in the
            // current culture.
            copyTime = Double.Parse(el.GetAttribute(@"CopyTime"));
            return true;
        }

        /// <summary>
        /// Adds a keyframe at SpeedPosition with the speed of the keyframe found at the copied
        /// time, and for a cut removes the source keyframe in the same command.
        /// </summary>
        public void PasteSpeedKeyframe()
        {
            double copyTime = 0;
            bool isCut = false;
            if (!CanPasteSpeedKeyframe(ref copyTime, ref isCut))
            {
                return;
            }

            ISpeedKeyframe kfCopied = null;
            int i = 0;
            for (i = 0; i < _speed.Keyframes.Count; i++)
            {
                // The copied keyframe is matched within one FrameLength, the same tolerance that
                // BeginDragKeyframe uses.
                if (Math.Abs(_speed.Keyframes[i].TLPos - copyTime) < FrameLength)
                {
                    kfCopied = _speed.Keyframes[i];
                    break;
                }
            }
            // the copied point in time is not a keyframe of _speed.
            if (kfCopied == null)
            {
                return;
            }

            ISpeedKeyframe kfToPaste = ClassTypeImplementingInterface.CreateInstance<ISpeedKeyframe>();
            kfToPaste.TLPos = SpeedPosition;
            kfToPaste.Speed = kfCopied.Speed;
            SpeedSetCommandKeyframeSet cmdToPaste = new SpeedSetCommandKeyframeSet();
            cmdToPaste.action = KeyframeSetAction.Add;
            cmdToPaste.Key = kfToPaste;

            // Add is listed before Remove, and both go in one list so that a cut and paste is a
            // single command.
            List<SpeedSetCommandBase> list = new List<SpeedSetCommandBase>();
            list.Add(cmdToPaste);
            if (isCut)
            {
                SpeedSetCommandKeyframeSet cmdToDel = new SpeedSetCommandKeyframeSet();
                cmdToDel.action = KeyframeSetAction.Remove; 
                cmdToDel.Key = kfCopied;
                list.Add(cmdToDel);

                // Clearing the clipboard after a cut means the same cut cannot be pasted twice.
                ClipboardWrapper.SetText(string.Empty);
            }

            // A paste is always committed.
            ExcuteSpeedCommand(list, true);
        }
        #endregion
        #endregion
    }
}
