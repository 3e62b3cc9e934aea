/*
 * A WPF canvas that holds picture-in-picture items, keeps them in step with a list of track/clip
 * entries, and works out the centred, scaled rectangle the content occupies inside the parent
 * element. Changes to the canvas size, FitZoom or OriginalContentSize all go through
 * OnSizeChanged, which recalculates ContentRect before it refreshes each item. Mouse input goes to
 * the items in priority passes: a handled left press sets the flags and captures the mouse, and
 * the matching release clears them, so the press and release handlers depend on each other. Double
 * clicks are passed to the nearest TimelineEditorPreviewControl ancestor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Braveren.PinnacleServices;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class PipCanvas : Canvas
    {
        /// <summary>
        /// Set when an item handled a left press; on release it makes the canvas mark the event
        /// handled if no item handled the release itself.
        /// </summary>
        bool bDealing;
        /// <summary>
        /// True from a left press on this canvas until the next release; a release without a
        /// recorded press is swallowed.
        /// </summary>
        bool bKeyDown;

        #region Resource
        /// <summary>
        /// FitZoom
        /// </summary>       
        public static readonly DependencyProperty FitZoomProperty = DependencyProperty.Register(
                                                                                "FitZoom",
                                                                                typeof(double),
                                                                                typeof(PipCanvas),
                                                                                new UIPropertyMetadata(OnFitZoomChanged));

        /// <summary>
        /// FitZoom
        /// </summary>       
        public double FitZoom
        {
            get { return (double)GetValue(FitZoomProperty); }
            set { SetValue(FitZoomProperty, value); }
        }

        /// <summary>
        /// Both property callbacks call OnSizeChanged with null arguments, which it never reads, so
        /// the effect is a rectangle recalculation followed by a refresh of every item.
        /// </summary>
        private static void OnFitZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PipCanvas pip = d as PipCanvas;
            if (null == pip)
            {
                return;
            }

            pip.OnSizeChanged(null, null);
        }
        /// <summary>
        /// OriginalContentSizeProperty
        /// </summary>       
        public static readonly DependencyProperty OriginalContentSizeProperty = DependencyProperty.Register(
                                                                                "OriginalContentSize",
                                                                                typeof(Size),
                                                                                typeof(PipCanvas),
                                                                                new UIPropertyMetadata(OnOriginalContentSizeChanged));

        /// <summary>
        /// OriginalContentSize
        /// </summary>       
        public Size OriginalContentSize
        {
            get { return (Size)GetValue(OriginalContentSizeProperty); }
            set { SetValue(OriginalContentSizeProperty, value); }
        }

        private static void OnOriginalContentSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PipCanvas pip = d as PipCanvas;
            if (null == pip)
            {
                return;
            }

            pip.OnSizeChanged(null, null);
        }
        #endregion
        #region Interface

        /// <summary>
        /// Stays at its previous value (empty at first) until CalcContentRect gets past its early
        /// returns; coordinates are whole numbers.
        /// </summary>
        Rect _contentRect = new Rect();
        public Rect ContentRect { get { return _contentRect; } }

        /// <summary>
        /// constructor
        /// </summary>
        public PipCanvas()
        {
            // A value of -1 (any value not above zero) means no fixed zoom, so CalcContentRect
            // fits the content by the smaller of the two axis ratios. The change callback fires
            // here too, but CalcContentRect returns early because there is no parent yet and
            // OriginalContentSize is zero.
            FitZoom = -1;

            this.Loaded += new RoutedEventHandler(OnLoaded);
            this.SizeChanged += new SizeChangedEventHandler(OnSizeChanged);
            this.MouseMove += new MouseEventHandler(OnMouseMove);
            this.MouseLeftButtonDown += new MouseButtonEventHandler(OnMouseLeftButtonDown);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(OnMouseLeftButtonUp);
        }
        /// <summary>
        /// Clear
        /// </summary>
        public void Clear()
        {
            this.Children.Clear();
        }
        /// <summary>
        /// 根据列表重置画中画项
        /// </summary>
        /// <param name="list"></param>
        /// <param name="sequence"></param>
        public void ResetPipItem(IList<NGStudio.Api.PipInfo> list, ISequence sequence)
        {
            // cell 1. 删除: 将不在列表中的视频删除
            for (var i = 0; i < Children.Count; i++)
            {
                // Children that are not PipItem are kept and skipped.
                if (!(Children[i] is PipItem)) continue;
                var pipItem = Children[i] as PipItem;

                // 删除不需要的
                bool bFind = false;
                foreach (var pipInfo in list)
                {
                    // Items match on both track index and clip index; a match is updated in place
                    // with the split-screen flag, position and mode instead of being recreated.
                    if(pipInfo.TrackIndex != pipItem.TrackIndex || pipInfo.ClipIndex != pipItem.ClipIndex) continue;
                    pipItem.IsInSplitScreenProject = pipInfo.IsInSplitScreenProject;
                    pipItem.Position = (MTime)(double)pipInfo.Position;
                    pipItem.EditMode = pipInfo.Mode;
                    bFind = true;
                    break;
                }

                if (bFind) continue;
                // After removing at i, the index is stepped back so the child that shifts into
                // slot i is still checked.
                Children.RemoveAt(i);
                --i;
            }

            // cell 2. 添加: 先遍历添加列表, 将列表中存在的视频刷新, 同时记录尚不存在的视频 ; 依次进行PipItem添加    
            var count = list.Count();
            // Existing items get only a Refresh here, after the first pass has already updated
            // their properties; list entries with no item are created and inserted in sorted
            // order.
            for (var j = count - 1; j >= 0; j--)
            {
                var pipInfo = list[j];
                var ptrackIndex = pipInfo.TrackIndex;
                var cindex = pipInfo.ClipIndex;
                
                var bFind = false;
                
                foreach (var o in Children)
                {
                    if (!(o is PipItem) || !(o as PipItem).Equal(ptrackIndex, cindex)) continue;
                    
                    bFind = true;
                    (o as PipItem).Refresh();
                    break;
                }

                if (bFind) continue;
                
                var item = new PipItem(ptrackIndex, cindex, sequence, (MTime)(double)pipInfo.Position, pipInfo.Mode);
                item.IsInSplitScreenProject = pipInfo.IsInSplitScreenProject;
                int index = 0;
                // Finds the first child that sorts at or after the new item by (TrackIndex,
                // ClipIndex). Example: children (1,0),(2,3) and a new item (2,1): (1,0) is passed
                // because 1<2, and (2,3) stops the loop because it has the same track and 3>=1, so
                // the new item is inserted at index 1.
                for (; index < this.Children.Count; index++)
                {
                    PipItem boothItem = this.Children[index] as PipItem;
                    if (boothItem.TrackIndex >= item.TrackIndex && (boothItem.TrackIndex > item.TrackIndex || boothItem.ClipIndex >= item.ClipIndex))
                        break;
                }
                Children.Insert(index, item);
            }
        }
        #endregion


        #region Event
        /// <summary>
        /// OnLoaded
        /// </summary>
        public void OnLoaded(object sender, RoutedEventArgs e)
        {
            // By the time Loaded fires the canvas has a parent, so the rectangle can be computed.
            CalcContentRect();
        }
        /// <summary>
        /// 鼠标移动
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // The first item that sets Handled in DealMouseMove ends processing; otherwise a
            // hovered button sets that item's cursor, a hovered area sets the hand cursor, and the
            // arrow is the fallback.
            foreach (UIElement child in Children)
            {
                PipItem item = child as PipItem;
                if (null == item) continue;

                item.DealMouseMove(e);
                if (e.Handled)
                {
                    return;
                }
            }

            foreach (UIElement child in Children)
            {
                PipItem item = child as PipItem;
                if (null == item) continue;
                PipItem.ButtonType btnType = PipItem.ButtonType.None;
                if (item.TestOverButton(e, ref btnType))
                {
                    // The current cursor goes to CursorHelper.DeleteCursor before it is replaced,
                    // except when it is the cursor of the TitlePlayerRotateCursor application
                    // resource.
                    if (Cursor != (Application.Current.FindResource("TitlePlayerRotateCursor") as CursorHelper).Cursor)
                    {
                        CursorHelper.DeleteCursor(this.Cursor);
                    }
                    this.Cursor = item.GetCursor(btnType);
                    return;
                }
            }

            foreach (UIElement child in Children)
            {
                PipItem item = child as PipItem;
                if (null == item) continue;
                if (item.TestOverArea(e))
                {
                    this.Cursor = Cursors.Hand;
                    return;
                }
            }            

            this.Cursor = Cursors.Arrow;
        }
        /// <summary>
        /// 大小变化
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            CalcContentRect();

            foreach (UIElement child in Children)
            {
                var item = child as PipItem;
                if (null == item) continue;
                item.Refresh();
            }
        }
        /// <summary>
        /// 重新计算content区域
        /// </summary>
        private void CalcContentRect()
        {
            // Sizes come from the parent element, not the canvas. Without a FrameworkElement
            // parent or a positive original width, the previous rectangle is kept.
            FrameworkElement ele = this.Parent as FrameworkElement;
            if (null == ele || OriginalContentSize.Width <= 0)
            {
                return;
            }

            Size actualSize = new Size(ele.ActualWidth, ele.ActualHeight);

            // Size.IsEmpty is true only for Size.Empty, not for a zero size, so a 0x0 parent
            // continues and yields a zero zoom.
            if (actualSize.IsEmpty) return;

            double widthZoom = 0;
            double heightZoom = 0;

            if (OriginalContentSize.Width > 0)
            {
                widthZoom = actualSize.Width / OriginalContentSize.Width;
            }
            // If the original height is not positive, heightZoom stays 0, and the fit calculation
            // then produces zero-sized content.
            if (OriginalContentSize.Height > 0)
            {
                heightZoom = actualSize.Height / OriginalContentSize.Height;
            }

            double zoom = 0;

            if (FitZoom <= 0)
            {
                // Example: parent 800x600, original 1920x1080; widthZoom ≈0.4167 and heightZoom
                // ≈0.5556, so zoom ≈0.4167, content 800x450, X=0, Y=75.
                zoom = Math.Min(widthZoom, heightZoom);
            }
            else
            {
                zoom = FitZoom;
            }

            Size contentSize = new Size(OriginalContentSize.Width * zoom, OriginalContentSize.Height * zoom);

            Rect pt = new Rect(contentSize);

            pt.X = (actualSize.Width - pt.Width) / 2;
            pt.Y = (actualSize.Height - pt.Height) / 2;

            // Casting to int truncates toward zero, so position and size land on whole units, e.g.
            // a width of 533.33 becomes 533.
            pt.X = (int)pt.X;
            pt.Y = (int)pt.Y;

            pt.Width = (int)pt.Width;
            pt.Height = (int)pt.Height;
            
            _contentRect = pt;
        }
        /// <summary>
        /// 画中画鼠标左键按下事件
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The two passes call DealLeftButtonMouseDown first with true and then with false. The
            // first child that sets Handled wins, and the canvas captures the mouse so that later
            // moves and the release reach it even outside its bounds.
            bKeyDown = true;
            foreach (UIElement child in Children)
            {
                PipItem item = child as PipItem;
                if (null != item)
                {
                    item.DealLeftButtonMouseDown(e, true);
                }

                if (e.Handled)
                {
                    bDealing = true;

                    this.CaptureMouse();
                    return;
                }
            }

            foreach (UIElement child in Children)
            {
                PipItem item = child as PipItem;
                if (null != item)
                {
                    item.DealLeftButtonMouseDown(e, false);
                }

                if (e.Handled)
                {
                    bDealing = true;

                    this.CaptureMouse();
                    return;
                }
            }
        }
        /// <summary>
        /// 画中画鼠标左键松开事件
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Capture is released and the cursor reset on every release, before any of the checks
            // below.
            this.ReleaseMouseCapture();
            this.Cursor = Cursors.Arrow;

            // A release with no press recorded by this canvas is consumed and not given to the
            // items.
            if (!bKeyDown)
            {
                e.Handled = true;
                return;
            }

            bKeyDown = false;

            foreach (UIElement child in Children)
            {
                PipItem item = child as PipItem;
                if (null != item)
                {
                    item.DealLeftButtonMouseUp(e);
                }

                if (e.Handled)
                {
                    bDealing = false;
                    return;
                }
            }

            // No item handled the release, but an item handled the press, so the release is marked
            // handled as well and the pair is consumed together.
            if (bDealing)
            {
                bDealing = false;
                e.Handled = true;
            }
        }
        #endregion

        /// <summary>
        /// NotifyDoubleClick
        /// </summary>  
        public void NotifyDoubleClick(MouseButtonEventArgs e)
        {
            // Nothing happens if no ancestor of that type is found; the sender is passed as null.
            TimelineEditorPreviewControl timeLineControl = FindControl();
            if (timeLineControl == null)
                return;
            timeLineControl.UserControl_MouseDoubleClick(null,e);
        }

        /// <summary>
        /// FindControl
        /// </summary>
        private TimelineEditorPreviewControl FindControl()
        {
            // Walks up the FrameworkElement.Parent (logical parent) chain and stops at the first
            // ancestor that is not a FrameworkElement.
            FrameworkElement obj = this.Parent as FrameworkElement;
            while (obj != null)
            {
                if (obj is TimelineEditorPreviewControl)
                {
                    return obj as TimelineEditorPreviewControl;
                }

                obj = obj.Parent as FrameworkElement;
            }

            return null;
        }
    }
}
