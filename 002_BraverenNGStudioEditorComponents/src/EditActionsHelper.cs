using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// Makes the translation for returning localized Strings for the specified EditAction
	/// </summary>
	public static class EditActionsHelper
	{
		/// <summary>
		/// Gets the localized string for the specified EditAction
		/// </summary>
		/// <param name="editAction">The specified edit action to get from</param>
		/// <returns>The localized translation for the specified EditAction</returns>
		public static string EditActionToString(EditActions editAction)
		{
			// Only the actions listed below have a translation. Any other action returns
			// string.Empty.
			string retVal = string.Empty;

			switch (editAction)
			{
				case EditActions.CLIP_INSERT:
				// Both insert variants share one display name.
				case EditActions.MARK_CLIP_INSERT:
					StringTranslator.TryGetString("MECNS.EditAction_ClipInsert", out retVal);
					break;

				// Adding and removing an effect show the same translated name.
				case EditActions.EFFECT_ADD:
				case EditActions.EFFECT_DELETE:
					StringTranslator.TryGetString("MECNS.EditAction_EffectAdd", out retVal);
					break;
			}
			return retVal;
		}
	}
}
