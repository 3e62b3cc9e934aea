namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    using System;

    using Braveren.AppFramework.WPF;
    /// <summary>
    /// Define the Timeline Media Editor View Factory.
    /// </summary>
    public class TimelineMediaEditorViewFactory : IViewFactory
    {
        /// <summary>
        /// Create the view.
        /// </summary>
        public IView Create(IModel model, MvViewHint hint)
        {
			// A hint config that is not a string becomes null and yields the default view.
			// "ColorGradeView" returns that view for any model.
			String hintString = hint.config as String;
			if (hintString == "ColorGradeView")
			{
				return new ColorGradeView();
			}
			else
			{
				return new TimelineMediaEditorView();
			}
        }

        /// <summary>
        /// Check whether the mode type considered here.
        /// </summary>
        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // The match is on the exact type, so subclasses of TimelineMediaEditorModel rank
            // None.
            if (typeof(TimelineMediaEditorModel) != model.GetType())
                return MvRanking.None;

            return MvRanking.Good;
        }
    }
}
