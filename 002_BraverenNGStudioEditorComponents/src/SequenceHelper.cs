using System;
using System.Collections.Generic;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Reads facts about the clips, tracks and selection of a sequence that the timeline's models
    /// need: a clip's media, its effects and keyframes, and the clips of the sub-level tracks that
    /// follow a track.
    /// </summary>
    public static class SequenceHelper
    {
        /// <summary>
        /// The engine id of the per-clip transparency effect, and the parameter of it that holds
        /// the transparency.
        /// </summary>
        private static readonly Guid TransparencyEffectGuid = new Guid("1AA2AED0-17F4-460C-B1B8-E71DC489EC7D");
        private const int TransparencyParameterID = 6;

        /// <summary>
        /// The operator ids of the 360-degree effects, as the menus' effect patterns name them.
        /// </summary>
        private static readonly Guid PanoramaConvertOperator = new Guid("050D0C35-B9DB-40CD-97CA-7E14693A5109");
        private static readonly Guid PanoramaViewOperator = new Guid("DE117428-A3E9-4BC8-A446-1DD8DB62B986");
        private static readonly Guid SingleFisheyeToStandardOperator = new Guid("17B05C3A-82E5-4BC3-977C-250CF63B00AB");
        private static readonly Guid DualFisheyeToStandardOperator = new Guid("9C932A64-D31A-4995-809A-A479964B2B6B");
        private static readonly Guid SingleFisheyeToEquirectangularOperator = new Guid("A5C63242-8721-4C11-9C87-FF951E3420FE");
        private static readonly Guid DualFisheyeToEquirectangularOperator = new Guid("9AFAFF53-C297-4314-8D7C-750F8CDF09F2");
        private static readonly Guid EquirectangularToSphericalPanoramaOperator = new Guid("7C61A739-44F5-4B7A-847D-AD1C28B8818E");

        /// <summary>
        /// The sequence a document was made for (its root object); null for no document or one
        /// whose root is no sequence.
        /// </summary>
        public static ISequence GetSequence(IDocument document)
        {
            if (document == null)
                return null;
            IObjectSnapshot snapshot = document.GetObject(document.RootObjectId);
            return snapshot == null ? null : snapshot.As<ISequence>();
        }

        /// <summary>
        /// The asset of the database a clip was made from; null for no clip.
        /// </summary>
        public static IDbObject GetClipDbObject(IBaseClip clip)
        {
            return clip == null ? null : clip.GetClipDbObject();
        }

        /// <summary>
        /// The GUID of the media a clip plays: the file's record, also for a scene (sub record)
        /// of it. Guid.Empty when the clip has no asset.
        /// </summary>
        public static Guid GetClipMediaGuid(ITrack track, uint clipIndex)
        {
            IDbObject dbObject = track == null ? null : GetClipDbObject(track.GetClip(clipIndex));
            if (dbObject == null || dbObject.Record == null)
                return Guid.Empty;
            DbSubRecord subRecord = dbObject.Record as DbSubRecord;
            return subRecord != null ? subRecord.SuperRecordId : dbObject.Record.Guid;
        }

        /// <summary>
        /// Where in its media a clip starts: its mark-in.
        /// </summary>
        public static MTime GetSceneOffset(ITrack track, uint clipIndex)
        {
            return track.GetMarkIn(clipIndex);
        }

        /// <summary>
        /// The clips of the sub-level tracks after the track that play the same media within the
        /// clip's span, one track index and one clip index per clip. False when there are none.
        /// </summary>
        public static bool CreateVirtualTrackClipLists(ISequence sequence, uint trackIndex, uint clipIndex, out IList<uint> trackIndexList, out IList<uint> clipIndexList)
        {
            trackIndexList = new List<uint>();
            clipIndexList = new List<uint>();
            ITrack track = sequence.GetTrack(trackIndex);
            if (track == null || clipIndex >= track.GetClipCount())
                return false;

            Guid mediaGuid = GetClipMediaGuid(track, clipIndex);
            MTime clipIn = track.GetClipTime(clipIndex, (int)e_HILO_AB_TAG.TT_MARK_IN);
            MTime clipOut = track.GetClipTime(clipIndex, (int)e_HILO_AB_TAG.TT_MARK_OUT);
            for (uint subTrackIndex = trackIndex + 1; subTrackIndex < sequence.GetTrackCount() && sequence.GetTrackSubLevel(subTrackIndex) > 0; subTrackIndex++)
            {
                ITrack subTrack = sequence.GetTrack(subTrackIndex);
                uint startClipIndex, endClipIndex;
                if (subTrack == null || !subTrack.GetRange(clipIn, clipOut, out startClipIndex, out endClipIndex))
                    continue;
                for (uint subClipIndex = startClipIndex; subClipIndex < endClipIndex; subClipIndex++)
                {
                    if (GetClipMediaGuid(subTrack, subClipIndex) == mediaGuid)
                    {
                        trackIndexList.Add(subTrackIndex);
                        clipIndexList.Add(subClipIndex);
                    }
                }
            }
            return trackIndexList.Count > 0;
        }

        /// <summary>
        /// The selected clips of all tracks, one track index and one clip index per clip. False
        /// when none is selected.
        /// </summary>
        public static bool CreateSelectedLists(ISequence sequence, out IList<uint> trackIndexList, out IList<uint> clipIndexList)
        {
            trackIndexList = new List<uint>();
            clipIndexList = new List<uint>();
            for (uint trackIndex = 0; trackIndex < sequence.GetTrackCount(); trackIndex++)
            {
                ITrack track = sequence.GetTrack(trackIndex);
                for (uint clipIndex = 0; track != null && clipIndex < track.GetClipCount(); clipIndex++)
                {
                    if (track.IsSelected(clipIndex))
                    {
                        trackIndexList.Add(trackIndex);
                        clipIndexList.Add(clipIndex);
                    }
                }
            }
            return trackIndexList.Count > 0;
        }

        /// <summary>
        /// Whether the clip plays its video stream, as its routing says.
        /// </summary>
        public static bool IsClipActiveTrackVideoOn(ITrack track, uint clipIndex)
        {
            return (track.GetClipRouting(clipIndex) & SourceCategories.Video) != 0;
        }

        /// <summary>
        /// Whether the clip plays its audio stream, as its routing says.
        /// </summary>
        public static bool IsClipActiveTrackAudioOn(ITrack track, uint clipIndex)
        {
            return (track.GetClipRouting(clipIndex) & SourceCategories.Audio) != 0;
        }

        /// <summary>
        /// How the clip's formatter treats the alpha channel.
        /// </summary>
        public static FormatterAlphaModes GetClipCurrentFormatterAlphaMode(ITrack track, uint clipIndex)
        {
            return track.GetFormatterAlphaMode(clipIndex);
        }

        /// <summary>
        /// How the clip's formatter scales the picture to the frame.
        /// </summary>
        public static FormatterScalerModes GetClipCurrentFormatterScalerModes(ITrack track, uint clipIndex)
        {
            return track.GetFormatterScalerMode(clipIndex);
        }

        /// <summary>
        /// Whether the clip is scaled to fit the frame (letterboxed).
        /// </summary>
        public static bool IsClipFitAspectChecked(ITrack track, uint clipIndex)
        {
            return GetClipCurrentFormatterScalerModes(track, clipIndex) == FormatterScalerModes.Fit;
        }

        /// <summary>
        /// Whether the clip is scaled to fill the frame (cropped).
        /// </summary>
        public static bool IsClipFitAspectCropChecked(ITrack track, uint clipIndex)
        {
            return GetClipCurrentFormatterScalerModes(track, clipIndex) == FormatterScalerModes.Fill;
        }

        /// <summary>
        /// Whether the clip always keeps its alpha channel.
        /// </summary>
        public static bool IsClipAlphaKeepChecked(ITrack track, uint clipIndex)
        {
            return GetClipCurrentFormatterAlphaMode(track, clipIndex) == FormatterAlphaModes.AlwaysKeep;
        }

        /// <summary>
        /// Whether the clip never keeps its alpha channel.
        /// </summary>
        public static bool IsClipAlphaRemoveChecked(ITrack track, uint clipIndex)
        {
            return GetClipCurrentFormatterAlphaMode(track, clipIndex) == FormatterAlphaModes.NeverKeep;
        }

        /// <summary>
        /// Whether the clip's alpha channel is generated.
        /// </summary>
        public static bool IsClipAlphaGenerateChecked(ITrack track, uint clipIndex)
        {
            return GetClipCurrentFormatterAlphaMode(track, clipIndex) == FormatterAlphaModes.AutoGenerate;
        }

        /// <summary>
        /// Whether the clip's 360-degree effect is the panorama conversion.
        /// </summary>
        public static bool IsPanoramaConvertEffect(ITrack track, uint clipIndex)
        {
            return IsClipPanoramaEffect(track, clipIndex, PanoramaConvertOperator);
        }

        /// <summary>
        /// Whether the clip's 360-degree effect is the panorama view.
        /// </summary>
        public static bool IsPanoramaViewEffect(ITrack track, uint clipIndex)
        {
            return IsClipPanoramaEffect(track, clipIndex, PanoramaViewOperator);
        }

        /// <summary>
        /// Whether the clip's 360-degree effect turns a single fish-eye picture into a standard one.
        /// </summary>
        public static bool IsSingleFisheyeToStandardEffect(ITrack track, uint clipIndex)
        {
            return IsClipPanoramaEffect(track, clipIndex, SingleFisheyeToStandardOperator);
        }

        /// <summary>
        /// Whether the clip's 360-degree effect turns a dual fish-eye picture into a standard one.
        /// </summary>
        public static bool IsDualFisheyeToStandardEffect(ITrack track, uint clipIndex)
        {
            return IsClipPanoramaEffect(track, clipIndex, DualFisheyeToStandardOperator);
        }

        /// <summary>
        /// Whether the clip's 360-degree effect turns a single fish-eye picture into an equirectangular one.
        /// </summary>
        public static bool IsSingleFisheyeToEquirectangularEffect(ITrack track, uint clipIndex)
        {
            return IsClipPanoramaEffect(track, clipIndex, SingleFisheyeToEquirectangularOperator);
        }

        /// <summary>
        /// Whether the clip's 360-degree effect turns a dual fish-eye picture into an equirectangular one.
        /// </summary>
        public static bool IsDualFisheyeToEquirectangularEffect(ITrack track, uint clipIndex)
        {
            return IsClipPanoramaEffect(track, clipIndex, DualFisheyeToEquirectangularOperator);
        }

        /// <summary>
        /// Whether the clip's 360-degree effect turns an equirectangular picture into a spherical panorama.
        /// </summary>
        public static bool IsEquirectangularToSphericalPanoramaEffect(ITrack track, uint clipIndex)
        {
            return IsClipPanoramaEffect(track, clipIndex, EquirectangularToSphericalPanoramaOperator);
        }

        /// <summary>
        /// Whether the clip's 360-degree effect is the one with the operator id; a clip holds one
        /// such effect at most.
        /// </summary>
        private static bool IsClipPanoramaEffect(ITrack track, uint clipIndex, Guid operatorId)
        {
            IEffect effect = track.GetClipPanoramaEffect(clipIndex);
            IOperatorProperty property = effect == null ? null : effect.GetProperty(effect.Categories);
            return property != null && property.ID.Operator == operatorId;
        }

        /// <summary>
        /// The GUID under which the effect is kept in the database: its operator's; Guid.Empty
        /// for no effect.
        /// </summary>
        public static Guid GetEffectGuid(IEffect effect)
        {
            IOperatorProperty property = effect == null ? null : effect.GetProperty(effect.Categories);
            return property == null ? Guid.Empty : property.ID.Operator;
        }

        /// <summary>
        /// The GUID under which the transition is kept in the database: its operator's; Guid.Empty
        /// for no transition.
        /// </summary>
        public static Guid GetTransitionGuid(ITransition transition)
        {
            IOperatorProperty property = transition == null ? null : transition.GetProperty(SourceCategories.COMPOSITE);
            return property == null ? Guid.Empty : property.ID.Operator;
        }

        /// <summary>
        /// Whether the clip has effects of its own.
        /// </summary>
        public static bool IsClipEffectAssigned(ITrack track, uint clipIndex)
        {
            IEffectCollection effects = track == null ? null : track.GetClipEffects(clipIndex);
            return effects != null && effects.Count > 0;
        }

        /// <summary>
        /// Whether the clip's source carries effects (effects from outside the clip, such as a
        /// mask's).
        /// </summary>
        public static bool IsClipExternEffectAssigned(ITrack track, uint clipIndex)
        {
            IBaseClip clip = track == null ? null : track.GetClip(clipIndex);
            IEffectSource source = clip == null ? null : clip.As<IEffectSource>();
            return source != null && source.Effects != null && source.Effects.Count > 0;
        }

        /// <summary>
        /// Whether the clip has corrections applied.
        /// </summary>
        public static bool IsClipCorrectionsAssigned(IBaseClip clip)
        {
            ICorrections corrections = clip == null ? null : clip.As<ICorrections>();
            return corrections != null && corrections.IsAssigned;
        }

        /// <summary>
        /// Whether the clip has a colour setting other than the default one.
        /// </summary>
        public static bool IsClipColorAssignedExceptDefaultColor(IBaseClip clip)
        {
            IColors colors = clip == null ? null : clip.As<IColors>();
            return colors != null && colors.IsAssigned && !colors.IsDefault;
        }

        /// <summary>
        /// Whether the sequence is a split-screen project being edited.
        /// </summary>
        public static bool IsEditSplitScreenProject(ISequence sequence)
        {
            return sequence != null && sequence.IsSplitScreen;
        }

        /// <summary>
        /// The number of selected clips on all tracks.
        /// </summary>
        public static uint GetSelectedClipsCount(ISequence sequence)
        {
            uint count = 0;
            for (uint trackIndex = 0; trackIndex < sequence.GetTrackCount(); trackIndex++)
            {
                ITrack track = sequence.GetTrack(trackIndex);
                if (track != null)
                    count += track.GetSelectClipCount();
            }
            return count;
        }

        /// <summary>
        /// Where the first selected clip (on the first track that has one) sits on the timeline;
        /// false when no clip is selected.
        /// </summary>
        public static bool GetSelectedClipRec(ISequence sequence, out double clipStart, out double clipEnd)
        {
            clipStart = clipEnd = 0;
            for (uint trackIndex = 0; sequence != null && trackIndex < sequence.GetTrackCount(); trackIndex++)
            {
                ITrack track = sequence.GetTrack(trackIndex);
                for (uint clipIndex = 0; track != null && clipIndex < track.GetClipCount(); clipIndex++)
                {
                    if (track.IsSelected(clipIndex))
                    {
                        clipStart = (double)track.GetRecIn(clipIndex);
                        clipEnd = clipStart + (double)track.GetDuration(clipIndex);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The kind of the clip (video, audio, title...), by the name of its object type.
        /// </summary>
        public static string GetClipType(ITrack track, uint clipIndex)
        {
            return track.GetClip(clipIndex).ObjectType.ToString();
        }

        /// <summary>
        /// The frozen stretches of the clip.
        /// </summary>
        public static TimeFreezeItem[] GetTimeFreeze(ITrack track, uint clipIndex)
        {
            return track.GetTimeFreezes(clipIndex);
        }

        /// <summary>
        /// The clip at the track and clip index of the sequence; null without a sequence or when
        /// nothing sits there.
        /// </summary>
        public static IBaseClip GetRelatedClip(ISequence sequence, uint trackIndex, uint clipIndex)
        {
            ITrack track = sequence == null || trackIndex >= sequence.GetTrackCount() ? null : sequence.GetTrack(trackIndex);
            return track == null || clipIndex >= track.GetClipCount() ? null : track.GetClip(clipIndex);
        }

        /// <summary>
        /// A time of the timeline as a time within the clip, counted from the clip's start on the
        /// timeline.
        /// </summary>
        public static MTime TimelineTimeToClipTime(double time, ITrack track, uint clipIndex)
        {
            return new MTime(time) - track.GetRecIn(clipIndex);
        }

        /// <summary>
        /// What setting the clip's transparency at a position does: change the keyframe that lies
        /// there (within half a frame) or add one. The position is counted within the clip, as the
        /// transparency keyframes are stored: the keyframe view and the edit action both pass the
        /// clip's time, not the timeline's.
        /// </summary>
        public static ViewKeyFrameListAction GetTransparencyEffectKey(ISequence sequence, uint trackIndex, uint clipIndex, MTime position)
        {
            ITrack track = sequence.GetTrack(trackIndex);
            IEffectCollection effects = track == null ? null : track.GetClipEffects(clipIndex);
            if (effects == null)
                return ViewKeyFrameListAction.Add;

            double tolerance = sequence.VideoFormat == null ? 0 : (double)sequence.VideoFormat.FrameLength / 2;
            foreach (IEffect effect in effects)
            {
                IOperatorProperty property = effect.GetProperty(effect.Categories);
                if (property == null || property.ID.Operator != TransparencyEffectGuid)
                    continue;
                IParameter parameter = property.GetParameter(TransparencyParameterID);
                if (parameter == null || parameter.Keyframes == null)
                    continue;
                foreach (Keyframe keyframe in parameter.Keyframes)
                {
                    if (Math.Abs((double)(keyframe.key.Time - position)) <= tolerance)
                        return ViewKeyFrameListAction.Adjust;
                }
            }
            return ViewKeyFrameListAction.Add;
        }

        /// <summary>
        /// The point turned about the origin by the angle, in radians.
        /// </summary>
        public static System.Windows.Point RotationPoint(System.Windows.Point point, double angle)
        {
            double cos = Math.Cos(angle);
            double sin = Math.Sin(angle);
            return new System.Windows.Point(point.X * cos - point.Y * sin, point.X * sin + point.Y * cos);
        }

        /// <summary>
        /// The double value of the parameter at the position; the value is left as it is when the
        /// parameter holds no double there.
        /// </summary>
        public static void GetPropertyValue(IParameter parameter, MTime position, int parameterId, ref double value)
        {
            TypedParameterValue<double> typed = parameter.InterpolatedValue(position) as TypedParameterValue<double>;
            if (typed != null)
                value = typed.Value;
        }

        /// <summary>
        /// The picture-in-picture values of the clip's properties effect (the transparency
        /// effect's operator) at the position within the clip: position, size, rotation and the
        /// crop of each side (parameters 1-5 and 16-19). False when the clip has no such effect.
        /// </summary>
        public static bool GetProperty(ITrack track, uint clipIndex, MTime position, ref PropertyParam param)
        {
            IEffectCollection effects = track == null ? null : track.GetClipEffects(clipIndex);
            if (effects == null)
                return false;
            foreach (IEffect effect in effects)
            {
                IOperatorProperty property = effect.GetProperty(effect.Categories);
                if (property == null || property.ID.Operator != TransparencyEffectGuid)
                    continue;
                property.Duration = track.GetClipTime(clipIndex, (uint)TimeEdge.Stop) - track.GetClipTime(clipIndex, (uint)TimeEdge.Start);
                if (param == null)
                    param = new PropertyParam();
                param.PositionX = property.InterpolatePositions<double>(1, position, 0);
                param.PositionY = property.InterpolatePositions<double>(2, position, 0);
                param.SizeX = property.InterpolatePositions<double>(3, position, 100);
                param.SizeY = property.InterpolatePositions<double>(4, position, 100);
                param.Rotation = property.InterpolatePositions<double>(5, position, 0);
                param.CorpLeft = property.InterpolatePositions<double>(16, position, 0);
                param.CorpTop = property.InterpolatePositions<double>(17, position, 0);
                param.CorpRight = property.InterpolatePositions<double>(18, position, 0);
                param.CorpBottom = property.InterpolatePositions<double>(19, position, 0);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The frame a clip's picture-in-picture values give on a preview whose picture lies at
        /// x, y with the width and height: the whole picture (letterboxed to 16:9 for a
        /// wide-screen clip) is 100 percent, the size and crop shrink it, the position moves its
        /// centre by percent of the picture, PositionY upward as the preview's pivot and the frame's
        /// drags take it. The rotation is left to the caller. False for an
        /// empty frame.
        /// </summary>
        public static bool CalcuFrame(IBaseClip clip, double x, double y, double width, double height, PropertyParam param, ref PipRectParam rect, bool wideScreen)
        {
            if (clip == null || param == null || width <= 0 || height <= 0)
                return false;
            double origionHeight = wideScreen ? Math.Min(height, width * 9 / 16) : height;
            rect.OrigionWidth = width;
            rect.OrigionHeight = origionHeight;
            rect.Width = width * param.SizeX / 100 * (100 - param.CorpLeft - param.CorpRight) / 100;
            rect.Height = origionHeight * param.SizeY / 100 * (100 - param.CorpTop - param.CorpBottom) / 100;
            rect.CenterPoint = new System.Windows.Point(
                x + width / 2 + param.PositionX * width / 100 + (param.CorpLeft - param.CorpRight) * param.SizeX * width / 20000,
                y + height / 2 - param.PositionY * height / 100 + (param.CorpTop - param.CorpBottom) * param.SizeY * origionHeight / 20000);
            return rect.Width > 0 && rect.Height > 0;
        }

        /// <summary>
        /// The resize cursor whose arrows lie nearest the angle in degrees: 0 is left-right, 45
        /// top-left to bottom-right, 90 up-down, 135 top-right to bottom-left.
        /// </summary>
        public static System.Windows.Input.Cursor GetResizeCursor(double angle)
        {
            double a = ((angle % 180) + 180) % 180;
            int sector = (int)Math.Round(a / 45) % 4;
            switch (sector)
            {
                case 1: return System.Windows.Input.Cursors.SizeNWSE;
                case 2: return System.Windows.Input.Cursors.SizeNS;
                case 3: return System.Windows.Input.Cursors.SizeNESW;
                default: return System.Windows.Input.Cursors.SizeWE;
            }
        }

        /// <summary>The pixel width and height of what the resolution tells; false without one.</summary>
        public static bool GetResolutionWidthAndHeight(IResolution resolution, ref double width, ref double height)
        {
            if (resolution == null)
                return false;
            VideoSourceInfo info;
            resolution.GetVideoSourceInfo(MTime.Zero, out info);
            if (info == null || info.VideoFormat == null || info.VideoFormat.PixelX == null || info.VideoFormat.PixelY == null)
                return false;
            width = info.VideoFormat.PixelX.Value;
            height = info.VideoFormat.PixelY.Value;
            return true;
        }
    }
}
