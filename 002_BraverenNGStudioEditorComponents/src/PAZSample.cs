/*
 * Wraps one native sample handle from PAZPlayer.dll and forwards it to that library's exported
 * functions. Each public method is a thin call that passes the stored handle: time and size
 * queries, a buffer copy, release, and four numbered double slots for zoom, X position, Y position
 * and rotation. SetView writes those slots with the same indices the getters read. Instances come
 * from PAZConnector, which only creates one for a nonzero handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class PAZSample
    {
        #region - Import Functions -

        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode, EntryPoint = "InlayBuffer_ReadBuffer")]
        public static extern void InlayBuffer_ReadBuffer(UInt64 pSample, IntPtr pBuf);

        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode, EntryPoint = "InlayBuffer_Release")]
        public static extern void InlayBuffer_Release(UInt64 pSample);

        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode, EntryPoint = "InlayBuffer_GetTime")]
        public static extern double InlayBuffer_GetTime(UInt64 pSample);

        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode, EntryPoint = "InlayBuffer_GetWidth")]
        public static extern int InlayBuffer_GetWidth(UInt64 pSample);

        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode, EntryPoint = "InlayBuffer_GetHeight")]
        public static extern int InlayBuffer_GetHeight(UInt64 pSample);

        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode, EntryPoint = "InlayBuffer_GetSeek")]
        public static extern bool InlayBuffer_GetSeek(UInt64 pSample);

        /// <summary>
        /// The int id picks a value slot; the methods below use 0 for zoom, 1 for X position, 2 for
        /// Y position and 3 for rotation.
        /// </summary>
        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode, EntryPoint = "InlayBuffer_GetDoubleValue")]
        public static extern double InlayBuffer_GetDoubleValue(UInt64 pSample, int id);

        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode, EntryPoint = "InlayBuffer_SetDoubleValue")]
        public static extern void InlayBuffer_SetDoubleValue(UInt64 pSample, int id, double value);

        [DllImport("PAZPlayer.dll", CharSet = CharSet.Unicode, EntryPoint = "InlayBuffer_GetView")]
        public static extern void InlayBuffer_GetView(UInt64 id, UInt64 pSample, IntPtr pBuf);

        #endregion

        #region - Constructors -
        /// <summary>
        /// Only stores the handle; no native call is made until a method is used.
        /// </summary>
        public PAZSample(UInt64 sampleID)
        {
            _sampleID = sampleID;
        }
        #endregion

        #region - Public Interfaces -

        public double GetTime()
        {
            // The native value is a double, so the division keeps fractions: 25,000,000 comes back
            // as 2.5.
            return InlayBuffer_GetTime(_sampleID) / 10000000;
        }

        public Int32 GetWidth()
        {
            return InlayBuffer_GetWidth(_sampleID);
        }

        public Int32 GetHeight()
        {
            return InlayBuffer_GetHeight(_sampleID);
        }

        public bool GetSeek()
        {
            return InlayBuffer_GetSeek(_sampleID);
        }

        /// <summary>
        /// The caller owns pBuf and no size is passed, so the amount written is decided entirely on
        /// the native side.
        /// </summary>
        public void ReadBuffer(IntPtr pBuf)
        {
            InlayBuffer_ReadBuffer(_sampleID, pBuf);
        }

        public void Release()
        {
            InlayBuffer_Release(_sampleID);
        }

        public double GetZoom()
        {
            return InlayBuffer_GetDoubleValue(_sampleID, 0);
        }

        public double GetPositionX()
        {
            return InlayBuffer_GetDoubleValue(_sampleID, 1);
        }

        public double GetPositionY()
        {
            return InlayBuffer_GetDoubleValue(_sampleID, 2);
        }

        public double GetRotation()
        {
            return InlayBuffer_GetDoubleValue(_sampleID, 3);
        }

        /// <summary>
        /// Fills slots 0 to 3 from param in the same order and with the same indices that GetZoom,
        /// GetPositionX, GetPositionY and GetRotation read.
        /// </summary>
        public void SetView(PAZParameter param)
        {
            InlayBuffer_SetDoubleValue(_sampleID, 0, param.Zoom);
            InlayBuffer_SetDoubleValue(_sampleID, 1, param.PositionX);
            InlayBuffer_SetDoubleValue(_sampleID, 2, param.PositionY);
            InlayBuffer_SetDoubleValue(_sampleID, 3, param.Rotation);
        }

        /// <summary>
        /// Unlike the other calls, this one passes a separate id ahead of the sample handle, the
        /// same kind of id PAZConnector uses to look up a sample.
        /// </summary>
        public void GetView(UInt64 id, IntPtr pBuf)
        {
            InlayBuffer_GetView(id, _sampleID, pBuf);
        }
        #endregion

        #region - Private Members -

        /// <summary>
        /// Holds the native handle given at construction; PAZConnector never wraps a zero one.
        /// </summary>
        private UInt64 _sampleID = 0;

        #endregion
    }
}
