// Stand-in for the host media engine's waveform access.
namespace Braveren.PinnacleServices
{
    /// <summary>The wave data read from a source's waveform.</summary>
    public class Wavform2Wavedata : IWaveData
    {
        public Wavform2Wavedata(IWavform waveform)
        {
            Waveform = waveform;
        }

        public IWavform Waveform { get; private set; }
    }
}
