namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The porpose of panner modes is making possible create soundtrack with include different surround/stereo sound tracks
    /// without being afraid about that these translation mixes will be overlapped.
    /// When a soundtrack includes e.g. stereo and mono, then stereo and mono will be pulled to center and set to the center channel.
    /// </summary>
    public enum PannerMode : uint
    {
        /// <summary>
        /// All inputs go to all speakers
        /// </summary>
        Surround51 = 0,

        /// <summary>
        /// Pulled to 50%, go to FL and FR speaker, are panned
        /// LFE must be enabled manually to put something on it
        /// </summary>
        CenterOff = 1,

        /// <summary>
        /// All inputs go to the center speaker and in equal gain.
        /// </summary>
        DialogMode = 2,
    };
}
