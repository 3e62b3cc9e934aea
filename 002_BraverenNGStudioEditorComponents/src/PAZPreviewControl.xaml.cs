/*
 * Shows a pan-and-zoom preview for the PAZPreviewModel held in DataContext, with four frame
 * overlays (first, last, current and static) and an image placed on a canvas. On load the control
 * styles the frames, seeks the player, and subscribes to the model's rect query and property
 * notifications; unload removes both subscriptions. Model notifications are dispatched by name:
 * they re-read frame parameters from the player at the range start, range end or visible position,
 * recompute inner grab rectangles, and reposition the image. Size changes fit the canvas to the
 * video format's aspect ratio before the image is recalculated.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.Util;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class PAZPreviewControl : UserControl, INotifyPropertyChanged
    {
        public PAZPreviewControl()
        {
            InitializeComponent();
        }

        void userControl_Loaded(object sender, RoutedEventArgs e)
        {
            firstFrame.ActiveBrush = Application.Current.Resources["Skin02_PZFrameColor2active_Brush"] as Brush;
            lastFrame.ActiveBrush = Application.Current.Resources["Skin02_PZFrameColor3active_Brush"] as Brush;
            staticFrame.ActiveBrush = Application.Current.Resources["Skin02_PZFrameColor1active_Brush"] as Brush;
            curFrame.ActiveBrush = Application.Current.Resources["Skin02_PZKeyCurveactive_Brush"] as Brush;
            firstFrame.DragMoveCursor = (Application.Current.FindResource("Skin02_PAZGreen_Cursor") as CursorHelper).Cursor;
            lastFrame.DragMoveCursor = (Application.Current.FindResource("Skin02_PAZRed_Cursor") as CursorHelper).Cursor;
            staticFrame.DragMoveCursor = (Application.Current.FindResource("Skin02_PAZWhite_Cursor") as CursorHelper).Cursor;
            curFrame.DragMoveCursor = (Application.Current.FindResource("Skin02_PAZWhite_Cursor") as CursorHelper).Cursor;
            PAZPreviewModel model = DataContext as PAZPreviewModel;
            if (model != null)
            {
                // Video models seek the player directly, while other models go through the model's
                // SeekPlayer. Both seek to the player's visible position.
                if (model.IsVideo)
                {
                    model.Player.Seek(model.Player.VisiblePosition);
                }
                else
                {
                    model.SeekPlayer(model.Player.VisiblePosition);
                }
                // These subscriptions pair with the removals in userControl_Unloaded, so the
                // handlers only run while the control is loaded.
                model.QueryRectHandler += model_OnQueryRect;
                model.PropertyChanged += model_PropertyChanged;
                RefreshFrames();
            }
        }

        void userControl_Unloaded(object sender, RoutedEventArgs e)
        {
            PAZPreviewModel model = DataContext as PAZPreviewModel;
            if (model != null)
            {
                model.QueryRectHandler -= model_OnQueryRect;
                model.PropertyChanged -= model_PropertyChanged;
            }
        }

        /// <summary>
        /// Answers the model's size query with the content element's current actual size, with its
        /// origin at 0,0.
        /// </summary>
        void model_OnQueryRect(out Rect rect)
        {
            rect = new Rect(0, 0, content.ActualWidth, content.ActualHeight);
        }

        void model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PAZPreviewModel model = DataContext as PAZPreviewModel;
            // Some notification names, such as SelectFirstFrame, IsOnTheFly or CountDownStart, act
            // as commands rather than real properties of the model.
            if (e.PropertyName == "Property")
            {
                if (!model.IsViewMode)
                {
                    RefreshFrames();
                }
                //初始化图像大小
                CalcImageFrame();
            }
            else if (e.PropertyName == "VisiblePosition")
            {
                curFrame.PAZ = model.Player.GetParameter(model.VisiblePosition);
                staticFrame.PAZ = model.Player.GetParameter(model.VisiblePosition);
                // The static frame always grabs its whole screen rect.
                staticFrame.InnerGrabRect = staticFrame.ScreenRect;
                // Outside the Key state, grab rects are recomputed across the three moving frames;
                // in the Key state the current frame simply grabs its whole screen rect.
                if (model.State != PAZStates.Key)
                {
                    CalculateInnerGrabRects();
                }
                else
                {
                    curFrame.InnerGrabRect = curFrame.ScreenRect;
                }
                // lastFrame drops to Z-index 0 when the visible position equals the range start,
                // and uses 1 otherwise.
                Panel.SetZIndex(lastFrame, model.VisiblePosition == model.RangeStart ? 0 : 1);
                CalcImageFrame();  
            }
            else if (e.PropertyName == "AddChange_NoVideo")
            {
                //重新计算图片大小
                CalcImageFrame();
            }
            else if (e.PropertyName == "SelectFirstFrame")
            {
                firstFrame.IsSelected = true;
                lastFrame.IsSelected = false;
            }
            else if (e.PropertyName == "SelectLastFrame")
            {
                firstFrame.IsSelected = false;
                lastFrame.IsSelected = true;
            }
            else if (e.PropertyName == "IsOnTheFly")
            {
                firstFrame.IsOnTheFly = true;
                lastFrame.IsOnTheFly = true;
                curFrame.IsOnTheFly = true;
                staticFrame.IsOnTheFly = true;
            }
            else if (e.PropertyName == "IsNotOnTheFly")
            {
                firstFrame.IsOnTheFly = false;
                lastFrame.IsOnTheFly = false;
                curFrame.IsOnTheFly = false;
                staticFrame.IsOnTheFly = false;
            }
            else if (e.PropertyName == "CountDownStart")
            {
                Countdown.CountdownStart(CountdownControl.CountdownView.AllView);
            }
            else if (e.PropertyName == "IsStayInTheArea")
            {
                // All four frames mirror the model's IsStayIn flag.
                staticFrame.IsStayIn = model.IsStayIn;
                firstFrame.IsStayIn = model.IsStayIn;
                lastFrame.IsStayIn = model.IsStayIn;
                curFrame.IsStayIn = model.IsStayIn;
            }
        }

        void RefreshFrames()
        {

            PAZPreviewModel model = DataContext as PAZPreviewModel;
            // In view mode no frame overlay is updated.
            if (model == null || model.IsViewMode)
            {
                return;
            }

            firstFrame.PAZ = model.Player.GetParameter(model.RangeStart);
            curFrame.PAZ = model.Player.GetParameter(model.VisiblePosition);
            lastFrame.PAZ = model.Player.GetParameter(model.RangeEnd);
            // Called only after the three PAZ values above are set, since it works on those same
            // frames.
            CalculateInnerGrabRects();
            staticFrame.PAZ = model.Player.GetParameter(model.VisiblePosition);
            staticFrame.InnerGrabRect = staticFrame.ScreenRect;
        }

        void CalculateInnerGrabRects()
        {
            PAZPreviewModel model = DataContext as PAZPreviewModel;
            if (model == null)
                return;
            // The frame at the visible position is passed first: firstFrame on the range start,
            // lastFrame on the range end, otherwise curFrame. The other two frames follow.
            if (model.VisiblePosition == model.RangeStart)
                InnerGrabCalculator.CalculateInnerGrabRects(firstFrame, lastFrame, curFrame);
            else if (model.VisiblePosition == model.RangeEnd)
                InnerGrabCalculator.CalculateInnerGrabRects(lastFrame, firstFrame, curFrame);
            else
                InnerGrabCalculator.CalculateInnerGrabRects(curFrame, lastFrame, firstFrame);
        }



        void userControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RefreshFrames();
            PAZPreviewModel model = DataContext as PAZPreviewModel;
            if (model == null)
                return;
            // Standard formats fit a 640x480 box and others a 16:9 box, scaled by the smaller
            // ratio. For example, content of 800x450 with 4:3 gives ratios 1.25 and 0.9375, so the
            // canvas becomes 600x450; with 16:9 both ratios are 50, giving 800x450.
            bool isStandard = Braveren.NGStudio.JohanssonTools.VideoFormatPresets.IsStandard(model.VideoFormat);
            double width = isStandard ? 640 : 16;
            double height = isStandard ? 480 : 9;
            double ratio1 = content.ActualWidth / width;
            double ratio2 = content.ActualHeight / height;
            double ratio = Math.Min(ratio1, ratio2);
            TheCanvas.Width = width * ratio;
            TheCanvas.Height = height * ratio;
            // 按比例显示画面
            CalcImageFrame();
        }

        //model zoom size  
        private double GetZoomSize(double inZoom)
        {
             // Maps the zoom parameter to a scale factor, where 0 gives 1. A zoom of 50 gives
             // 100/54.5, about 1.835, and -50 gives 100/155, about 0.645.
             if (inZoom >= 0)
                 return 100.0 / (100 - (inZoom * 0.91));
             else
                 return 100.0 / ((-inZoom) * 1.1 + 100);
        }

        //zoom area size 还原为图像大小和位置
        void CalcImageFrame()
        {

            //calc image position
            PAZPreviewModel model = DataContext as PAZPreviewModel;
            // Returns early until layout has given the control a size.
            if (model == null || ActualWidth == 0 || ActualHeight == 0)
                return;

            double cw = TheCanvas.Width;
            double ch = TheCanvas.Height;

            PAZParameter p = model.Player.GetParameter(model.VisiblePosition);
            //如果是视频，则旋转角度为0
            if (model.IsVideo || !model.IsViewMode)
            {
                // In video or edit mode the image is shown untransformed, with position, zoom and
                // rotation cleared on the fetched parameter.
                p.PositionX = 0;
                p.PositionY = 0;
                p.Zoom = 0;
                p.Rotation = 0;
            }
            else
            {
                // Only in picture view mode is the rotation published through RotationAngle.
                _ratationAngle = p.Rotation;
                OnPropertyChanged("RotationAngle");
            }

            double x = p.PositionX;
            // PositionY is negated before use, because canvas Y grows downward.
            double y = -p.PositionY;
            double zoom = GetZoomSize(p.Zoom);
            double rotation = p.Rotation;

            // The offset is turned into zoomed canvas pixels, rotated by the angle in radians,
            // then turned back into percentages, so the pan follows the rotated image.
            Point center = new Point(-x / 100 * cw * zoom, -y / 100 * ch * zoom);
            center = SequenceHelper.RotationPoint(center, rotation / 180 * Math.PI);
            x = -center.X * 100 / cw / zoom;
            y = -center.Y * 100 / ch / zoom;

            Size container = new Size(cw, ch);
            // The image is scaled from the canvas size, centred, then shifted by the offset. For
            // example, an 800-wide canvas with zoom factor 1 and x of 10 gives a width of 800 and
            // a left of 400 − 400 + 80 = 80.
            Size size = new Size(container.Width * zoom, container.Height * zoom);
            Point image = new Point(cw / 2, ch / 2);
            image.Offset(-size.Width / 2, -size.Height / 2);
            image.Offset(x / 100 * cw * zoom, y / 100 * ch * zoom);

            TheImage.Width = size.Width;
            TheImage.Height = size.Height;
            Canvas.SetLeft(TheImage, image.X);
            Canvas.SetTop(TheImage, image.Y);
        }

        //更新图片的角度，作为图片旋转的动画关键值
        double _ratationAngle;
        /// <summary>
        /// Read-only; CalcImageFrame sets the backing field and raises the change notification.
        /// </summary>
        public double RotationAngle
        {
            get
            {
                return _ratationAngle;
            }
        }

        void content_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            PAZPreviewModel model = DataContext as PAZPreviewModel;
            // Content resizes are ignored in view mode.
            if (model != null && !model.IsViewMode)
            {
                RefreshFrames();
                CalcImageFrame();
            }
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
