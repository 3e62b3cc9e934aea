/*
 * Receives waveform cache results, finds the peak sample of the requested range and hands a gain
 * factor to the timeline model on the dispatcher thread that created this target. The byte-array
 * Create measures the peak across all channels over _NumSamples samples from the requested start,
 * turns it into a factor and passes it to TimelineMediaEditorModel.EndNormalize through
 * DoAsyncNormalize.
 */
using System;
using System.Windows.Threading;
using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    class WaveformCacheDataTarget : ICacheDataTarget
    {
        int _NumSamples;
        Dispatcher _myDispatcher;
        TimelineMediaEditorModel _model;
        public delegate void AsyncNormalize(double k);
        public WaveformCacheDataTarget(TimelineMediaEditorModel model, int NumSamples)
        {
            // The dispatcher of the constructing thread is captured, so EndNormalize later runs on
            // that thread.
            _myDispatcher = Dispatcher.CurrentDispatcher;
            _model = model;
            _NumSamples = NumSamples;
        }
        public CacheItemCreationHints CreationHints
        {
            get
            {
                return CacheItemCreationHints.kNoHint;
            }
        }

        public bool NotifyNewRequest (ICacheRequest request)
        {
            return true;
        }

        /// <summary>
        /// Only byte-array buffers are handled, and the pointer overload throws
        /// NotSupportedException.
        /// </summary>
        public bool Create (ICacheRequest request, IntPtr buffer, Object bufferDesc)
        {
            throw new NotSupportedException();
        }

        public bool Create (ICacheRequest request, byte[] buffer, Object bufferDesc)
        {
            if (bufferDesc is WavCacheResult)
            {
                WavCacheResult Result = bufferDesc as WavCacheResult; 
                int MaxSample = 0;//max value of buffer
                byte i;
                byte [] sample;
                int BeginIndex, EndIndex, n;
                for (i = 0; i < Result._ws.Channels; ++i)
                {
                    sample = Result._ws.GetSamples(i);
                    // BeginIndex is the requested start offset into this result, clamped to 0
                    // through Count. For example, First 100, FirstRequested 150, Count 1000 and
                    // _NumSamples 200 scan indices 50 to 249.
                    BeginIndex = Math.Max(0, Math.Min(Result._ws.Count, Result._FirstRequested - Result._ws.First));
                    EndIndex = Math.Min(Result._ws.Count, BeginIndex + _NumSamples);
                    for (n = BeginIndex; n < EndIndex; ++n)
                    {
                        // The peak is the largest distance of any byte from 128, taken over every
                        // channel.
                        MaxSample = Math.Max(MaxSample, Math.Abs(sample[n] - 128));
                    }
                }
                // With all samples at 128 the peak is 0, and the gain is left at 1.
                double K = MaxSample > 0 ? 64.0/MaxSample : 1.0;
                if (!_myDispatcher.CheckAccess())
                {
                    // Invoke is synchronous, so Create waits until EndNormalize has run on the
                    // dispatcher thread.
                    _myDispatcher.Invoke(DispatcherPriority.Normal, new AsyncNormalize(DoAsyncNormalize),K);
                }
                else
                {
                    DoAsyncNormalize(K);
                }
            }
            // Returns false in every case, including after a normalize.
            return false;
        }
        public void DoAsyncNormalize(double value)
        {
            _model.EndNormalize(value);
        }
    }
}
