/*
 * Hands player notifications to a WPF dispatcher and supplies the view factory for player models.
 * UIDispatcher queues each callback on the dispatcher it was given. BasePlayerViewFactory's
 * GetRanking limits it to BasePlayerModel and its subclasses, while Create returns a DVDInlayView
 * for any model and hint.
 */
using System;
using System.Reflection;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;

using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.PinnacleServices;
using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
  public class UIDispatcher : Braveren.PinnacleServices.IPlayerNotificationDispatcher
  {
    System.Windows.Threading.Dispatcher _dispatcher = null;
    public UIDispatcher(Dispatcher dp)
    {
      _dispatcher = dp;
    }
    public void BeginInvoke(Delegate d, object a, object b)
    {
      // The call returns at once and the delegate runs later on the dispatcher's thread at Normal
      // priority, with a and b as its two arguments.
      _dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, d, a, new object[] { b });
    }

  }

  /// <summary>
  /// factory takes a clip(model) and figures out if it should create a BasePlayerView
  /// </summary>
  public class BasePlayerViewFactory : Braveren.AppFramework.WPF.IViewFactory
  {
    public IView Create(IModel model, MvViewHint hint)
    {
      return new DVDInlayView();
    }
    public MvRanking GetRanking(IModel model, MvViewHint hint)
    {
      // IsAssignableFrom also accepts subclasses of BasePlayerModel, so a derived model ranks Good
      // as well.
      if( typeof(BasePlayerModel).IsAssignableFrom(model.GetType()) == false )
        return MvRanking.None;

      return MvRanking.Good;
    }
  }

}
