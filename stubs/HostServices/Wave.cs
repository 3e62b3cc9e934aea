// Stand-in for the host media engine's waveform access.
using System.Collections.Generic;

namespace Braveren.PinnacleServices
{
    /// <summary>The wave data read from a source's waveform.</summary>
    public class Wavform2Wavedata : IWaveData
    {
        public Wavform2Wavedata(IWavform waveform)
        {
            Waveform = waveform;
        }

        /// <summary>The wave data of the stretch from inPoint to outPoint of the waveform.</summary>
        public Wavform2Wavedata(IWavform waveform, MTime inPoint, MTime outPoint) : this(waveform)
        {
            InPoint = inPoint;
            OutPoint = outPoint;
        }

        public IWavform Waveform { get; private set; }
        public MTime InPoint { get; private set; }
        public MTime OutPoint { get; private set; }

        /// <summary>The samples read last, one array per channel.</summary>
        public WaveSamples m_pSamples = new WaveSamples();

        /// <summary>Reads the samples for audio ducking; the stand-in source has none to read.</summary>
        public bool GetAudioDuckingSamples(ref WaveFormat format, int start, int count)
        {
            return false;
        }
    }

    public class WaveSamples
    {
        public List<byte[]> m_pSamples = new List<byte[]>();
    }
}
