/*
 * Speaker positions, internal to this assembly; Center comes first at zero.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    enum SpeakerType
    {
        Center,
        FrontLeft,
        FrontRight,
        RearLeft,
        RearRight,
    };
}
