// Stand-in for the host application's WPF framework (AfWPFTools) as the mask editor and the voice
// over call it: the controls their XAML names and the drawing framework (canvas, tools, graphs)
// the mask shapes are built on.
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
}

namespace Braveren.AFFExtend { public class AFFExtendPlaceholder { } }
namespace Braveren.AppFramework.Commanding { public class CommandingPlaceholder { } }
namespace Braveren.AppFramework.CorPropUtil { public class CorPropUtilPlaceholder { } }
namespace Braveren.AppFramework.IPC { public class IPCPlaceholder { } }
namespace Braveren.AppFramework.SL { public class SLPlaceholder { } }
namespace Braveren.AppFramework.WPF.Localization { public class LocalizationPlaceholder { } }

namespace Braveren.AppFramework.InterOp
{
    public static class Win32Import
    {
        /// <summary>The drive type of a root path, in the values of System.IO.DriveType.</summary>
        public static uint GetDriveType(string rootPath)
        {
            return (uint)new DriveInfo(rootPath).DriveType;
        }
    }
}

namespace Braveren.AppFramework.WPF.Shell
{
    /// <summary>
    /// The shell's folder browser. There is no shell here: it shows nothing and ShowDialog answers
    /// that no folder was chosen.
    /// </summary>
    public class ShellFolderSelectDialog
    {
        [Flags]
        public enum BrowseInfoFlag : uint
        {
            BIF_RETURNONLYFSDIRS = 0x0001,
            BIF_VALIDATE = 0x0020,
            BIF_NEWDIALOGSTYLE = 0x0040
        }

        public enum RootTypeOptions { SpecialFolder, Path }

        public class InitializedEventArgs : EventArgs
        {
            public IntPtr hwnd;
        }

        public class SelChangedEventArgs : EventArgs
        {
            public IntPtr hwnd;
            public IntPtr pidl;
        }

        public delegate void InitializedHandler(ShellFolderSelectDialog sender, InitializedEventArgs args);
        public delegate void SelChangedHandler(ShellFolderSelectDialog sender, SelChangedEventArgs args);

        public event InitializedHandler OnInitialized;
        public event SelChangedHandler OnSelChanged;

        public BrowseInfoFlag DetailsFlags { get; set; }
        public RootTypeOptions RootType { get; set; }
        public ShellAPI.CSIDL RootSpecialFolder { get; set; }
        public IntPtr HwndOwner { get; set; }
        public string Path { get; private set; }

        public bool? ShowDialog()
        {
            return null;
        }

        public void EnableOk(IntPtr hwnd, bool enable) { }

        public void SetSelection(IntPtr hwnd, string path) { }
    }

    public interface IShellFolder
    {
        int GetDisplayNameOf(IntPtr pidl, ShellAPI.SHGNO flags, out ShellAPI.STRRET name);
    }

    /// <summary>The shell's API. There is no shell here: it has no desktop folder.</summary>
    public static class ShellAPI
    {
        public enum CSIDL { DESKTOP = 0x0000, DRIVES = 0x0011 }

        public enum SHGNO { SHGDN_NORMAL = 0x0000, SHGDN_FORPARSING = 0x8000 }

        public struct STRRET
        {
            public uint uType;
        }

        public static IShellFolder GetDesktopFolder()
        {
            return null;
        }

        public static int StrRetToBSTR(ref STRRET strret, IntPtr pidl, out string text)
        {
            text = null;
            return 1;
        }
    }
}

namespace Braveren.AppFramework.WPF
{
    /// <summary>What drawing tools draw on: it raises the mouse events the tools follow.</summary>
    public interface IDrawSource : IInputElement
    {
        event MouseButtonEventHandler MouseDown;
        event MouseButtonEventHandler MouseUp;
    }

    /// <summary>What a hit test hits: nothing, a shape's inside or one of its handles.</summary>
    public enum HitResult { Nothing, Shape, Handle }

    /// <summary>What a graph answers to a hit test: which graph and which of its handles is hit.</summary>
    public struct BraverenDrawHitResultStruct
    {
        public HitResult Result;
        public int HitHandleNumber;
        public int GraphIndex;
    }

    public delegate void GraphDataChangedHandler(object sender, int handleNumber);

    /// <summary>The points a graph is drawn from.</summary>
    public class GraphData_GeneralPolygon
    {
        public GraphData_GeneralPolygon(List<Point> points)
        {
            List = points;
        }

        public List<Point> List { get; private set; }

        /// <summary>Raised with the handle whose point changed.</summary>
        public event GraphDataChangedHandler GraphDataChanged;
    }

    /// <summary>A shape drawn on a drawing canvas, with handles to move and resize it.</summary>
    public abstract class GraphBase : System.Windows.Threading.DispatcherObject
    {
        /// <summary>The brush of the handles.</summary>
        public static readonly SolidColorBrush _internalBrush = Brushes.White;

        public bool IsSelected { get; set; }

        /// <summary>The points the graph is drawn from, when it keeps them as graph data.</summary>
        public GraphData_GeneralPolygon GraphData { get; set; }

        /// <summary>Asks the canvas to draw the graph again; the stand-in draws nothing.</summary>
        public void RefreshDrawing() { }

        /// <summary>The square a handle is grabbed in, 7 wide around the handle's point.</summary>
        public Rect GetHandleRectangle(int handleNumber)
        {
            Point point = GetHandle(handleNumber);
            return new Rect(point.X - 3.5, point.Y - 3.5, 7, 7);
        }

        public virtual int HandleCount { get { return 0; } }

        public virtual void Draw(DrawingContext drawingContext) { }

        public virtual bool Contains(Point point) { return false; }

        public virtual BraverenDrawHitResultStruct MakeHitTest(Point point) { return new BraverenDrawHitResultStruct(); }

        public virtual Point GetHandle(int handleNumber) { return new Point(); }

        public virtual Cursor GetHandleCursor(int handleNumber) { return Cursors.Arrow; }

        public virtual GraphBase MoveHandleTo(Point point, ref int handleNumber) { return this; }

        public virtual void Move(double deltaX, double deltaY) { }

        public virtual void OnDrawCanvasSizeChanged(SizeChangedInfo sizeInfo) { }
    }

    /// <summary>A tool that turns the mouse on a drawing canvas into graphs.</summary>
    public abstract class DrawToolBase
    {
        public virtual void OnMouseDown(DrawingCanvasBase drawCanvas, MouseButtonEventArgs e) { }

        public virtual void OnMouseMove(DrawingCanvasBase drawCanvas, MouseEventArgs e) { }

        public virtual void OnMouseUp(DrawingCanvasBase drawCanvas, MouseButtonEventArgs e) { }

        public virtual void SetCursor(DrawingCanvasBase drawCanvas) { }
    }

    /// <summary>A canvas that keeps a list of graphs and follows its own mouse.</summary>
    public class DrawingCanvasBase : Canvas, IDrawSource
    {
        protected List<GraphBase> _graphicsList = new List<GraphBase>();

        public int GraphCount
        {
            get { return _graphicsList.Count; }
        }

        public GraphBase GetGraph(int index)
        {
            return index >= 0 && index < _graphicsList.Count ? _graphicsList[index] : null;
        }

        public void AddGraph(GraphBase graph)
        {
            _graphicsList.Add(graph);
        }

        /// <summary>Selects the graph at the index and unselects the others; -1 unselects all.</summary>
        public void SelectGraph(int index)
        {
            for (int i = 0; i < _graphicsList.Count; i++)
                _graphicsList[i].IsSelected = i == index;
        }

        public DrawingCanvasBase()
        {
            MouseDown += OnMouseDown;
            MouseMove += OnMouseMove;
            MouseUp += OnMouseUp;
        }

        protected virtual void OnMouseDown(object sender, MouseButtonEventArgs e) { }

        protected virtual void OnMouseMove(object sender, MouseEventArgs e) { }

        protected virtual void OnMouseUp(object sender, MouseButtonEventArgs e) { }

        protected virtual void ResizeGraphClipOnRenderSizeChanged(SizeChangedInfo sizeInfo) { }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            ResizeGraphClipOnRenderSizeChanged(sizeInfo);
        }
    }

    /// <summary>
    /// A set of drawing tools over a draw target: the mouse on the target goes to the current tool.
    /// </summary>
    public class DrawingToolsBase : UserControl
    {
        protected List<DrawToolBase> _tools = new List<DrawToolBase>();
        protected int _curToolIndex;
        IDrawSource _drawTarget;

        public virtual IDrawSource DrawTarget
        {
            get { return _drawTarget; }
            set
            {
                if (_drawTarget != null)
                {
                    _drawTarget.MouseDown -= OnTargetMouseDown;
                    _drawTarget.MouseMove -= OnTargetMouseMove;
                    _drawTarget.MouseUp -= OnTargetMouseUp;
                }
                _drawTarget = value;
                if (_drawTarget != null)
                {
                    _drawTarget.MouseDown += OnTargetMouseDown;
                    _drawTarget.MouseMove += OnTargetMouseMove;
                    _drawTarget.MouseUp += OnTargetMouseUp;
                }
            }
        }

        public DrawingCanvasBase DrawCanvas
        {
            get { return _drawTarget as DrawingCanvasBase; }
        }

        public DrawToolBase CurTool
        {
            get { return _curToolIndex >= 0 && _curToolIndex < _tools.Count ? _tools[_curToolIndex] : null; }
        }

        public virtual void OnTargetMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (CurTool != null)
                CurTool.OnMouseDown(DrawCanvas, e);
        }

        public virtual void OnTargetMouseMove(object sender, MouseEventArgs e)
        {
            if (CurTool != null)
                CurTool.OnMouseMove(DrawCanvas, e);
        }

        public virtual void OnTargetMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (CurTool != null)
                CurTool.OnMouseUp(DrawCanvas, e);
        }
    }
}

namespace Braveren.AppFramework
{
    public class ValuePropertyInt : ValuePropertyBase
    {
        public ValuePropertyInt(string name) : base(name) { }
    }
}
