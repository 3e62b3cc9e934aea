/*
 * Provides the shared base for mask shapes drawn on a drawing canvas. It holds the parent canvas
 * and the effect's operator property, and the position and duration at which parameters are read.
 * SetEffect swaps in a new effect, has the subclass pull its values through GetParameterFromIOP
 * and then redraws. Subclasses read parameter values at the current position with GetValue and
 * build keyframe edits with GetSetAction to write values back. Helpers convert points between
 * canvas space and the preview content, which sits centred in the canvas.
 */
using System;
using System.Windows;
using Braveren.AppFramework.WPF;
using Braveren.EditUI.WPF;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  internal abstract class MaskGraphBase : GraphBase
  {
    #region Protected prop

    private DrawingCanvasBase _parentDrawingCanvas = null;
    private double _aspectRatio = 0;
    private bool _isCompleteGraph = false;
    private bool _isDrawRectOnPoint = false;
    private bool _isDisplayEffect = true;
    protected IOperatorProperty _iop;
    protected MTime _position = 0;
    /// <summary>
    /// Starts at 1 until a constructor or SetEffect supplies the real duration.
    /// </summary>
    protected MTime _effectDuration = 1;

    #endregion Protected prop

    public MaskGraphBase(DrawingCanvasBase parent) : base() { _parentDrawingCanvas = parent; }
    #region public prop
    public DrawingCanvasBase ParentDrawingCanvas { get { return _parentDrawingCanvas; } }
    /// <summary>
    /// Null when the parent isn't a MaskDrawingCanvas. The preview-size and coordinate helpers
    /// below dereference it without checking.
    /// </summary>
    public MaskDrawingCanvas MaskCanvas { get { return _parentDrawingCanvas as MaskDrawingCanvas; } }
    public double AspectRatio
    {
      get { return _aspectRatio; }
      set { if (_aspectRatio != value) _aspectRatio = value; }
    }
    public bool IsCompleteGraph
    {
      get { return _isCompleteGraph; }
      set { if (_isCompleteGraph != value) _isCompleteGraph = value; }
    }
    public bool IsDrawRectOnPoint
    {
      get { return _isDrawRectOnPoint; }
      set { if (_isDrawRectOnPoint != value) _isDrawRectOnPoint = value; }
    }
    public bool IsDisplayEffect
    {
      get { return _isDisplayEffect; }
      set { if (_isDisplayEffect != value) _isDisplayEffect = value; }
    }
    public IOperatorProperty IOP { get { return _iop; } }
    public MTime Position { get { return _position; } }
    public MTime EffectDuration { get { return _effectDuration; } }
    #endregion

    #region public func
    public void SetEffect(IOperatorProperty iop, MTime position, MTime duration)
    {
      // When the operator, position and duration all match the current ones, nothing is read and
      // nothing is redrawn.
      bool isChanged = _iop != iop || _position != position || _effectDuration != duration;
      if (isChanged)
      {
        _iop = iop;
        // Dereferences iop, so a null iop throws here whenever anything changed. The duration is
        // set on the operator before parameters are read, and parameters are read before
        // RefreshDrawing so the drawing uses the new values.
        _iop.Duration = duration;
        _position = position;
        _effectDuration = duration;
        GetParameterFromIOP();
        RefreshDrawing();
      }
    }

    protected virtual void GetParameterFromIOP() { }

    public virtual void UpdateGraph() { }

    public Size GetPreviewContentSize()
    {
      Size size = new Size(MaskCanvas.PreviewView.PreviewContentWidth, MaskCanvas.PreviewView.PreviewContentHeight);
      return size;
    }

    /// <summary>
    /// The content is centred, so the offset is half the size difference. Example: with an 800x600
    /// canvas and 640x360 content, the offset is (80,120). Canvas point (100,150) maps to content
    /// point (20,30), and isReverse maps it back.
    /// </summary>
    public Point ConvertCanvasToPreviewContent(bool isReverse, Point point)
    {
      Size size = GetPreviewContentSize();
      if (isReverse)
      {
        point.X += (MaskCanvas.ActualWidth - size.Width) / 2;
        point.Y += (MaskCanvas.ActualHeight - size.Height) / 2;
      }
      else
      {
        point.X -= (MaskCanvas.ActualWidth - size.Width) / 2;
        point.Y -= (MaskCanvas.ActualHeight - size.Height) / 2;
      }
      return point;
    }
    /// <summary>
    /// When the parent isn't a MaskDrawingCanvas, posX and posY keep their incoming values.
    /// Otherwise both are divided by 100 and Y is negated: CanvasPositionX 250 and CanvasPositionY
    /// 40 give posX 2.5 and posY -0.4.
    /// </summary>
    public void GetSelectedGroupPosXY(ref double posX, ref double posY)
    {
      MaskDrawingCanvas parent = MaskCanvas;
      if (parent == null)
        return;
      posX = parent.CanvasPositionX / 100;
      posY = -parent.CanvasPositionY / 100;
    }

    public int GetMixType()
    {
      // Read at the current position; a missing operator or parameter gives 0.
      return GetValue<int>(OperatorIDs.MaskGraphCommonID_MixType);
    }

    protected T GetValue<T>(int pID, T defaultV = default(T), IOperatorProperty group = null)
    {
      // A group that is passed in overrides the current operator. The value is interpolated at
      // _position. A missing operator, parameter or value returns defaultV, and so does any type
      // other than Int32, Double or Binary.
      IOperatorProperty pg = group == null ? _iop : group;
      if (pg == null)
        return defaultV;
      IParameter parameter = pg.GetParameter(pID);
      if (parameter == null)
        return defaultV;

      ParameterValue pv = parameter.InterpolatedValue(_position);
      if (pv == null) return defaultV;
      switch (pv.ValueType)
      {
        case ParameterType.eParmType_Int32:
          // Convert.ChangeType widens or narrows between numeric types, so a stored Int32 of 3
          // read as double gives 3.0. It throws when the value can't convert to T.
          return (T)System.Convert.ChangeType((pv as TypedParameterValue<int>).Value, typeof(T));
        case ParameterType.eParmType_Double:
          return (T)System.Convert.ChangeType((pv as TypedParameterValue<double>).Value, typeof(T));
        case ParameterType.eParmType_Binary:
          return (T)System.Convert.ChangeType((pv as TypedParameterValue<byte[]>).Value, typeof(T));
        default:

          return defaultV;
      }
    }

    protected OperatorInterpolationAction GetSetAction(int pid, ParameterType type, object value)
    {
      OperatorInterpolationAction p = new OperatorInterpolationAction();
      // Adds a keyframe at _position or modifies the one already there. The value is run through
      // Convert, so an int passed with the Double type is stored as a double. Only the Double and
      // Int32 types get a value.
      p.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
      p.ParameterID = pid;
      ParameterValue pv = null;
      switch (type)
      {
        case ParameterType.eParmType_Double:
          pv = new TypedParameterValue<double>(type, System.Convert.ToDouble(value));
          break;
        case ParameterType.eParmType_Int32:
          pv = new TypedParameterValue<int>(type, System.Convert.ToInt32(value));
          break;
      }
      ParameterPoint pp = new ParameterPoint(pv, new MTime((double)_position));
      // The key time counts from the operator's position rather than from the timeline start.
      pp.ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition;
      p.key = new Keyframe(pp, null, InterpolationTypes.eInterp_Linear, TimeInterpolation.Linear);
      return p;
    }
    #endregion
  }
}
