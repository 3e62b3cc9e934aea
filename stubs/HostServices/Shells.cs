// Stand-in for the host application's services (media engine, asset database, editor API):
// the types the editor components use, with only the members they call.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Braveren.PinnacleServices;

namespace Braveren.PinnacleServices
{
    [Flags]
    public enum SourceCategories { None = 0, Video = 1, Audio = 2, Both = Video | Audio, MultiCam = 4, Virtual = 8, COMPOSITE = 16, Effect = 32 }
    public enum PlaybackDisplayMode { None, Software, Hardware }
    public enum MarkerTypes { Normal, Chapter }
    public class AudioType { }
    public interface IImageSource
    {
        Braveren.AppFramework.ICacheRequest GetImage(Braveren.AppFramework.DelayLoadedMrThumbnail thumbnail, ImageParameters parameters, ThumbnailRequestOptions options, object callback);
    }
    public interface IOperatorProperty
    {
        OperatorId ID { get; }
        System.Xml.XmlDocument XML { get; }
        MTime Duration { get; set; }
        IList<IParameter> Parameters { get; }
        IParameter GetParameter(int parameterId);
    }
    public interface IEffect
    {
        ID ObjectId { get; }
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
        MTime GetClipTime(uint clipIndex, int basis);
        MTime GetClipTime(uint clipIndex, uint basis);
        MTime GetRecIn(uint clipIndex);
        MTime GetRecFadeIn(uint clipIndex);
        MTime GetRecFadeOut(uint clipIndex);
        MTime GetDuration(uint clipIndex);
        MTime GetMarkIn(uint clipIndex);
        MTime GetMarkOut(uint clipIndex);
        bool GetRange(MTime start, MTime end, out uint startClipIndex, out uint endClipIndex);
        bool IsSelected(uint clipIndex);
        uint GetSelectClipCount();
        MTime GetMinSelect();
        MTime GetMaxSelect();
        bool IsGroupSelected(uint clipIndex);
        uint GetGroup(uint clipIndex);
        void ModifyGroup(uint clipIndex, int groupState, uint group);
        bool Trim_GetSelection(out uint startClipIndex, out TrimType startTrimType, out uint endClipIndex, out TrimType endTrimType);
        ITransition GetFadeIn(uint clipIndex);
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
        MTime GetOverlapIn(uint clipIndex);
        MTime GetOverlapOut(uint clipIndex);
        int GetZOrder(uint clipIndex);
        MTime GetPhysIn(uint clipIndex);
        MTime GetPhysOut(uint clipIndex);
        IFaderKeyFrameList GetFaderKeys(uint clipIndex);
        /// <summary>The clip's incoming (outgoing) transition: its preroll, the room before and after it, and whether it is linked; false without one.</summary>
        bool GetClipTransitionIn(uint clipIndex, ref double preroll, ref double possiblePre, ref double possiblePost, ref bool link);
        bool GetClipTransitionOut(uint clipIndex, ref double preroll, ref double possiblePre, ref double possiblePost, ref bool link);
        bool IsIgnoreTrimIn(uint clipIndex);
        bool IsIgnoreTrimOut(uint clipIndex);
    }
    public interface IBaseClip
    {
        ID ObjectId { get; }
        Braveren.PinnacleServices.AssetDb.IDbObject GetClipDbObject();
        string Name { get; }
        bool Valid { get; }
        ObjectType ObjectType { get; }
        MTime ClipOut { get; }
        T As<T>() where T : class;
    }
    public interface ISequence : IObjectSnapshot
    {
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
        bool IsTrimMode();
        bool GetFocus(out uint trackIndex, out uint clipIndex);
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
    public interface IWavform { }
    public class AudioSourceInfo
    {
        public uint Channels { get; set; }
        public AudioType SampleType { get; set; }
    }
    public class AudioMeterLevels { }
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
        StepFrame = SingleStepBackward | SingleStepForward,
        Repositions = GoFirst | GoLast | FastBackward | FastForward,
        All = (1L << 16) - 1
    }

    public interface ITransportView : Braveren.AppFramework.WPF.IView { TransportElements Elements { get; set; } }
    public interface IPreviewMediaPlayerModel : Braveren.AppFramework.WPF.IModel { }
    public interface IPreviewEWPInputPlayerModel { }
    public interface IPreviewMediaPlayerTimelineView { }
    public interface IPreviewMediaPlayerTransportView { }
    /// <summary>The editing settings of the project.</summary>
    public interface IProjectSettingsInspectorControlPanelModel
    {
        bool IsUseFirstClipSettings { get; }
        bool IsOverLapOrMaintainTimeline { get; }
        bool IsDynamicTrimMode { get; }
        Braveren.PinnacleServices.VideoFormat DefaultVideoFormat { get; }
        double DefaultStillsDuration { get; }
        double DefaultTitleDuration { get; }
        double Default3DTitleDuration { get; }
        double DefaultTransitionsDuration { get; }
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
    public class ClipboardEventArgs : EventArgs
    {
        public System.Windows.IDataObject DataObject { get; set; }
    }

    /// <summary>Routes the clipboard commands of an element to its Copy and Paste handlers.</summary>
    public class ClipboardManager
    {
        public enum Activation { DirectConnect, Focus }

        public ClipboardManager(System.Windows.UIElement element, Activation activation)
        {
            Element = element;
        }

        public System.Windows.UIElement Element { get; private set; }
        public bool CanCopy { get; set; }
        public bool CanCut { get; set; }
        public bool CanPaste { get; set; }

        public void Deactivate() { }
        public event ClipboardEventHandler Activated;
        public event ClipboardEventHandler Copy;
        public event ClipboardEventHandler Paste;
        public event ClipboardEventHandler Cut;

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
    /// <summary>The host's string table is not here: a key translates to itself.</summary>
    public static class StringTranslator
    {
        public static string GetString(string key)
        {
            return key;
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
