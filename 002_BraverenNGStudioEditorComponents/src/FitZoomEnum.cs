/*
 * Zoom presets: zero means fit, then one to seven run through ascending percentages.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public enum FitZoomEnum : int
    {
        fit = 0,
        persent_10 = 1,
        persent_25 = 2,
        persent_50 = 3,
        persent_75 = 4,
        persent_100 = 5,
        persent_200 = 6,
        persent_400 = 7,
    }
}
