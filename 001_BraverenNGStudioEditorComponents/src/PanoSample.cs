/*
 * Wraps one native panorama sample from CDC2Player.dll, whose opaque handle is created in the
 * constructor and passed to each native call. Callers set a pan, tilt and field of view, then
 * either read the native buffer directly or have the view copied into their own memory. Release
 * frees the native sample, and nothing here calls it automatically.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    class PanoSample
    {
        [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode)]
        public static extern UInt64 InlayBuffer_CreateSample(int width, int height);

        [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode)]
        public static extern void InlayBuffer_Release(UInt64 pSample);

        [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode)]
        public static extern void InlayBuffer_SetView(UInt64 pSample, Double pan, Double tilt, Double fov);

        [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode)]
        public static extern UInt64 InlayBuffer_GetBuffer(UInt64 pSample);

        [DllImport("CDC2Player.dll", CharSet = CharSet.Unicode)]
        public static extern void InlayBuffer_ExtractView(UInt64 pSample, IntPtr pView, int width, int height);

        private int _width;
        private int _height;
        private int _stride;

        /// <summary>
        /// Opaque native handle from InlayBuffer_CreateSample, only ever handed back to the
        /// library.
        /// </summary>
        private UInt64 _sampleID;

        public PanoSample(int width, int height)
        {
            _width = width;
            _height = height;
            // Four bytes per pixel, so a width of 1920 gives a row stride of 7680 bytes.
            _stride = _width * 4;
            _sampleID = InlayBuffer_CreateSample(width, height);
        }

        public void Release()
        {
            InlayBuffer_Release(_sampleID);
        }

        public void SetView(double pan, double tilt, double fov)
        {
            InlayBuffer_SetView(_sampleID, pan, tilt, fov);
        }

        public IntPtr GetBuffer()
        {
            // The cast goes through long because IntPtr converts explicitly from long but not from
            // UInt64.
            return (IntPtr)(long)InlayBuffer_GetBuffer(_sampleID);
        }

        /// <summary>
        /// pView is memory owned by the caller, and width and height are passed unchanged rather
        /// than taken from this sample's own size.
        /// </summary>
        public void ExtractView(IntPtr pView, int width, int height)
        {
            InlayBuffer_ExtractView(_sampleID, pView, width, height);
        }

        public int Width
        {
            get { return _width; }
        }

        public int Height
        {
            get { return _height; }
        }

        public int Stride
        {
            get { return _stride; }
        }
    }
}
