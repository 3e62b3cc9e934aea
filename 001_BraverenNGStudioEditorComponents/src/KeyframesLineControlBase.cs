/*
 * A WPF ListBox base that shows one parameter's keyframe row over a visible time window and
 * repaints when that window's start or span changes. Mouse presses on the row or on a keyframe
 * item go to the enclosing KeyframesControl, found by walking up the visual tree, which starts a
 * drag for this list's parameter. A mouse-up turns the pointer's x position into a time and runs
 * the parent model's seek command. Clipboard copy and paste events, wired in the constructor, run
 * the parent model's copy and paste key commands.
 */
#region Imports

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Braveren.NGStudio.Service;
using Braveren.PinnacleServices;
using Braveren.NGStudio.EditorComponents;
using Braveren.AppFramework.WPF;

#endregion Imports

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
  public class KeyframesLineControlBase : ListBox, INotifyPropertyChanged
  {
    #region Dependency properties

    /// <summary>
    /// Start of the visible time window. With VisibleTimespan it maps time to horizontal pixels,
    /// and any change calls OnTimingChanged to repaint.
    /// </summary>
    public static readonly DependencyProperty VisibleStartTimeProperty =
    DependencyProperty.Register("VisibleStartTime", typeof(double), typeof(KeyframesLineControlBase),
      new FrameworkPropertyMetadata(0.0d, FrameworkPropertyMetadataOptions.None,
              new PropertyChangedCallback(OnTimingChanged)));

    /// <summary>
    /// Defaults to 10, so a new control spreads 10 time units across its full width.
    /// </summary>
    public static readonly DependencyProperty VisibleTimespanProperty =
    DependencyProperty.Register("VisibleTimespan", typeof(double), typeof(KeyframesLineControlBase),
      new FrameworkPropertyMetadata(10.0d, FrameworkPropertyMetadataOptions.None,
              new PropertyChangedCallback(OnTimingChanged)));

    /// <summary>
    /// PlayerPos and IsScrubbing have no change callback, so setting them does not repaint the
    /// control from here.
    /// </summary>
    public static readonly DependencyProperty PlayerPosProperty =
    DependencyProperty.Register("PlayerPos", typeof(double), typeof(KeyframesLineControlBase),
      new FrameworkPropertyMetadata(0.0d, FrameworkPropertyMetadataOptions.None, null));

    public static readonly DependencyProperty IsScrubbingProperty =
      DependencyProperty.Register("IsScrubbing", typeof(bool), typeof(KeyframesLineControlBase),
      new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, null));

    #endregion

    public KeyframesLineControlBase()
    {
      // The manager is bound to this control, and its Copy and Paste events are routed to the
      // handlers at the end of the class.
      _clipboardManager = new ClipboardManager(this, ClipboardManager.Activation.DirectConnect);
      _clipboardManager.Paste += OnClipboardPaste;
      _clipboardManager.Copy += OnClipboardCopy;
    }

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
      // Marked handled first, so the press does not bubble further even when no
      // KeyframesControlItem ancestor is found.
      e.Handled = true;

      var list = DataContext as KeyframeList;
      int parameterID = list.ParameterID;

      var kitem = VisualTree.FindParent<KeyframesControlItem>(this);
      if (kitem != null)
      {
        var keyframesCtl = kitem.ParentListbox as KeyframesControl;
        // Passes -1 instead of a list index, unlike StartDragKeyframe below, which passes the
        // clicked item's position.
        keyframesCtl.StartDragKeyframe(parameterID, -1, e);
      }
    }

    /// <summary>
    /// Keyframe items that are not in the current list give IndexOf -1 and are ignored, so no drag
    /// starts.
    /// </summary>
    public void StartDragKeyframe(KeyframeListItem kitem, MouseButtonEventArgs e)
    {
      var list = DataContext as KeyframeList;
      int kitemIndex = list.IndexOf(kitem);
      if (kitemIndex >= 0)
      {
        int parameterID = list.ParameterID;
        var kitempane = VisualTree.FindParent<KeyframesControlItem>(this);
        if (kitempane != null)
        {
          var keyframesCtl = kitempane.ParentListbox as KeyframesControl;
          keyframesCtl.StartDragKeyframe(parameterID, kitemIndex, e);
        }
      }
    }

    public double VisibleStartTime
    {
      get { return (double)GetValue(VisibleStartTimeProperty); }
      set { SetValue(VisibleStartTimeProperty, value); }
    }

    public double VisibleTimespan
    {
      get { return (double)GetValue(VisibleTimespanProperty); }
      set { SetValue(VisibleTimespanProperty, value); }
    }

    public double PlayerPos
    {
      get { return (double)GetValue(PlayerPosProperty); }
      set { SetValue(PlayerPosProperty, value); }
    }

    public bool IsScrubbing
    {
      get { return (bool)GetValue(IsScrubbingProperty); }
      set { SetValue(IsScrubbingProperty, value); }
    }

    /// <summary>
    /// Shared by both timing properties, so changing either the start or the span repaints the row.
    /// </summary>
    private static void OnTimingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as KeyframesLineControlBase).Refresh();
    }

    protected void Refresh()
    {
      InvalidateVisual();
    }

    #region INotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    #endregion

    public void OnButtonUp(object sender, MouseButtonEventArgs e)
    {
      var list = DataContext as KeyframeList;
      if (list == null)
      {
        return;
      }
      var parent = list.Parent;
      // The width check prevents a division by zero in the pixel-to-time conversion below.
      if (parent == null || parent.SeekCommand == null || this.ActualWidth <= 0)
      {
        return;
      }

      var pt = e.GetPosition(this);
      // Example: with SeekOffset 0, VisibleStartTime 5, VisibleTimespan 10 and width 200, a click
      // at x=50 gives 5 + 50*10/200 = 7.5.
      MTime seektime = parent.SeekOffset + (MTime)VisibleStartTime + (MTime)(pt.X * VisibleTimespan / this.ActualWidth);

      // The seek command receives the target time as a string of seconds.
      parent.SeekCommand.Execute(seektime.Seconds.ToString());
    }

    public void OnContextmenuOpened(object sender, RoutedEventArgs e)
    {
      if (_clipboardManager == null)
      {
        return;
      }

      var list = DataContext as KeyframeList;
      if (list != null)
      {
        var parent = list.Parent;
        // The paste command's CanExecuteChanged is raised when the menu opens, so bindings query
        // again whether paste is available.
        if (parent != null && parent.PasteKeyCommand is ModelCommand)
        {
          (parent.PasteKeyCommand as ModelCommand).OnCanExecuteChanged();
        }
      }
    }

    public void OnContextMenuClosed(object sender, RoutedEventArgs e)
    {
      if (_clipboardManager == null)
      {
        return;
      }
      // The clipboard manager is deactivated once the context menu closes.
      _clipboardManager.Deactivate();
    }

    private void OnClipboardPaste(object sender, ClipboardEventArgs e)
    {
      var list = DataContext as KeyframeList;
      if (list == null)
      {
        return;
      }
      var parent = list.Parent;
      if (parent == null || parent.PasteKeyCommand == null)
      {
        return;
      }

      // Runs with a null parameter, so the model decides where the pasted keyframes go.
      parent.PasteKeyCommand.Execute(null);
    }

    private void OnClipboardCopy(object sender, ClipboardEventArgs e)
    {
      var list = DataContext as KeyframeList;
      if (list == null)
      {
        return;
      }
      var parent = list.Parent;
      if (parent == null || parent.CopyKeyCommand == null)
      {
        return;
      }

      parent.CopyKeyCommand.Execute(null);
    }

    /// <summary>
    /// Created in the constructor and used by both context menu handlers.
    /// </summary>
    ClipboardManager  _clipboardManager;
  }
}
