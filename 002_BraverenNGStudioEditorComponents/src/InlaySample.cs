/*
 * Wraps a sample id from CDC2Player.dll in a managed object, so callers can read its time, size,
 * seek flag, pixel buffer and panorama view without passing the raw id around. InlayConnector asks
 * the CDC2Player class for the current view or preview sample id and wraps it in an InlaySample
 * when one exists. Each wrapper method forwards the stored id to the matching native export.
 */
using System;
using System.Runtime.InteropServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  // This class must be threadsafe!
  public class InlaySample
  {
    /// <summary>
    /// Each import takes the sample as a UInt64, which is 64 bits wide in both 32-bit and 64-bit
    /// processes; pBuf is an unmanaged pointer that the caller supplies.
    /// </summary>
    [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode, EntryPoint = "InlayBuffer_ReadBuffer")]
    public static extern void InlayBuffer_ReadBuffer(UInt64 pSample, IntPtr pBuf);

    [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode, EntryPoint = "InlayBuffer_Release")]
    public static extern void InlayBuffer_Release(UInt64 pSample);

    [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode, EntryPoint = "InlayBuffer_GetTime")]
    public static extern double InlayBuffer_GetTime(UInt64 pSample);

    [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode, EntryPoint = "InlayBuffer_GetWidth")]
    public static extern int InlayBuffer_GetWidth(UInt64 pSample);

    [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode, EntryPoint = "InlayBuffer_GetHeight")]
    public static extern int InlayBuffer_GetHeight(UInt64 pSample);

    /// <summary>
    /// A bool return is marshalled by default as a 4-byte Win32 BOOL, so any nonzero native value
    /// reads as true.
    /// </summary>
    [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode, EntryPoint = "InlayBuffer_GetSeek")]
    public static extern bool InlayBuffer_GetSeek(UInt64 pSample);

    [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode, EntryPoint = "InlayBuffer_GetPan")]
    public static extern double InlayBuffer_GetPan(UInt64 pSample);

    [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode, EntryPoint = "InlayBuffer_GetTilt")]
    public static extern double InlayBuffer_GetTilt(UInt64 pSample);

    [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode, EntryPoint = "InlayBuffer_GetFov")]
    public static extern double InlayBuffer_GetFov(UInt64 pSample);

    [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode, EntryPoint = "InlayBuffer_SetView")]
    public static extern void InlayBuffer_SetView(UInt64 pSample, double pan, double tilt, double fov);

    [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode, EntryPoint = "InlayBuffer_GetView")]
    public static extern void InlayBuffer_GetView(UInt64 id, UInt64 pSample, IntPtr pBuf);

    /// <summary>
    /// Set only by the constructor and not cleared by Release, so the object still holds the same
    /// id after Release.
    /// </summary>
    private UInt64 _sampleID;

    public InlaySample(UInt64 sampleID) { _sampleID = sampleID; }

    /// <summary>
    /// Divides the native time by 10,000,000, so a raw value of 25,000,000 becomes 2.5.
    /// </summary>
    public double GetTime() { return InlayBuffer_GetTime(_sampleID)/10000000.0; }
    public int GetWidth() { return InlayBuffer_GetWidth(_sampleID); }
    public int GetHeight() { return InlayBuffer_GetHeight(_sampleID); }
    public bool GetSeek() { return InlayBuffer_GetSeek(_sampleID); }
    public void ReadBuffer(IntPtr pBuf) { InlayBuffer_ReadBuffer(_sampleID, pBuf); }
    public void Release() { InlayBuffer_Release(_sampleID); }

    public double GetPan() { return InlayBuffer_GetPan(_sampleID); }
    public double GetTilt() { return InlayBuffer_GetTilt(_sampleID); }
    public double GetFov() { return InlayBuffer_GetFov(_sampleID); }

    /// <summary>
    /// Passes the angle's three fields as separate doubles in pan, tilt, fov order, the order the
    /// import declares.
    /// </summary>
    public void SetView(PanoramaAngle angle) { InlayBuffer_SetView(_sampleID, angle.Pan, angle.Tilt, angle.Fov); }
    /// <summary>
    /// Unlike the other methods, this one takes a second id from the caller and passes it ahead of
    /// this sample's id.
    /// </summary>
    public void GetView(UInt64 id, IntPtr pBuf) { InlayBuffer_GetView(id, _sampleID, pBuf); }
  }

  public class InlayConnector
  {
    /// <summary>
    /// bView picks which of two CDC2Player calls supplies the id. A 0 from either call means no
    /// sample and returns null, so callers must check for null before using the result.
    /// </summary>
    public static InlaySample GetCurrentMediaSample(UInt64 id, bool bView)
    {
      UInt64 sampleID = 0;
      if (bView == true)
        sampleID = CDC2Player.GetCurrentViewSample(id);
      else
        sampleID = CDC2Player.GetCurrentPreSample(id);

      // If we get a sample then create a Inlay version to return
      if (sampleID == 0)
        return null;
      return new InlaySample(sampleID);
    }
  }
}
