namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// The row of one track in a timeline or navigator: the controls under the mouse are searched
	/// for it to learn the track (TrackStructure) and the row's height.
	/// </summary>
	public class BasicTrackControl : BasicControl
	{
	}
}
