// Stand-in for the host application's services (media engine, asset database, editor API):
// the types the editor components use, with only the members they call.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Braveren.PinnacleServices;

namespace Braveren.PinnacleServices
{
    [Flags]
    /// <summary>The kinds of a source's streams; the media editor's master effects are its video's, its source effects its audio's.</summary>
    public enum SourceCategories { None = 0, Video = 1, Audio = 2, Both = Video | Audio, MultiCam = 4, Virtual = 8, COMPOSITE = 16, Source = Audio, TimelineMarks = 64, Master = Video, Media = 256, ChannelMixer = 512, Effect = 1024 }
    public enum PlaybackDisplayMode { None, Software, Hardware, FrameForward }
    public enum MarkerTypes { Normal, Chapter }
    public class AudioType { }
    public interface IImageSource
    {
        Braveren.AppFramework.ICacheRequest GetImage(Braveren.AppFramework.DelayLoadedMrThumbnail thumbnail, ImageParameters parameters, ThumbnailRequestOptions options, object callback);
    }
    public interface IOperatorProperty
    {
        /// <summary>The range, default and step of a numeric parameter.</summary>
        void GetNumericParameterInfo(int parameterId, out double min, out double max, out double defaultValue, out double step);
        /// <summary>The time the keyframes are locked to; Unassigned when they are not.</summary>
        MTime LockTime { get; }
        OperatorId ID { get; set; }
        System.Xml.XmlDocument XML { get; }
        MTime Duration { get; set; }
        IList<IParameter> Parameters { get; }
        IParameter GetParameter(int parameterId);
        /// <summary>Whether the effect is switched on.</summary>
        bool IsActive { get; }
    }
    public interface IEffect
    {
        /// <summary>Whether the effect is applied from outside the clip (by its track or a group).</summary>
        bool IsExternEffect { get; }
        ID ObjectId { get; }
        string Name { get; }
        SourceCategories Categories { get; }
        ChangeCount ObjectVersion { get; }
        IOperatorProperty GetProperty(SourceCategories category);
        T As<T>() where T : class;
    }
    public interface ITrack
    {
        bool Valid { get; }
        bool IsRippleTrim(uint clipIndex);
        IClipboardObject GetEffectsClipboard(uint clipIndex);
        ID ObjectId { get; }
        TrackType GetTrackType();
        uint GetClipCount();
        uint GetTrackLength();
        uint GetClipIndex(ID clipId);
        IBaseClip GetClip(uint clipIndex);
        ID GetClipId(uint clipIndex);
        ID GetClipEntryId(uint clipIndex);
        MTime GetClipTime(uint clipIndex, int basis);
        MTime GetClipTime(uint clipIndex, uint basis);
        MTime GetRecIn(uint clipIndex);
        MTime GetRecFadeIn(uint clipIndex);
        MTime GetRecFadeOut(uint clipIndex);
        MTime GetOverlapIn(uint clipIndex);
        MTime GetOverlapOut(uint clipIndex);
        void GetClipTransitionIn(uint clipIndex, out double ct, out double outPos, out double duration, out bool hemidemisemiOn);
        void GetClipTransitionOut(uint clipIndex, out double ct, out double outPos, out double duration, out bool hemidemisemiOn);
        MTime GetDuration(uint clipIndex);
        MTime GetMarkIn(uint clipIndex);
        MTime GetMarkOut(uint clipIndex);
        bool GetRange(MTime start, MTime end, out uint startClipIndex, out uint endClipIndex);
        bool GetMinMax(out MTime start, out MTime end);
        bool IsSelected(uint clipIndex);
        uint GetSelectClipCount();
        MTime GetMinSelect();
        MTime GetMaxSelect();
        bool IsGroupSelected(uint clipIndex);
        uint GetGroup(uint clipIndex);
        void ModifyGroup(uint clipIndex, int groupState, uint group);
        bool Trim_GetSelection(out uint startClipIndex, out TrimType startTrimType, out uint endClipIndex, out TrimType endTrimType);
        ITransition GetFadeIn(uint clipIndex);
        ID GetFadeInId(uint clipIndex);
        ID GetFadeOutId(uint clipIndex);
        ITransition GetFadeOut(uint clipIndex);
        IClipboardObject GetFadeInClipboard(uint clipIndex);
        IClipboardObject GetFadeOutClipboard(uint clipIndex);
        IClipboardObject GetPanoramaClipBoard(uint clipIndex);
        IEffectCollection GetClipEffects(uint clipIndex);
        IEffectCollection GetClipExternEffects(uint clipIndex);
        IEffectCollection GetClipAllEffects(uint clipIndex);
        IEffectCollection Effects { get; }
        SpeedMode GetSpeedMode(uint clipIndex);
        TimeFreezeItem[] GetTimeFreezes(uint clipIndex);
        int GetZOrder(uint clipIndex);
        MTime GetPhysIn(uint clipIndex);
        MTime GetPhysOut(uint clipIndex);
        IFaderKeyFrameList GetFaderKeys(uint clipIndex);
        bool IsIgnoreTrimIn(uint clipIndex);
        bool IsIgnoreTrimOut(uint clipIndex);
        IEffect GetClipPanoramaEffect(uint clipIndex);
        ISpeed GetClipSpeed(uint clipIndex);
        SourceCategories GetClipRouting(uint clipIndex);
        FormatterAlphaModes GetFormatterAlphaMode(uint clipIndex);
        FormatterScalerModes GetFormatterScalerMode(uint clipIndex);
        /// <summary>The clip's pan-and-zoom formatter; null when it has none of its own.</summary>
        IOperatorProperty GetFormatterCustomProperty(uint clipIndex);
        ID GetFormatterEffectID(uint clipIndex);
        /// <summary>The mask the colour editor's brush painted on the clip; null for none.</summary>
        byte[] GetVectorColorBrushMask(uint clipIndex);
    }
    public interface IBaseClip
    {
        ID ObjectId { get; }
        Braveren.PinnacleServices.AssetDb.IDbObject GetClipDbObject();
        string Name { get; }
        bool Valid { get; }
        ObjectType ObjectType { get; }
        MTime ClipIn { get; }
        MTime ClipOut { get; }
        MTime ClipDuration { get; }
        T As<T>() where T : class;
    }
    public interface ISequence : IObjectSnapshot, IBaseClip
    {
        void GetVideoFormat(ref VideoFormat format);
        /// <summary>Where the clip starts on the timeline, in seconds.</summary>
        double GetClipIn(int trackIndex, int clipIndex);
        new ID ObjectId { get; }
        bool Valid { get; }
        bool IsTrackNarrator(uint trackIndex);
        VideoFormat VideoFormat { get; }
        MTime ClipDuration { get; }
        IClipboardObject Clipboard { get; }
        bool IsTimelineSettingApply { get; }
        bool IsSplitScreen { get; }
        T As<T>() where T : class;
        MTime GetDuration();
        uint GetTrackCount();
        ITrack GetTrack(uint trackIndex);
        uint GetTrackIndex(ITrack track);
        ID GetTrackId(uint trackIndex);
        uint GetTrackEntryId(uint trackIndex);
        string GetTrackName(uint trackIndex);
        SourceCategories GetTrackSourceCategories(uint trackIndex);
        uint GetTrackSubLevel(uint trackIndex);
        bool IsTrackProtected(uint trackIndex);
        bool IsTrackCollapsed(uint trackIndex);
        bool IsTrackExpanded(uint trackIndex);
        uint GetMainTrackIndex();
        uint GetStoryTrackIndex();
        IList<IStoryItem> GetStorylineItems(bool withDropIndication);
        IClipboardObject StorylineClipboard { get; }
        void GetChapterList(ref List<IChapterInfo> chapters);
        bool IsTrimMode();
        bool GetFocus(out uint trackIndex, out uint clipIndex);
        bool GetTrimMonitorPositions(out MTime time1, out ID id1, out MTime time2, out ID id2);
        bool GetTrimFocusInfo(out uint trackIndex, out uint clipIndex, out uint clipIndex2, out TrimType trimType, out TrimType trimType2, out TrimPosition trimPosition, out TrimPosition trimPosition2);
        bool GetTrimmedAmounts(uint referenceDocVersion, ID objectId, out MTime a, out MTime b, out MTime l, out MTime r, out MTime t, out MTime lTo);
        bool GetTrackAndIndex(ID objectId, out uint trackIndex, out uint clipIndex);
        bool GetRange(uint trackIndex, MTime start, MTime end, out uint startClipIndex, out uint endClipIndex);
        bool GetSelectedRange(out MTime start, out MTime end);
        bool GetActiveRange(out MTime start, out MTime end);
        void GetTimelineMarkInOut(out MTime markIn, out MTime markOut);
        IClipboardObject GetTrackEffectsClipboard(uint trackIndex);
        MTime SnapToGap(MTime time, TrackSelector tracks, bool forward);
        MTime SnapToNonGap(MTime time, TrackSelector tracks, bool forward);
        double SnapToMagnetic(double time, int frames);
        TrimCode GetTrimCode(uint trackIndex);
        void GetTrimFocus(out uint trackIndex, out uint sequenceIndex, out TrimType trimType, out TrimPosition trimPosition);
        bool IsSubVirtualTrack(uint trackIndex);
        bool IsCopyedEffects(IClipboardObject clipboardObject);
    }
    public interface IMarkersListItem
    {
        int ItemIndex { get; }
        string Title { get; }
        string Comment { get; }
        int MarkerColor { get; }
        MTime StartTime { get; }
        MTime Duration { get; }
    }
    public interface IWaveData { }
    public interface IWavform
    {
        /// <summary>The waveform's format for the given number of points a second.</summary>
        void GetWavInfo(float pointsPerSecond, out Wavform info);
        /// <summary>Asks for the samples described by info; they are handed to the target when read.</summary>
        Braveren.AppFramework.ICacheRequest GetWav(Braveren.AppFramework.ICacheDataTarget target, Wavform info, ThumbnailRequestOptions options, object state);
    }

    /// <summary>A waveform's format and the range of its samples asked for.</summary>
    public class Wavform
    {
        public int SamplesPerSec { get; set; }
        public int FirstSample { get; set; }
        public int SampleCount { get; set; }
    }
    public class AudioSourceInfo
    {
        public uint Channels { get; set; }
        public AudioType SampleType { get; set; }
    }
    public class ChangeCount { }
}


namespace Braveren.NGStudio.Api
{
    /// <summary>The parts a transport view shows; the composite names group single buttons.</summary>
    [Flags]
    public enum TransportElements : long
    {
        None = 0,
        Play = 1L << 0,
        GoFirst = 1L << 1,
        GoLast = 1L << 2,
        SingleStepBackward = 1L << 3,
        SingleStepForward = 1L << 4,
        SingleFieldBackward = 1L << 5,
        SingleFieldForward = 1L << 6,
        FastBackward = 1L << 7,
        FastForward = 1L << 8,
        Shuttle = 1L << 9,
        GoTo = 1L << 10,
        InOutMob = 1L << 11,
        RecordOverStopCopyPaste = 1L << 12,
        Splice = 1L << 13,
        TimecodeDisplay = 1L << 14,
        ViewToggle = 1L << 15,
        AV = 1L << 16,
        JumpToNext = 1L << 17,
        JumpToPrevious = 1L << 18,
        JumpToLast = 1L << 19,
        Loop = 1L << 20,
        StepFrame = SingleStepBackward | SingleStepForward,
        Repositions = GoFirst | GoLast | FastBackward | FastForward,
        EditButtons = 1L << 21,
        NextAndPrev = 1L << 22,
        PlayButtons = 1L << 23,
        JumpToCuts = 1L << 24,
        NudgeTrim = 1L << 25,
        Scrub = 1L << 26,
        PlaybackControl = 1L << 27,
        InOutIndicator = 1L << 28,
        ToolView = 1L << 29,
        All = (1L << 30) - 1
    }

    public static class TransportElementsExtensions
    {
        /// <summary>Every element but the given ones.</summary>
        public static TransportElements Inverse(this TransportElements elements)
        {
            return ~elements;
        }
    }

    public interface ITransportView : Braveren.AppFramework.WPF.IView { TransportElements Elements { get; set; } }
    public interface IPreviewMediaPlayerModel : Braveren.AppFramework.WPF.IModel
    {
        IBasePlayerModel M_Player { get; }
        ITransportModel M_Transport { get; }
        System.Windows.Size OriginalSize { get; }
        bool IsAssetLoaded { get; }
        MTime Position { get; set; }
        bool EnableWavePreviewScrubZoom { get; set; }
        void SetClip(IBaseClip clip, MTime initialPosition);
        void SetClip(Braveren.PinnacleServices.AssetDb.IDbObject dbObject);
        void SetDocument(IDocument document);
    }
    public interface IPreviewEWPInputPlayerModel { }
    /// <summary>The preview player's timeline row: the ruler a source preview shows.</summary>
    public interface IPreviewMediaPlayerTimelineView : ITransportRulerView { }
    public interface IPreviewMediaPlayerTransportView { }
    /// <summary>The editing settings of the project.</summary>
    public interface IProjectSettingsInspectorControlPanelModel
    {
        bool IsUseFirstClipSettings { get; }
        bool IsOverLapOrMaintainTimeline { get; set; }
        bool IsDynamicTrimMode { get; }
        Braveren.PinnacleServices.VideoFormat DefaultVideoFormat { get; }
        double DefaultStillsDuration { get; }
        double DefaultTitleDuration { get; }
        double Default3DTitleDuration { get; }
        double DefaultTransitionsDuration { get; }
        double DefaultMasksDuration { get; }
    }
    public interface IEffectModel : Braveren.AppFramework.WPF.IModel
    {
        IEffect TheEffect { get; set; }
        IOperatorProperty TheEffectProperty { get; set; }
        IOperatorProperty VirtualProperty { get; set; }
        bool IsVirtual { get; set; }
        bool ExtendedParameters { get; set; }
        EffectModelKeyframeMode AllowKeyframes { get; set; }
        MTime Duration { get; set; }
        MTime CurrentPos { get; set; }
        ISequence ParentSequence { get; set; }
        ITrack ParentTrack { get; set; }
        IBaseClip ParentClip { get; set; }
        void ResetPreset();
        System.Xml.XmlDocument GetCurrentPropAsPreset(bool bOnlyInTimeZero, bool bKeepF);
        void SetEffectLockTime(OperatorParameterAction action, MTime cur_pos);
        ConditionEnvironment Environment { get; set; }
        Braveren.AppFramework.ValuePropertyBag TheBag { get; }
        IList<IOperatorPreset> GetRealPresets();
        void SetRealPresetsFilter(List<int> presetIds);
    }
    public interface IEditorCanvasContentControlModel : INotifyPropertyChanged
    {
        bool IsEnable { get; set; }
        double Pan { get; set; }
        double MinPan { get; set; }
        double MaxPan { get; set; }
        double Tilt { get; set; }
        double MinTilt { get; set; }
        double MaxTilt { get; set; }
        double Fov { get; set; }
        double MinFov { get; set; }
        double MaxFov { get; set; }
        double Horizontal { get; }
        double Vertical { get; }
        double Angle { get; }
    }
    public class EditorCanvasContentControlModel : IEditorCanvasContentControlModel
    {
        public double Pan { get; set; }
        public double MinPan { get; set; }
        public double MaxPan { get; set; }
        public double Tilt { get; set; }
        public double MinTilt { get; set; }
        public double MaxTilt { get; set; }
        public double Fov { get; set; }
        public double MinFov { get; set; }
        public double MaxFov { get; set; }
        public double Horizontal { get; set; }
        public double Vertical { get; set; }
        public double Angle { get; set; }
        bool _isEnable = true;
        public event PropertyChangedEventHandler PropertyChanged;
        public bool IsEnable
        {
            get { return _isEnable; }
            set
            {
                if (_isEnable == value) return;
                _isEnable = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("IsEnable"));
            }
        }
    }
}


namespace Braveren.PinnacleServices
{
    public interface IPlayerNotificationDispatcher { void BeginInvoke(Delegate d, object a, object b); }
}


namespace Braveren.NGStudio.Service
{
    public class ServicePlaceholder { }
}

namespace Braveren.AppFramework.WPF
{
    public class ClipboardEventArgs : EventArgs
    {
        /// <summary>What the clipboard holds.</summary>
        public System.Windows.IDataObject DataObject { get; set; }
    }

    public delegate void ClipboardEventHandler(object sender, ClipboardEventArgs e);

    /// <summary>Routes the clipboard commands of an element to its Copy and Paste handlers.</summary>
    public class ClipboardManager
    {
        public enum Activation { DirectConnect, Focus, Global, WhenFocus }

        public event ClipboardEventHandler Activated;
        public event ClipboardEventHandler Cut;
        public bool CanCopy { get; set; }
        public bool CanCut { get; set; }
        public bool CanPaste { get; set; }

        public ClipboardManager(System.Windows.UIElement element, Activation activation)
        {
            Element = element;
        }

        public System.Windows.UIElement Element { get; private set; }

        public void Deactivate() { }
        public event ClipboardEventHandler Copy;
        public event ClipboardEventHandler Paste;

        public void OnCopy() { if (Copy != null) Copy(Element, new ClipboardEventArgs()); }
        public void OnPaste() { if (Paste != null) Paste(Element, new ClipboardEventArgs()); }
    }
}

namespace Braveren.NGStudio.Utility
{
    /// <summary>Marks elements into which a transport view injected one of its parts.</summary>
    public static class TransportViewHelper
    {
        public static readonly System.Windows.DependencyProperty HasInjectedElementProperty =
            System.Windows.DependencyProperty.RegisterAttached("HasInjectedElement", typeof(bool), typeof(TransportViewHelper));

        public static bool GetHasInjectedElement(System.Windows.DependencyObject element)
        {
            return (bool)element.GetValue(HasInjectedElementProperty);
        }

        public static void SetHasInjectedElement(System.Windows.DependencyObject element, bool value)
        {
            element.SetValue(HasInjectedElementProperty, value);
        }
    }
}

namespace Braveren.NGStudio.Localization
{
    public class LocalizationPlaceholder { }
}

namespace Braveren.AppFramework.WPF
{
    /// <summary>The levels an audio meter shows, one a channel.</summary>
    public class AudioMeterLevels
    {
        public AudioMeterLevels(double[] levels) { Levels = levels; }

        /// <summary>The level of each channel.</summary>
        public double[] Levels { get; private set; }
    }

    /// <summary>The host's string table is not here: a key translates to itself.</summary>
    public static class StringTranslator
    {
        public static string GetString(string key)
        {
            return key;
        }

        public static bool ContainsString(string key)
        {
            return key != null;
        }

        public static bool TryGetString(string key, out string value)
        {
            value = key;
            return key != null;
        }
    }
}

namespace Braveren.PinnacleServices.AgentLib
{
    public class AgentLibPlaceholder { }
}

namespace Braveren.PinnacleServices.AssetWatcherService
{
    public class AssetWatcherPlaceholder { }
}
