/*
 * Declares P/Invoke entry points into the native CDC2Player.dll for a movie player. They cover
 * creating and destroying an instance, opening a file between two times, querying frame rate and
 * size, playback and seeking, volume and mute, a pan/tilt/field-of-view view with incremental pan
 * and zoom, and time-freeze ranges. Create returns a UInt64 that every other function takes back
 * as its first argument. Callers keep that value for the instance's lifetime and hand it to
 * Destroy at the end. The class holds no state of its own.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using System.Windows.Interop;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    internal class CDC2Player
    {
        #region 引擎调用C接口
        [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode)]
        public static extern UInt64 Create();

        [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode)]
        public static extern void Destroy(UInt64 id);

        /// <summary>
        /// With CharSet.Unicode, LPTStr marshals fileName as a null-terminated UTF-16 string. The
        /// int result comes back as-is, and nothing on the managed side gives it a meaning.
        /// </summary>
        [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode)]
        public static extern int Open(UInt64 id, [MarshalAs(UnmanagedType.LPTStr)] string fileName, UInt64 startTime, UInt64 endTime, int idx);

        [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode)]
        public static extern double GetFrameRate(UInt64 id);

        [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWidth(UInt64 id);

        [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode)]
        public static extern int GetHeight(UInt64 id);

        [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode)]
        public static extern void SetViewDim(UInt64 id, int vwidth, int vheight);

        [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode)]
        public static extern void SetVolume(UInt64 id, int lVolume);

        /// <summary>
        /// A C# bool parameter is marshaled by default as a 4-byte Win32 BOOL, so bMute arrives as
        /// 0 or 1.
        /// </summary>
        [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode)]
        public static extern void Mute(UInt64 id, bool bMute);

        [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode)]
        public static extern UInt64 GetCurrentPlayTime(UInt64 id);

        [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode)]
        public static extern UInt64 GetCurrentPreSample(UInt64 id);

        [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode)]
        public static extern UInt64 GetCurrentViewSample(UInt64 id);

        [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode)]
        public static extern void Play(UInt64 id, UInt64 startTime);

        [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode)]
        public static extern void Pause(UInt64 id);

        [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode)]
        public static extern void Stop(UInt64 id);

        [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode)]
        public static extern void Close(UInt64 id);

        [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode)]
        public static extern void Seek(UInt64 id, UInt64 pos);

        [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode)]
        public static extern void SetView(UInt64 id, double pan, double tilt, double fov);

        [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode)]
        public static extern void StartPan(UInt64 id);

        [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode)]
        public static extern void SetPanStep(UInt64 id, double pan, double tilt);

        [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode)]
        public static extern void EndPan(UInt64 id);

        [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode)]
        public static extern void AddPan(UInt64 id, double pan, double tilt);

        [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode)]
        public static extern void StartZoom(UInt64 id);

        [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode)]
        public static extern void AddZoom(UInt64 id, double fov);

        [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode)]
        public static extern void EndZoom(UInt64 id);

        [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode)]
        public static extern double TimeFreeze(UInt64 id, double startTime, double duration);

        /// <summary>
        /// The two arrays travel together with count, which pairs entry i of startTime with entry i
        /// of duration. Each array must therefore hold at least count elements.
        /// </summary>
        [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode)]
        public static extern void SetTimeFreeze(UInt64 id, double[] startTime, double[] duration, int count);

        /// <summary>
        /// double[] is blittable, so the marshaler pins each array and passes a pointer to its
        /// first element. Values the native code writes into the arrays are visible in the caller's
        /// arrays after the call, with no [Out] attribute needed.
        /// </summary>
        [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode)]
        public static extern int GetTimeFreeze(UInt64 id, double[] startTime, double[] duration, int count);

        #endregion
    }
}
