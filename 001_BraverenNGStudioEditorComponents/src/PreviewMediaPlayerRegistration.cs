namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
	using Braveren.AppFramework;
	using Braveren.AppFramework.WPF;
	using Braveren.NGStudio.Api;

	/// <summary>
	/// Registration of PreviewMediaPlayer
	/// </summary>
	internal class PreviewMediaPlayerRegistration : ExtenderRegistration
	{
		/// <summary>
		/// The framework uses these interface names to decide when this extender can initialise.
		/// </summary>
		private static string[] dependon = new string[] { "IDocumentManager", "ICommandRegistry", "ICommandSequenceManager" };

		/// <summary>
		/// Names the model interface that Init makes available.
		/// </summary>
		private static string[] publish = new string[] { "IPreviewMediaPlayerModel" };

		/// <summary>
		/// Retrieves the interfaces this extender depends on and publishes
		/// </summary>
		/// <param name="depending">A array of interface names this extender depends on</param>
		/// <param name="publishing">A array of interface names this extender publishs</param>
		/// <returns>The returncode how the dependencies should be treaded</returns>
		public override ExtenderRegistration.Error GetDependencies(out string[] depending, out string[] publishing)
		{
			// The shared static arrays are handed out directly, so a caller changing them changes
			// them for every later call.
			depending = dependon;
			publishing = publish;

			return ExtenderRegistration.Error.OK;
		}

		/// <summary>
		/// Initialises the extender (registration phase)
		/// </summary>
		/// <returns>The result code if the initialization failed</returns>
		public override ExtenderRegistration.Error Init()
		{
			// Publish the model type
			ClassTypeImplementingInterface.Publish<IPreviewMediaPlayerModel>(typeof(PreviewMediaPlayerModel));

			// Register the views
			ModelViewManager.RegisterView(new PreviewMediaPlayerViewFactory());

			// Publishing the model type and registering the view factory both happen before
			// success is reported.
			return ExtenderRegistration.Error.OK;
		}

		/// <summary>
		/// Shuts down the extender
		/// </summary>
		/// <returns>The result code from shut down</returns>
		public override ExtenderRegistration.Error ShutDown()
		{
			// No extender-specific teardown is done; the base handling alone runs.
			return base.ShutDown();
		}
	}
}
