/*
 * Registers a factory with the IClipControlRegister service that creates BasicStorylineClipControl
 * instances and ranks itself High only for the "StorylineView" view id.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	class BasicStorylineClipControlRegister : ExtenderRegistration
	{
		public override Error GetDependencies(out string[] depending, out string[] publishing)
		{
			depending = dependon;
			publishing = publish;
			return Error.OK;
		}

		public override Error Init()
		{
			// Init relies on IClipControlRegister, which GetDependencies names as this
			// registration's only dependency.
			var clipControlregister = PublicInterface.Get<IClipControlRegister>();
			clipControlregister.Register(new BasicStorylineClipControlFactory());
			return Error.OK;
		}

		static string[] dependon = { "IClipControlRegister" };
		static string[] publish = new string[] { };
	}

	class BasicStorylineClipControlFactory : IClipControlFactory
	{

		public MvRanking GetRanking(string viewId)
		{
			// The comparison is an exact, case-sensitive match, so any other id, including null,
			// ranks None.
			if (viewId == "StorylineView") return MvRanking.High;
			return MvRanking.None;
		}

		
		public bool IsControlMatchViewId(object control, string viewId)
		{
			// Both conditions must hold, so a BasicStorylineClipControl paired with another view
			// id returns false.
			if (control is BasicStorylineClipControl && viewId == "StorylineView") return true;
			return false;
		}

		public ITimelineClipControl Create()
		{
			return new BasicStorylineClipControl();
		}
	}
}
