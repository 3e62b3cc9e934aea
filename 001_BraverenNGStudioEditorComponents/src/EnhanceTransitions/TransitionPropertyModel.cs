namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents.EnhanceTransitions
{
	/// <summary>
	/// An empty model with no members yet.
	/// </summary>
	internal class TransitionPropertyModel
	{
		/// <summary>
		/// Initializes a new instance of the TransitionPropertyModel class.
		/// </summary>
		public TransitionPropertyModel()
		{
		}
	}
}
