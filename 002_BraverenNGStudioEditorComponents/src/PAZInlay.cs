/*
 * Displays frames from a PAZPlayer in an Image, pulling the current PAZSample from PAZConnector on
 * every CompositionTarget.Rendering callback and copying it into an IopBitmap. In view mode,
 * left-drag pans and the wheel zooms by editing a shared PAZParameter. Otherwise a PAZViewFinder
 * overlay is added, whose Zoom event reuses the wheel handler. Instances are linked through Parent
 * and Child. A wheel on an instance with a Child is passed to the child, and the child's timers
 * call Parent.UpdateView, which renders the parent's last sample with the new parameter into the
 * child's bitmap. While the player is stopped, gestures go through the player's
 * StartPan/AddPan/EndPan and StartZoom/AddZoom/EndZoom; otherwise the parameter is applied with
 * SetView.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using Braveren.NGStudio.Api.AssetMediaEngine;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class PAZInlay : Grid
    {
        #region UI Controls

        /// <summary>
        /// Public so that a parent instance's UpdateView can replace and write into its child's
        /// bitmap and image source.
        /// </summary>
        public Image mWPFImage;
        public Braveren.AppFramework.WPF.IopBitmap mIopBitmap;
        /// <summary>
        /// The most recent rendered sample. It is held until the next frame replaces it or Close
        /// releases it. UpdateView renders from it, and gestures read their starting position and
        /// zoom from it.
        /// </summary>
        public PAZSample mLastSample;
        public PAZInlay Parent { get; set; }
        public PAZInlay Child { get; set; }

        #endregion

        #region Private members

        /// <summary>
        /// Working pan/zoom state. The handlers clamp PositionX, PositionY and Zoom to [-100, 100].
        /// </summary>
        private PAZParameter mPAZ = new PAZParameter();
        /// <summary>
        /// RenderingTime of the last frame fully processed, used to skip callbacks that report the
        /// same time.
        /// </summary>
        private TimeSpan mLastWPFRender = new TimeSpan();

        /// <summary>
        /// Selects which sample GetCurrentMediaSample returns, and whether the mouse handlers or
        /// the viewfinder are wired up.
        /// </summary>
        private bool mViewMode;
        private PAZPlayer mPlayer;

        private bool mPanning;
        private bool mZooming;
        private bool mMouseMoved;

        private DispatcherTimer mPanTimer;
        private DispatcherTimer mZoomTimer;
        private DispatcherTimer mZoomEndTimer;
        /// <summary>
        /// Last mouse position in image coordinates; each pan delta is measured from it.
        /// </summary>
        private Point mPosition;
        /// <summary>
        /// Time of the latest wheel step. While the player is running, the zoom timer applies the
        /// view only after 500 ms without a new step.
        /// </summary>
        private DateTime _lastZoomTime = DateTime.MinValue;

        private PAZViewFinder mFinder;

        #endregion

        #region PAZInlay Members

        public PAZInlay(PAZPlayer player, bool bViewMode)
        {
            this.mViewMode = bViewMode;
            this.mPlayer = player;
            this.UseLayoutRounding = true;
            this.SnapsToDevicePixels = true;
            
            // The image gets a 1x1 placeholder bitmap before it is added.
            CreateWPFInlay();

            Children.Add(mWPFImage);

            this.Loaded += new RoutedEventHandler(PAZInlay_Loaded);
            this.Unloaded += new RoutedEventHandler(PAZInlay_Unloaded);

            if (bViewMode)
            {
                mWPFImage.MouseLeftButtonDown += new MouseButtonEventHandler(mWPFImage_MouseLeftButtonDown);
                mWPFImage.MouseLeftButtonUp += new MouseButtonEventHandler(mWPFImage_MouseLeftButtonUp);
                mWPFImage.MouseWheel += new MouseWheelEventHandler(mWPFImage_MouseWheel);
                mWPFImage.MouseMove += new MouseEventHandler(mWPFImage_MouseMove);
            }
            else
            {
                // Added after the image, so it sits above it in the Grid. ActualWidth and
                // ActualHeight are still 0 before layout, so its size is corrected later by the
                // SizeChanged handler.
                mFinder = new PAZViewFinder(mPlayer, this);
                mFinder.Width = mWPFImage.ActualWidth;
                mFinder.Height = mWPFImage.ActualHeight;
                mFinder.VerticalAlignment = VerticalAlignment.Center;
                mFinder.HorizontalAlignment = HorizontalAlignment.Center;
                mFinder.Zoom += new MouseWheelEventHandler(mWPFImage_MouseWheel);
                Children.Add(mFinder);

                mWPFImage.SizeChanged += new SizeChangedEventHandler(mWPFImage_SizeChanged);
            }
        }

        /// <summary>
        /// 改变图像大小的时候需要改变framefinder的大小，为的是显示效果更好
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void mWPFImage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            mFinder.Width = mWPFImage.ActualWidth;
            mFinder.Height = mWPFImage.ActualHeight;
        }

        /// <summary>
        /// 通过传入的参数重新刷新视图
        /// </summary>
        /// <param name="param"></param>
        public void UpdateView(PAZParameter param)
        {
            // Applies param to this instance's last sample and renders the result into the Child's
            // bitmap, recreating that bitmap when its size differs from the sample's. Exceptions
            // from GetView are swallowed, and the bitmap is invalidated either way.
            if (mLastSample == null || Child == null) return;

            mLastSample.SetView(param);

            int w = mLastSample.GetWidth(), h = mLastSample.GetHeight();
            if (w == 0 || h == 0) return;

            if (Child.mIopBitmap.Height != h || Child.mIopBitmap.Width != w)
            {
                Child.mIopBitmap.Dispose();
                Child.mIopBitmap = null;
            }

            if (Child.mIopBitmap == null)
            {
                Child.mIopBitmap = new Braveren.AppFramework.WPF.IopBitmap(w, h, true);
                Child.mWPFImage.Source = Child.mIopBitmap.IoBitmap;
            }


            try
            {
                mLastSample.GetView(mPlayer.ID, Child.mIopBitmap.RawData);
            }
            catch { }
             
            Child.mIopBitmap.IoBitmap.Invalidate();

            if (mFinder != null) mFinder.PAZ = param;
        }


        /// <summary>
        /// 设置Sample (GetwpfImage) 的视图
        /// </summary>
        /// <param name="angle"></param>
        public void SetView(PAZParameter angle)
        {
            // Does nothing until a sample has been rendered. The given parameter becomes the
            // working state, and both the sample and the player receive it.
            if (mLastSample != null)
            {
                mPAZ = angle;
                mLastSample.SetView(mPAZ);
                mPlayer.SetView(mPAZ);
            }
        }


        /// <summary>
        /// 视图滑动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mWPFImage_MouseMove(object sender, MouseEventArgs e)
        {
            // Used only while the player is not stopped; the pan timer covers the stopped case.
            // Movement is converted to percent of the image size, with Y inverted so that an
            // upward drag is positive. For example, on a 400-pixel-wide image a 40-pixel move to
            // the right gives x = 10, so PositionX grows by 10.
            if (!mPanning || mPlayer.State == PAZStates.Stopped || Parent == null) return;

            Point p = Mouse.GetPosition(mWPFImage);
            double x = (p.X - mPosition.X) / mWPFImage.ActualWidth * 100;
            double y = (mPosition.Y - p.Y) / mWPFImage.ActualHeight * 100;
            // Moves under 0.1 percent on both axes leave mPosition unchanged, so small moves
            // accumulate until they pass the threshold.
            if (Math.Abs(x) < 0.1 && Math.Abs(y) < 0.1)
            {
                return;
            }
            mPAZ.PositionX += x;
            mPAZ.PositionY += y;


            if (mPAZ.PositionX > 100)
                mPAZ.PositionX = 100;
            else if (mPAZ.PositionX < -100)
                mPAZ.PositionX = -100;

            if (mPAZ.PositionY > 100)
                mPAZ.PositionY = 100;
            else if (mPAZ.PositionY < -100)
                mPAZ.PositionY = -100;

            // The new baseline for the next delta.
            mPosition = p;
            mMouseMoved = true;
        }

        /// <summary>
        /// 左键按下移动鼠标改变视图位置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mWPFImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Ignored while seeking. When the player is stopped, the timer interval follows the
            // frame rate: at 25 fps it is 1000 / 25 + 1 = 41 ms, and the player enters pan mode.
            // Otherwise a fixed 34 ms is used. A new timer is created on each press.
            if (mPlayer.State == PAZStates.Seeking) return;

            mPanning = true;

            mWPFImage.CaptureMouse();

            mPosition = Mouse.GetPosition(mWPFImage);

            int interval = 0;

            if (mPlayer.State == PAZStates.Stopped)
            {
                interval = (int)(1000 / mPlayer.FrameRate) + 1;
                mPlayer.StartPan();
            }
            else interval = 34;


            // Starts the drag from the view currently shown, so the pan continues from it rather
            // than from stale state.
            if (mLastSample != null)
            {
                mMouseMoved = false;
                mPAZ.PositionX = mLastSample.GetPositionX();
                mPAZ.PositionY = mLastSample.GetPositionY();
                mPAZ.Zoom = mLastSample.GetZoom();
            }

            mPanTimer = new DispatcherTimer();
            mPanTimer.Interval = new TimeSpan(0, 0, 0, 0, interval);
            mPanTimer.Tick += new EventHandler(mPanTimer_Tick);
            mPanTimer.Start();
        }

        /// <summary>
        /// 松开左键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mWPFImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // When the player is stopped, pan mode is ended. Otherwise the final parameter is
            // applied only if a move was recorded, so a plain click does not reset the view.
            if (!mPanning) return;

            mPanTimer.Stop();

            if (mPlayer.State == PAZStates.Stopped)
            {
                mPlayer.EndPan();
            }
            else if (mLastSample != null && mMouseMoved == true)
            {
                mLastSample.SetView(mPAZ);
                mPlayer.SetView(mPAZ);               
            }

            mWPFImage.ReleaseMouseCapture();
            mPanning = false;
        }

        /// <summary>
        /// 鼠标滚轮 进行视图大小的改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void mWPFImage_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Ignored while seeking or panning. An instance with a Child passes the whole event to
            // it, so the child keeps the zoom state. The method is public so the viewfinder's Zoom
            // event can be routed here.
            if (mPlayer.State == PAZStates.Seeking || mPanning) return;

            if (Child != null)
            {
                Child.mWPFImage_MouseWheel(sender, e);
                return;
            }



            // The first wheel step of a gesture starts the zoom timer and the 500 ms end timer.
            // Later steps only restart the end timer, so a gesture ends 500 ms after its last
            // step.
            if (!mZooming)
            {
                int interval = 0;

                if (mPlayer.State == PAZStates.Stopped)
                {
                    interval = (int)(1000 / mPlayer.FrameRate) + 1;
                    mPlayer.StartZoom();
                }
                else interval = 34;

                if (mLastSample != null)
                {
                    mPAZ.PositionX = mLastSample.GetPositionX();
                    mPAZ.PositionY = mLastSample.GetPositionY();
                    mPAZ.Zoom = mLastSample.GetZoom();
                }

                mZoomTimer = new DispatcherTimer();
                mZoomTimer.Interval = new TimeSpan(0, 0, 0, 0, interval);
                mZoomTimer.Tick += new EventHandler(mZoomTimer_Tick);
                mZoomTimer.Start();

                mZoomEndTimer = new DispatcherTimer();
                mZoomEndTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                mZoomEndTimer.Tick += new EventHandler(mZoomEndTimer_Tick);
                mZoomEndTimer.Start();
                mZooming = true;
            }
            else
            {
                //采取新的方法：关掉原有计时器，开始一个新的
                mZoomEndTimer.Stop();
                mZoomEndTimer.Start();
            }
            _lastZoomTime = DateTime.Now;

            // Each step changes the zoom by one, whatever the size of Delta. For example, from 99
            // two upward steps give 100 and then 100 again.
            if (e.Delta > 0)
                mPAZ.Zoom++;
            else
                mPAZ.Zoom--;

            if (mPAZ.Zoom > 100)
                mPAZ.Zoom = 100;
            else if (mPAZ.Zoom < -100)
                mPAZ.Zoom = -100;


        }

        // 正在放大模式 放大模式 正在放大模式
        private void mZoomTimer_Tick(object sender, EventArgs e)
        {
            // When the player is stopped, each tick sends the current zoom value to the player.
            // Otherwise the view is applied to Parent, the sample and the player only after 500 ms
            // have passed since the last wheel step.
            if (mPlayer.State == PAZStates.Stopped)
            {
                mPlayer.AddZoom(mPAZ.Zoom);
            }
            else if (mLastSample != null)
            {
                if ((DateTime.Now - _lastZoomTime).TotalMilliseconds > 500)
                {
                    Parent.UpdateView(mPAZ);
                    mLastSample.SetView(mPAZ);
                    mPlayer.SetView(mPAZ);
                }
            }
        }

        // 停止放大模式
        private void mZoomEndTimer_Tick(object sender, EventArgs e)
        {
            // Applies the final zoom, stops both timers and clears mZooming, so the next wheel
            // step starts a new gesture.
            if (mPlayer.State == PAZStates.Stopped)
            {
                mPlayer.EndZoom();
            }
            else if (mLastSample != null)
            {
                Parent.UpdateView(mPAZ);
                mLastSample.SetView(mPAZ);
                mPlayer.SetView(mPAZ);
            }

            mZoomTimer.Stop();
            mZoomEndTimer.Stop();
            
            mZooming = false;
            
        }

        /// <summary>
        /// When the player is stopped, this tick computes the pan delta itself, clamps it and sends
        /// it with AddPan. When the player is running, the move handler updates mPAZ and this tick
        /// only renders it through Parent.UpdateView.
        /// </summary>
        private void mPanTimer_Tick(object sender, EventArgs e)
        {
            if (!mPanning) return;

            if (mPlayer.State == PAZStates.Stopped)
            {
                Point p = Mouse.GetPosition(mWPFImage);
                mPAZ.PositionX += (p.X - mPosition.X) / mWPFImage.ActualWidth * 100;
                mPAZ.PositionY += (mPosition.Y - p.Y) / mWPFImage.ActualHeight * 100;

                if (mPAZ.PositionX > 100)
                    mPAZ.PositionX = 100;
                else if (mPAZ.PositionX < -100)
                    mPAZ.PositionX = -100;

                if (mPAZ.PositionY > 100)
                    mPAZ.PositionY = 100;
                else if (mPAZ.PositionY < -100)
                    mPAZ.PositionY = -100;

                mPlayer.AddPan(mPAZ.PositionX, mPAZ.PositionY);

                mPosition = p;
            }
            else if (Parent != null)
            {
                Parent.UpdateView(mPAZ);
            }
        }


        public void Zoom(double zoom)
        {
            // Sets an absolute zoom and keeps the last sample's position. It needs both Parent and
            // a sample; when the player is stopped, only the player is updated.
            if (Parent == null || mLastSample == null) return;

            mPAZ.PositionX = mLastSample.GetPositionX();
            mPAZ.PositionY = mLastSample.GetPositionY();
            mPAZ.Zoom = zoom;

            if (mPlayer.State == PAZStates.Stopped)
            {
                mPlayer.SetView(mPAZ);
            }
            else
            {
                Parent.UpdateView(mPAZ);

                mLastSample.SetView(mPAZ);
                mPlayer.SetView(mPAZ);
            }
        }

        public FrameworkElement UIElement
        {
            get { return this; }
        }
     
        #endregion

        #region Events
        #region PAZInlay Members

        private void PAZInlay_Loaded(object sender, RoutedEventArgs e)
        {
            // Rendering is a static event, so this handler is removed on unload. Removing a new
            // delegate instance works because delegates compare equal by target and method.
            CompositionTarget.Rendering += new EventHandler(CompositionTarget_Rendering);
        }

        private void PAZInlay_Unloaded(object sender, RoutedEventArgs e)
        {
            CompositionTarget.Rendering -= new EventHandler(CompositionTarget_Rendering);
            // Unloading also pauses the player.
            mPlayer.Pause();
        }

        private void CreateWPFInlay()
        {
            mWPFImage = new Image();
            mWPFImage.SnapsToDevicePixels = true;
            mWPFImage.UseLayoutRounding = true;
            mWPFImage.Stretch = System.Windows.Media.Stretch.Uniform;

            InitIopBitmap();
        }

        public unsafe void InitIopBitmap()
        {
            // Replaces any existing bitmap with a 1x1 one whose single pixel is set to zero.
            // Failures while writing the pixel are swallowed.
            if (mIopBitmap != null)
                mIopBitmap.Dispose();

            mIopBitmap = new Braveren.AppFramework.WPF.IopBitmap(1, 1, true);
            try
            {
                uint* black = (uint*)(IntPtr)mIopBitmap.RawData;
                *black = 0;
            }
            catch { }


            mWPFImage.Source = mIopBitmap.IoBitmap;
            mIopBitmap.IoBitmap.Invalidate();
        }


        /// <summary>
        /// player ctrl close
        /// </summary>
        public void Close()
        {
            // Releases the held sample. A later Rendering callback may fetch and hold a new one.
            if (mLastSample != null)
                mLastSample.Release();

            mLastSample = null;
        }

        #endregion

        #region Rendering

        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // A null argument maps to a zero TimeSpan. A callback with the same RenderingTime as
            // the last processed frame is skipped.
            TimeSpan time = null == e ? new TimeSpan() : (e as RenderingEventArgs).RenderingTime;

            if (mLastWPFRender == time)
                return;

            PAZSample sample = PAZConnector.GetCurrentMediaSample(mPlayer.ID, mViewMode);            
            if (null == sample)
            {
                return;
            }
            // When the linked instance for the other mode is not loaded, that mode's current
            // sample is also fetched and released at once.
            if (mViewMode)
            {
                if ((Parent != null) && (!Parent.IsLoaded))
                {
                    PAZSample sample2 = PAZConnector.GetCurrentMediaSample(mPlayer.ID, !mViewMode);
                    if (sample2 != null)
                    {
                        sample2.Release();
                    }
                }
            }
            else if ((Child != null) && (!Child.IsLoaded))
            {
                PAZSample sample2 = PAZConnector.GetCurrentMediaSample(mPlayer.ID, !mViewMode);
                if (sample2 != null)
                {
                    sample2.Release();                    
                }
            }

            int w = sample.GetWidth(), h = sample.GetHeight();
            // A zero-size sample stops rendering for this callback. If the sample is not seeking
            // and the player is stopped, the player is rewound; otherwise it is stopped. The
            // sample is released, and mLastWPFRender is not updated.
            if (w == 0 || h == 0)
            {
                bool seek = sample.GetSeek();
                if (!seek && mPlayer.State == PAZStates.Stopped)
                    mPlayer.Rewind();
                else
                    mPlayer.Stop();

                sample.Release();
                return;
            }

            // When the player is stopped, both positions follow the sample's time. Otherwise
            // Position is copied from VisiblePosition.
            if (mPlayer.State == PAZStates.Stopped)
            {
                mPlayer.Position = sample.GetTime();
                mPlayer.VisiblePosition = sample.GetTime();
            }
            else
                mPlayer.Position = mPlayer.VisiblePosition;


            if (mIopBitmap != null)
            {
                // The bitmap is recreated when its size differs from the sample or when the image
                // source was replaced elsewhere.
                if (mWPFImage.Source != mIopBitmap.IoBitmap || mIopBitmap.Width != w || mIopBitmap.Height != h)
                {
                    mIopBitmap.Dispose();
                    mIopBitmap = null;
                }
            }

            if (mIopBitmap == null)
            {
                mIopBitmap = new Braveren.AppFramework.WPF.IopBitmap(w, h, false);
                mWPFImage.Source = mIopBitmap.IoBitmap;
            }

            try
            {
                // When Parent holds a sample, the player's parameter for the visible position is
                // applied before the buffer is read. Read failures are swallowed.
                if (Parent != null && Parent.mLastSample != null)
                {
                    PAZParameter p = mPlayer.GetParameter(mPlayer.VisiblePosition);
                    sample.SetView(p);
                }

                sample.ReadBuffer(mIopBitmap.RawData);
            }
            catch { }

            mIopBitmap.IoBitmap.Invalidate();

            // The viewfinder shows the zoom, position and rotation the sample actually carries.
            if (mFinder != null)
                mFinder.PAZ = new PAZParameter(sample.GetZoom(), sample.GetPositionX(), sample.GetPositionY(), sample.GetRotation());

            if (mViewMode) mPlayer.UpdateZoom(sample.GetZoom());
            mLastWPFRender = time;

            // The previous sample is released only after the new frame has been read, and the new
            // one is kept as mLastSample.
            if (mLastSample != null)
                mLastSample.Release();

            mLastSample = sample;
        }
#endregion

#endregion

    }
}
