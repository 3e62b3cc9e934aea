// Stand-in for the host media engine's objects: a document, its sequence, tracks and clips, the
// command sequence and the command registry, and its players. A plain stand-in: it keeps what it
// is given and hands it back; it edits nothing by itself. A command runs by being recorded. A
// player keeps its range, position and play state and reports changes through the notification
// dispatcher it is given; it renders nothing.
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

namespace Braveren.PinnacleServices
{
    /// <summary>A clip on a track: where it sits on the timeline and what of its media it plays.</summary>
    public class EngineClip : IBaseClip
    {
        public EngineClip(MTime recIn, MTime duration)
        {
            ObjectId = new ID(ObjectType.Clip);
            RecIn = recIn;
            Duration = duration;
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
        public ObjectType ObjectType { get { return ObjectType.Clip; } }
        public MTime ClipIn { get { return MarkIn; } }
        public MTime ClipOut { get { return MarkIn + Duration; } }
        public IFaderKeyFrameList FaderKeys { get; set; }
        public SourceCategories Routing { get; set; }
        public FormatterAlphaModes AlphaMode { get; set; }
        public FormatterScalerModes ScalerMode { get; set; }
        public MTime ClipDuration { get { return Duration; } }
        public TimeFreezeItem[] TimeFreezes { get; set; }

        public IDbObject GetClipDbObject()
        {
            return DbObject;
        }

        public T As<T>() where T : class
        {
            return this as T;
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

    /// <summary>A track: its clips in time order and its settings.</summary>
    public class EngineTrack : ITrack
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
        public MTime GetRecFadeIn(uint clipIndex) { return GetRecIn(clipIndex); }
        public MTime GetRecFadeOut(uint clipIndex) { return GetRecIn(clipIndex) + GetDuration(clipIndex); }
        public MTime GetOverlapIn(uint clipIndex) { return MTime.Zero; }
        public MTime GetOverlapOut(uint clipIndex) { return MTime.Zero; }

        /// <summary>A clip has no transitions here: cut time, out and duration are 0.</summary>
        public void GetClipTransitionIn(uint clipIndex, out double ct, out double outPos, out double duration, out bool hemidemisemiOn)
        {
            ct = outPos = duration = 0;
            hemidemisemiOn = false;
        }

        public void GetClipTransitionOut(uint clipIndex, out double ct, out double outPos, out double duration, out bool hemidemisemiOn)
        {
            GetClipTransitionIn(clipIndex, out ct, out outPos, out duration, out hemidemisemiOn);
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
        public bool IsGroupSelected(uint clipIndex) { return IsSelected(clipIndex) && GetGroup(clipIndex) != 0; }
        public uint GetGroup(uint clipIndex) { return _clips[(int)clipIndex].Group; }
        public void ModifyGroup(uint clipIndex, int groupState, uint group) { _clips[(int)clipIndex].Group = group; }

        public bool Trim_GetSelection(out uint startClipIndex, out TrimType startTrimType, out uint endClipIndex, out TrimType endTrimType)
        {
            startClipIndex = endClipIndex = 0;
            startTrimType = endTrimType = TrimType.TrimTypeNone;
            return false;
        }

        public ITransition GetFadeIn(uint clipIndex) { return null; }
        public ID GetFadeInId(uint clipIndex) { return null; }
        public ID GetFadeOutId(uint clipIndex) { return null; }
        public ITransition GetFadeOut(uint clipIndex) { return null; }
        public IClipboardObject GetFadeInClipboard(uint clipIndex) { return null; }
        public IClipboardObject GetFadeOutClipboard(uint clipIndex) { return null; }
        public IClipboardObject GetPanoramaClipBoard(uint clipIndex) { return null; }
        public IClipboardObject GetEffectsClipboard(uint clipIndex) { return null; }
        public IEffectCollection GetClipEffects(uint clipIndex) { return null; }
        public IEffectCollection GetClipExternEffects(uint clipIndex) { return null; }
        public IEffectCollection GetClipAllEffects(uint clipIndex) { return null; }
        public SpeedMode GetSpeedMode(uint clipIndex) { return SpeedMode.Normal; }
        public int GetZOrder(uint clipIndex) { return (int)clipIndex; }
        public MTime GetPhysIn(uint clipIndex) { return _clips[(int)clipIndex].MarkIn; }
        public MTime GetPhysOut(uint clipIndex) { return _clips[(int)clipIndex].ClipOut; }
        public IFaderKeyFrameList GetFaderKeys(uint clipIndex) { return _clips[(int)clipIndex].FaderKeys; }
        public bool IsIgnoreTrimIn(uint clipIndex) { return false; }
        public bool IsIgnoreTrimOut(uint clipIndex) { return false; }
        public TimeFreezeItem[] GetTimeFreezes(uint clipIndex) { return _clips[(int)clipIndex].TimeFreezes ?? new TimeFreezeItem[0]; }
        public IEffect GetClipPanoramaEffect(uint clipIndex) { return null; }
        public ISpeed GetClipSpeed(uint clipIndex) { return null; }
        public SourceCategories GetClipRouting(uint clipIndex) { return _clips[(int)clipIndex].Routing; }
        public FormatterAlphaModes GetFormatterAlphaMode(uint clipIndex) { return _clips[(int)clipIndex].AlphaMode; }
        public FormatterScalerModes GetFormatterScalerMode(uint clipIndex) { return _clips[(int)clipIndex].ScalerMode; }
        /// <summary>The stand-in's clips keep no pan-and-zoom formatter.</summary>
        public IOperatorProperty GetFormatterCustomProperty(uint clipIndex) { return null; }
        public ID GetFormatterEffectID(uint clipIndex) { return null; }
        public byte[] GetVectorColorBrushMask(uint clipIndex) { return null; }
    }

    /// <summary>A sequence: its tracks, main track, focus, marks and video format.</summary>
    public class EngineSequence : ISequence, ISource
    {
        readonly List<EngineTrack> _tracks = new List<EngineTrack>();

        public EngineSequence(VideoFormat videoFormat)
        {
            ObjectId = new ID(ObjectType.Sequence);
            VideoFormat = videoFormat;
            MarkIn = MTime.Unassigned;
            MarkOut = MTime.Unassigned;
            FocusTrackIndex = uint.MaxValue;
            FocusClipIndex = uint.MaxValue;
            Volume = 1;
        }

        /// <summary>The video format of the sequence, at any position.</summary>
        public bool GetVideoSourceInfo(MTime position, out VideoSourceInfo info)
        {
            info = new VideoSourceInfo { VideoFormat = VideoFormat };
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
        public VideoFormat VideoFormat { get; private set; }

        public void GetVideoFormat(ref VideoFormat format)
        {
            format = VideoFormat;
        }

        public double GetClipIn(int trackIndex, int clipIndex)
        {
            return (double)_tracks[trackIndex].GetClipTime((uint)clipIndex, 0);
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

        /// <summary>The stand-in engine opens no trim points: no monitors, no focus, no amounts.</summary>
        public bool GetTrimMonitorPositions(out MTime time1, out ID id1, out MTime time2, out ID id2)
        {
            time1 = time2 = MTime.Unassigned;
            id1 = id2 = ID.InvalidId;
            return false;
        }

        public bool GetTrimFocusInfo(out uint trackIndex, out uint clipIndex, out uint clipIndex2, out TrimType trimType, out TrimType trimType2, out TrimPosition trimPosition, out TrimPosition trimPosition2)
        {
            trackIndex = clipIndex = clipIndex2 = uint.MaxValue;
            trimType = trimType2 = TrimType.TrimTypeNone;
            trimPosition = trimPosition2 = TrimPosition.TrimPositionLeft;
            return false;
        }

        public bool GetTrimmedAmounts(uint referenceDocVersion, ID objectId, out MTime a, out MTime b, out MTime l, out MTime r, out MTime t, out MTime lTo)
        {
            a = b = l = r = t = lTo = MTime.Zero;
            return false;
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

        public bool GetActiveRange(out MTime start, out MTime end)
        {
            start = MTime.Zero;
            end = GetDuration();
            return end > start;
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

        public uint GetNumberOfMarkers() { return 0; }
        public MTime GetMarkerPosition(uint index) { return MTime.Unassigned; }
        public MTime GetMarkerDuration(uint index) { return MTime.Unassigned; }
        public string GetMarkerProperty(uint index, string name) { return null; }
        public string GetMetadata(string name) { return null; }
    }

    /// <summary>A document with one sequence; it tells the changes it is told of.</summary>
    public class EngineDocument : IDocument
    {
        public EngineDocument(EngineSequence sequence)
        {
            Sequence = sequence;
        }

        public EngineSequence Sequence { get; private set; }
        public uint DocumentId { get { return 1; } }
        public ID RootObjectId { get { return Sequence.ObjectId; } }
        public uint DocumentVersion { get; set; }
        public bool IsValid { get { return true; } }

        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;

        public IObjectSnapshot GetObject(ID objectId)
        {
            return objectId == Sequence.ObjectId ? Sequence : null;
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

        /// <summary>Tells the followers that the sequence changed.</summary>
        public void RaiseSequenceChanged(ObjectChangeType changeType, bool isSimulating)
        {
            DocumentVersion++;
            ObjectChangedInfo change = new ObjectChangedInfo(Sequence.ObjectId, changeType);
            _unrefreshed.Add(change);
            if (DocumentChanged != null)
                DocumentChanged(this, new DocumentChangedEventArgs(default(DocumentChangeType), new List<ObjectChangedInfo> { change }, isSimulating));
        }
    }

    /// <summary>Runs a document's commands by recording them, in the order they came.</summary>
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
            return true;
        }

        public void ExecuteAsync(System.Windows.Input.ICommand command, object callback, object state)
        {
            if (CommandExecuting != null)
                CommandExecuting(this, new CommandExecutingEventArgs(new CommandExecutingInfo { Simulate = true }));
            _previewed.Add(command);
        }

        /// <summary>Drops the previews.</summary>
        public void CancelSimulation()
        {
            _previewed.Clear();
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
        bool _isPlaying;

        public EnginePlayer(object source, IPlayerNotificationDispatcher dispatcher)
        {
            Source = source;
            _dispatcher = dispatcher;
            Start = MTime.Zero;
            End = MTime.Zero;
            FrameLength = new MTime(1.0 / 25);
            Options = new PlayerOptions();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public object Source { get; private set; }
        public MTime Start { get; set; }
        public MTime End { get; set; }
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
