/*
 * Declares static bindings into the native PAZPlayer.dll so managed code can open, play, seek,
 * pan, zoom and rotate a video through a player instance that lives on the native side. Create
 * returns a UInt64 handle, and every other entry point takes that handle as its first argument.
 * The class keeps no state of its own, so the caller owns the handle from Create until Destroy.
 * Pan, zoom and combined changes come as Start, step and End calls, next to the one-shot SetView.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using Braveren.NGStudio.Api;


namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// All members are static extern, so callers use them through the class name and no instance
    /// carries any data.
    /// </summary>
    class PAZCDC2Player
    {
        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode)]
        public static extern UInt64 Create();

        /// <summary>
        /// Nothing here calls Destroy, so each handle from Create must be released by the caller.
        /// </summary>
        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode)]
        public static extern void Destroy(UInt64 id);

        /// <summary>
        /// Under CharSet.Unicode, LPTStr marshals fileName as a null-terminated UTF-16 string. The
        /// int result is passed back unchanged, and the caller must interpret it.
        /// </summary>
        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode)]
        public static extern int Open(UInt64 id, [MarshalAs(UnmanagedType.LPTStr)] String fileName, UInt64 startTime, UInt64 endTime);
        
        /// <summary>
        /// Both times are passed by ref and written back by the native side, so C# requires the
        /// caller's variables to be assigned before the call.
        /// </summary>
        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode)]
        public static extern void GetRange(UInt64 id, ref UInt64 startTime, ref UInt64 endTime);

        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode)]
        public static extern double GetFrameRate(UInt64 id);

        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWidth(UInt64 id);

        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode)]
        public static extern int GetHeight(UInt64 id);

        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode)]
        public static extern void SetViewDim(UInt64 id, int vwidth, int vheight);

        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode)]
        public static extern void SetVolume(UInt64 id, int lVolume);

        /// <summary>
        /// With default marshalling, bMute crosses as a four-byte Win32 BOOL rather than a single
        /// byte.
        /// </summary>
        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode)]
        public static extern void Mute(UInt64 id, bool bMute);

        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode)]
        public static extern UInt64 GetCurrentPlayTime(UInt64 id);

        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode)]
        public static extern UInt64 GetCurrentPreSample(UInt64 id);

        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode)]
        public static extern UInt64 GetCurrentViewSample(UInt64 id);

        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode)]
        public static extern void Play(UInt64 id, UInt64 startTime);

        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode)]
        public static extern void Pause(UInt64 id);

        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode)]
        public static extern void Stop(UInt64 id);

        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode)]
        public static extern void Close(UInt64 id);

        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode)]
        public static extern void Seek(UInt64 id, UInt64 pos);

        /// <summary>
        /// SetView passes zoom, both position values and rotation in one call.
        /// </summary>
        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode)]
        public static extern void SetView(UInt64 id, double zoom, double positionX, double positionY, double rotation);

        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode)]
        public static extern void StartPan(UInt64 id);

        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode)]
        public static extern void SetPanStep(UInt64 id, double x, double y);

        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode)]
        public static extern void EndPan(UInt64 id);

        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode)]
        public static extern void AddPan(UInt64 id, double x, double y);

        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode)]
        public static extern void StartZoom(UInt64 id);

        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode)]
        public static extern void AddZoom(UInt64 id, double zoom);

        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode)]
        public static extern void EndZoom(UInt64 id);

        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode)]
        public static extern void StartChange(UInt64 id);

        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode)]
        public static extern void EndChange(UInt64 id);

        /// <summary>
        /// AddChangeParameter takes four doubles in the same order as SetView's zoom, x, y and
        /// rotation, between StartChange and EndChange.
        /// </summary>
        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode)]
        public static extern void AddChangeParameter(UInt64 id, double z, double x, double y, double r);
        
    }
}
