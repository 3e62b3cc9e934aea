// Stand-in for the host media engine's objects: a document, its sequence, tracks and clips, the
// command sequence and the command registry, and its players. A plain stand-in: it keeps what it
// is given and hands it back. A command runs by being recorded; one that changes what a sequence
// holds (markers, chapters, inserted clips, a clip's effects, fades, 360-degree effect and speed)
// is also applied to it, as are the selection, the tracks and the timeline's and storyline's
// edits, a track's settings, a clip's brush mask, and the property changes of an effect named by its
// id. A sequence's frames are blank. A player keeps its range (up to the end of what it plays, unless
// set), position and play state and reports changes through the notification dispatcher it is
// given; it renders nothing.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Windows;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices.AssetDb;
using Braveren.PinnacleServices.Commands;
using Braveren.PinnacleServices.Commands.Sequence;

namespace Braveren.PinnacleServices
{
    /// <summary>
    /// A clip on a track: where it sits on the timeline, what of its media it plays, and what the
    /// engine's commands gave it (its effects, fades, overlaps and speed). It is its own source.
    /// </summary>
    public class EngineClip : IBaseClip, ISource, IObjectSnapshot, IQueryInterface, IResolution
    {
        public EngineClip(MTime recIn, MTime duration)
        {
            ObjectId = new ID(ObjectType.Clip);
            ObjectType = ObjectType.Clip;
            RecIn = recIn;
            Duration = duration;
            OverlapIn = MTime.Zero;
            OverlapOut = MTime.Zero;
            Effects = new EngineEffectCollection();
            ExternEffects = new EngineEffectCollection();
            Volume = 1;
        }

        public ID ObjectId { get; private set; }
        public MTime RecIn { get; set; }
        public MTime Duration { get; set; }
        public MTime MarkIn { get; set; }
        public bool IsSelected { get; set; }
        public uint Group { get; set; }
        public IDbObject DbObject { get; set; }
        public string Name { get; set; }
        public bool Valid { get { return true; } }
        /// <summary>The kind of the clip (video, audio, picture...); a plain clip unless set.</summary>
        public ObjectType ObjectType { get; set; }
        public MTime ClipIn { get { return MarkIn; } }
        public MTime ClipOut { get { return MarkIn + Duration; } }
        public IFaderKeyFrameList FaderKeys { get; set; }
        public SourceCategories Routing { get; set; }
        public FormatterAlphaModes AlphaMode { get; set; }
        public FormatterScalerModes ScalerMode { get; set; }
        public MTime ClipDuration { get { return Duration; } }
        public TimeFreezeItem[] TimeFreezes { get; set; }

        /// <summary>The clip's effects, in their order.</summary>
        public EngineEffectCollection Effects { get; private set; }

        /// <summary>The clip's incoming and outgoing fades; null where it has none.</summary>
        public EngineTransition FadeIn { get; set; }
        public EngineTransition FadeOut { get; set; }

        /// <summary>How far the clip reaches under its neighbours at its start and its end.</summary>
        public MTime OverlapIn { get; set; }
        public MTime OverlapOut { get; set; }

        /// <summary>The effects put on the clip from outside it (a mask's, an aspect's), in their order.</summary>
        public EngineEffectCollection ExternEffects { get; private set; }

        /// <summary>The clip's corrections, property overrides and colour effects, as the media editor adds them, in their order.</summary>
        public EngineEffectCollection Corrections { get; } = new EngineEffectCollection();
        public EngineEffectCollection PropertyOverrides { get; } = new EngineEffectCollection();
        public EngineEffectCollection Colors { get; } = new EngineEffectCollection();

        /// <summary>The clip's 360-degree effect; null while it has none.</summary>
        public IEffect Panorama { get; set; }

        /// <summary>The clip's speed effect; null while it plays at normal speed.</summary>
        public EngineSpeed Speed { get; set; }

        /// <summary>The clip's volume.</summary>
        public double Volume { get; set; }

        /// <summary>The brush mask that limits the clip's vector colour grading; null while it has none.</summary>
        public byte[] VectorColorBrushMask { get; set; }

        /// <summary>The clip's pan-and-zoom formatter as the formatter command set it and its keyframe actions edit it; null while it has none.</summary>
        public EngineEffect Formatter { get; set; }

        public IDbObject GetClipDbObject()
        {
            return DbObject;
        }

        public T As<T>() where T : class
        {
            return this as T;
        }

        public bool Is<T>() where T : class
        {
            return this is T;
        }

        /// <summary>A clip with a picture has the video format of the sequence that holds it; an audio clip (or one no sequence holds) has no video info.</summary>
        public bool GetVideoSourceInfo(MTime position, out VideoSourceInfo info)
        {
            EngineSequence sequence = ObjectType == ObjectType.Audio ? null : EngineSequence.All.FirstOrDefault(s => s.Tracks.Any(t => t.Clips.Contains(this)));
            info = null;
            return sequence != null && sequence.GetVideoSourceInfo(position, out info);
        }

        /// <summary>The engine stand-in has no audio.</summary>
        public bool GetAudioSourceInfo(MTime position, out AudioSourceInfo info)
        {
            info = null;
            return false;
        }

        /// <summary>The engine stand-in has no audio: an empty waveform.</summary>
        public void GetWavInfo(float pointsPerSecond, out Wavform info)
        {
            info = new Wavform();
        }

        /// <summary>No samples are read, so no request is made.</summary>
        public Braveren.AppFramework.ICacheRequest GetWav(Braveren.AppFramework.ICacheDataTarget target, Wavform info, ThumbnailRequestOptions options, object state)
        {
            return null;
        }

        /// <summary>A clip holds no markers or metadata of its own here.</summary>
        public uint GetNumberOfMarkers() { return 0; }
        public MTime GetMarkerPosition(uint index) { return MTime.Unassigned; }
        public MTime GetMarkerDuration(uint index) { return MTime.Unassigned; }
        public string GetMarkerProperty(uint index, string name) { return null; }
        public string GetMetadata(string name) { return null; }
    }

    /// <summary>
    /// A mask clip of an effect track, as the add-effect-clip command makes it: a clip whose source
    /// is its mask, of the kind the command names, with the mask's own effect.
    /// </summary>
    public class EngineMaskClip : EngineClip, IEffectSource
    {
        /// <summary>The mask effect's operator in the stand-in, which the effect manager describes, so the mask editor's effect editor lays it out.</summary>
        public static readonly OperatorId MaskOperatorID = new OperatorId(new Guid("6d0a4b1e-7c1f-4e8e-9a52-3d3f0e1a0004"), Guid.Empty, Guid.Empty);

        readonly EngineEffect _maskEffect = new EngineEffect(MaskOperatorID, SourceCategories.Video);

        public EngineMaskClip(MTime recIn, MTime duration, Braveren.NGStudio.MaskType maskType) : base(recIn, duration)
        {
            ObjectType = ObjectType.EffectMask;
            MaskType = maskType;
            MaskBackgroundEffects = new EngineEffectCollection();
        }

        public Braveren.NGStudio.MaskType MaskType { get; private set; }
        IEffectCollection IEffectSource.Effects { get { return Effects; } }
        public IEffectCollection MaskBackgroundEffects { get; private set; }
        public IEffect GetSourceEffect() { return _maskEffect; }

        /// <summary>The stand-in's masks have no panels, functions or filters of their own.</summary>
        public IMaskPanelSource GetMaskPanel(uint index) { return null; }
        public uint FunctionType { get { return 0; } }
        public uint MatFunctionType { get { return 0; } }
        public IEffect GetMaskFunction() { return null; }
        public IEffect GetMaskFilter() { return null; }
        public IEffect GetMaskMatFunction() { return null; }
        public IEffect GetBgMaskFilter() { return null; }
    }

    /// <summary>The asset database's object of a record the engine made for an inserted clip.</summary>
    public class EngineDbObject : IDbObject
    {
        public EngineDbObject(DbRecord record)
        {
            Record = record;
        }

        public DbRecord Record { get; private set; }
    }

    /// <summary>
    /// An effect the engine's add-effect command put on a clip: the operator it runs, with a
    /// property that names that operator and holds the parameters its description names (the
    /// effect manager's) when made by the manager. The host's operator helpers hand out fresh
    /// operators and edited copies as such properties, holding the parameters given. An effect
    /// command edits it in place and gives it a new version.
    /// </summary>
    public class EngineEffect : IEffect, IOperatorProperty
    {
        public EngineEffect(OperatorId operatorId, SourceCategories categories)
        {
            ObjectId = new ID(ObjectType.Unknown);
            ID = operatorId;
            Categories = categories;
            ObjectVersion = new ChangeCount();
            Parameters = new List<IParameter>();
            LockTime = MTime.Unassigned;
            IsActive = true;
        }

        public ID ObjectId { get; private set; }
        public string Name { get; set; }
        public SourceCategories Categories { get; private set; }
        public ChangeCount ObjectVersion { get; private set; }
        public bool IsExternEffect { get { return false; } }
        public OperatorId ID { get; set; }
        MTime _duration;

        /// <summary>
        /// The property's length. Where its keys run over it (a pan that the formatter support
        /// made), a new length moves them with it, so that the last key stays at its end.
        /// </summary>
        public MTime Duration
        {
            get { return _duration; }
            set
            {
                if (KeysFollowDuration && _duration > MTime.Zero && value > MTime.Zero)
                    foreach (IParameter parameter in Parameters)
                        for (int i = 0; i < parameter.Keyframes.Count; i++)
                        {
                            Keyframe key = parameter.Keyframes[i];
                            parameter.Keyframes[i] = new Keyframe(new ParameterPoint(key.key.Value, key.key.Time * (value / _duration)), key.AnchorPoints, key.Interpolation, key.TimeInterpolation);
                        }
                _duration = value;
            }
        }

        /// <summary>Whether the keys run over the length and move with it; a copy's don't.</summary>
        internal bool KeysFollowDuration { get; set; }
        public MTime LockTime { get; private set; }
        public IList<IParameter> Parameters { get; private set; }
        public bool IsActive { get; set; }

        /// <summary>
        /// The property as XML, as the components read it: a Property element with a Parameter
        /// element per numeric parameter, its id, range (the operator's description's) and value
        /// at the effect's start; null for an effect without parameters.
        /// </summary>
        public System.Xml.XmlDocument XML
        {
            get
            {
                if (Parameters.Count == 0)
                    return null;
                System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
                System.Xml.XmlElement root = (System.Xml.XmlElement)xml.AppendChild(xml.CreateElement("Property"));
                foreach (IParameter parameter in Parameters)
                {
                    TypedParameterValue<double> value = parameter.InterpolatedValue(MTime.Zero) as TypedParameterValue<double>;
                    if (value == null)
                        continue;
                    double min, max, defaultValue, step;
                    GetNumericParameterInfo(parameter.ID, out min, out max, out defaultValue, out step);
                    System.Xml.XmlElement element = (System.Xml.XmlElement)root.AppendChild(xml.CreateElement("Parameter"));
                    element.SetAttribute("id", parameter.ID.ToString());
                    element.SetAttribute("min", min.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    element.SetAttribute("max", max.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    element.SetAttribute("value", value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
                return xml;
            }
        }

        /// <summary>Takes the parameters (copies of them), length and switch of the property, as a new version.</summary>
        public void Take(IOperatorProperty property)
        {
            EngineEffect copy = EngineOperatorPropertyHelper.Copy(property);
            Parameters = copy.Parameters;
            Duration = copy.Duration;
            IsActive = copy.IsActive;
            ObjectVersion = new ChangeCount();
        }

        /// <summary>The effect's property, whatever the category asked.</summary>
        public IOperatorProperty GetProperty(SourceCategories category) { return this; }
        public T As<T>() where T : class { return this as T; }
        public IParameter GetParameter(int parameterId) { return Parameters.FirstOrDefault(p => p.ID == parameterId); }

        /// <summary>The range and default of the parameter as the operator's description names it, in steps of 1; all 0 for a parameter it does not name.</summary>
        public void GetNumericParameterInfo(int parameterId, out double min, out double max, out double defaultValue, out double step)
        {
            EngineParameterDescription described = EngineEffectManager.ParametersOf(ID).FirstOrDefault(p => p.ID == parameterId);
            min = described == null ? 0 : described.Min;
            max = described == null ? 0 : described.Max;
            defaultValue = described == null ? 0 : described.Default;
            step = described == null ? 0 : 1;
        }
    }

    /// <summary>The effects of a clip, in their order; each is switched on unless its property says not.</summary>
    public class EngineEffectCollection : List<IEffect>, IEffectCollection
    {
        public bool IsActive(int index)
        {
            IOperatorProperty property = this[index].GetProperty(this[index].Categories);
            return property == null || property.IsActive;
        }
    }

    /// <summary>A fade of a clip: its length, the transition record it plays, and that operator's property.</summary>
    public class EngineTransition : ITransition, IAccessProperty
    {
        public EngineTransition(MTime duration)
        {
            ObjectId = new ID(ObjectType.Transition);
            Duration = duration;
        }

        public ID ObjectId { get; private set; }
        public MTime Duration { get; set; }
        public Guid RecordGuid { get; set; }
        public string Name { get; set; }
        public bool IsSelect { get; set; }

        /// <summary>The operator of a fade inserted as one (a morphing transition's); empty for the others.</summary>
        public Guid Operator { get; set; }

        EngineEffect _property;

        /// <summary>The fade's operator property: the operator of its record and Operator, made when first asked for.</summary>
        public EngineEffect Property
        {
            get { return _property ?? (_property = EngineEffectManager.NewEffect(new OperatorId(RecordGuid, Operator, Guid.Empty), SourceCategories.Video)); }
        }

        /// <summary>The fade's operator property, whatever the category asked.</summary>
        public IOperatorProperty GetProperty(SourceCategories category) { return Property; }

        /// <summary>The editor description of the fade's operator, as the effect manager gives it.</summary>
        public IOperatorEditorDescription GetEditorDescription(SourceCategories category) { return new EngineEffectManager().GetEditorDescription(Property.ID); }

        /// <summary>The stand-in renders nothing, so no request is made.</summary>
        public Braveren.AppFramework.ICacheRequest GetImage(Braveren.AppFramework.DelayLoadedMrThumbnail thumbnail, ImageParameters parameters, ThumbnailRequestOptions options, object callback)
        {
            return null;
        }

        public uint GetNumberOfMarkers() { return 0; }
        public MTime GetMarkerPosition(uint index) { return MTime.Unassigned; }
        public MTime GetMarkerDuration(uint index) { return MTime.Unassigned; }
        public string GetMarkerProperty(uint index, string name) { return null; }
        public string GetMetadata(string name) { return null; }
        public bool Is<T>() where T : class { return this is T; }
        public T As<T>() where T : class { return this as T; }
    }

    /// <summary>A keyframe of a clip's variable speed.</summary>
    public class EngineSpeedKeyframe : ISpeedKeyframe
    {
        public double TLPos { get; set; }
        public double Speed { get; set; }
    }

    /// <summary>
    /// The speed effect of a clip as the speed commands set it. A constant speed maps source time
    /// to timeline time by dividing by the speed.
    /// </summary>
    public class EngineSpeed : ISpeed
    {
        public EngineSpeed()
        {
            ConstSpeed = 1;
            Keyframes = new List<ISpeedKeyframe>();
        }

        public double ConstSpeed { get; set; }
        public double OMarkIn { get; set; }
        public double OMarkOut { get; set; }
        public bool Stretch { get; set; }
        public bool Reverse { get; set; }
        public SpeedOption SpeedOption { get; set; }
        public bool Valid { get { return true; } }
        public Braveren.PinnacleServices.Commands.Sequence.SpeedTypes SpeedType { get; set; }
        public double Anchor { get; set; }
        public SpeedMode Mode { get; set; }
        public IList<ISpeedKeyframe> Keyframes { get; private set; }

        /// <summary>The timeline time, from offset on, at which the source time plays.</summary>
        public double SourceTimeToTimelineTime(double sourceTime, double offset)
        {
            return (sourceTime - offset) / ConstSpeed;
        }

        /// <summary>Where the source span offset..offset+duration starts and how long it lasts on the timeline.</summary>
        public bool GetOffsetAndDuration(double offset, double duration, ref double speedOffset, ref double speedDuration)
        {
            speedOffset = offset / ConstSpeed;
            speedDuration = duration / ConstSpeed;
            return true;
        }
    }

    /// <summary>An item of the storyline.</summary>
    public class EngineStoryItem : IStoryItem
    {
        public EngineStoryItem(uint id, uint clipIndex, MTime start, MTime duration)
        {
            Id = id;
            ClipIndex = clipIndex;
            Start = start;
            Duration = duration;
        }

        public uint Id { get; private set; }
        public uint ClipIndex { get; private set; }
        public MTime Start { get; private set; }
        public MTime Duration { get; private set; }
    }

    /// <summary>A chapter of a sequence.</summary>
    public class EngineChapter : IChapterInfo
    {
        public uint ChapterUID { get; set; }
        public string ChapterName { get; set; }
        public MTime Position { get; set; }
        public bool IsSelected { get; set; }
    }

    /// <summary>A track: its clips in time order, its settings and its metadata.</summary>
    public class EngineTrack : ITrack, IObjectSnapshot
    {
        readonly List<EngineClip> _clips = new List<EngineClip>();

        public EngineTrack()
        {
            ObjectId = new ID(ObjectType.Unknown);
            SourceCategories = SourceCategories.Both;
            Name = string.Empty;
        }

        public ID ObjectId { get; private set; }
        public IList<EngineClip> Clips { get { return _clips; } }
        public TrackType TrackType { get; set; }
        public string Name { get; set; }
        public bool IsProtected { get; set; }
        public bool IsNarrator { get; set; }
        public bool IsCollapsed { get; set; }
        public bool IsExpanded { get; set; }
        public uint SubLevel { get; set; }
        public SourceCategories SourceCategories { get; set; }

        /// <summary>The track's metadata XML (its view settings), as the modify-track command sets it; null until set.</summary>
        public string Metadata { get; set; }

        /// <summary>The track's metadata, kept under the one name "MetaData"; null for another name. A track holds no markers.</summary>
        public string GetMetadata(string name) { return name == "MetaData" ? Metadata : null; }
        public uint GetNumberOfMarkers() { return 0; }
        public MTime GetMarkerPosition(uint index) { return MTime.Unassigned; }
        public MTime GetMarkerDuration(uint index) { return MTime.Unassigned; }
        public string GetMarkerProperty(uint index, string name) { return null; }
        public bool Is<T>() where T : class { return this is T; }
        public T As<T>() where T : class { return this as T; }
        public IEffectCollection Effects { get { return null; } }
        public bool Valid { get { return true; } }
        public bool IsRippleTrim(uint clipIndex) { return false; }

        public TrackType GetTrackType() { return TrackType; }
        public uint GetClipCount() { return (uint)_clips.Count; }
        public uint GetTrackLength() { return (uint)_clips.Count; }
        public IBaseClip GetClip(uint clipIndex) { return clipIndex < _clips.Count ? _clips[(int)clipIndex] : null; }
        public ID GetClipId(uint clipIndex) { return _clips[(int)clipIndex].ObjectId; }
        public ID GetClipEntryId(uint clipIndex) { return _clips[(int)clipIndex].ObjectId; }
        public uint GetClipIndex(ID clipId) { return (uint)_clips.FindIndex(c => c.ObjectId == clipId); }
        public MTime GetRecIn(uint clipIndex) { return _clips[(int)clipIndex].RecIn; }
        public MTime GetDuration(uint clipIndex) { return _clips[(int)clipIndex].Duration; }
        public MTime GetMarkIn(uint clipIndex) { return _clips[(int)clipIndex].MarkIn; }
        public MTime GetMarkOut(uint clipIndex) { return _clips[(int)clipIndex].ClipOut; }
        /// <summary>Where the clip's fade-in ends and where its fade-out starts; its start and its end where it has none.</summary>
        public MTime GetRecFadeIn(uint clipIndex) { return GetRecIn(clipIndex) + (_clips[(int)clipIndex].FadeIn == null ? MTime.Zero : _clips[(int)clipIndex].FadeIn.Duration); }
        public MTime GetRecFadeOut(uint clipIndex) { return GetRecIn(clipIndex) + GetDuration(clipIndex) - (_clips[(int)clipIndex].FadeOut == null ? MTime.Zero : _clips[(int)clipIndex].FadeOut.Duration); }
        public MTime GetOverlapIn(uint clipIndex) { return _clips[(int)clipIndex].OverlapIn; }
        public MTime GetOverlapOut(uint clipIndex) { return _clips[(int)clipIndex].OverlapOut; }

        /// <summary>The clip's incoming fade: its length as duration; cut time and out are 0, and 0 throughout without a fade.</summary>
        public void GetClipTransitionIn(uint clipIndex, out double ct, out double outPos, out double duration, out bool hemidemisemiOn)
        {
            GetTransition(_clips[(int)clipIndex].FadeIn, out ct, out outPos, out duration, out hemidemisemiOn);
        }

        public void GetClipTransitionOut(uint clipIndex, out double ct, out double outPos, out double duration, out bool hemidemisemiOn)
        {
            GetTransition(_clips[(int)clipIndex].FadeOut, out ct, out outPos, out duration, out hemidemisemiOn);
        }

        static void GetTransition(EngineTransition fade, out double ct, out double outPos, out double duration, out bool hemidemisemiOn)
        {
            ct = outPos = 0;
            duration = fade == null ? 0 : (double)fade.Duration;
            hemidemisemiOn = false;
        }

        /// <summary>The clip's in (basis 0) or out (basis 1) point on the timeline.</summary>
        public MTime GetClipTime(uint clipIndex, int basis)
        {
            return basis == (int)e_HILO_AB_TAG.TT_MARK_IN ? GetRecIn(clipIndex) : GetRecIn(clipIndex) + GetDuration(clipIndex);
        }

        public MTime GetClipTime(uint clipIndex, uint basis)
        {
            return GetClipTime(clipIndex, (int)basis);
        }

        /// <summary>The clips that overlap start..end, as a half-open index range; false when none does.</summary>
        public bool GetRange(MTime start, MTime end, out uint startClipIndex, out uint endClipIndex)
        {
            startClipIndex = endClipIndex = 0;
            int first = -1, last = -1;
            for (int i = 0; i < _clips.Count; i++)
            {
                MTime clipStart = _clips[i].RecIn;
                MTime clipEnd = clipStart + _clips[i].Duration;
                if (clipStart <= end && (clipEnd > start || (start == end && clipStart == start)))
                {
                    if (first < 0)
                        first = i;
                    last = i;
                }
            }
            if (first < 0)
                return false;
            startClipIndex = (uint)first;
            endClipIndex = (uint)last + 1;
            return true;
        }

        /// <summary>From the start of the first clip to the end of the last; false when the track is empty.</summary>
        public bool GetMinMax(out MTime start, out MTime end)
        {
            start = end = MTime.Zero;
            if (_clips.Count == 0)
                return false;
            start = _clips[0].RecIn;
            end = _clips[_clips.Count - 1].RecIn + _clips[_clips.Count - 1].Duration;
            return true;
        }

        public bool IsSelected(uint clipIndex) { return _clips[(int)clipIndex].IsSelected; }
        public uint GetSelectClipCount() { return (uint)_clips.Count(c => c.IsSelected); }
        public MTime GetMinSelect() { return _clips.Where(c => c.IsSelected).Select(c => c.RecIn).DefaultIfEmpty(MTime.Unassigned).Min(); }
        public MTime GetMaxSelect() { return _clips.Where(c => c.IsSelected).Select(c => c.RecIn + c.Duration).DefaultIfEmpty(MTime.Unassigned).Max(); }
        /// <summary>Whether the clip is in the selection the group edits take (grouping, the timeline's clip gathering): every selected clip is.</summary>
        public bool IsGroupSelected(uint clipIndex) { return IsSelected(clipIndex); }
        public uint GetGroup(uint clipIndex) { return _clips[(int)clipIndex].Group; }
        public void ModifyGroup(uint clipIndex, int groupState, uint group) { _clips[(int)clipIndex].Group = group; }

        /// <summary>The clip whose in-point (TrimIn) or out-point is open for trimming; -1 while none is.</summary>
        public int TrimClip { get; set; } = -1;
        public bool TrimIn { get; set; }

        /// <summary>How far the trim commands moved the open edge since it opened.</summary>
        public MTime Trimmed { get; set; }

        /// <summary>The clip open for trimming, its in-point as the start or its out-point as the end; false while none is.</summary>
        public bool Trim_GetSelection(out uint startClipIndex, out TrimType startTrimType, out uint endClipIndex, out TrimType endTrimType)
        {
            bool open = TrimClip >= 0 && TrimClip < _clips.Count;
            startClipIndex = endClipIndex = open ? (uint)TrimClip : 0;
            startTrimType = open && TrimIn ? TrimType.TrimTypeTrim : TrimType.TrimTypeNone;
            endTrimType = open && !TrimIn ? TrimType.TrimTypeTrim : TrimType.TrimTypeNone;
            return open;
        }

        public ITransition GetFadeIn(uint clipIndex) { return _clips[(int)clipIndex].FadeIn; }
        public ID GetFadeInId(uint clipIndex) { return _clips[(int)clipIndex].FadeIn == null ? null : _clips[(int)clipIndex].FadeIn.ObjectId; }
        public ID GetFadeOutId(uint clipIndex) { return _clips[(int)clipIndex].FadeOut == null ? null : _clips[(int)clipIndex].FadeOut.ObjectId; }
        public ITransition GetFadeOut(uint clipIndex) { return _clips[(int)clipIndex].FadeOut; }
        public IClipboardObject GetFadeInClipboard(uint clipIndex) { return null; }
        public IClipboardObject GetFadeOutClipboard(uint clipIndex) { return null; }
        public IClipboardObject GetPanoramaClipBoard(uint clipIndex) { return null; }
        public IClipboardObject GetEffectsClipboard(uint clipIndex) { return null; }
        public IEffectCollection GetClipEffects(uint clipIndex) { return _clips[(int)clipIndex].Effects; }
        public IEffectCollection GetClipExternEffects(uint clipIndex) { return _clips[(int)clipIndex].ExternEffects; }
        public IEffectCollection GetClipAllEffects(uint clipIndex) { return _clips[(int)clipIndex].Effects; }
        public SpeedMode GetSpeedMode(uint clipIndex) { return _clips[(int)clipIndex].Speed == null ? SpeedMode.Normal : _clips[(int)clipIndex].Speed.Mode; }
        public int GetZOrder(uint clipIndex) { return (int)clipIndex; }
        public MTime GetPhysIn(uint clipIndex) { return _clips[(int)clipIndex].MarkIn; }
        public MTime GetPhysOut(uint clipIndex) { return _clips[(int)clipIndex].ClipOut; }
        public IFaderKeyFrameList GetFaderKeys(uint clipIndex) { return _clips[(int)clipIndex].FaderKeys; }
        public bool IsIgnoreTrimIn(uint clipIndex) { return false; }
        public bool IsIgnoreTrimOut(uint clipIndex) { return false; }
        public TimeFreezeItem[] GetTimeFreezes(uint clipIndex) { return _clips[(int)clipIndex].TimeFreezes ?? new TimeFreezeItem[0]; }
        public IEffect GetClipPanoramaEffect(uint clipIndex) { return _clips[(int)clipIndex].Panorama; }
        public ISpeed GetClipSpeed(uint clipIndex) { return _clips[(int)clipIndex].Speed; }
        public SourceCategories GetClipRouting(uint clipIndex) { return _clips[(int)clipIndex].Routing; }
        public FormatterAlphaModes GetFormatterAlphaMode(uint clipIndex) { return _clips[(int)clipIndex].AlphaMode; }
        public FormatterScalerModes GetFormatterScalerMode(uint clipIndex) { return _clips[(int)clipIndex].ScalerMode; }
        public IOperatorProperty GetFormatterCustomProperty(uint clipIndex) { return _clips[(int)clipIndex].Formatter; }
        public ID GetFormatterEffectID(uint clipIndex) { return _clips[(int)clipIndex].Formatter == null ? null : _clips[(int)clipIndex].Formatter.ObjectId; }
        public byte[] GetVectorColorBrushMask(uint clipIndex) { return _clips[(int)clipIndex].VectorColorBrushMask; }
    }

    /// <summary>A sequence: its tracks, main track, focus, marks and video format. It is its own frame source.</summary>
    public class EngineSequence : ISequence, ISource, IQueryInterface, IImageSource, IResolution
    {
        readonly List<EngineTrack> _tracks = new List<EngineTrack>();
        readonly List<EngineMarker> _markers = new List<EngineMarker>();
        static readonly Dictionary<uint, EngineSequence> _sequences = new Dictionary<uint, EngineSequence>();

        public EngineSequence(VideoFormat videoFormat)
        {
            ObjectId = new ID(ObjectType.Sequence);
            _sequences[ObjectId.Number] = this;
            VideoFormat = videoFormat;
            MarkIn = MTime.Unassigned;
            MarkOut = MTime.Unassigned;
            FocusTrackIndex = uint.MaxValue;
            FocusClipIndex = uint.MaxValue;
            Volume = 1;
        }

        /// <summary>A copy of the video format of the sequence, at any position, which its reader may change.</summary>
        public bool GetVideoSourceInfo(MTime position, out VideoSourceInfo info)
        {
            VideoFormat f = VideoFormat;
            info = new VideoSourceInfo { VideoFormat = f == null ? null : new VideoFormat(f.FrameLength) { PixelX = f.PixelX, PixelY = f.PixelY, PixelAspect = f.PixelAspect, InterlacedType = f.InterlacedType, StereoscopicType = f.StereoscopicType, Bitrate = f.Bitrate } };
            return true;
        }

        /// <summary>The sequence's master volume.</summary>
        public double Volume { get; set; }

        /// <summary>The engine stand-in has no audio.</summary>
        public bool GetAudioSourceInfo(MTime position, out AudioSourceInfo info)
        {
            info = null;
            return false;
        }

        /// <summary>The engine stand-in has no audio: an empty waveform.</summary>
        public void GetWavInfo(float pointsPerSecond, out Wavform info)
        {
            info = new Wavform();
        }

        /// <summary>No samples are read, so no request is made.</summary>
        public Braveren.AppFramework.ICacheRequest GetWav(Braveren.AppFramework.ICacheDataTarget target, Wavform info, ThumbnailRequestOptions options, object state)
        {
            return null;
        }

        public ID ObjectId { get; private set; }
        public IList<EngineTrack> Tracks { get { return _tracks; } }
        public VideoFormat VideoFormat { get; set; }

        public void GetVideoFormat(ref VideoFormat format)
        {
            format = VideoFormat;
        }

        public double GetClipIn(int trackIndex, int clipIndex)
        {
            return (double)_tracks[trackIndex].GetClipTime((uint)clipIndex, (int)e_HILO_AB_TAG.TT_MARK_IN);
        }
        public uint MainTrackIndex { get; set; }
        public uint StoryTrackIndex { get; set; }
        public bool TrimMode { get; set; }
        public MTime MarkIn { get; set; }
        public MTime MarkOut { get; set; }
        public uint FocusTrackIndex { get; set; }
        public uint FocusClipIndex { get; set; }
        public bool IsSplitScreen { get; set; }
        public bool IsTimelineSettingApply { get; set; }
        public MTime ClipDuration { get; set; }
        public IClipboardObject Clipboard { get; set; }

        public T As<T>() where T : class { return this as T; }
        public bool Is<T>() where T : class { return this is T; }

        /// <summary>
        /// The frame at the position, rendered at once: the stand-in renders nothing, so a blank
        /// frame of the size asked, else of the video format's; none (a failed request) without a size.
        /// </summary>
        public Braveren.AppFramework.ICacheRequest GetImage(Braveren.AppFramework.DelayLoadedMrThumbnail thumbnail, ImageParameters parameters, ThumbnailRequestOptions options, object callback)
        {
            int width = parameters.Width > 0 ? (int)parameters.Width : VideoFormat == null ? 0 : VideoFormat.PixelX ?? 0;
            int height = parameters.Height > 0 ? (int)parameters.Height : VideoFormat == null ? 0 : VideoFormat.PixelY ?? 0;
            if (width <= 0 || height <= 0)
                return new EngineCacheRequest(Braveren.AppFramework.CacheRequestState.Failed);
            thumbnail.BitmapSource = System.Windows.Media.Imaging.BitmapSource.Create(width, height, 96, 96, System.Windows.Media.PixelFormats.Bgr32, null, new byte[width * height * 4], width * 4);
            return new EngineCacheRequest(Braveren.AppFramework.CacheRequestState.Loaded);
        }

        public string Name { get; set; }
        public bool Valid { get { return true; } }
        public ObjectType ObjectType { get { return ObjectType.Sequence; } }
        public MTime ClipIn { get { return MTime.Zero; } }
        public MTime ClipOut { get { return GetDuration(); } }
        public IDbObject GetClipDbObject() { return null; }

        /// <summary>The end of the last clip on any track.</summary>
        public MTime GetDuration()
        {
            MTime end = MTime.Zero;
            foreach (EngineTrack track in _tracks)
                foreach (EngineClip clip in track.Clips)
                    if (clip.RecIn + clip.Duration > end)
                        end = clip.RecIn + clip.Duration;
            return end;
        }

        public uint GetTrackCount() { return (uint)_tracks.Count; }
        public ITrack GetTrack(uint trackIndex) { return trackIndex < _tracks.Count ? _tracks[(int)trackIndex] : null; }
        public uint GetTrackIndex(ITrack track) { return (uint)_tracks.IndexOf(track as EngineTrack); }
        public ID GetTrackId(uint trackIndex) { return _tracks[(int)trackIndex].ObjectId; }
        public uint GetTrackEntryId(uint trackIndex) { return _tracks[(int)trackIndex].ObjectId; }
        public string GetTrackName(uint trackIndex) { return _tracks[(int)trackIndex].Name; }
        public SourceCategories GetTrackSourceCategories(uint trackIndex) { return _tracks[(int)trackIndex].SourceCategories; }
        public uint GetTrackSubLevel(uint trackIndex) { return _tracks[(int)trackIndex].SubLevel; }
        public bool IsTrackNarrator(uint trackIndex) { return _tracks[(int)trackIndex].IsNarrator; }
        public bool IsTrackProtected(uint trackIndex) { return _tracks[(int)trackIndex].IsProtected; }
        public bool IsTrackCollapsed(uint trackIndex) { return _tracks[(int)trackIndex].IsCollapsed; }
        public bool IsTrackExpanded(uint trackIndex) { return _tracks[(int)trackIndex].IsExpanded; }
        public uint GetMainTrackIndex() { return MainTrackIndex; }
        public uint GetStoryTrackIndex() { return StoryTrackIndex; }

        /// <summary>The chapters of the sequence.</summary>
        public IList<IChapterInfo> Chapters { get; } = new List<IChapterInfo>();

        public void GetChapterList(ref List<IChapterInfo> chapters)
        {
            chapters = new List<IChapterInfo>(Chapters);
        }

        public IClipboardObject StorylineClipboard { get; set; }

        /// <summary>The clips of the story track, one item each, in their order.</summary>
        public IList<IStoryItem> GetStorylineItems(bool withDropIndication)
        {
            List<IStoryItem> items = new List<IStoryItem>();
            if (StoryTrackIndex < _tracks.Count)
            {
                IList<EngineClip> clips = _tracks[(int)StoryTrackIndex].Clips;
                for (int i = 0; i < clips.Count; i++)
                    items.Add(new EngineStoryItem(clips[i].ObjectId.Number, (uint)i, clips[i].RecIn, clips[i].Duration));
            }
            return items;
        }
        public bool IsTrimMode() { return TrimMode; }

        /// <summary>
        /// The monitors of the kept trim point: first the trimmed clip's, then that of the clip
        /// across its cut (none at the track's ends); the clip left of the cut shows its last
        /// frame, the one right of it the cut. False while no track has a trim point open.
        /// </summary>
        public bool GetTrimMonitorPositions(out MTime time1, out ID id1, out MTime time2, out ID id2)
        {
            uint trackIndex, clipIndex, clipIndex2;
            TrimType trimType, trimType2;
            TrimPosition trimPosition, trimPosition2;
            time1 = time2 = MTime.Unassigned;
            id1 = id2 = ID.InvalidId;
            if (!GetTrimFocusInfo(out trackIndex, out clipIndex, out clipIndex2, out trimType, out trimType2, out trimPosition, out trimPosition2))
                return false;
            EngineTrack track = _tracks[(int)trackIndex];
            MTime cut = track.TrimIn ? track.GetRecIn(clipIndex) : track.GetRecIn(clipIndex) + track.GetDuration(clipIndex);
            time1 = trimPosition == TrimPosition.TrimPositionLeft ? cut - VideoFormat.FrameLength : cut;
            time2 = trimPosition == TrimPosition.TrimPositionLeft ? cut : cut - VideoFormat.FrameLength;
            id1 = track.GetClipId(clipIndex);
            id2 = clipIndex2 == uint.MaxValue ? ID.InvalidId : track.GetClipId(clipIndex2);
            return true;
        }

        /// <summary>
        /// The kept trim point of the first track with one open: the trimmed clip and the clip
        /// across its cut (uint.MaxValue at the track's ends). An out-point is a left trim, on the
        /// left of the cut, an in-point a right trim, on its right; the other clip is not trimmed.
        /// False while no track has a trim point open.
        /// </summary>
        public bool GetTrimFocusInfo(out uint trackIndex, out uint clipIndex, out uint clipIndex2, out TrimType trimType, out TrimType trimType2, out TrimPosition trimPosition, out TrimPosition trimPosition2)
        {
            int open = _tracks.FindIndex(t => t.TrimClip >= 0 && t.TrimClip < t.Clips.Count);
            EngineTrack track = open < 0 ? null : _tracks[open];
            int across = open < 0 ? -1 : track.TrimIn ? track.TrimClip - 1 : track.TrimClip + 1;
            trackIndex = open < 0 ? uint.MaxValue : (uint)open;
            clipIndex = open < 0 ? uint.MaxValue : (uint)track.TrimClip;
            clipIndex2 = across >= 0 && across < track.Clips.Count ? (uint)across : uint.MaxValue;
            trimType = open < 0 ? TrimType.TrimTypeNone : track.TrimIn ? TrimType.TrimTypeRight : TrimType.TrimTypeLeft;
            trimType2 = TrimType.TrimTypeNone;
            trimPosition = open >= 0 && track.TrimIn ? TrimPosition.TrimPositionRight : TrimPosition.TrimPositionLeft;
            trimPosition2 = trimPosition == TrimPosition.TrimPositionLeft ? TrimPosition.TrimPositionRight : TrimPosition.TrimPositionLeft;
            return open >= 0;
        }

        /// <summary>
        /// How far the trim commands moved the clip's open edge since its trim point opened (the
        /// stand-in keeps no document versions to count from): an out-point's as a left trim (a,
        /// l), an in-point's as a right trim (t, lTo); the stand-in rolls no trim point (b, r).
        /// False for an id that is no clip of the sequence.
        /// </summary>
        public bool GetTrimmedAmounts(uint referenceDocVersion, ID objectId, out MTime a, out MTime b, out MTime l, out MTime r, out MTime t, out MTime lTo)
        {
            uint trackIndex, clipIndex;
            bool found = GetTrackAndIndex(objectId, out trackIndex, out clipIndex);
            EngineTrack track = found ? _tracks[(int)trackIndex] : null;
            MTime trimmed = found && track.TrimClip == clipIndex ? track.Trimmed : MTime.Zero;
            a = l = found && !track.TrimIn ? trimmed : MTime.Zero;
            t = lTo = found && track.TrimIn ? trimmed : MTime.Zero;
            b = r = MTime.Zero;
            return found;
        }

        public bool GetFocus(out uint trackIndex, out uint clipIndex)
        {
            trackIndex = FocusTrackIndex;
            clipIndex = FocusClipIndex;
            return trackIndex != uint.MaxValue;
        }

        public bool GetTrackAndIndex(ID objectId, out uint trackIndex, out uint clipIndex)
        {
            for (int t = 0; t < _tracks.Count; t++)
            {
                for (int c = 0; c < _tracks[t].Clips.Count; c++)
                {
                    if (_tracks[t].Clips[c].ObjectId == objectId)
                    {
                        trackIndex = (uint)t;
                        clipIndex = (uint)c;
                        return true;
                    }
                }
            }
            trackIndex = clipIndex = uint.MaxValue;
            return false;
        }

        public bool GetRange(uint trackIndex, MTime start, MTime end, out uint startClipIndex, out uint endClipIndex)
        {
            startClipIndex = endClipIndex = 0;
            return trackIndex < _tracks.Count && _tracks[(int)trackIndex].GetRange(start, end, out startClipIndex, out endClipIndex);
        }

        /// <summary>From the start of the first selected clip to the end of the last; false without a selection.</summary>
        public bool GetSelectedRange(out MTime start, out MTime end)
        {
            IEnumerable<EngineClip> selected = _tracks.SelectMany(t => t.Clips).Where(c => c.IsSelected).ToList();
            start = selected.Select(c => c.RecIn).DefaultIfEmpty(MTime.Unassigned).Min();
            end = selected.Select(c => c.RecIn + c.Duration).DefaultIfEmpty(MTime.Unassigned).Max();
            return selected.Any();
        }

        /// <summary>The timeline's marked range, from its mark in to its mark out; false while either is unset.</summary>
        public bool GetActiveRange(out MTime start, out MTime end)
        {
            start = MarkIn;
            end = MarkOut;
            return start.IsAssigned && end.IsAssigned && end > start;
        }

        public void GetTimelineMarkInOut(out MTime markIn, out MTime markOut)
        {
            markIn = MarkIn;
            markOut = MarkOut;
        }

        public IClipboardObject GetTrackEffectsClipboard(uint trackIndex) { return null; }
        public MTime SnapToGap(MTime time, TrackSelector tracks, bool forward) { return time; }
        public MTime SnapToNonGap(MTime time, TrackSelector tracks, bool forward) { return time; }
        public double SnapToMagnetic(double time, int frames) { return time; }
        public bool IsSubVirtualTrack(uint trackIndex) { return GetTrackSubLevel(trackIndex) > 0; }
        public bool IsCopyedEffects(IClipboardObject clipboardObject) { return false; }

        /// <summary>The stand-in trims nothing.</summary>
        public TrimCode GetTrimCode(uint trackIndex) { return TrimCode.None; }

        public void GetTrimFocus(out uint trackIndex, out uint sequenceIndex, out TrimType trimType, out TrimPosition trimPosition)
        {
            trackIndex = sequenceIndex = uint.MaxValue;
            trimType = TrimType.TrimTypeNone;
            trimPosition = TrimPosition.TrimPositionRight;
        }

        /// <summary>The sequence's markers, in the order they were added.</summary>
        public IList<EngineMarker> Markers { get { return _markers; } }

        /// <summary>The document that holds the sequence and tells its changes; null when none does.</summary>
        public EngineDocument Document { get; set; }

        /// <summary>The sequences made, as the engine's commands find them.</summary>
        public static IEnumerable<EngineSequence> All { get { return _sequences.Values; } }

        /// <summary>The sequence with the id, as the engine's commands name it; null for any other id.</summary>
        public static EngineSequence Find(ID id)
        {
            EngineSequence sequence;
            return id != null && _sequences.TryGetValue(id.Number, out sequence) ? sequence : null;
        }

        public uint GetNumberOfMarkers() { return (uint)_markers.Count; }
        public MTime GetMarkerPosition(uint index) { return _markers[(int)index].Position; }
        public MTime GetMarkerDuration(uint index) { return _markers[(int)index].Duration; }

        /// <summary>The marker's properties XML, the only property the stand-in keeps; null for another name.</summary>
        public string GetMarkerProperty(uint index, string name) { return name == "Properties" ? _markers[(int)index].Property : null; }
        public string GetMetadata(string name) { return null; }
    }

    /// <summary>A request for an image, in the state the stand-in left it.</summary>
    public class EngineCacheRequest : Braveren.AppFramework.ICacheRequest
    {
        public EngineCacheRequest(Braveren.AppFramework.CacheRequestState state)
        {
            State = state;
        }

        public Braveren.AppFramework.CacheRequestState State { get; private set; }
    }

    /// <summary>A marker of a sequence: where it sits, how long it lasts, and its properties XML.</summary>
    public class EngineMarker
    {
        public MTime Position { get; set; }
        public MTime Duration { get; set; }
        public string Property { get; set; }
    }

    /// <summary>A document with one sequence; it tells the changes it is told of.</summary>
    public class EngineDocument : IDocument
    {
        public EngineDocument(EngineSequence sequence)
        {
            Sequence = sequence;
            sequence.Document = this;
        }

        public EngineSequence Sequence { get; private set; }
        public uint DocumentId { get { return 1; } }
        public ID RootObjectId { get { return Sequence.ObjectId; } }
        public uint DocumentVersion { get; set; }
        public bool IsValid { get { return true; } }

        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;

        /// <summary>The sequence or one of its tracks, clips or fades, by its id; null for any other id.</summary>
        public IObjectSnapshot GetObject(ID objectId)
        {
            if (objectId == Sequence.ObjectId)
                return Sequence;
            IEnumerable<IObjectSnapshot> clips = Sequence.Tracks.SelectMany(t => t.Clips).SelectMany(c => new IObjectSnapshot[] { c, c.FadeIn, c.FadeOut });
            return Sequence.Tracks.Concat(clips).FirstOrDefault(o => o != null && o.ObjectId == objectId);
        }

        readonly List<ObjectChangedInfo> _unrefreshed = new List<ObjectChangedInfo>();

        /// <summary>The changes told since the last refresh.</summary>
        public IList<ObjectChangedInfo> Refresh()
        {
            List<ObjectChangedInfo> changes = new List<ObjectChangedInfo>(_unrefreshed);
            _unrefreshed.Clear();
            return changes;
        }

        public void SetVersionProtection(uint version, bool protect) { }
        public void PurgeBetween(uint fromVersion, uint toVersion) { }

        /// <summary>Tells the followers that the sequence changed, and with it each of the tracks given.</summary>
        public void RaiseSequenceChanged(ObjectChangeType changeType, bool isSimulating, params EngineTrack[] tracks)
        {
            DocumentVersion++;
            List<ObjectChangedInfo> changes = new[] { Sequence.ObjectId }.Concat(tracks.Select(t => t.ObjectId)).Select(id => new ObjectChangedInfo(id, changeType)).ToList();
            _unrefreshed.AddRange(changes);
            if (DocumentChanged != null)
                DocumentChanged(this, new DocumentChangedEventArgs(default(DocumentChangeType), changes, isSimulating));
        }
    }

    /// <summary>
    /// Runs a document's commands by recording them, in the order they came, and tells each one
    /// executed. A command of the registry that changes what a sequence holds (its markers, a
    /// clip's effects, fades, speed and brush mask, inserted clips, its selection, tracks and their
    /// settings, and the timeline's and storyline's edits) is applied to the sequence it names, or
    /// to the effect or fade it names by its id, whose document then tells the change (naming the
    /// tracks whose rows it changed); previews are recorded only.
    /// </summary>
    public class EngineCommandSequence : ICommandSequence
    {
        readonly List<System.Windows.Input.ICommand> _executed = new List<System.Windows.Input.ICommand>();
        readonly List<System.Windows.Input.ICommand> _previewed = new List<System.Windows.Input.ICommand>();

        public event EventHandler<CommandExecutingEventArgs> CommandExecuting;
        public event EventHandler<CommandExecutedEventArgs> CommandExecuted;

        /// <summary>The commands run for real.</summary>
        public IList<System.Windows.Input.ICommand> Executed { get { return _executed; } }

        /// <summary>The commands run as previews.</summary>
        public IList<System.Windows.Input.ICommand> Previewed { get { return _previewed; } }

        public bool TryLockContext(System.Windows.Input.ICommand command, int timeout) { return true; }

        public uint UndoCount { get { return (uint)_executed.Count; } }

        /// <summary>Undoing drops the last commands run; there is nothing to redo.</summary>
        public void Wind(int steps)
        {
            for (; steps < 0 && _executed.Count > 0; steps++)
                _executed.RemoveAt(_executed.Count - 1);
        }

        public bool CanExecute(System.Windows.Input.ICommand command) { return ((ICommand)command).CanDo(); }

        public bool Execute(System.Windows.Input.ICommand command)
        {
            if (CommandExecuting != null)
                CommandExecuting(this, new CommandExecutingEventArgs(new CommandExecutingInfo { Simulate = false }));
            _executed.Add(command);
            EngineCommandInfo info = new EngineCommandInfo(command, CommandExecutionMode.UserUndoable);
            RecordedCommand recorded = System.Runtime.Remoting.RemotingServices.IsTransparentProxy(command) ? RecordedCommand.Of(command) : null;
            EngineSequence sequence = recorded == null ? null : EngineSequence.Find(recorded.Target);
            // A command that names an effect or fade by id rather than a sequence changes the one
            // the kept sequences hold, and a row of the sequence holding it.
            EngineEffect effect = recorded != null && sequence == null ? FindEffect(recorded.Get<ID>("EffectId"), out sequence) : null;
            List<object[]> rows = sequence == null ? null : sequence.Tracks.Select(RowOf).ToList();
            ObjectChangeType? change = effect != null ? ApplyToEffect(recorded, effect) : sequence == null ? null : Apply(recorded, sequence, info);
            if (CommandExecuted != null)
                CommandExecuted(this, new CommandExecutedEventArgs(info));
            // The change names each track whose row it changed (or that now stands at another
            // track's place), which the rows and headers follow.
            if (change != null && sequence.Document != null)
                sequence.Document.RaiseSequenceChanged(change.Value, false, rows == null ? new EngineTrack[0] : sequence.Tracks.Where((t, i) => i >= rows.Count || !rows[i].SequenceEqual(RowOf(t))).ToArray());
            return true;
        }

        /// <summary>What the track's row shows: the track, its settings and metadata, and each clip's place, length, selection, formatter modes, effects, speed, brush mask and fades.</summary>
        static object[] RowOf(EngineTrack track)
        {
            return new object[] { track, track.Name, track.IsProtected, track.IsExpanded, track.SourceCategories, track.SubLevel, track.Metadata, track.TrimClip, track.TrimIn }
                .Concat(track.Clips.SelectMany(c => new object[] { c, c.RecIn, c.Duration, c.MarkIn, c.IsSelected, c.Group, c.AlphaMode, c.ScalerMode, c.Effects.Count, c.ExternEffects.Count, c.TimeFreezes,
                    c.FadeIn, c.FadeIn == null ? null : (object)c.FadeIn.Duration, c.FadeIn != null && c.FadeIn.IsSelect, c.FadeOut, c.FadeOut == null ? null : (object)c.FadeOut.Duration, c.FadeOut != null && c.FadeOut.IsSelect,
                    c.VectorColorBrushMask == null ? null : Convert.ToBase64String(c.VectorColorBrushMask) }.Concat(ValuesOf(c)))).ToArray();
        }

        /// <summary>
        /// The clip's effects (its own, the outside ones, the panorama, the formatter and its fades'
        /// properties) in their order, each with its switch and its parameters' keys and anchor points, and its speed, by value, so that an
        /// edit in place is seen.
        /// </summary>
        static IEnumerable<object> ValuesOf(EngineClip clip)
        {
            foreach (IEffect effect in clip.Effects.Concat(clip.ExternEffects).Concat(new IEffect[] { clip.Panorama, clip.Formatter }).Concat(new[] { clip.FadeIn, clip.FadeOut }.Select(f => f == null ? null : f.Property)))
            {
                IOperatorProperty property = effect == null ? null : effect.GetProperty(effect.Categories);
                yield return effect;
                if (property == null)
                    continue;
                yield return property.IsActive;
                foreach (IParameter parameter in property.Parameters)
                {
                    yield return parameter.KeyframesEnabled;
                    foreach (ParameterPoint point in (parameter.Keyframes ?? new Keyframe[0]).SelectMany(k => new[] { k.key }.Concat(k.AnchorPoints ?? new ParameterPoint[0])))
                    {
                        yield return point.Time;
                        // A number by its value; another value is replaced, not changed, by an edit.
                        yield return point.Value is TypedParameterValue<double> ? (object)((TypedParameterValue<double>)point.Value).Value : point.Value;
                    }
                }
            }
            EngineSpeed speed = clip.Speed;
            yield return speed;
            if (speed == null)
                yield break;
            foreach (object value in new object[] { speed.ConstSpeed, speed.OMarkIn, speed.OMarkOut, speed.Reverse, speed.SpeedOption, speed.SpeedType, speed.Anchor, speed.Mode }
                .Concat(speed.Keyframes.SelectMany(k => new object[] { k.TLPos, k.Speed })))
                yield return value;
        }

        public void ExecuteAsync(System.Windows.Input.ICommand command, object callback, object state)
        {
            if (CommandExecuting != null)
                CommandExecuting(this, new CommandExecutingEventArgs(new CommandExecutingInfo { Simulate = true }));
            _previewed.Add(command);
            if (CommandExecuted != null)
                CommandExecuted(this, new CommandExecutedEventArgs(new EngineCommandInfo(command, CommandExecutionMode.NotUndoable)));
        }

        /// <summary>Drops the previews.</summary>
        public void CancelSimulation()
        {
            _previewed.Clear();
        }

        /// <summary>
        /// Applies the command to what the sequence holds; the kind of change the sequence's
        /// document tells (markers are metadata), or null for a command that changes nothing kept.
        /// </summary>
        static ObjectChangeType? Apply(RecordedCommand command, EngineSequence sequence, EngineCommandInfo info)
        {
            Type type = command.CommandType;
            if (type == typeof(IObjectAddMarkerCommand))
                sequence.Markers.Add(new EngineMarker { Position = command.Get<MTime>("Position"), Duration = command.Get<MTime>("Duration"), Property = command.Get<string>("Property") });
            else if (type == typeof(IObjectModifyMarkerCommand) && command.Get<uint>("Index") < sequence.Markers.Count)
            {
                EngineMarker marker = sequence.Markers[(int)command.Get<uint>("Index")];
                marker.Position = command.Get<MTime>("NewPosition");
                marker.Duration = command.Get<MTime>("NewDuration");
                // The properties change only when the command carries new ones.
                marker.Property = command.Get<string>("NewProperty") ?? marker.Property;
            }
            else if (type == typeof(IObjectRemoveMarkerCommand) && command.Get<uint>("Index") < sequence.Markers.Count)
                sequence.Markers.RemoveAt((int)command.Get<uint>("Index"));
            else if (typeof(IChapterMarkerCommand).IsAssignableFrom(type))
                return ApplyToChapters(command, sequence);
            else
                return ApplyToClips(command, sequence, info) ?? ApplyToTimeline(command, sequence);
            return ObjectChangeType.MetaData;
        }

        /// <summary>
        /// Adds, deletes, moves, renames or selects the sequence's chapters as the chapter command
        /// says; a new chapter gets the next free id. Null for a command that names no chapter kept.
        /// </summary>
        static ObjectChangeType? ApplyToChapters(RecordedCommand command, EngineSequence sequence)
        {
            Type type = command.CommandType;
            IList<uint> uids = command.Get<IList<uint>>("ChapterUIDs") ?? new uint[0];
            EngineChapter chapter = sequence.Chapters.OfType<EngineChapter>().FirstOrDefault(c => c.ChapterUID == command.Get<uint>("ChapterUID"));
            if (type == typeof(IAddChapterMarkerCommand))
            {
                uint uid = sequence.Chapters.Count == 0 ? 1 : sequence.Chapters.Max(c => c.ChapterUID) + 1;
                sequence.Chapters.Add(new EngineChapter { ChapterUID = uid, ChapterName = command.Get<string>("ChapterName"), Position = command.Get<MTime>("Position") });
            }
            else if (type == typeof(IDeleteChapterMarkerCommand))
            {
                foreach (IChapterInfo deleted in sequence.Chapters.Where(c => uids.Contains(c.ChapterUID)).ToList())
                    sequence.Chapters.Remove(deleted);
            }
            else if (type == typeof(ISelectChapterMarkerCommand))
            {
                foreach (EngineChapter selected in sequence.Chapters.OfType<EngineChapter>())
                    selected.IsSelected = uids.Contains(selected.ChapterUID);
            }
            else if (type == typeof(IMoveChapterMarkerCommand) && chapter != null)
                chapter.Position = command.Get<MTime>("Position");
            else if (type == typeof(IMotifyChapterMarkerNameCommand) && chapter != null)
                chapter.ChapterName = command.Get<string>("ChapterName");
            else
                return null;
            return ObjectChangeType.MetaData;
        }

        /// <summary>Applies an insert, effect (add, move, delete), extern effect, fade, 360-degree effect, speed, vector colour brush mask or pan-and-zoom formatter (property, preset or keyframe actions) command to the clips it names; null for any other command.</summary>
        static ObjectChangeType? ApplyToClips(RecordedCommand command, EngineSequence sequence, EngineCommandInfo info)
        {
            Type type = command.CommandType;
            uint trackIndex = command.Get<uint>("TrackIndex");
            EngineTrack track = trackIndex < sequence.Tracks.Count ? sequence.Tracks[(int)trackIndex] : null;
            EngineClip clip = track != null && command.Get<uint>("ClipIndex") < track.Clips.Count ? track.Clips[(int)command.Get<uint>("ClipIndex")] : null;
            if (type == typeof(ISequenceInsertCommand) || type == typeof(ISequenceStuffInsertCommand) || type == typeof(ISequenceInsertNarrationCommand) || type == typeof(IStorylineSourceInsertCommand))
            {
                // A narration goes to the first narrator track; the storyline's insert goes to its
                // place on the story track and moves the clips from there on by what it inserts.
                bool story = type == typeof(IStorylineSourceInsertCommand);
                uint grid = command.Get<uint>("InsertGridIndex");
                if (type == typeof(ISequenceInsertNarrationCommand))
                    track = sequence.Tracks.FirstOrDefault(t => t.IsNarrator);
                if (story)
                    track = sequence.StoryTrackIndex < sequence.Tracks.Count ? sequence.Tracks[(int)sequence.StoryTrackIndex] : null;
                if (track == null)
                    return null;
                MTime position = !story ? command.Get<MTime>("Position") : grid < track.Clips.Count ? track.Clips[(int)grid].RecIn : sequence.GetDuration();
                List<EngineClip> following = story ? track.Clips.Skip((int)grid).ToList() : new List<EngineClip>();
                // The clips take the kind of what is inserted: the kind its record names, else
                // video where the command's categories (or the track's) hold video, else audio.
                SourceCategories categories = command["Categories"] == null ? track.SourceCategories : command.Get<SourceCategories>("Categories");
                ObjectType kind = (categories & SourceCategories.Video) != 0 ? ObjectType.Video : (categories & SourceCategories.Audio) != 0 ? ObjectType.Audio : ObjectType.Clip;
                // Each insert with a known length becomes a clip, one after another from the
                // position; an insert of no length takes that of its record in the asset database,
                // and without one it is left out, as the stand-in has no media to tell it.
                List<ID> inserted = new List<ID>();
                foreach (object[] args in command.CallsOf("AddInsertInfo").Where(a => a.Length == 1))
                {
                    RecordInsertInfo record = args[0] as RecordInsertInfo;
                    SceneInsertInfo scene = args[0] as SceneInsertInfo;
                    IDInsertInfo id = args[0] as IDInsertInfo;
                    MTime markIn = record != null ? record.MarkIn : scene != null ? scene.MarkIn : id.MarkIn;
                    MTime duration = record != null ? record.Duration : scene != null ? scene.Duration : id.Duration;
                    EngineClip source = id == null ? null : sequence.Tracks.SelectMany(t => t.Clips).FirstOrDefault(c => c.ObjectId == id.Id);
                    IDbObject db = source != null ? source.DbObject : DbObjectOf(record != null ? record.RecordGuid : scene != null ? scene.SuperRecordGuid : Guid.Empty, duration, kind);
                    if (!duration.IsAssigned && db != null)
                        duration = db.Record.Duration;
                    if (!duration.IsAssigned)
                        continue;
                    EngineClip added = new EngineClip(position, duration) { MarkIn = markIn.IsAssigned ? markIn : MTime.Zero, DbObject = db, ObjectType = source != null ? source.ObjectType : KindOf(db, kind) };
                    // A clip with a picture carries its property effect (position, size, transparency).
                    if (added.ObjectType != ObjectType.Audio)
                        added.Effects.Add(EngineEffectManager.NewEffect(Braveren.NGStudio.BraverenStudio.PropertyEffectID, SourceCategories.Video));
                    int index = track.Clips.TakeWhile(c => c.RecIn < position).Count();
                    track.Clips.Insert(index, added);
                    inserted.Add(added.ObjectId);
                    position += duration;
                    foreach (EngineClip moved in following)
                        moved.RecIn += duration;
                }
                info.InsertedClips = inserted.ToArray();
            }
            else if (type == typeof(IAddTrackEffectCommand))
            {
                // The effects go to each clip named, at the sub-index (or the position asked), else last.
                IList<object[]> tracks = command.CallsOf("AddTrackIndex");
                IList<object[]> clips = command.CallsOf("AddClipIndex");
                for (int i = 0; i < clips.Count && tracks.Count > 0; i++)
                {
                    EngineTrack onTrack = sequence.Tracks[(int)(uint)tracks[Math.Min(i, tracks.Count - 1)][0]];
                    EngineEffectCollection effects = onTrack.Clips[(int)(uint)clips[i][0]].Effects;
                    foreach (object[] args in command.CallsOf("AddInsertInfo"))
                    {
                        EngineEffect effect = EngineEffectManager.NewEffect(args[0] is OperatorId ? (OperatorId)args[0] : OperatorId.Empty, onTrack.SourceCategories);
                        int at = args.Length == 2 ? (int)args[1] : command.Get<bool>("EnablePosition") ? (int)(double)command.Get<MTime>("Position") : effects.Count;
                        effects.Insert(Math.Max(0, Math.Min(at, effects.Count)), effect);
                    }
                }
            }
            else if (type == typeof(ISequenceMoveTrackEffectCommand) && clip != null)
            {
                // The effect with the id goes to the new place in the clip's list.
                IEffect moved = clip.Effects.FirstOrDefault(e => e.ObjectId == command.Get<ID>("EffectId"));
                if (moved == null)
                    return null;
                clip.Effects.Remove(moved);
                clip.Effects.Insert(Math.Max(0, Math.Min(command.Get<int>("NewIndex"), clip.Effects.Count)), moved);
            }
            else if (type == typeof(IDeleteTrackEffectCommand) && clip != null)
            {
                // The position names the effect's place in the clip's list; -1 names them all, of
                // the clip or, when no clip is named, of every clip of the track.
                int at = (int)(double)command.Get<MTime>("Position");
                if (at < 0)
                    foreach (EngineClip cleared in command["ClipIndex"] == null ? track.Clips : new List<EngineClip> { clip })
                        cleared.Effects.Clear();
                else if (at < clip.Effects.Count)
                    clip.Effects.RemoveAt(at);
                else
                    return null;
            }
            else if (type == typeof(ISequenceSetTransitionDurationCommand) && !command.Get<bool>("Simulate"))
            {
                uint clipIndex = command.Get<uint>("ObjectIndex");
                EngineClip faded = track != null && clipIndex < track.Clips.Count ? track.Clips[(int)clipIndex] : null;
                EngineTransition fade = faded == null ? null : command.Get<Braveren.PinnacleServices.Commands.Sequence.TransitionType>("Type") == Braveren.PinnacleServices.Commands.Sequence.TransitionType.FadeIn ? faded.FadeIn : faded.FadeOut;
                if (fade == null)
                    return null;
                fade.Duration = command.Get<MTime>("Duration");
            }
            else if (type == typeof(ISequenceInsertTransitionCommand) || type == typeof(ISequenceInsertMorphingTransitionCommand))
            {
                // The fade goes to the clip under the position: in its first half a fade in, else a
                // fade out. A morphing one is of the morphing operator.
                MTime position = command.Get<MTime>("Position");
                EngineClip faded = track == null ? null : track.Clips.FirstOrDefault(c => c.RecIn <= position && position < c.RecIn + c.Duration);
                if (faded == null)
                    return null;
                EngineTransition fade = new EngineTransition(command.Get<MTime>("DefaultDuration")) { RecordGuid = command.Get<Guid>("DbRecordGuid"),
                    Operator = type == typeof(ISequenceInsertMorphingTransitionCommand) ? Braveren.NGStudio.BraverenStudio.MorphingTransitionEffectGUID : Guid.Empty };
                if (position < faded.RecIn + faded.Duration / 2)
                    faded.FadeIn = fade;
                else
                    faded.FadeOut = fade;
                // The point lists a morphing insert carries become the fade's keys as the morphing
                // editor writes them: point i at time i, its X and Y on parameters 1 and 2 for the
                // start frame, 3 and 4 for the end frame.
                List<OperatorInterpolationAction> points = new List<OperatorInterpolationAction>();
                foreach (var list in new[] { new { Points = command.Get<List<System.Windows.Point>>("StartFrameAdjustPointList"), X = 1 }, new { Points = command.Get<List<System.Windows.Point>>("EndFrameAdjustPointList"), X = 3 } })
                    for (int i = 0; list.Points != null && i < list.Points.Count; i++)
                        for (int axis = 0; axis < 2; axis++)
                            points.Add(new OperatorInterpolationAction { type = OperatorInterpolationActionType.Set, ParameterID = list.X + axis,
                                key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, axis == 0 ? list.Points[i].X : list.Points[i].Y), i)) });
                if (points.Count > 0)
                    fade.Property.Take(new EngineOperatorPropertyHelper().ModifyOperator(fade.Property, points.ToArray(), MTime.Zero));
            }
            else if (type == typeof(ISequenceRemoveTransitionCommand))
            {
                // The selected fades go.
                foreach (EngineClip faded in sequence.Tracks.SelectMany(t => t.Clips))
                {
                    if (faded.FadeIn != null && faded.FadeIn.IsSelect)
                        faded.FadeIn = null;
                    if (faded.FadeOut != null && faded.FadeOut.IsSelect)
                        faded.FadeOut = null;
                }
            }
            else if (type == typeof(IAddTrackExternEffectCommand) && clip != null)
            {
                // Each clip named gets the effects, last.
                foreach (EngineClip target in NamedClips(command, sequence, clip))
                    foreach (object[] args in command.CallsOf("AddInsertInfo"))
                        target.ExternEffects.Add(EngineEffectManager.NewEffect(args[0] is OperatorId ? (OperatorId)args[0] : OperatorId.Empty, track.SourceCategories));
            }
            else if (type == typeof(IDeleteTrackExternEffectCommand) && clip != null)
            {
                // Each clip named loses the effect at the position; -1 names them all.
                int at = (int)(double)command.Get<MTime>("Position");
                foreach (EngineClip target in NamedClips(command, sequence, clip))
                {
                    if (at < 0)
                        target.ExternEffects.Clear();
                    else if (at < target.ExternEffects.Count)
                        target.ExternEffects.RemoveAt(at);
                }
            }
            else if (type == typeof(IPanoramaAddEffect) && clip != null)
                clip.Panorama = EngineEffectManager.NewEffect(command.Get<OperatorId>("EffectOperatorId"), SourceCategories.Video);
            else if (type == typeof(IPanoramaDelectEffectCommand) && clip != null)
                clip.Panorama = null;
            else if (type == typeof(ISequenceSetClipVectorColorBrushMaskCommand) && clip != null)
                clip.VectorColorBrushMask = command.Get<byte[]>("BrushMask");
            else if (type == typeof(IFormatterPropertySetCommand) && clip != null)
                clip.Formatter = EngineOperatorPropertyHelper.Copy(command.CallsOf("SetNewProp").Select(a => (IOperatorProperty)a[0]).Last());
            else if (type == typeof(ISetFormatterModesCommand) && command["TrackIndices"] != null)
            {
                // Each clip that the index lists name takes the alpha mode, unless it is left
                // unchanged, and the scaler mode; removing the parameters (or a reset) takes its
                // formatter away.
                FormatterAlphaModes alpha = command.Get<FormatterAlphaModes>("AlphaMode");
                FormatterScalerModes scaler = command.Get<FormatterScalerModes>("ScalerMode");
                IList<uint> tracks = command.Get<IList<uint>>("TrackIndices"), clips = command.Get<IList<uint>>("ClipIndices");
                for (int i = 0; i < Math.Min(tracks.Count, clips.Count); i++)
                {
                    EngineClip named = sequence.Tracks[(int)tracks[i]].Clips[(int)clips[i]];
                    if (alpha != FormatterAlphaModes.LEAVE_UNCHANGED)
                        named.AlphaMode = alpha;
                    if (scaler != FormatterScalerModes.REMOVE_PARAMETERS)
                        named.ScalerMode = scaler;
                    if (scaler == FormatterScalerModes.REMOVE_PARAMETERS || command.Get<bool>("ResetParam"))
                        named.Formatter = null;
                }
            }
            else if (type == typeof(ISetFormatterModesCommand) && clip != null)
                // From then on the clip has a formatter, a fresh one while it has none.
                clip.Formatter = clip.Formatter ?? (EngineEffect)new EngineEffectPropertyHelper().GetDefaultFormat();
            else if (type == typeof(IFormatterPropertyPresetCommand) && clip != null)
            {
                // The preset goes to the clip's formatter, a fresh one while it has none.
                clip.Formatter = clip.Formatter ?? (EngineEffect)new EngineEffectPropertyHelper().GetDefaultFormat();
                IOperatorProperty preset = WithPreset(clip.Formatter, command);
                if (preset == null)
                    return null;
                clip.Formatter.Take(preset);
            }
            else if (type == typeof(IFormatterInterpolationCommand) && clip != null && clip.Formatter != null)
                // The keyframe actions go to the clip's kept formatter, as an effect's do.
                clip.Formatter.Take(new EngineOperatorPropertyHelper().ModifyOperator(clip.Formatter, command.CallsOf("SetActions").SelectMany(a => (OperatorInterpolationAction[])a[0]).ToArray(), MTime.Zero));
            else if (clip != null && (type == typeof(ISequenceSpeedCommand) || type == typeof(IClipSpeedApplyEffectCommand) || type == typeof(IClipSpeedSetSpeedCommand)
                || type == typeof(IClipSpeedSetModeCommand) || type == typeof(IClipSpeedSetOptionsCommand) || type == typeof(IClipSpeedDeleteCommand)))
                ApplySpeed(command, clip);
            else
                return null;
            return ObjectChangeType.Modified;
        }

        /// <summary>
        /// Applies a command that names an effect or fade by its id rather than a sequence (a new
        /// property, keyframe actions, a keyframe switch, a preset, a property change of the
        /// picture-in-picture and transparency keyframes) to its property, found in the
        /// kept sequences. Null for a command that changes nothing kept.
        /// </summary>
        static ObjectChangeType? ApplyToEffect(RecordedCommand command, EngineEffect effect)
        {
            Type type = command.CommandType;
            EngineOperatorPropertyHelper helper = new EngineOperatorPropertyHelper();
            IOperatorProperty edited = null;
            if (typeof(IEffectPropertySetCommand).IsAssignableFrom(type))
                edited = command.CallsOf("SetNewProp").Select(a => (IOperatorProperty)a[0]).LastOrDefault();
            else if (type == typeof(IEffectInterpolationCommand))
                edited = helper.ModifyOperator(effect, command.CallsOf("SetActions").SelectMany(a => (OperatorInterpolationAction[])a[0]).ToArray(), MTime.Zero);
            else if (type == typeof(IEffectPropertyParameterCommand) && command.CallsOf("SetAction").Count > 0)
            {
                // The position is where keyframing starts; without one, at the effect's start.
                object[] position = command.CallsOf("SetPosition").LastOrDefault();
                edited = helper.ModifyOperator(effect, (OperatorParameterAction)command.CallsOf("SetAction").Last()[0], (command.CallsOf("SetParameterIDs").LastOrDefault() ?? new object[1])[0] as int[] ?? new int[0],
                    position == null ? MTime.Zero : (MTime)position[0], ParameterPointTimeTypes.RelativeOperatorPosition);
            }
            else if (type == typeof(IPropertyChangedCommand))
            {
                // The keyframe switch of the parameters named, at the position (none for another
                // action), then the keyframe actions, when there are any.
                OperatorInterpolationAction[] actions = (OperatorInterpolationAction[])command.CallsOf("SetActions").Last()[0];
                edited = helper.ModifyOperator(effect, (OperatorParameterAction)command.CallsOf("SetAction").Last()[0], command.CallsOf("SetParameterIDs").Last()[0] as int[] ?? new int[0],
                    (MTime)command.CallsOf("SetPosition").Last()[0], ParameterPointTimeTypes.RelativeOperatorPosition);
                if (actions != null)
                    edited = helper.ModifyOperator(edited ?? effect, actions, MTime.Zero);
            }
            else if (type == typeof(IEffectPropertyPresetCommand))
                edited = WithPreset(effect, command);
            if (edited == null)
                return null;
            effect.Take(edited);
            return ObjectChangeType.Modified;
        }

        /// <summary>
        /// The property with each parameter that the operator description's preset, named by the
        /// command, holds set to its value throughout; null when the description has no such preset.
        /// </summary>
        static IOperatorProperty WithPreset(IOperatorProperty property, RecordedCommand command)
        {
            string name = command.CallsOf("SetPresetName").Select(a => (string)a[0]).LastOrDefault();
            EngineOperatorEditorDescription description = new EngineEffectManager().GetEditorDescription(property.ID) as EngineOperatorEditorDescription;
            System.Xml.XmlDocument xml = description == null ? null : description.XML;
            System.Xml.XmlElement preset = xml == null || name == null ? null : xml.GetElementsByTagName(OperatorXMLTags.UIDesc_Preset_NodeName).OfType<System.Xml.XmlElement>()
                .FirstOrDefault(p => p.GetAttribute(OperatorXMLTags.UIDesc_Preset_Name) == name);
            if (preset == null)
                return null;
            return new EngineOperatorPropertyHelper().ModifyOperator(property, preset.GetElementsByTagName(OperatorXMLTags.UIDesc_Preset_Parameter_NodeName).OfType<System.Xml.XmlElement>().Select(p => new OperatorInterpolationAction
            {
                type = OperatorInterpolationActionType.kInterpolationTypeAnimateAll,
                ParameterID = int.Parse(p.GetAttribute(OperatorXMLTags.UIDesc_Preset_Parameter_ID)),
                key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double,
                    double.Parse(p.GetAttribute(OperatorXMLTags.UIDesc_Preset_Parameter_Value), System.Globalization.CultureInfo.InvariantCulture)), MTime.Zero))
            }).ToArray(), MTime.Zero);
        }

        /// <summary>
        /// The asset database's object of the record; where the database has none, a record the
        /// engine makes of the guid, the length and the asset type of the kind's name.
        /// </summary>
        static IDbObject DbObjectOf(Guid recordGuid, MTime duration, ObjectType kind)
        {
            IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
            IAssetTypeRegistry registry = PublicInterface.Get<IAssetTypeRegistry>();
            IDbObject known = query == null ? null : query.GetDbObject(recordGuid);
            return known ?? new EngineDbObject(new DbRecord { Guid = recordGuid, Duration = duration, AssetType = registry == null ? 0 : registry.GetTypeIdByName(kind.ToString()) });
        }

        /// <summary>The kind its record's asset type names (Video, Audio, Picture, Title...), else the kind given.</summary>
        static ObjectType KindOf(IDbObject db, ObjectType kind)
        {
            IAssetTypeRegistry registry = PublicInterface.Get<IAssetTypeRegistry>();
            string name = registry == null || db == null ? null : registry.GetTypeNameById(db.Record.AssetType);
            ObjectType named;
            return Enum.TryParse(name, out named) ? named : kind;
        }

        /// <summary>
        /// Applies a timeline or storyline edit to the sequence: selecting, focusing, deleting,
        /// slicing, moving, adjusting, trimming and rolling clips, the timeline's marks, new, deleted
        /// and moved tracks, a track's name, lock, expansion, categories and metadata, time freezes,
        /// the video format, mask clips, setting, selecting and adjusting fades; null for any other
        /// command. The focus follows its clip and goes when the clip is deleted or unselected.
        /// </summary>
        static ObjectChangeType? ApplyToTimeline(RecordedCommand command, EngineSequence sequence)
        {
            Type type = command.CommandType;
            uint trackIndex = command.Get<uint>("TrackIndex");
            EngineTrack track = trackIndex < sequence.Tracks.Count ? sequence.Tracks[(int)trackIndex] : null;
            EngineClip clip = track != null && command.Get<uint>("ClipIndex") < track.Clips.Count ? track.Clips[(int)command.Get<uint>("ClipIndex")] : null;
            EngineTrack story = sequence.StoryTrackIndex < sequence.Tracks.Count ? sequence.Tracks[(int)sequence.StoryTrackIndex] : null;
            EngineTrack main = sequence.GetTrack(sequence.MainTrackIndex) as EngineTrack;
            uint focusTrack, focusClip;
            EngineClip focus = sequence.GetFocus(out focusTrack, out focusClip) && focusTrack < sequence.Tracks.Count ? sequence.Tracks[(int)focusTrack].GetClip(focusClip) as EngineClip : null;
            if (type == typeof(ISequenceSelectCommand))
            {
                // Each region hits the clips of its tracks that overlap its times.
                foreach (object[] region in command.CallsOf("SetRegion"))
                {
                    List<EngineClip> hit = new List<EngineClip>();
                    uint first, end;
                    for (uint t = (uint)region[0]; t <= (uint)region[1] && t < sequence.Tracks.Count; t++)
                        if (sequence.Tracks[(int)t].GetRange((MTime)region[2], (MTime)region[3], out first, out end))
                            hit.AddRange(sequence.Tracks[(int)t].Clips.Skip((int)first).Take((int)(end - first)));
                    focus = Select(sequence, hit, (SelectionType)region[4], (bool)region[5]) ?? focus;
                }
            }
            else if (type == typeof(IStorylineSelectionSetCommand) && story != null)
            {
                // The grid places are the story track's clips; without an end, the start alone.
                uint first = command.Get<uint>("StartGridIndex");
                uint last = command["EndGridIndex"] == null ? first : command.Get<uint>("EndGridIndex");
                focus = Select(sequence, story.Clips.Skip((int)first).Take((int)(last - first + 1)), command.Get<SelectionType>("SelectType"), false) ?? focus;
            }
            else if (type == typeof(ISequenceSelectionClearCommand))
                Select(sequence, new EngineClip[0], SelectionType.Replace, false);
            else if (type == typeof(ISequenceSetFocusCommand))
            {
                sequence.FocusTrackIndex = trackIndex;
                sequence.FocusClipIndex = command.Get<uint>("ClipIndex");
                return ObjectChangeType.Modified;
            }
            else if (type == typeof(ISequenceDeleteSelectedCommand))
            {
                foreach (EngineTrack from in sequence.Tracks)
                    for (int i = from.Clips.Count - 1; i >= 0; i--)
                        if (from.Clips[i].IsSelected)
                            from.Clips.RemoveAt(i);
            }
            else if (type == typeof(ISequenceSliceCommand))
            {
                // The clip under the position, of the track named or else of each track, is cut
                // in two there; with a ripple, what starts from there on moves on by it.
                MTime at = (MTime)command.CallsOf("SetPosition").Last()[0];
                foreach (EngineTrack sliced in command["TrackIndex"] == null ? sequence.Tracks : new List<EngineTrack> { track })
                {
                    EngineClip cut = sliced == null ? null : sliced.Clips.FirstOrDefault(c => c.RecIn < at && at < c.RecIn + c.Duration);
                    if (cut != null)
                    {
                        EngineClip second = Copy(cut, at, cut.MarkIn + (at - cut.RecIn), cut.RecIn + cut.Duration - at);
                        second.FadeOut = cut.FadeOut;
                        cut.FadeOut = null;
                        cut.Duration = at - cut.RecIn;
                        sliced.Clips.Insert(sliced.Clips.IndexOf(cut) + 1, second);
                    }
                    foreach (EngineClip moved in command.Get<bool>("DoRipple") && sliced != null ? sliced.Clips.Where(c => c.RecIn >= at) : new EngineClip[0])
                        moved.RecIn += command.Get<MTime>("Ripple");
                }
            }
            else if (type == typeof(ISequenceMoveSelectedCommand))
            {
                // Each selected clip (or, when copying, a copy of it) moves by the time shift to
                // the track the track shift names; one shifted off the tracks stays.
                var selected = sequence.Tracks.SelectMany((t, i) => t.Clips.Where(c => c.IsSelected).Select(c => new { Track = t, To = i + command.Get<int>("TrackShift"), Clip = c })).ToList();
                foreach (var move in selected.Where(m => m.To >= 0 && m.To < sequence.Tracks.Count))
                {
                    EngineClip moved = command.Get<bool>("Copy") ? Copy(move.Clip, move.Clip.RecIn, move.Clip.MarkIn, move.Clip.Duration) : move.Clip;
                    move.Track.Clips.Remove(moved);
                    moved.RecIn += command.Get<MTime>("TimeShift");
                    Place(sequence.Tracks[move.To], moved);
                }
            }
            else if (type == typeof(ISequenceAdjustCommand) && track != null)
            {
                // The edge of the clip under the position nearer to it moves by the shift.
                MTime at = command.Get<MTime>("Position");
                EngineClip adjusted = track.Clips.FirstOrDefault(c => c.RecIn <= at && at < c.RecIn + c.Duration);
                if (adjusted == null)
                    return null;
                MoveEdge(adjusted, at < adjusted.RecIn + adjusted.Duration / 2, command.Get<MTime>("Shift"));
            }
            else if (type == typeof(ISequenceSetTrimPointCommand) && track != null)
            {
                // The edge of the clip under the position nearer to it opens for trimming, in
                // place of the track's last one, and the sequence is in trim mode.
                MTime at = command.Get<MTime>("Position");
                EngineClip trimmed = track.Clips.FirstOrDefault(c => c.RecIn <= at && at < c.RecIn + c.Duration);
                if (trimmed == null)
                    return null;
                track.TrimClip = track.Clips.IndexOf(trimmed);
                track.TrimIn = at < trimmed.RecIn + trimmed.Duration / 2;
                track.Trimmed = MTime.Zero;
                sequence.TrimMode = true;
            }
            else if (type == typeof(ISequenceClearTrimPointsCommand))
            {
                foreach (EngineTrack cleared in sequence.Tracks)
                    cleared.TrimClip = -1;
                sequence.TrimMode = false;
            }
            else if (type == typeof(ISequenceTrimCommand))
            {
                // The open edge of the track named, or else of each track, moves by the trim time.
                foreach (EngineTrack trimmed in command["TrackIndex"] == null ? sequence.Tracks : new List<EngineTrack> { track })
                    if (trimmed != null && trimmed.TrimClip >= 0 && trimmed.TrimClip < trimmed.Clips.Count)
                    {
                        MoveEdge(trimmed.Clips[trimmed.TrimClip], trimmed.TrimIn, command.Get<MTime>("TrimTime"));
                        trimmed.Trimmed += command.Get<MTime>("TrimTime");
                    }
            }
            else if (type == typeof(ISequenceClipRollingCommand) && clip != null)
            {
                // The cut at the clip's start (rolling type 0) or end moves by the shift: the
                // clip on its left ends there and the one on its right starts there.
                int left = (int)command.Get<uint>("ClipIndex") - (command.Get<int>("RollingType") == 0 ? 1 : 0);
                if (left < 0 || left + 1 >= track.Clips.Count)
                    return null;
                MoveEdge(track.Clips[left], false, command.Get<MTime>("Shift"));
                MoveEdge(track.Clips[left + 1], true, command.Get<MTime>("Shift"));
            }
            else if (type == typeof(ISequenceSetTimelineMarkInOut))
            {
                sequence.MarkIn = command.Get<MTime>("MarkIn");
                sequence.MarkOut = command.Get<MTime>("MarkOut");
            }
            else if (type == typeof(ISequenceInsertTrackCommand))
                InsertTrack(sequence, command.Get<uint>("Index"), new EngineTrack { Name = command.Get<string>("TrackName"), SubLevel = (uint)command.Get<int>("Level") });
            else if (type == typeof(ISequenceDeleteTracksCommand))
            {
                // The tracks named go with their clips; the main and story tracks keep theirs.
                foreach (uint deleted in command.CallsOf("AddTrackIndex").Select(a => (uint)a[0]).Where(i => i < sequence.Tracks.Count).Distinct().OrderByDescending(i => i))
                    sequence.Tracks.RemoveAt((int)deleted);
                FollowTracks(sequence, main, story);
            }
            else if (type == typeof(ISequenceMoveCopyTracksCommand) && track != null)
            {
                // The track, or a copy of it with copies of its clips, goes to the target index;
                // the main and story tracks keep theirs.
                EngineTrack moved = !command.Get<bool>("Copy") ? track : new EngineTrack { Name = track.Name, TrackType = track.TrackType, SourceCategories = track.SourceCategories, SubLevel = track.SubLevel, IsNarrator = track.IsNarrator, Metadata = track.Metadata };
                foreach (EngineClip copied in moved == track ? new EngineClip[0] : track.Clips)
                    moved.Clips.Add(Copy(copied, copied.RecIn, copied.MarkIn, copied.Duration));
                sequence.Tracks.Remove(moved);
                sequence.Tracks.Insert((int)Math.Min(command.Get<uint>("TargetIndex"), (uint)sequence.Tracks.Count), moved);
                FollowTracks(sequence, main, story);
            }
            else if (type == typeof(ISequenceModifyTrackCommand) && trackIndex <= sequence.Tracks.Count)
            {
                // What the command sets goes to the track; an index one past the last track (the
                // timeline's master buttons) names every track, whose category goes on where the
                // toggle says all have it off, else off.
                SourceCategories categories = command.Get<SourceCategories>("Categories");
                foreach (EngineTrack modified in track == null ? sequence.Tracks : new List<EngineTrack> { track })
                {
                    modified.Name = command.Get<string>("TrackName") ?? modified.Name;
                    modified.IsProtected = command["Protect"] == null ? modified.IsProtected : command.Get<bool>("Protect");
                    modified.IsExpanded = command["Expanded"] == null ? modified.IsExpanded : command.Get<bool>("Expanded");
                    modified.Metadata = command.Get<string>("Metadata") ?? modified.Metadata;
                    if (command["Categories"] != null)
                        modified.SourceCategories = track != null ? categories : command.Get<bool>("Toggle") ? modified.SourceCategories | categories : modified.SourceCategories & ~categories;
                }
            }
            else if (type == typeof(ISequenceAddEffectClipTrackCommand))
                InsertTrack(sequence, trackIndex, new EngineTrack { Name = command.Get<string>("NewTrackName"), TrackType = TrackType.Effect });
            else if (type == typeof(ISequenceAddNarratorTrackCommand))
                InsertTrack(sequence, (uint)sequence.Tracks.Count, new EngineTrack { Name = command.Get<string>("TrackName"), IsNarrator = true, SourceCategories = SourceCategories.Audio });
            else if (type == typeof(ISequenceAddEffectClipCommand))
            {
                // On a new effect track where asked, the mask clip lasts from RecIn for the
                // insert's length, or to the drag's end when drawn by dragging.
                if (command.Get<bool>("NewTrack"))
                    InsertTrack(sequence, trackIndex, new EngineTrack { Name = command.Get<string>("NewTrackName"), TrackType = TrackType.Effect });
                track = trackIndex < sequence.Tracks.Count ? sequence.Tracks[(int)trackIndex] : null;
                RecordInsertInfo record = command.CallsOf("AddInsertInfo").Select(a => a[0]).OfType<RecordInsertInfo>().FirstOrDefault();
                MTime recIn = command.Get<MTime>("RecIn");
                MTime duration = command.Get<bool>("IsDragAndCreate") ? command.Get<MTime>("DragTime") - recIn : record == null ? MTime.Unassigned : record.Duration;
                if (track == null || record == null || !duration.IsAssigned)
                    return null;
                Place(track, new EngineMaskClip(recIn, duration, (Braveren.NGStudio.MaskType)command.Get<uint>("MaskType")) { DbObject = DbObjectOf(record.RecordGuid, duration, ObjectType.EffectMask) });
            }
            else if (type == typeof(ISequenceTimeFreezeCommand) && clip != null)
                clip.TimeFreezes = (clip.TimeFreezes ?? new TimeFreezeItem[0]).Concat(new[] { new TimeFreezeItem { Start = command.Get<MTime>("Position"), Duration = command.Get<MTime>("Duration") } }).ToArray();
            else if (type == typeof(ISequenceDeleteTimeFreezeCommand) && clip != null)
                clip.TimeFreezes = null;
            else if (type == typeof(ISetVideoFormatCommand))
            {
                // A format set from the timeline's settings marks them applied.
                sequence.VideoFormat = command.Get<VideoFormat>("VideoFormat");
                sequence.IsTimelineSettingApply |= command.Get<bool>("IsSetApply");
            }
            else if (type == typeof(ISequenceSetTransitionCommand) && !command.Get<bool>("Simulate"))
            {
                uint clipIndex = command.Get<uint>("ObjectIndex");
                EngineClip faded = track != null && clipIndex < track.Clips.Count ? track.Clips[(int)clipIndex] : null;
                if (faded == null)
                    return null;
                EngineTransition fade = new EngineTransition(command.Get<MTime>("DefaultDuration")) { RecordGuid = command.Get<Guid>("FxGuid") };
                if (command.Get<Braveren.PinnacleServices.Commands.Sequence.TransitionType>("Type") == Braveren.PinnacleServices.Commands.Sequence.TransitionType.FadeIn)
                    faded.FadeIn = fade;
                else
                    faded.FadeOut = fade;
            }
            else if (type == typeof(ISequenceSelectTransCommand) && track != null)
            {
                // The fade under the position is the one selected.
                MTime start;
                EngineTransition selected = FadeAt(track, command.Get<MTime>("Position"), out start);
                foreach (EngineClip faded in sequence.Tracks.SelectMany(t => t.Clips))
                    foreach (EngineTransition fade in new[] { faded.FadeIn, faded.FadeOut }.Where(f => f != null))
                        fade.IsSelect = fade == selected;
            }
            else if (type == typeof(ISequenceAdjustFadeCommand) && track != null && !command.Get<bool>("Simulate"))
            {
                if (!AdjustFade(track, command.Get<MTime>("Position"), command.Get<MTime>("Shift")))
                    return null;
            }
            else if (type == typeof(ISequenceAdjustTransitionCommand) && track != null && !command.Get<bool>("Simulate"))
            {
                if (!AdjustFade(track, command.Get<MTime>("TargetPosition"), command.Get<MTime>("Shift")))
                    return null;
            }
            else if (type == typeof(IStorylineSelectionMoveCommand) && story != null)
            {
                // The selected clips (or their copies) go before the clip at the grid place, and
                // the story track is laid out again, one clip after another from its start.
                bool copy = command.Get<bool>("Copy");
                List<EngineClip> moved = story.Clips.Where(c => c.IsSelected).Select(c => copy ? Copy(c, c.RecIn, c.MarkIn, c.Duration) : c).ToList();
                List<EngineClip> order = story.Clips.Where(c => copy || !c.IsSelected).ToList();
                order.InsertRange(story.Clips.Take((int)command.Get<uint>("DestGridIndex")).Count(c => copy || !c.IsSelected), moved);
                MTime start = story.Clips.Count == 0 ? MTime.Zero : story.Clips[0].RecIn;
                story.Clips.Clear();
                foreach (EngineClip laid in order)
                {
                    laid.RecIn = start;
                    start += laid.Duration;
                    story.Clips.Add(laid);
                }
            }
            else
                return null;
            bool kept = focus != null && focus.IsSelected && sequence.GetTrackAndIndex(focus.ObjectId, out focusTrack, out focusClip);
            sequence.FocusTrackIndex = kept ? focusTrack : uint.MaxValue;
            sequence.FocusClipIndex = kept ? focusClip : uint.MaxValue;
            return ObjectChangeType.Modified;
        }

        /// <summary>
        /// The property of the effect (a clip's own, extern, correction, override, colour,
        /// 360-degree, pan-and-zoom formatter or mask source effect) or fade with the id, in any kept sequence; out the
        /// sequence that holds it. Null when none has the id.
        /// </summary>
        static EngineEffect FindEffect(ID id, out EngineSequence sequence)
        {
            foreach (EngineSequence kept in EngineSequence.All)
            {
                sequence = kept;
                foreach (EngineClip clip in kept.Tracks.SelectMany(t => t.Clips))
                {
                    // A mask clip's source effect and its effect lists count as its effects too.
                    IEffectSource source = clip as IEffectSource;
                    IEnumerable<IEffect> effects = clip.Effects.Concat(clip.ExternEffects).Concat(clip.Corrections).Concat(clip.PropertyOverrides).Concat(clip.Colors).Concat(new[] { clip.Panorama, clip.Formatter });
                    if (source != null)
                        effects = effects.Concat(new[] { source.GetSourceEffect() }).Concat(source.Effects ?? new EngineEffectCollection()).Concat(source.MaskBackgroundEffects ?? new EngineEffectCollection());
                    EngineEffect effect = effects.OfType<EngineEffect>().FirstOrDefault(e => e.ObjectId == id);
                    EngineTransition fade = new[] { clip.FadeIn, clip.FadeOut }.FirstOrDefault(f => f != null && f.ObjectId == id);
                    if (effect != null || fade != null)
                        return effect ?? fade.Property;
                }
            }
            sequence = null;
            return null;
        }

        /// <summary>
        /// Selects the clips hit: a Replace, Single, Normal or ClipClick selection drops the
        /// others first; a Cursor, Toggle or ToggleStart one (or a toggling one) turns each clip
        /// hit over; the others add. The last clip hit that ends selected; null when none does.
        /// </summary>
        static EngineClip Select(EngineSequence sequence, IEnumerable<EngineClip> hit, SelectionType selectionType, bool toggle)
        {
            if (selectionType == SelectionType.Replace || selectionType == SelectionType.Single || selectionType == SelectionType.Normal || selectionType == SelectionType.ClipClick)
                foreach (EngineClip other in sequence.Tracks.SelectMany(t => t.Clips))
                    other.IsSelected = false;
            toggle = toggle || selectionType == SelectionType.Cursor || selectionType == SelectionType.Toggle || selectionType == SelectionType.ToggleStart;
            EngineClip last = null;
            foreach (EngineClip clip in hit)
            {
                clip.IsSelected = !toggle || !clip.IsSelected;
                if (clip.IsSelected)
                    last = clip;
            }
            return last;
        }

        /// <summary>A clip of the same media, kind and record as the clip, at recIn, playing from markIn for duration.</summary>
        static EngineClip Copy(EngineClip clip, MTime recIn, MTime markIn, MTime duration)
        {
            return new EngineClip(recIn, duration) { MarkIn = markIn, ObjectType = clip.ObjectType, DbObject = clip.DbObject, Name = clip.Name, Routing = clip.Routing, Volume = clip.Volume };
        }

        /// <summary>Moves the clip's start (its media's in point with it) or its end by the shift.</summary>
        static void MoveEdge(EngineClip clip, bool start, MTime shift)
        {
            if (start)
            {
                clip.RecIn += shift;
                clip.MarkIn += shift;
            }
            clip.Duration += start ? -shift : shift;
        }

        /// <summary>Puts the clip on the track among its clips in time order.</summary>
        static void Place(EngineTrack track, EngineClip clip)
        {
            track.Clips.Insert(track.Clips.TakeWhile(c => c.RecIn <= clip.RecIn).Count(), clip);
        }

        /// <summary>Inserts the track at the index (at most the end); the main and story tracks keep their tracks.</summary>
        static void InsertTrack(EngineSequence sequence, uint index, EngineTrack track)
        {
            index = Math.Min(index, (uint)sequence.Tracks.Count);
            if (index <= sequence.MainTrackIndex && sequence.MainTrackIndex < sequence.Tracks.Count)
                sequence.MainTrackIndex++;
            if (index <= sequence.StoryTrackIndex && sequence.StoryTrackIndex < sequence.Tracks.Count)
                sequence.StoryTrackIndex++;
            sequence.Tracks.Insert((int)index, track);
        }

        /// <summary>
        /// Points the main and story track indices at their tracks after tracks were deleted or
        /// moved; where one went, its index stays, within the tracks left.
        /// </summary>
        static void FollowTracks(EngineSequence sequence, EngineTrack main, EngineTrack story)
        {
            int at = sequence.Tracks.IndexOf(main);
            sequence.MainTrackIndex = at >= 0 ? (uint)at : Math.Min(sequence.MainTrackIndex, (uint)sequence.Tracks.Count - 1);
            at = sequence.Tracks.IndexOf(story);
            sequence.StoryTrackIndex = at >= 0 ? (uint)at : Math.Min(sequence.StoryTrackIndex, (uint)sequence.Tracks.Count - 1);
        }

        /// <summary>
        /// The fade of the track that the position falls on moves its edge nearer the position by
        /// the shift: its start edge shortens it, its end edge lengthens it. False where no fade is.
        /// </summary>
        static bool AdjustFade(EngineTrack track, MTime position, MTime shift)
        {
            MTime start;
            EngineTransition fade = FadeAt(track, position, out start);
            if (fade != null)
                fade.Duration += position - start <= start + fade.Duration - position ? -shift : shift;
            return fade != null;
        }

        /// <summary>The fade of the track that the position falls on, and where it starts; null where no fade is.</summary>
        static EngineTransition FadeAt(EngineTrack track, MTime position, out MTime start)
        {
            foreach (EngineClip faded in track.Clips)
            {
                foreach (EngineTransition fade in new[] { faded.FadeIn, faded.FadeOut }.Where(f => f != null))
                {
                    start = fade == faded.FadeIn ? faded.RecIn : faded.RecIn + faded.Duration - fade.Duration;
                    if (start <= position && position <= start + fade.Duration)
                        return fade;
                }
            }
            start = MTime.Zero;
            return null;
        }

        /// <summary>The clip the command names, then the clip of each track and clip pair added to it.</summary>
        static IEnumerable<EngineClip> NamedClips(RecordedCommand command, EngineSequence sequence, EngineClip clip)
        {
            yield return clip;
            IList<object[]> tracks = command.CallsOf("AddTrackIndex");
            IList<object[]> clips = command.CallsOf("AddClipIndex");
            for (int i = 0; i < Math.Min(tracks.Count, clips.Count); i++)
                yield return sequence.Tracks[(int)(uint)tracks[i][0]].Clips[(int)(uint)clips[i][0]];
        }

        /// <summary>Sets what the speed command sets on the clip's speed, made when the clip has none.</summary>
        static void ApplySpeed(RecordedCommand command, EngineClip clip)
        {
            Type type = command.CommandType;
            EngineSpeed speed = clip.Speed ?? new EngineSpeed();
            if (type == typeof(IClipSpeedApplyEffectCommand) || type == typeof(IClipSpeedSetSpeedCommand))
            {
                speed.ConstSpeed = command.Get<double>("Speed");
                speed.Anchor = command.Get<MTime>("AnchorPosition");
            }
            if (type == typeof(IClipSpeedApplyEffectCommand) || type == typeof(IClipSpeedSetModeCommand))
                speed.Mode = command.Get<SpeedMode>("Mode");
            if (type == typeof(IClipSpeedApplyEffectCommand) || type == typeof(IClipSpeedSetOptionsCommand))
            {
                speed.Reverse = command.Get<bool>("Reverse");
                speed.SpeedOption = (command.Get<bool>("HoldPitch") ? SpeedOption.kHoldPitch : SpeedOption.None) | (command.Get<bool>("Smooth") ? SpeedOption.kSmoothMotion : SpeedOption.None);
            }
            foreach (SpeedSetCommandBase set in command.Get<IList<SpeedSetCommandBase>>("CommandList") ?? new SpeedSetCommandBase[0])
            {
                SpeedSetCommandDoubleSet value = set as SpeedSetCommandDoubleSet;
                SpeedSetCommandKeyframeSet key = set as SpeedSetCommandKeyframeSet;
                if (set is SpeedSetCommandSpeedTypesSet)
                    speed.SpeedType = ((SpeedSetCommandSpeedTypesSet)set).value;
                else if (value != null && value.Type == SpeedDoubleSetType.Speed)
                    speed.ConstSpeed = value.value;
                else if (value != null && value.Type == SpeedDoubleSetType.Anchor)
                    speed.Anchor = value.value;
                else if (set is SpeedSetCommandOrigionMarkSet)
                {
                    speed.OMarkIn = ((SpeedSetCommandOrigionMarkSet)set).MarkIn;
                    speed.OMarkOut = ((SpeedSetCommandOrigionMarkSet)set).MarkOut;
                }
                else if (set is SpeedSetCommandSpeedOptionsSet)
                    speed.SpeedOption = ((SpeedSetCommandSpeedOptionsSet)set).value;
                else if (set is SpeedSetCommandBoolSet && ((SpeedSetCommandBoolSet)set).Type == SpeedBoolSetType.Reverse)
                    speed.Reverse = ((SpeedSetCommandBoolSet)set).value;
                else if (set is SpeedSetCommandSpeedResetKeyframe)
                {
                    // The keyframes go back to one at the clip's start, at normal speed.
                    speed.Keyframes.Clear();
                    speed.Keyframes.Add(new EngineSpeedKeyframe { TLPos = 0, Speed = 1 });
                }
                else if (key != null)
                {
                    // A keyframe is found by its timeline position; a changed one takes the new key's values.
                    ISpeedKeyframe kept = speed.Keyframes.FirstOrDefault(k => k.TLPos == key.Key.TLPos);
                    if (key.action == KeyframeSetAction.Add)
                        speed.Keyframes.Add(key.Key);
                    else if (kept != null && key.action == KeyframeSetAction.Remove)
                        speed.Keyframes.Remove(kept);
                    else if (kept != null)
                    {
                        kept.TLPos = key.ModifyKey.TLPos;
                        kept.Speed = key.ModifyKey.Speed;
                    }
                }
            }
            // A reset (or deleting the speed) brings the clip back to normal speed.
            bool reset = type == typeof(IClipSpeedDeleteCommand) || (command.Get<IList<SpeedSetCommandBase>>("CommandList") ?? new SpeedSetCommandBase[0]).Any(c => c is SpeedSetCommandSpeedReset);
            clip.Speed = reset ? null : speed;
        }
    }

    /// <summary>How a command the stand-in ran went: it always succeeds; an insert tells the clips it made.</summary>
    public class EngineCommandInfo : ISequenceInsertCommandInfo
    {
        public EngineCommandInfo(System.Windows.Input.ICommand command, CommandExecutionMode executionMode)
        {
            RecordedCommand recorded = System.Runtime.Remoting.RemotingServices.IsTransparentProxy(command) ? RecordedCommand.Of(command) : null;
            CommandType = recorded == null ? command.GetType() : recorded.CommandType;
            ExecutionMode = executionMode;
            InsertedClips = new ID[0];
        }

        public Type CommandType { get; private set; }
        public bool Success { get { return true; } }
        public CommandExecutionMode ExecutionMode { get; private set; }
        public ID[] InsertedClips { get; set; }
    }

    /// <summary>Makes the command sequences of the editor's parts.</summary>
    public class EngineCommandSequenceManager : ICommandSequenceManager
    {
        public ICommandSequence CreateCommandSequence(string name, ICommandNotificationDispatcher dispatcher)
        {
            return new EngineCommandSequence();
        }
    }

    /// <summary>
    /// Makes each command as an object that keeps the values set on it and the calls made to it.
    /// </summary>
    public class EngineCommandRegistry : ICommandRegistry
    {
        public T CreateCommand<T>() where T : class, ICommand
        {
            return (T)new RecordedCommand(typeof(T)).GetTransparentProxy();
        }
    }

    /// <summary>A command that keeps what it is given: its properties and its method calls.</summary>
    public class RecordedCommand : RealProxy
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        readonly List<KeyValuePair<string, object[]>> _calls = new List<KeyValuePair<string, object[]>>();

        public RecordedCommand(Type commandType) : base(commandType)
        {
            CommandType = commandType;
        }

        public Type CommandType { get; private set; }

        /// <summary>The value last set on the property; null when none was.</summary>
        public object this[string property]
        {
            get
            {
                object value;
                return _values.TryGetValue(property, out value) ? value : null;
            }
        }

        /// <summary>The value last set on the property; the type's default when none was.</summary>
        public T Get<T>(string property)
        {
            object value = this[property];
            return value == null ? default(T) : (T)value;
        }

        /// <summary>The object the command works on: the id last handed to SetSequence or SetObject.</summary>
        public ID Target
        {
            get { return _calls.Where(c => c.Key == "SetSequence" || c.Key == "SetObject").Select(c => c.Value[0] as ID).LastOrDefault(); }
        }

        /// <summary>The arguments of the method's calls, in order.</summary>
        public IList<object[]> CallsOf(string method)
        {
            return _calls.Where(c => c.Key == method).Select(c => c.Value).ToList();
        }

        /// <summary>The recorded command behind a command the registry made.</summary>
        public static RecordedCommand Of(object command)
        {
            return System.Runtime.Remoting.RemotingServices.GetRealProxy(command) as RecordedCommand;
        }

        public override IMessage Invoke(IMessage message)
        {
            IMethodCallMessage call = (IMethodCallMessage)message;
            MethodInfo method = (MethodInfo)call.MethodBase;
            object result = null;
            if (method.Name.StartsWith("set_", StringComparison.Ordinal))
                _values[method.Name.Substring(4)] = call.InArgs[0];
            else if (method.Name.StartsWith("get_", StringComparison.Ordinal))
                result = this[method.Name.Substring(4)];
            else if (method.Name == "CanDo")
                result = true;
            else
                _calls.Add(new KeyValuePair<string, object[]>(method.Name, call.InArgs));
            if (result == null && method.ReturnType.IsValueType && method.ReturnType != typeof(void))
                result = Activator.CreateInstance(method.ReturnType);
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }

    public class EnginePlayer : IPlayer
    {
        readonly IPlayerNotificationDispatcher _dispatcher;
        MTime _position;
        MTime _end;
        bool _isPlaying;

        public EnginePlayer(object source, IPlayerNotificationDispatcher dispatcher)
        {
            Source = source;
            _dispatcher = dispatcher;
            Start = MTime.Zero;
            End = MTime.Unassigned;
            FrameLength = new MTime(1.0 / 25);
            Options = new PlayerOptions();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public object Source { get; private set; }
        public MTime Start { get; set; }

        /// <summary>The end set on the player, else the length of what it plays.</summary>
        public MTime End
        {
            get { return _end.IsAssigned ? _end : LengthOf(Source); }
            set { _end = value; }
        }

        public MTime FrameLength { get; set; }
        public Size VideoSize { get; set; }
        public bool HasVideo { get; set; }
        public bool HasAudio { get; set; }
        public bool Mute { get; set; }
        public eSeekMonitor SeekMonitor { get; set; }
        public eSimulateMode SimulateMode { get; set; }
        public float[] Peaks { get; set; }
        public bool IsPlaying { get { return _isPlaying; } }
        public PlayerStates State { get { return _isPlaying ? PlayerStates.PS_Playing : PlayerStates.PS_Paused; } }
        public PlayerOptions Options { get; private set; }
        public UEIPCS.MessageDispatcher MessageDispatcher { get; set; }
        public uint JobID { get; set; }
        public PlaybackDisplayMode Playback_DisplayMode { get; set; }
        public MTime FakeOverhang { get; set; }

        /// <summary>The stand-in plays nothing, so it has nothing to solo.</summary>
        public void SetSolo(ID firstId, ID lastId, SoloContextMode context, bool refresh)
        {
        }

        /// <summary>The engine's project for the frame rate; the stand-in engine has none.</summary>
        public object FromJohanssonType(double frameRate)
        {
            return null;
        }

        public void OpenSequence(X_RTFxWrapperCSLib.ivid sequence)
        {
            Source = sequence;
        }

        public MTime Position
        {
            get { return _position; }
            set { Seek(value, true); }
        }

        public void Play()
        {
            SetPlaying(true);
        }

        /// <summary>The stand-in has no effect editors: nothing is edited.</summary>
        public IOperatorProperty EditModal(ID effectId, OperatorId propertyId, IntPtr owner)
        {
            return null;
        }

        public void Pause()
        {
            SetPlaying(false);
        }

        /// <summary>The stand-in renders nothing, so it reports no slices.</summary>
        public IEnumerable<SliceInfo> GetSliceInfo(MTime start, MTime end)
        {
            return new SliceInfo[0];
        }

        public void Seek(MTime position, bool exact)
        {
            if (_position == position)
                return;
            _position = position;
            Notify("Position");
        }

        public void Refresh(bool force) { }

        /// <summary>
        /// The length of a source: of a document's sequence, a sequence or a clip, of a track up to
        /// its last clip's end; 0 for what the stand-in does not read (a file).
        /// </summary>
        static MTime LengthOf(object source)
        {
            EngineDocument document = source as EngineDocument;
            IBaseClip clip = document != null ? document.Sequence : source as IBaseClip;
            EngineTrack track = source as EngineTrack;
            MTime start, end;
            if (clip != null)
                return clip.ClipOut - clip.ClipIn;
            return track != null && track.GetMinMax(out start, out end) ? end : MTime.Zero;
        }

        void SetPlaying(bool playing)
        {
            if (_isPlaying == playing)
                return;
            _isPlaying = playing;
            Notify("IsPlaying");
        }

        void Notify(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler == null)
                return;
            PropertyChangedEventArgs args = new PropertyChangedEventArgs(name);
            if (_dispatcher != null)
                _dispatcher.BeginInvoke(handler, this, args);
            else
                handler(this, args);
        }
    }

    /// <summary>Creates an EnginePlayer for whatever source it is handed.</summary>
    public class EnginePlayerController : IPlayerController
    {
        public object GetDefaultCustomInfo(IDocument document)
        {
            return null;
        }

        public IPlayer CreatePlayer(object source, object customInfo, IPlayerNotificationDispatcher dispatcher)
        {
            return source == null ? null : new EnginePlayer(source, dispatcher);
        }
    }
}
