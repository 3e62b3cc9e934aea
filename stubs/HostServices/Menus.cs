// Stand-in for the host application's services as the timeline's context menus, dialogs and
// toolbar call them. A plain stand-in: it keeps what it is given and hands it back.

using System;
using System.Collections.Generic;
using Braveren.PinnacleServices;

// Namespaces that the menus import and take nothing from; each holds a marker type so that its
// using directive resolves.
namespace Braveren.Api.Edit { public class EditPlaceholder { } }
namespace Braveren.Utilities.Logging { public class LoggingPlaceholder { } }
namespace Braveren.NGStudio.TimelineComponents { public class TimelineComponentsPlaceholder { } }
namespace Braveren.NGStudio.UIToolkit { public class UIToolkitPlaceholder { } }
namespace Braveren.NGStudio.CommonWPFControls { public class CommonWPFControlsPlaceholder { } }
namespace Braveren.NGStudio.StudioToolsWPFControls { public class StudioToolsWPFControlsPlaceholder { } }
namespace Braveren.NGStudio.JohanssonTools.Ibrary { public class IbraryPlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents.Resources { public class ResourcesPlaceholder { } }

namespace Braveren.NGStudio.Api
{
    /// <summary>A model that offers the edition's licence check.</summary>
    public interface IFeatureService
    {
        IPixieHelper IsFeatureEnabled { get; }
    }
}

namespace Braveren.PinnacleServices.AssetDb
{
    /// <summary>The key of an effect record: its engine, operator and UI guids.</summary>
    public class DbFxRecordKeyPattern
    {
        public DbFxRecordKeyPattern(Guid engineId, Guid operatorId, Guid uiId)
        {
            EngineId = engineId;
            OperatorId = operatorId;
            UIId = uiId;
        }

        public Guid EngineId { get; private set; }
        public Guid OperatorId { get; private set; }
        public Guid UIId { get; private set; }
    }
}

namespace Braveren.PinnacleServices
{
    public interface IOperatorEditorElement { }

    public interface IOperatorEditorGroupDescription : IOperatorEditorElement
    {
        IList<IOperatorEditorElement> Elements { get; }
    }

    /// <summary>The kind of a control of an editor description: a video wall's montage, or a slider over one number.</summary>
    public enum ControlType { TP_VIDEOWALL_MONTAGE, TP_SLIDER }

    public interface IOperatorEditorControlDescription : IOperatorEditorElement
    {
        ControlType Type { get; }
        IList<int> ParameterIDs { get; }
        string name { get; }
        /// <summary>An attribute of the control's description; null when it has none.</summary>
        string GetAttribute(string attributeName);
    }
}

namespace Braveren.NGStudio.JohanssonTools
{
    /// <summary>A video format offered for a project, with the texts the lists show.</summary>
    public class Preset
    {
        public VideoSourceInfo VideoSourceInfo { get; set; }
        public string Standard { get; set; }
        public string Size { get; set; }
        public string Framerate { get; set; }
    }

    /// <summary>The video formats offered for a project and how their sizes are classed.</summary>
    public static class VideoFormatPresets
    {
        static readonly List<Preset> _presets = new List<Preset>();

        /// <summary>
        /// The host's presets: the common square-pixel sizes, each at the PAL and NTSC frame
        /// rates, the HD sizes also at their double rates.
        /// </summary>
        static VideoFormatPresets()
        {
            foreach (int[] size in new[] { new[] { 640, 480 }, new[] { 1280, 720 }, new[] { 1920, 1080 }, new[] { 3840, 2160 } })
            {
                Add(size[0], size[1], "PAL", "25p", 1 / 25.0);
                Add(size[0], size[1], "NTSC", "29.97p", 1001 / 30000.0);
                if (size[1] == 720 || size[1] == 1080)
                {
                    Add(size[0], size[1], "PAL", "50p", 1 / 50.0);
                    Add(size[0], size[1], "NTSC", "59.94p", 1001 / 60000.0);
                }
            }
        }

        static void Add(int pixelX, int pixelY, string standard, string framerate, double frameLength)
        {
            var format = new VideoFormat(new MTime(frameLength)) { PixelX = pixelX, PixelY = pixelY, PixelAspect = 1.0, StereoscopicType = StereoscopicType.None };
            _presets.Add(new Preset { VideoSourceInfo = new VideoSourceInfo { VideoFormat = format }, Standard = standard, Size = pixelX + "x" + pixelY, Framerate = framerate });
        }

        public static IList<Preset> Presets { get { return _presets; } }

        public static bool IsStandard(VideoFormat vf) { return vf.PixelX * 3 == vf.PixelY * 4; }
        public static bool IsWideScreen21(VideoFormat vf) { return vf.PixelX * 9 == vf.PixelY * 21; }
        public static bool IsSuqare(VideoFormat vf) { return vf.PixelX == vf.PixelY; }
        public static bool IsUltraHighDefinition(VideoFormat vf) { return vf.PixelY > 1080; }
    }
}

namespace Braveren.NGStudio.Utilities
{
    public static class OSVersionUtil
    {
        public static bool Is64BitOS { get { return Environment.Is64BitOperatingSystem; } }
    }
}

namespace Braveren.PinnacleServices
{
    public enum StereoscopicType { None, SideBySide }

    /// <summary>What a source delivers: its video format.</summary>
    public class VideoSourceInfo
    {
        public VideoFormat VideoFormat { get; set; }
    }

    /// <summary>An object that tells the video format of its source at a time.</summary>
    public interface IResolution
    {
        bool GetVideoSourceInfo(MTime time, out VideoSourceInfo info);
    }

    /// <summary>The inputs (drop zones) of a montage clip, by index.</summary>
    public interface IInputList
    {
        uint InputCount { get; }
        ID GetInput(uint index);
    }

    public interface IPlayee { }

    public interface ISequencePlayee : IPlayee
    {
        ISequence DisplaySequence { get; }
    }

    /// <summary>Makes what a player plays.</summary>
    public interface IPlayeeController
    {
        IPlayee CreateEWPInputPlayee(ID clipId, ID inputId);
    }

    [Flags]
    public enum SpeedOption { None = 0, kHoldPitch = 1, kSmoothMotion = 2 }

    /// <summary>The speed effect of a clip.</summary>
    public interface ISpeed
    {
        double ConstSpeed { get; }
        /// <summary>The source span the speed plays.</summary>
        double OMarkIn { get; }
        double OMarkOut { get; }
        bool Stretch { get; }
        bool Reverse { get; }
        SpeedOption SpeedOption { get; }
        bool Valid { get; }
        Braveren.PinnacleServices.Commands.Sequence.SpeedTypes SpeedType { get; }
        double Anchor { get; }
        /// <summary>The keyframes of a variable speed, by timeline position.</summary>
        IList<ISpeedKeyframe> Keyframes { get; }
        double SourceTimeToTimelineTime(double sourceTime, double offset);
        bool GetOffsetAndDuration(double offset, double duration, ref double speedOffset, ref double speedDuration);
    }
}

namespace UEIPCS
{
    /// <summary>The usage statistics of the application; the stand-in records nothing.</summary>
    public static class UEIPAdapter
    {
        public static void Trace(string category, string action) { }
    }
}

namespace Braveren.NGStudio.Api
{
    public enum ItemDisplayStyle { List, NameTop }

    public class BrowserSelectionChangedEventArgs : EventArgs { }

    /// <summary>A set of asset types by their ids.</summary>
    public class AssetTypeSet
    {
        public AssetTypeSet(uint[] typeIds)
        {
            TypeIds = typeIds;
        }

        public uint[] TypeIds { get; private set; }
    }

    public class MediaLibraryViewFilter
    {
        public AssetTypeSet MediaTypeMask { get; set; }

        /// <summary>The search the browser lists by; null lists nothing of a category.</summary>
        public string SearchPattern { get; set; }

        /// <summary>The status flags a record must carry to be listed.</summary>
        public Braveren.PinnacleServices.AssetDb.DbRecordStatusFlags RequiredStatusFlags { get; set; }
        public Braveren.PinnacleServices.AssetDb.DbEffectTypeFlags EffectFlags { get; set; }
    }

    /// <summary>How the browser lays out its items.</summary>
    public enum ItemDisplayOptions { LineItems, LargeThum }

    /// <summary>What the browser sorts its items by.</summary>
    public enum BrowserSortKey { AssetType, Alphabetical }

    /// <summary>The media browser's model: how it shows its items and what it lists.</summary>
    public interface IMediaLibraryModel : Braveren.AppFramework.WPF.IModel
    {
        ItemDisplayStyle ItemDisplay { get; set; }
        int ItemDisplaySize { get; set; }
        bool IsItemPlayEnabled { get; set; }
        MediaLibraryViewFilter CurrentViewFilter { get; }
        event EventHandler<BrowserSelectionChangedEventArgs> BrowserSelectionChanged;
        bool UseStoredSettings { get; set; }
        BrowserSortKey GroupKey { get; set; }
        ItemDisplayOptions ItemDisplayOptions { get; set; }
        BrowserSortKey SortKey { get; set; }
        /// <summary>The records the current filter lists.</summary>
        IList<uint> AssetRecordView { get; }
        /// <summary>The record under the mouse; uint.MaxValue when there is none.</summary>
        uint HoverRecord { get; }
        bool IsUpdateViewEnabled { get; set; }
        Braveren.PinnacleServices.AssetDb.IDbObject GetDbObject(uint record);
        void UpdateDbViewImmediate();
        event EventHandler<BrowserItemTappedEventArgs> BrowserItemTapped;
        event EventHandler<BrowserItemExecuteEventArgs> BrowserItemExecute;
        /// <summary>The records picked in the browser.</summary>
        Braveren.AppFramework.WPF.SelectionModel<uint> SelectionModel { get; }
    }
}
