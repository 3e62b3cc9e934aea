/*
 * Declares P/Invoke entry points into MultiPlayer.dll for a player held as a native UInt64 handle.
 * The handle is made by Create, opened on a file with a start time, an end time and a timeline
 * frame rate, then seeked, stopped and asked for its current sample. Destroy takes the same
 * handle. ApplyEffect works on pixel buffers and takes no player id. MultiPlayerInlaySample
 * follows the same wrapper pattern as InlaySample, but against MultiPlayer.dll's own InlayBuffer
 * exports. It covers only time, size, seek flag, buffer read and release, with no panorama view
 * calls.
 */
using System;
using System.Runtime.InteropServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  /// <summary>
  /// This represents the whole set of multi player functions
  /// MultiPlayer is based on CDC2Player.
  /// </summary>
  public class MultiPlayer
  {
    /// <summary>
    /// The returned id goes to Destroy and to the player methods below. No managed object tracks
    /// it, so nothing here calls Destroy for the caller.
    /// </summary>
    [DllImport("MultiPlayer.dll", CharSet = CharSet.Unicode, EntryPoint = "Create")]
    public static extern UInt64 Create();

    [DllImport("MultiPlayer.dll", CharSet = CharSet.Unicode, EntryPoint = "Destroy")]
    public static extern void Destroy(UInt64 p);

    /// <summary>
    /// Returns an Int32 rather than a bool, so callers compare the raw value. Under CharSet.Unicode
    /// the LPTStr file name is marshalled as a UTF-16 string.
    /// </summary>
    [DllImport("MultiPlayer.dll", CharSet = CharSet.Unicode, EntryPoint = "IsMultiPlayerSupported")]
    public static extern Int32 IsMultiPlayerSupported([MarshalAs(UnmanagedType.LPTStr)] String fileName);

    /// <summary>
    /// Sets a frame rate on an existing player, separate from the dTLFrameRate argument that Open
    /// also takes.
    /// </summary>
    [DllImport("MultiPlayer.dll", CharSet = CharSet.Unicode, EntryPoint = "SetTimelineFrameRate")]
    public static extern void SetTimelineFrameRate(UInt64 id, double framerate);

    //////////////////////////////////////////////
    //       Player Attributes and Methods      //
    //////////////////////////////////////////////

    [DllImport("MultiPlayer.dll", CharSet = CharSet.Unicode, EntryPoint = "Open")]
    public static extern Int32 Open(UInt64 id, [MarshalAs(UnmanagedType.LPTStr)] String fileName, UInt64 startTime, UInt64 endTime, double dTLFrameRate);

    /// <summary>
    /// This function moves the play head to a specific position.
    /// </summary>
    [DllImport("MultiPlayer.dll", CharSet = CharSet.Unicode, EntryPoint = "Seek")]
    public static extern void Seek(UInt64 id, UInt64 pos, Int32 frameidx, [MarshalAs(UnmanagedType.LPTStr)] String effectProperty);

    /// <summary>
    /// Takes only the player id, with no position or effect argument.
    /// </summary>
    [DllImport("MultiPlayer.dll", CharSet = CharSet.Unicode, EntryPoint = "Stop")]
    public static extern void Stop(UInt64 id);

    /// <summary>
    /// Returns a UInt64 sample id, the same type that the MultiPlayerInlaySample constructor
    /// accepts.
    /// </summary>
    [DllImport("MultiPlayer.dll", CharSet = CharSet.Unicode, EntryPoint = "GetCurrentSample")]
    public static extern UInt64 GetCurrentSample(UInt64 id);

    /// <summary>
    /// Both overloads bind the same native ApplyEffect export. The overload chosen decides whether
    /// the source is marshalled as a byte array or passed as a raw IntPtr; dest is a byte array in
    /// both, sized by the caller.
    /// </summary>
    [DllImport("MultiPlayer.dll", CharSet = CharSet.Unicode, EntryPoint = "ApplyEffect")]
    public static extern void ApplyEffect(byte[] source, byte[] dest,
      int width, int height, [MarshalAs(UnmanagedType.LPTStr)] String effectProperty);
    /// <summary>
    /// Same export as the overload above, for a source that already lives in unmanaged memory.
    /// </summary>
    [DllImport("MultiPlayer.dll", CharSet = CharSet.Unicode, EntryPoint = "ApplyEffect")]
    public static extern void ApplyEffect(IntPtr source, byte[] dest,
      int width, int height, [MarshalAs(UnmanagedType.LPTStr)] String effectProperty);
  }

  // This class must be threadsafe!
  public class MultiPlayerInlaySample
  {
    [DllImport("MultiPlayer.dll", CharSet = CharSet.Unicode, EntryPoint = "InlayBuffer_ReadBuffer")]
    public static extern void InlayBuffer_ReadBuffer(UInt64 pSample, IntPtr pBuf);

    [DllImport("MultiPlayer.dll", CharSet = CharSet.Unicode, EntryPoint = "InlayBuffer_Release")]
    public static extern void InlayBuffer_Release(UInt64 pSample);

    [DllImport("MultiPlayer.dll", CharSet = CharSet.Unicode, EntryPoint = "InlayBuffer_GetTime")]
    public static extern double InlayBuffer_GetTime(UInt64 pSample);

    [DllImport("MultiPlayer.dll", CharSet = CharSet.Unicode, EntryPoint = "InlayBuffer_GetWidth")]
    public static extern int InlayBuffer_GetWidth(UInt64 pSample);

    [DllImport("MultiPlayer.dll", CharSet = CharSet.Unicode, EntryPoint = "InlayBuffer_GetHeight")]
    public static extern int InlayBuffer_GetHeight(UInt64 pSample);

    /// <summary>
    /// The bool return is marshalled as a 4-byte Win32 BOOL, so any nonzero native value reads as
    /// true.
    /// </summary>
    [DllImport("MultiPlayer.dll", CharSet = CharSet.Unicode, EntryPoint = "InlayBuffer_GetSeek")]
    public static extern bool InlayBuffer_GetSeek(UInt64 pSample);

    /// <summary>
    /// Set only by the constructor and forwarded unchanged to every import below; Release leaves it
    /// in place.
    /// </summary>
    private UInt64 _sampleID;

    public MultiPlayerInlaySample(UInt64 sampleID) { _sampleID = sampleID; }

    /// <summary>
    /// Uses the same scaling as InlaySample.GetTime, so a raw value of 5,000,000 becomes 0.5.
    /// </summary>
    public double GetTime() { return InlayBuffer_GetTime(_sampleID)/10000000.0; }
    public int GetWidth() { return InlayBuffer_GetWidth(_sampleID); }
    public int GetHeight() { return InlayBuffer_GetHeight(_sampleID); }
    public bool GetSeek() { return InlayBuffer_GetSeek(_sampleID); }
    public void ReadBuffer(IntPtr pBuf) { InlayBuffer_ReadBuffer(_sampleID, pBuf); }
    public void Release() { InlayBuffer_Release(_sampleID); }
  }
}
