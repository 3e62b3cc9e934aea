/*
 * Implements a four-cornered mask shape whose polygon graph data is kept alongside the effect's
 * six 3D parameters, rotation X/Y/Z and position X/Y/Z. When the effect is set,
 * GetParameterFromIOP reads those six values at the current position into fields and rewrites the
 * corner points. When the graph data changes, the fields are written back as keyframes through
 * AsynToProperty. Hit testing checks handle rectangles before the shape body. Every handle uses
 * the hand cursor.
 */
using Braveren.AppFramework.WPF;
using Braveren.EditUI.WPF;
using Braveren.PinnacleServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  internal class MaskGraphQuadrilateral : MaskGraphBase
  {
    [DllImport("GraphCalculate.dll")]
    public static extern bool GraphCalculate_Mask3DProperty_GetRotationAndTranslation(int nRows, int nCols, byte[] pData, byte[] pRotation, byte[] pTrans);
    [DllImport("GraphCalculate.dll")]
    public static extern bool GraphCalculate_Mask3DProperty_ApplyRotationAndTranslation(int nRows, int nCols, int nType, byte[] pData, byte[] pRotation, byte[] pTrans, byte[] pOutData);

    /// <summary>
    /// Rotation values mirrored from the Mask3D parameters at the current position; missing
    /// parameters read as 0.
    /// </summary>
    private double _rx, _ry, _rz;
    /// <summary>
    /// Position values mirrored the same way as the rotation values.
    /// </summary>
    private double _px, _py, _pz;

    public MaskGraphQuadrilateral(DrawingCanvasBase parent, IOperatorProperty iop, MTime position, MTime duration) : base(parent)
    {
      // The fields are assigned directly instead of through SetEffect, so no parameters are read
      // here. The six fields are still 0 when AsynToProperty writes them.
      _iop = iop;
      _iop.Duration = duration;
      _position = position;
      _effectDuration = duration;
      // Exactly four points are needed, because ParameterToGraphData ignores any other count.
      List<Point> pointList = new List<Point> { new Point(), new Point(), new Point(), new Point() };
      GraphData_GeneralPolygon graphData = new GraphData_GeneralPolygon(pointList);
      // Subscribed before GraphData is assigned, so later edits to the polygon feed back into the
      // parameters.
      graphData.GraphDataChanged += OnGraphDataChanged;
      GraphData = graphData;
      AsynToProperty();
    }
    public void OnGraphDataChanged(object obj, int handlerNum)
    {
      GraphDataToParameter();
      AsynToProperty();
    }

    /// <summary>
    /// All six values go to the operator helper in one ModifyOperator call, each as a keyframe at
    /// _position.
    /// </summary>
    protected void AsynToProperty()
    {
      IOperatorPropertyHelper pgh = Braveren.AppFramework.PublicInterface.Get<IOperatorPropertyHelper>();
      List<OperatorInterpolationAction> opa = new List<OperatorInterpolationAction>();
      opa.Add(GetSetAction(OperatorIDs.Mask3DParameterID_RotateX, ParameterType.eParmType_Double, _rx));
      opa.Add(GetSetAction(OperatorIDs.Mask3DParameterID_RotateY, ParameterType.eParmType_Double, _ry));
      opa.Add(GetSetAction(OperatorIDs.Mask3DParameterID_RotateZ, ParameterType.eParmType_Double, _rz));
      opa.Add(GetSetAction(OperatorIDs.Mask3DParameterID_X, ParameterType.eParmType_Double, _px));
      opa.Add(GetSetAction(OperatorIDs.Mask3DParameterID_Y, ParameterType.eParmType_Double, _py));
      opa.Add(GetSetAction(OperatorIDs.Mask3DParameterID_Z, ParameterType.eParmType_Double, _pz));
      // The returned operator replaces _iop, so later GetValue reads go through it.
      _iop = pgh.ModifyOperator(IOP, opa.ToArray(), MTime.Zero);
    }

    private void ParameterToGraphData()
    {
      GraphData_GeneralPolygon gp = GraphData as GraphData_GeneralPolygon;
      // Graph data that isn't a four-point polygon is left as it is.
      if (gp == null || gp.List.Count != 4)
        return;
      // Corners are set clockwise from the top-left of a 500x500 square in WPF's y-down space; the
      // six fields are not used here.
      gp.List[0] = new Point(0, 0);
      gp.List[1] = new Point(500, 0);
      gp.List[2] = new Point(500, 500);
      gp.List[3] = new Point(0, 500);
    }

    private void GraphDataToParameter()
    {

    }

    public override void Draw(DrawingContext drawingContext)
    {
      base.Draw(drawingContext);
    }

    public override GraphBase MoveHandleTo(Point point, ref int handleNumber)
    {
      base.MoveHandleTo(point, ref handleNumber);
      return null;
    }

    public override int HandleCount
    {
      get
      {
        return base.HandleCount;
      }
    }

    public override bool Contains(Point point)
    {
      return base.Contains(point);
    }

    public override Point GetHandle(int handleNumber)
    {
      return base.GetHandle(handleNumber);
    }

    public override BraverenDrawHitResultStruct MakeHitTest(Point point)
    {
      BraverenDrawHitResultStruct hitResult = new BraverenDrawHitResultStruct();
      // Handles are checked from 1 to HandleCount.
      // Handles are tested before the body, so a handle lying inside the shape wins.
      for (int i = 1; i <= HandleCount; i++)
      {

        // Handles are tested in ascending order, so where handle rectangles overlap, the lowest
        // number wins.
        if (GetHandleRectangle(i).Contains(point))
        {
          hitResult.Result = HitResult.Handle;
          hitResult.HitHandleNumber = i;
          return hitResult;
        }
      }

      if (Contains(point))
      {
        hitResult.Result = HitResult.Shape;
        return hitResult;
      }
      return new BraverenDrawHitResultStruct() { Result = HitResult.Nothing };
    }

    public override void Move(double deltaX, double deltaY)
    {
      base.Move(deltaX, deltaY);
    }

    public override void OnDrawCanvasSizeChanged(SizeChangedInfo sizeInfo)
    {
      // A resize only redraws; parameters are not read again.
      RefreshDrawing();
    }

    protected override void GetParameterFromIOP()
    {
      _rx = GetValue<double>(OperatorIDs.Mask3DParameterID_RotateX);
      _ry = GetValue<double>(OperatorIDs.Mask3DParameterID_RotateY);
      _rz = GetValue<double>(OperatorIDs.Mask3DParameterID_RotateZ);
      _px = GetValue<double>(OperatorIDs.Mask3DParameterID_X);
      _py = GetValue<double>(OperatorIDs.Mask3DParameterID_Y);
      _pz = GetValue<double>(OperatorIDs.Mask3DParameterID_Z);
      // The corners are reset after all six values are read.
      ParameterToGraphData();
    }

    public override System.Windows.Input.Cursor GetHandleCursor(int handleNumber)
    {
      // Every handle number gets the same hand cursor.
      return System.Windows.Input.Cursors.Hand;
    }
  }
}
