namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  using System;
  using System.Collections.ObjectModel;
  using Braveren.AppFramework.WPF;
  using Braveren.NGStudio.Api;
  using Braveren.PinnacleServices;

  /// <summary>
  /// The class that identify the list of key frames
  /// </summary>
  public class ViewKeyFrameList : ObservableCollection<ViewKeyFrame>, System.IEquatable<ViewKeyFrameList>
  {
    /// <summary>
    /// Event and delegate for responding of key frame action
    /// </summary>
    public event ViewKeyFrameListActionEventHandler KeyFrameActionEvent;

    /// <summary>
    /// Gets or sets  Value of the reset value
    /// </summary>
    public double ResetValue { get; set; }

    /// <summary>
    /// Event for asking for the type of fader keyframe ( empty, nodal or normal)
    /// </summary>
    public event AskForFaderKeyTypeEventHandler AskForFaderKeyTypeCallback;

    /// <summary>
    /// On the response of key frame action
    /// </summary>
    /// <param name="action">The corresponding action</param>
    /// <param name="position">The corresponding position</param>
    /// <param name="shift">The shift duration</param>
    /// <param name="value">The corresponding value</param>
    /// <param name="actionType">The edit action type</param>
    public void OnActionEvent(ViewKeyFrameListAction action, MTime position, MTime shift, double value, EditActionType actionType)
    {
      // Copying the delegate first means an unsubscribe between the null test and the call cannot
      // make the call throw.
      ViewKeyFrameListActionEventHandler handler = KeyFrameActionEvent;
      if (null != handler)
      {
        handler(action, position, shift, value, actionType);
      }
    }

    public ViewKeyFrameListAction OnAskForFaderKeyType(ref MTime position, MTime snap)
    {
      AskForFaderKeyTypeEventHandler handler = AskForFaderKeyTypeCallback;
      if (null != handler)
      {
        // The handler may move position through ref. With no subscriber, position is returned
        // unchanged.
        return handler(ref position, snap);
      }
      // default answer is normal key frame
      return ViewKeyFrameListAction.Add;
    }
    
    /// <summary>
    /// Get the key frame by the corresponding time and value
    /// </summary>
    /// <param name="position">The corresponding time position</param>
    /// <param name="snapTime"> A snap time</param>
    /// <param name="value">The corresponding value</param>
    /// <param name="snapValue">Snap value</param>
    /// <returns>The found key frame</returns>
    public ViewKeyFrame GetKeyFrameFromTimeAndValue(MTime position, MTime snapTime, double value, double snapValue)
    {
      // Searching from the end means that when several keyframes match, the one with the highest
      // index wins. Time distance is inclusive, value distance strict.
      for (int i = Count - 1; i >= 0; i--)
      {
        ViewKeyFrame keyframe = Items[i];
        if ((Math.Abs(keyframe.Time - position) <= snapTime) &&
          (Math.Abs(keyframe.Value - value) < snapValue))
          return keyframe;
      }
      return null;
    }
    
    public ViewKeyFrame IsPositionInSmallRamp(MTime position, MTime snapTime)
    {
      for (int i = 0; i < Count -1 ; i++)
      {
        var keyframe = Items[i];
        var nextKeyframe = Items[i + 1];
        // Hits adjacent pairs closer than snapTime, with half a snap of margin on each side.
        // Example: snap 10 with frames at 100 and 105 matches positions from 95 up to but not
        // including 110.
        if ((Math.Abs(nextKeyframe.Time - keyframe.Time) < snapTime) &&
          (position >= keyframe.Time - snapTime / 2) &&
          (position < nextKeyframe.Time + snapTime / 2))
          /// if we have multiple key frames within this small area, take the one with the smallest ordinal
          return keyframe;
      }
      return null;
    }

    /// <summary>
    /// Get the next key frame in the sequence
    /// </summary>
    /// <param name="keyframe">Current key frame</param>
    /// <returns>Next key frame in the sequence</returns>
    public ViewKeyFrame GetNextKeyFrame(ViewKeyFrame keyframe)
    {
      int nIndex = IndexOf(keyframe);
      // The last keyframe returns itself. A keyframe not in the list gives index -1, so the first
      // item is returned.
      if (nIndex < Count - 1)
      {
        return Items[nIndex + 1];
      }

      return keyframe;
    }

    /// <summary>
    /// Get the previous key frame in the sequence
    /// </summary>
    /// <param name="keyframe">Current key frame</param>
    /// <returns>Previous key frame in the sequence</returns>
    public ViewKeyFrame GetPreviousKeyFrame(ViewKeyFrame keyframe)
    {
      int nIndex = IndexOf(keyframe);
      // The first keyframe, or one not in the list, returns itself.
      if (nIndex > 0)
      {
        return Items[nIndex - 1];
      }

      return keyframe;
    }

    public bool Equals(ViewKeyFrameList other)
    {
      // Order-sensitive comparison of count, reset value within tolerance, then each keyframe.
      // Event subscribers are ignored.
      if (other == null || Count != other.Count)
      {
        return false;
      }

      if (!DoubleUtil.AreClose(other.ResetValue, ResetValue))
      {
        return false;
      }

      int n = 0;
      foreach (var keyframe in other)
      {
        if (!keyframe.Equals(this[n])) return false;
        n++;
      }
      return true;
    }
  }
}
