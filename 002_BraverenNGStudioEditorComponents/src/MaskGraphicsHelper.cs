/*
 * Corner geometry for a rectangular mask that may be rotated, with the corners passed by ref and
 * rewritten in place. GetAspectRatio turns a ShapeAspect into width over height. GetAspectPoint
 * uses that ratio to resize the box from the dragged corner while the opposite corner keeps its
 * place. GetResizeRectFrame rebuilds the free corners from a dragged diagonal, and GetLimitPoint
 * keeps a dragged corner a minimum distance from a reference point. InsertPointOnEdge and
 * GetBounds work on point lists, and all rotation goes through GraphicsHelper.RotatePoint with the
 * mask's angle or its negation.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  using System;
  using System.Collections.Generic;
  using System.Windows;
  using Braveren.NGStudio.JohanssonTools;

  /// <summary>
  /// 比例状态下的缩放调整.修改点四个顶点的坐标.
  /// </summary>
  public static class MaskGraphicsHelper
  {
    /// <summary>
    /// 比例状态下的缩放调整.修改点四个顶点的坐标.
    /// </summary>
    public static void GetAspectPoint(GraphHandleNumber handle,
                                          double aspect, double rotate,
                                          ref Point tl, ref Point tr, ref Point br, ref Point bl)
    {
      // An aspect of 0 means no fixed ratio (Aspect_Free), and the corners are left as they are.
      if (aspect == 0.0)
      {
        return;
      }

      // w and h get the unsigned size of the diagonal through the dragged corner, and
      // GetAspectWidthHeight rewrites them for the ratio; for a handle outside the four cases the
      // offsets stay 0.
      double w = 0.0;
      double h = 0.0;
      double offsetX = 0.0;
      double offsetY = 0.0;
      Point before, after;

      switch (handle)
      {
        // tl is dragged and br is the anchor. Example: tl (20,40) and br (100,100) give w 80 and h
        // 60; once the ratio has set the new w and h, tl becomes (100 - w, 100 - h), and tr and bl
        // are rebuilt from tl and br as an axis-aligned box.
        case GraphHandleNumber.Graph_TopLeft:
          {
            w = Math.Abs(br.X - tl.X);
            h = Math.Abs(br.Y - tl.Y);
            before = GraphicsHelper.RotatePoint(br, -rotate, new Point((tl.X + br.X) / 2, (tl.Y + br.Y) / 2));
            GraphicsHelper.GetAspectWidthHeight(aspect, ref w, ref h);
            tl = new Point(br.X - w, br.Y - h);
            tr = new Point(br.X, tl.Y);
            bl = new Point(tl.X, br.Y);
            // after repeats the call made for before, but about the new midpoint, so before minus
            // after is how far the anchor's image moved because the centre moved.
            after = GraphicsHelper.RotatePoint(br, -rotate, new Point((tl.X + br.X) / 2, (tl.Y + br.Y) / 2));
            offsetX = before.X - after.X;
            offsetY = before.Y - after.Y;

            break;
          }
        // Same scheme with bl as the anchor, the box growing right and up from it.
        case GraphHandleNumber.Graph_TopRight:
          {
            w = Math.Abs(bl.X - tr.X);
            h = Math.Abs(bl.Y - tr.Y);
            before = GraphicsHelper.RotatePoint(bl, -rotate, new Point((tr.X + bl.X) / 2, (tr.Y + bl.Y) / 2));
            GraphicsHelper.GetAspectWidthHeight(aspect, ref w, ref h);
            tr = new Point(bl.X + w, bl.Y - h);
            tl = new Point(bl.X, tr.Y);
            br = new Point(tr.X, bl.Y);
            after = GraphicsHelper.RotatePoint(bl, -rotate, new Point((tr.X + bl.X) / 2, (tr.Y + bl.Y) / 2));
            offsetX = before.X - after.X;
            offsetY = before.Y - after.Y;

            break;
          }
        // tl is the anchor and the box grows right and down from it.
        case GraphHandleNumber.Graph_BottomRight:
          {
            w = Math.Abs(tl.X - br.X);
            h = Math.Abs(tl.Y - br.Y);
            before = GraphicsHelper.RotatePoint(tl, -rotate, new Point((tl.X + br.X) / 2, (tl.Y + br.Y) / 2));

            GraphicsHelper.GetAspectWidthHeight(aspect, ref w, ref h);
            br = new Point(tl.X + w, tl.Y + h);
            tr = new Point(br.X, tl.Y);
            bl = new Point(tl.X, br.Y);
            after = GraphicsHelper.RotatePoint(tl, -rotate, new Point((tl.X + br.X) / 2, (tl.Y + br.Y) / 2));
            offsetX = before.X - after.X;
            offsetY = before.Y - after.Y;
            break;
          }
        // tr is the anchor and the box grows left and down from it.
        case GraphHandleNumber.Graph_BottomLeft:
          {
            w = Math.Abs(tr.X - bl.X);
            h = Math.Abs(tr.Y - bl.Y);
            before = GraphicsHelper.RotatePoint(tr, -rotate, new Point((tr.X + bl.X) / 2, (tr.Y + bl.Y) / 2));
            GraphicsHelper.GetAspectWidthHeight(aspect, ref w, ref h);
            bl = new Point(tr.X - w, tr.Y + h);
            tl = new Point(bl.X, tr.Y);
            br = new Point(tr.X, bl.Y);
            after = GraphicsHelper.RotatePoint(tr, -rotate, new Point((tr.X + bl.X) / 2, (tr.Y + bl.Y) / 2));
            offsetX = before.X - after.X;
            offsetY = before.Y - after.Y;
            break;
          }
      }

      // tl and br have not changed since after was computed, so this is the same centre; the
      // -rotate pass moves the anchor to after, and adding the offset puts it back at before.
      Point center = new Point((tl.X + br.X) / 2, (tl.Y + br.Y) / 2);
      RotatePoints(-rotate, center, ref tl, ref tr, ref br, ref bl);
      tl.X += offsetX;
      tl.Y += offsetY;
      tr.X += offsetX;
      tr.Y += offsetY;
      br.X += offsetX;
      br.Y += offsetY;
      bl.X += offsetX;
      bl.Y += offsetY;
      // The centre is taken again from the shifted corners, so the closing +rotate pass turns the
      // box about its new middle.
      center = new Point((tl.X + br.X) / 2, (tl.Y + br.Y) / 2);
      RotatePoints(rotate, center, ref tl, ref tr, ref br, ref bl);
    }

    /// <summary>
    /// 获取输出比例大小枚举类型
    /// </summary>
    public static double GetAspectRatio(ShapeAspect shapeAspect)
    {
      // Width divided by height; Aspect_Free and unknown values give 0, which GetAspectPoint
      // treats as no constraint.
      double result = 0.0;
      // Example: Aspect_16_9 gives about 1.778, and Aspect_9_16 its reciprocal, 0.5625.
      switch (shapeAspect)
      {
        case ShapeAspect.Aspect_Free:
          return result;
        case ShapeAspect.Aspect_16_9:
          result = 16.0 / 9.0;
          break;
        case ShapeAspect.Aspect_9_16:
          result = 9.0 / 16.0;
          break;
        case ShapeAspect.Aspect_4_3:
          result = 4.0 / 3.0;
          break;
        case ShapeAspect.Aspect_3_4:
          result = 3.0 / 4.0;
          break;
        case ShapeAspect.Aspect_1_1:
          result = 1.0 / 1.0;
          break;
        default:
          break;
      }

      return result;
    }

    /// <summary>
    /// 四角各个点的坐标
    /// 四个拖动把手,点拖动变化时,依照旋转角度,计算出来各个点的坐标.
    /// </summary>
    public static void GetResizeRectFrame(GraphHandleNumber handle, double rotate,
                                            ref Point tl, ref Point tr, ref Point br, ref Point bl)
    {
      Point center;
      // The dragged corner and its opposite go through RotatePoint about their shared midpoint,
      // then the other two are copied from them as an axis-aligned box. TopLeft and BottomRight
      // share the tl-br code, TopRight and BottomLeft the tr-bl code, and any other handle leaves
      // all four points unchanged.
      switch (handle)
      {
        case GraphHandleNumber.Graph_TopLeft:
          {
            center = new Point((tl.X + br.X) / 2, (tl.Y + br.Y) / 2);
            tl = GraphicsHelper.RotatePoint(tl, rotate, center);
            br = GraphicsHelper.RotatePoint(br, rotate, center);
            tr = new Point(br.X, tl.Y);
            bl = new Point(tl.X, br.Y);
            break;
          }
        case GraphHandleNumber.Graph_TopRight:
          {
            center = new Point((bl.X + tr.X) / 2, (bl.Y + tr.Y) / 2);
            tr = GraphicsHelper.RotatePoint(tr, rotate, center);
            bl = GraphicsHelper.RotatePoint(bl, rotate, center);
            tl = new Point(bl.X, tr.Y);
            br = new Point(tr.X, bl.Y);
            break;
          }
        case GraphHandleNumber.Graph_BottomRight:
          {
            center = new Point((tl.X + br.X) / 2, (tl.Y + br.Y) / 2);
            tl = GraphicsHelper.RotatePoint(tl, rotate, center);
            br = GraphicsHelper.RotatePoint(br, rotate, center);
            tr = new Point(br.X, tl.Y);
            bl = new Point(tl.X, br.Y);
            break;
          }
        case GraphHandleNumber.Graph_BottomLeft:
          {
            center = new Point((bl.X + tr.X) / 2, (bl.Y + tr.Y) / 2);
            tr = GraphicsHelper.RotatePoint(tr, rotate, center);
            bl = GraphicsHelper.RotatePoint(bl, rotate, center);
            tl = new Point(bl.X, tr.Y);
            br = new Point(tr.X, bl.Y);
            break;
          }
      }
    }

    /// <summary>
    /// 旋转各个点
    /// </summary>
    private static void RotatePoints(double rotate, Point center,
                                 ref Point tl, ref Point tr, ref Point br, ref Point bl)
    {
      // All four corners use the one centre the caller computed beforehand, so moving tl does not
      // shift the pivot for the rest.
      tl = GraphicsHelper.RotatePoint(tl, rotate, center);
      tr = GraphicsHelper.RotatePoint(tr, rotate, center);
      br = GraphicsHelper.RotatePoint(br, rotate, center);
      bl = GraphicsHelper.RotatePoint(bl, rotate, center);
    }

    /// <summary>
    /// 获取最小值限制
    /// </summary>
    public static void GetLimitPoint(ref Point p1, Point p2, Point center,
                                   double rotate, double minW, double minH, GraphHandleNumber handle)
    {
      // p1 and a local copy of p2 are compared after RotatePoint with rotate, and only p1 comes
      // back with -rotate. Each axis is clamped separately on the handle's side of p2. Example,
      // TopLeft with p2 (100,100), p1 (95,40), minW 20, minH 10: 100 - 95 = 5 is under 20, so X
      // becomes 80; 100 - 40 = 60 is enough, so Y stays 40.
      p1 = GraphicsHelper.RotatePoint(p1, rotate, center);
      p2 = GraphicsHelper.RotatePoint(p2, rotate, center);
      switch (handle)
      {
        case GraphHandleNumber.Graph_TopLeft:
          p1.X = (p2.X - p1.X) >= minW ? p1.X : p2.X - minW;
          p1.Y = (p2.Y - p1.Y) >= minH ? p1.Y : p2.Y - minH;
          break;
        case GraphHandleNumber.Graph_TopRight:
          p1.X = (p1.X - p2.X) >= minW ? p1.X : p2.X + minW;
          p1.Y = (p2.Y - p1.Y) >= minH ? p1.Y : p2.Y - minH;
          break;
        case GraphHandleNumber.Graph_BottomRight:
          p1.X = (p1.X - p2.X) >= minW ? p1.X : p2.X + minW;
          p1.Y = (p1.Y - p2.Y) >= minH ? p1.Y : p2.Y + minH;
          break;
        case GraphHandleNumber.Graph_BottomLeft:
          p1.X = (p2.X - p1.X) >= minW ? p1.X : p2.X - minW;
          p1.Y = (p1.Y - p2.Y) >= minH ? p1.Y : p2.Y + minH;
          break;
        default:
          break;
      }
      p1 = GraphicsHelper.RotatePoint(p1, -rotate, center);
    }

    /// <summary>
    /// The points with a new one on the edge from the point of the index to the next (to the
    /// first from the last), at the proportion of the edge from its start.
    /// </summary>
    public static List<Point> InsertPointOnEdge(List<Point> points, double proportion, int index)
    {
      // The modulo makes the last edge run back to points[0]; an empty list fails on
      // points[index]. Example: (0,0), (10,0), (10,10) with index 2 and proportion 0.5 appends
      // (5,5) to a copy, leaving the caller's list as it was.
      Point start = points[index], end = points[(index + 1) % points.Count];
      List<Point> result = new List<Point>(points);
      result.Insert(index + 1, start + (end - start) * proportion);
      return result;
    }

    /// <summary>
    /// The box that bounds the points, grown about its centre to at least the minimum size.
    /// </summary>
    public static Rect GetBounds(IList<Point> points, Size minSize)
    {
      // The box starts at the first point with no size, so an empty list fails here. Example:
      // points (0,0) and (4,2) with a minimum of 10 by 1 give width 10, moved left by (10 - 4) / 2
      // = 3, so Rect(-3, 0, 10, 2); the height already meets its minimum.
      Rect bounds = new Rect(points[0], points[0]);
      foreach (Point point in points)
        bounds.Union(point);
      double width = Math.Max(bounds.Width, minSize.Width), height = Math.Max(bounds.Height, minSize.Height);
      return new Rect(bounds.X - (width - bounds.Width) / 2, bounds.Y - (height - bounds.Height) / 2, width, height);
    }
  }
}
