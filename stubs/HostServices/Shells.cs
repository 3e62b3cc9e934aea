// Stand-in for the host application's services (media engine, asset database, editor API):
// the types the editor components use, with only the members they call.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Braveren.PinnacleServices;

namespace Braveren.PinnacleServices
{
    [Flags]
    public enum SourceCategories { Empty = 0, Video = 1, Audio = 2, Both = Video | Audio }
    public enum PlaybackDisplayMode { None, Software, Hardware }
    public enum MarkerTypes { Normal, Chapter }
    public class AudioType { }
    public interface IImageSource { }
    public interface IOperatorProperty
    {
        OperatorId ID { get; }
        IParameter GetParameter(int index);
        MTime Duration { get; set; }
        IList<IParameter> Parameters { get; }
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
        uint GetClipIndex(ID clipId);
        IBaseClip GetClip(uint clipIndex);
        MTime GetDuration(uint clipIndex);
        IEffectCollection GetClipEffects(uint clipIndex);
        IEffectCollection GetClipExternEffects(uint clipIndex);
        IEffectCollection GetClipAllEffects(uint clipIndex);
    }
    public interface IBaseClip
    {
        ID ObjectId { get; }
        string Name { get; }
        bool Valid { get; }
        T As<T>() where T : class;
    }
    public interface ISequence
    {
        ITrack GetTrack(uint trackIndex);
        uint GetTrackIndex(ITrack track);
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
    public interface IProjectSettingsInspectorControlPanelModel { }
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
    public interface IEditorCanvasContentControlModel : INotifyPropertyChanged { bool IsEnable { get; set; } }
    public class EditorCanvasContentControlModel : IEditorCanvasContentControlModel
    {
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

namespace Braveren.NGStudio.ElromexTools
{
    public interface IPixieHelper
    {
        bool this[string feature] { get; }
    }
}

namespace Braveren.PinnacleServices
{
    public interface IPlayerNotificationDispatcher { void BeginInvoke(Delegate d, object a, object b); }
}


namespace Braveren.NGStudio.Service
{
    public class ClipboardEventArgs : EventArgs { }

    /// <summary>Routes the clipboard commands of an element to its Copy and Paste handlers.</summary>
    public class ClipboardManager
    {
        public enum Activation { DirectConnect, Focus }

        public ClipboardManager(System.Windows.UIElement element, Activation activation)
        {
            Element = element;
        }

        public System.Windows.UIElement Element { get; private set; }

        public void Deactivate() { }
        public event EventHandler<ClipboardEventArgs> Copy;
        public event EventHandler<ClipboardEventArgs> Paste;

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
