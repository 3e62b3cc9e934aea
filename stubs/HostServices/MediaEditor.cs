// Stand-in for the host application's services as the timeline media editor, the movie-editor
// tab and the morphing-transition and match-colour editors call them: the editor model and view
// bases, the pan-and-zoom and bottom-bar models, video source information. Plain stand-ins with
// only the members these callers use.
using System;
using System.Collections.Generic;
using System.Windows;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.JohanssonTools
{
    using Braveren.AppFramework.WPF;

    /// <summary>The view of an editor model.</summary>
    public abstract class EditorView : View
    {
        public MVCInfo MVCInfo { get; private set; }

        public override void Initialize(MVCInfo info)
        {
            MVCInfo = info;
            base.Initialize(info);
        }
    }
}

namespace Braveren.NGStudio.Api
{
    public enum PanZoomStates { VideoFitToFrame }

    /// <summary>Pan and zoom of a preview.</summary>
    public interface IPanZoomModel : Braveren.AppFramework.WPF.IModel
    {
        PanZoomStates PanZoomState { get; set; }
        IPanAndZoomCalculator PnZCal { get; }
        Size OriginalContentSize { get; set; }
    }

    /// <summary>Fits the content of a preview into its canvas.</summary>
    public interface IPanAndZoomCalculator
    {
        Thickness FitMargin { get; set; }
    }

    [Flags]
    public enum EditorBottomBarElements { None = 0, PanZoomTB = 1, PanZoomSlider = 2 }

    /// <summary>The bar under an editor's preview.</summary>
    public interface IEditorBottomBarModel : Braveren.AppFramework.WPF.IModel
    {
        IPanZoomModel PanZoomModel { get; set; }
        EditorBottomBarElements Elements { get; set; }
        void Initialize(Braveren.AppFramework.WPF.IModel editorModel);
    }

    /// <summary>The morphing-transition editor as its point canvases reach it.</summary>
    public interface IMorphingTransitionEditorModel : Braveren.AppFramework.WPF.IModel
    {
        void OnAdjustPointListChanged(List<Point> adjustPointList, string canvasName);
    }

}

namespace Braveren.PinnacleServices
{
    public enum InterlacedType { Progressive }

}

namespace Braveren.AppFramework
{
    /// <summary>Times a block of work for the debug log; the stand-in measures nothing.</summary>
    public class GBMess : IDisposable
    {
        public GBMess(string user, string text) { }

        public GBMess(uint user, uint area, string text) { }

        public void Dispose() { }
    }
}

namespace Braveren.AppFramework.Utilities { public class MediaEditorPlaceholder { } }
namespace Braveren.AppFramework.WPF.Commands { public class MediaEditorPlaceholder { } }
namespace Braveren.AppFramework.WPF.Native { public class MediaEditorPlaceholder { } }
namespace AppFramework.WPF.Windows.Layout { public class MediaEditorPlaceholder { } }
namespace Braveren.PinnacleServices.Msg.Common { public class MediaEditorPlaceholder { } }
namespace Braveren.PinnacleServices.Msg.AssetWatcher { public class MediaEditorPlaceholder { } }
namespace Braveren.PinnacleServices.Client { public class MediaEditorPlaceholder { } }
namespace Braveren.PinnacleServices.Assets { public class MediaEditorPlaceholder { } }
namespace Braveren.PinnacleServices.ProjectServices { public class MediaEditorPlaceholder { } }

namespace Braveren.PinnacleServices
{
    public static class ObjectSnapshotExtensions
    {
        /// <summary>The snapshot seen as T; null when it is no T.</summary>
        public static T As<T>(this IObjectSnapshot snapshot) where T : class
        {
            return snapshot as T;
        }
    }
}

namespace Braveren.NGStudio.Editor.EditorControls { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.MessageInfo { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.PinnacleServicesUtil { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.PinnacleServicesUtil.ThreadingTool { public class MediaEditorPlaceholder { } }

namespace Braveren.AppFramework.Errors { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.ApplicationServices { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.TimelineComponents.TimelineNoteEditor { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.UndoRedoCommand { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.General.ErrorManager { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.General.Extensions { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.General.Log { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.General.Util { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.UxpPlatform.Interface { public class MediaEditorPlaceholder { } }
