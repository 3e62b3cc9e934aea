// Stand-in for the host application's WPF framework (AfWPFTools) as the mask editor and the voice
// over call it: the controls their XAML names and the drawing framework (canvas, tools, graphs)
// the mask shapes are built on.
using System;
using System.IO;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    public class SoftScrollViewer : ScrollViewer { }
    public class InspectorItemComboSliderA : Control { }
    public class TimeRangeControl : Control { }

    public class ScrubberControl : Control
    {
        public bool IsDragging { get; set; }
    }

    public class DrawingToolsBase : UserControl
    {
    }
}

namespace Braveren.AFFExtend { public class AFFExtendPlaceholder { } }
namespace Braveren.AppFramework.Commanding { public class CommandingPlaceholder { } }
namespace Braveren.AppFramework.CorPropUtil { public class CorPropUtilPlaceholder { } }
namespace Braveren.AppFramework.IPC { public class IPCPlaceholder { } }
namespace Braveren.AppFramework.SL { public class SLPlaceholder { } }
namespace Braveren.AppFramework.WPF.DragDrop { public class DragDropPlaceholder { } }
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
