/*
 * Creates NavigatorScrollerView instances and ranks them High only for a TimelineModel or subclass
 * requested with the hint config "NavigatorScrollerView"; any other model or hint ranks None.
 */
using System.Windows;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// Navigator ScrollerView Factory
	/// </summary>
	public class NavigatorScrollerViewFactory : IViewFactory
	{
		/// <summary>
		/// Create
		/// </summary>
		public IView Create(IModel model, MvViewHint hint)
		{
			return new NavigatorScrollerView(model);
		}

		/// <summary>
		/// GetRanking
		/// </summary>
		public MvRanking GetRanking(IModel model, MvViewHint hint)
		{
			if (!typeof(TimelineModel).IsAssignableFrom(model.GetType()))
			{
				return MvRanking.None;
			}

			// A null config compares unequal here and yields None.
			if ((string) hint.config == "NavigatorScrollerView")
			{
				return MvRanking.High;
			}
			else
			{
				return MvRanking.None;
			}
		}
	}
}
