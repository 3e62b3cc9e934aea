/*
 * Supplies TimelineView for models, declining any that are not TimelineModel instances.
 */
using Braveren.AppFramework.WPF;
using System.Windows;
using Braveren.NGStudio.EditorComponents.Common;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	public class TimelineViewFactory : IViewFactory
	{
		#region IViewFactory Members

		public IView Create(IModel model, MvViewHint hint)
		{
			return new TimelineView(model);
		}

		public MvRanking GetRanking(IModel model, MvViewHint hint)
		{
			// Subclasses of TimelineModel also rank Normal. All other model types rank None.
			if (!(typeof(TimelineModel).IsAssignableFrom(model.GetType())))
			{
				return MvRanking.None;
			}
			return MvRanking.Normal;
		}
		#endregion
	}
}
