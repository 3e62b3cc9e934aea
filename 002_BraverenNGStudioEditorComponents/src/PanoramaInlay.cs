/*
 * A WPF grid that shows panorama frames for one player, either as the interactive view (drag pans,
 * wheel zooms) or as an overview carrying a ViewFinder overlay. While loaded, it pulls the
 * player's current InlaySample on every WPF render for its mode. It copies the sample's pixels
 * into an IopBitmap shown by an Image, and keeps the sample until a newer one replaces it. Two
 * inlays are linked through Parent and Child: the view-mode inlay sends angle changes to
 * Parent.UpdateView, which renders into the Child's bitmap, and the overview forwards wheel events
 * to its Child. While the player is paused, pans and zooms go through the player's
 * StartPan/AddPan/EndPan and StartZoom/AddZoom/EndZoom calls instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media;
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class PanoramaInlay : Grid
    {
        public Image mWPFImage;
        /// <summary>
        /// Starts as a 1x1 black placeholder. It is refilled by each rendered frame and, on a
        /// Child, by its Parent's UpdateView.
        /// </summary>
        public IopBitmap mIopBitmap;
        /// <summary>
        /// The last sample displayed. This inlay owns it and releases it when a newer sample
        /// replaces it. It supplies the current pan, tilt and fov, and the GetView output.
        /// </summary>
        InlaySample mLastSample = null;
        /// <summary>
        /// RenderingTime of the last frame processed. A Rendering callback carrying the same time
        /// is skipped.
        /// </summary>
        TimeSpan mLastWPFRender;
        /// <summary>
        /// True for the interactive view. It also selects which side's sample InlayConnector
        /// returns.
        /// </summary>
        bool mViewMode;

        public PanoramaInlay Parent { get; set; }

        public PanoramaInlay Child { get; set; }

        PanoramaPlayer mPlayer;
        PanoramaAngle mAngle = new PanoramaAngle();

        /// <summary>
        /// True from left-button down until button up.
        /// </summary>
        bool mPanning = false;
        /// <summary>
        /// True from the first wheel notch until the end-of-zoom timer fires.
        /// </summary>
        bool mZooming = false;
        /// <summary>
        /// Records whether a drag actually changed the angle, so button up only pushes a final view
        /// when it did.
        /// </summary>
        bool mMouseMoved = false;
        DispatcherTimer mPanTimer;
        DispatcherTimer mZoomTimer;
        DispatcherTimer mZoomEndTimer;
        /// <summary>
        /// Last mouse position in image coordinates, used as the base for the next drag delta.
        /// </summary>
        Point mPosition;
        ViewFinder mFinder;
        public PanoramaInlay(PanoramaPlayer player, bool bViewMode)
        {
            mViewMode = bViewMode;
            mPlayer = player;

            this.UseLayoutRounding = true;
            this.SnapsToDevicePixels = true;
            
            CreateWPFInlay();

            this.Children.Add(mWPFImage);
            this.Loaded += new RoutedEventHandler(PanoramaInlay_Loaded);
            this.Unloaded += new RoutedEventHandler(PanoramaInlay_Unloaded);
            
            // Only the interactive view handles dragging. The overview only forwards the wheel and
            // carries the finder.
            if (bViewMode)
            {
                mWPFImage.MouseLeftButtonDown += new MouseButtonEventHandler(mWPFImage_MouseLeftButtonDown);
                mWPFImage.MouseLeftButtonUp += new MouseButtonEventHandler(mWPFImage_MouseLeftButtonUp);
                mWPFImage.MouseWheel += new MouseWheelEventHandler(mWPFImage_MouseWheel);
                mWPFImage.MouseMove += new MouseEventHandler(mWPFImage_MouseMove);
            }
            else
            {
                mFinder = new ViewFinder(mPlayer, this);
                // ActualWidth and ActualHeight are still zero before layout, so the SizeChanged
                // handler keeps the finder matched to the image afterwards.
                mFinder.Width = mWPFImage.ActualWidth;
                mFinder.Height = mWPFImage.ActualHeight;
                mFinder.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                mFinder.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                this.Children.Add(mFinder);
                mWPFImage.SizeChanged += new SizeChangedEventHandler(mWPFImage_SizeChanged);
                mWPFImage.MouseWheel += new MouseWheelEventHandler(mWPFImage_MouseWheel);
            }

        }

        void mWPFImage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            mFinder.Width = mWPFImage.ActualWidth;
            mFinder.Height = mWPFImage.ActualHeight;
        }

        /// <summary>
        /// Applies the angle to the last sample and renders that view into the Child's bitmap. Any
        /// exception from the copy is caught and ignored, and the bitmap is invalidated anyway.
        /// Nothing happens before the first sample arrives.
        /// </summary>
        public void UpdateView(PanoramaAngle angle)
        {
            if (mLastSample == null)
                return;

            mLastSample.SetView(angle);

            // Sets the buffer from our image sample to our custom IDirectInputSample into IopBitmapBuffer
            try
            {
                mLastSample.GetView(mPlayer.ID, Child.mIopBitmap.RawData);

            }
            catch { }


            Child.mIopBitmap.IoBitmap.Invalidate();
            if (mFinder != null)
                mFinder.Angle = angle;
        }
        /// <summary>
        /// Each component passed as exactly 0 is replaced by the sample's current value and written
        /// back through ref. For example, (0, 10, 0) with a current pan of 45 and fov of 90 becomes
        /// (45, 10, 90). An exact 0 therefore always means "keep current".
        /// </summary>
        public void UpdateNewView(ref PanoramaAngle angle)
        {
            if (mLastSample == null)
                return;

           
            if (angle.Pan == 0.0)
            {
                angle.Pan = mLastSample.GetPan();
            }
            if (angle.Tilt == 0.0)
            {
                angle.Tilt = mLastSample.GetTilt();
            }
            if (angle.Fov == 0.0)
            {
                angle.Fov = mLastSample.GetFov();
            }
            mLastSample.SetView(angle);

            if (mFinder != null)
                mFinder.Angle = angle;

            int width = mLastSample.GetWidth();
            int height = mLastSample.GetHeight();

            if (Child.mIopBitmap != null)
            {
                // A 1x1 Child bitmap is still the placeholder from InitIopBitmap, so nothing is
                // copied until a real frame has sized it.
                if (Child.mIopBitmap.Width == 1 || Child.mIopBitmap.Height == 1)
                    return;
            }
            
            // Sets the buffer from our image sample to our custom IDirectInputSample into IopBitmapBuffer
            try
            {
            mLastSample.GetView(mPlayer.ID, Child.mIopBitmap.RawData);

            }
            catch { }
            Child.mIopBitmap.IoBitmap.Invalidate();
        }

        /// <summary>
        /// Stores the angle and pushes it to both the sample and the player. Nothing happens until
        /// a sample exists.
        /// </summary>
        public void SetView(PanoramaAngle angle)
        {
            if (mLastSample == null)
                return;
            
            mAngle = angle;
            mLastSample.SetView(mAngle);

            
            mPlayer.SetView(mAngle);
          
        }

        void mWPFImage_MouseMove(object sender, MouseEventArgs e)
        {
            // Live dragging happens only while playing and linked to a Parent. While paused, the
            // pan timer reads the mouse itself.
            if( !mPanning || (mPlayer.State == PanoramaStates.Paused)||(Parent==null) )
                return;
            
            Point mousePosition = Mouse.GetPosition(mWPFImage);

            //Reversed moving otherwise it will move the target
            double pan = (mousePosition.X - mPosition.X) * 0.5;
            // Half a degree per pixel. For example, a drag 20 px right and 10 px up gives pan 10
            // and tilt 5, both then subtracted from the angle.
            double tilt = (mPosition.Y - mousePosition.Y) * 0.5;

            //Check small movements
            if (Math.Abs(pan) < 0.1 && Math.Abs(tilt) < 0.1)
                return;

            mAngle.Pan -= pan;
            mAngle.Tilt -= tilt;

            // Wraps back into -180..180. For example, a pan of 178 with a further -5 step reaches
            // 183 and becomes -177.
            if (mAngle.Pan > 180.0)
                mAngle.Pan -= 360.0;
            else if (mAngle.Pan < -180.0)
                mAngle.Pan += 360.0;

            if (mAngle.Tilt > 180.0)
                mAngle.Tilt -= 360.0;
            else if (mAngle.Tilt < -180.0)
                mAngle.Tilt += 360.0;

            mPosition = mousePosition;
            mMouseMoved = true;
        }


        void mWPFImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            // Presses are ignored while the player is seeking.
            if (mPlayer.State == PanoramaStates.Seeking)
                return;

            mPanning = true;
            // Capturing the mouse keeps move and button-up events coming even when the pointer
            // leaves the image.
            mWPFImage.CaptureMouse();
            mPosition = Mouse.GetPosition(mWPFImage);


            int panFreaquency = 0;
            // At 25 fps the paused interval is (int)(40 + 1) = 41 ms. Playing uses a fixed 34 ms.
            if (mPlayer.State == PanoramaStates.Paused)
            {
                //Set a slightly larger interval than one frame.
                panFreaquency = (int)((1000.0 / mPlayer.FrameRate) + 1.0);

                mPlayer.StartPan();
            }
            else
            {
                panFreaquency = 34;
            }

                if (mLastSample != null)
                {
                    mMouseMoved = false;

                    // Seeding from the displayed sample makes a drag continue from the current
                    // view rather than a stale angle.
                    mAngle.Pan = mLastSample.GetPan();
                    mAngle.Tilt = mLastSample.GetTilt();
                    mAngle.Fov = mLastSample.GetFov();
                }//End null check

                // A new timer is created on each press, and button up stops it.
                mPanTimer = new DispatcherTimer();
                mPanTimer.Interval = new TimeSpan(0, 0, 0, 0, panFreaquency);
                mPanTimer.Tick += new EventHandler(mPanTimer_Tick);
                mPanTimer.Start();
            

        }

        void mWPFImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!mPanning)
                return;

            // Paused panning ends through the player, while playing panning gets one final view
            // only if the mouse actually moved. In both cases, key frames and the editor are
            // updated only here.
            mPanTimer.Stop();

            if (mPlayer.State == PanoramaStates.Paused)
            {
                mPlayer.EndPan();
            }
            else
            {

                if (mLastSample != null && mMouseMoved)
                {
                    //Last update.
                    mLastSample.SetView(mAngle);
                    mPlayer.SetView(mAngle);
                    
                }
            }
            //only after mouse up the effect should be stored
            mPlayer.UpdateKeyFrames(false, false);
            mPlayer.UpdateEditor();
            mWPFImage.ReleaseMouseCapture();
            mPanning = false;
        }

        public void mWPFImage_MouseWheel(object sender, MouseWheelEventArgs e)
        {

            // Ignored while seeking or during a drag. The overview hands the event to its Child,
            // which owns the zoom state.
            if (mPlayer.State == PanoramaStates.Seeking)
                return;

            if (mPanning)
                return;

            if (Child != null)
            {
                
                Child.mWPFImage_MouseWheel(sender, e);
                return;
            }

            // The first notch starts both timers. Later notches only restart the 500 ms end timer,
            // so zooming ends 500 ms after the last notch.
            if (!mZooming)
            {
                int zoomFreaquency = 0;
                if (mPlayer.State == PanoramaStates.Paused)
                {
                    //Set a slightly larger interval than one frame.
                    zoomFreaquency = (int)((1000.0 / mPlayer.FrameRate) + 1.0);

                    mPlayer.StartZoom();
                }
                else
                {
                    zoomFreaquency = 34;
                }

                // Zoom starts from the displayed view's pan, tilt and fov.
                if (mLastSample != null)
                {
                    mAngle.Pan = mLastSample.GetPan();
                    mAngle.Tilt = mLastSample.GetTilt();
                    mAngle.Fov = mLastSample.GetFov();
                }//End null check

                mZoomTimer = new DispatcherTimer();
                mZoomTimer.Interval = new TimeSpan(0, 0, 0, 0, zoomFreaquency);
                mZoomTimer.Tick += new EventHandler(mZoomTimer_Tick);
                mZoomTimer.Start();
     

                // Create zoom final update timer
                mZoomEndTimer = new DispatcherTimer();
                mZoomEndTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                mZoomEndTimer.Tick += new EventHandler(mZoomEndTimer_Tick);
                mZoomEndTimer.Start();

                mZooming = true;
            }
            else
            {
                //Restart zoom timer.
                mZoomEndTimer.Stop();
                mZoomEndTimer.Start();
            }

            // Each notch changes fov by 3 percent. Scrolling up from 90 gives 87.38, down gives
            // 92.7, and the result is then clamped to 30..165.
            if (e.Delta > 0)
                mAngle.Fov /= 1.03;
            else
                mAngle.Fov *= 1.030;

            // Clip the values
            if (mAngle.Fov > 165.0)
                mAngle.Fov = 165.0;
            else if (mAngle.Fov < 30.0)
                mAngle.Fov = 30.0;
        }


        /// <summary>
        /// While paused, the fov is sent to the player. Otherwise the Parent renders the new view
        /// and the angle is pushed to the sample and the player.
        /// </summary>
        void mZoomTimer_Tick(object sender, EventArgs e)
        {
            
            if (mPlayer.State == PanoramaStates.Paused)
            {
                //Paused state and timer ticked.
                mPlayer.AddZoom(mAngle.Fov);
            }
            else
            {
                if (mLastSample != null)
                {
                    Parent.UpdateView(mAngle);

                    mLastSample.SetView(mAngle);
                    mPlayer.SetView(mAngle);                    
                }
            }
        }

        /// <summary>
        /// Runs once the wheel has been idle for 500 ms. It ends a paused zoom, stops both timers,
        /// writes key frames and clears mZooming so the next notch starts a new zoom.
        /// </summary>
        void mZoomEndTimer_Tick(object sender, EventArgs e)
        {
            if (mPlayer.State == PanoramaStates.Paused)
            {
                //Extra update.
                mPlayer.EndZoom();
            }

            mZoomTimer.Stop();
            mZoomEndTimer.Stop();

            mPlayer.UpdateKeyFrames(false, false);

            mZooming = false;
        }

        /// <summary>
        /// Drives paused panning from the mouse position, and playing panning by asking the Parent
        /// to render the angle kept by the move handler.
        /// </summary>
        void mPanTimer_Tick(object sender, EventArgs e)
        {
            if (!mPanning)
                return;

            if (mPlayer.State == PanoramaStates.Paused)
            {
                //When we are paused we use use Mouse.GetPosition directly to get the full mouse movement even after mouse up
                Point mousePosition = Mouse.GetPosition(mWPFImage);
                //Reversed moving otherwise it will move the target
                mAngle.Pan -= (mousePosition.X - mPosition.X) * 0.5;
                mAngle.Tilt -= (mPosition.Y - mousePosition.Y) * 0.5;
                if (mAngle.Pan > 180.0)
                    mAngle.Pan -= 360.0;
                else if (mAngle.Pan < -180.0)
                    mAngle.Pan += 360.0;

                if (mAngle.Tilt > 180.0)
                    mAngle.Tilt -= 360.0;
                else if (mAngle.Tilt < -180.0)
                    mAngle.Tilt += 360.0;

                //Paused state and timer ticked.
                mPlayer.AddPan(mAngle.Pan, mAngle.Tilt);

                // Advancing the base point makes the next tick apply only new movement.
                mPosition = mousePosition;
            }
            else
            {
                // Parent should be active if Player is not in Paused -mode.
                if (Parent != null)
                    Parent.UpdateView(mAngle);
            }
        }

  
        /// <summary>
        /// Sets the field of view while keeping the displayed pan and tilt. It needs both a Parent
        /// and a sample.
        /// </summary>
        public void Zoom(double fov)
        {
            if (Parent == null || mLastSample == null)
                return;
            mAngle.Pan = mLastSample.GetPan();
            mAngle.Tilt = mLastSample.GetTilt();
            mAngle.Fov = fov;

            if (mPlayer.State == PanoramaStates.Paused)
            {
                mPlayer.SetView(mAngle);
            }
            else
            {
                Parent.UpdateView(mAngle);
                mLastSample.SetView(mAngle);
                mPlayer.SetView(mAngle);                
            }
        }

        public FrameworkElement UIElement
        {
            get
            {
                return this;
            }
        }


        void PanoramaInlay_Loaded(object sender, RoutedEventArgs e)
        {
            // The runtime's PauseBR stays on while this inlay is loaded, and Unloaded turns it off
            // again.
            IRuntime runtime = Braveren.AppFramework.PublicInterface.Get<IRuntime>();
            if (runtime != null)
                runtime.PauseBR(true);

            CompositionTarget.Rendering += CompositionTarget_Rendering;
        }

        void PanoramaInlay_Unloaded(object sender, RoutedEventArgs e)
        {
            // The render hook is removed before the player is paused, so no frame is read after
            // unloading.
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
            mPlayer.Pause();

            IRuntime runtime = Braveren.AppFramework.PublicInterface.Get<IRuntime>();
            if (runtime != null)
                runtime.PauseBR(false);
        }
        void CreateWPFInlay()
        {
            mWPFImage = new Image();
            mWPFImage.SnapsToDevicePixels = true;
            mWPFImage.UseLayoutRounding = true;
            mWPFImage.Stretch = Stretch.Uniform;

            this.InitIopBitmap();

        }

        /// <summary>
        /// Disposes any previous bitmap and shows a single black pixel until real frames arrive. A
        /// failure writing that pixel is ignored.
        /// </summary>
        public unsafe void InitIopBitmap()
        {
            if (mIopBitmap != null)
                mIopBitmap.Dispose();

            mIopBitmap = new IopBitmap(1, 1, true);

            // Black 
            try
            {
                uint* pixel = (uint*)mIopBitmap.RawData.ToPointer();
                *pixel = 0;
            }
            catch { }
            mWPFImage.Source = mIopBitmap.IoBitmap;
            mIopBitmap.IoBitmap.Invalidate();
        }

        void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // A null argument falls back to a zero time.
            TimeSpan renderingTime = (e != null) ? ((System.Windows.Media.RenderingEventArgs)e).RenderingTime : new TimeSpan();
            if (mLastWPFRender == renderingTime)
                return;

            InlaySample mediaSample = InlayConnector.GetCurrentMediaSample(mPlayer.ID, mViewMode);
            if (mediaSample == null)
                return;

            //Force release other side since if one is not loaded
            if (mViewMode)
            {
                // An unloaded partner has no Rendering handler and reads nothing, so its side's
                // pending sample is released here.
                if ( (Parent != null) &&(!Parent.IsLoaded) )
                {
                    InlaySample viewerMediaSample = InlayConnector.GetCurrentMediaSample(mPlayer.ID, !mViewMode);
                    if (viewerMediaSample != null)
                        viewerMediaSample.Release();
                }
            }
            else
            {
                if ((Child != null) && (!Child.IsLoaded))
                {
                    InlaySample viewerMediaSample = InlayConnector.GetCurrentMediaSample(mPlayer.ID, !mViewMode);
                    if (viewerMediaSample != null)
                        viewerMediaSample.Release();
                }
            }

            // Get some info about the media we're carrying
            int width = mediaSample.GetWidth();
            int height = mediaSample.GetHeight();

            // A zero-sized sample carries no media. Outside a seek, a paused player rewinds and a
            // playing one stops, while during a seek the player stops. The sample is then released
            // and the previous one is kept.
            if (width == 0 || height == 0)
            {
                bool seek = mediaSample.GetSeek();
                if (!seek)
                {
                    if (mPlayer.State == PanoramaStates.Paused)
                        mPlayer.Rewind();
                    else 
                        mPlayer.Stop();
                }
                else
                {
                    mPlayer.Stop();
                }

                // No valid media. Skip this sample.
                mediaSample.Release();
                return;
            }

            if (mIopBitmap != null)
            {
                //There was a InlayPlay right-left-left-right as <UIElement, Image, DirectXImage UIElement,  DirectXImage UIElement Image>
                //This cause Direct3DHead error dureing WPF instabilities.
                if ((mWPFImage.Source != mIopBitmap.IoBitmap) || (mIopBitmap.Width != width) || (mIopBitmap.Height != height))
                {
                    mIopBitmap.Dispose();
                    mIopBitmap = null;
                }
            }


            // Create IopBitmap instance if NULL
            if (mIopBitmap == null)
            {
                mIopBitmap = new IopBitmap(width, height, false);
                mWPFImage.Source = mIopBitmap.IoBitmap;
            }


            // Sets the buffer from our image sample to our custom IDirectInputSample into IopBitmapBuffer
            try
            {
                // Any exception from the copy is caught and ignored, and the bitmap is still
                // invalidated.
                mediaSample.ReadBuffer(mIopBitmap.RawData);
            }
            catch { }
            // Calls the Image to Invalidate so it knows it needs to update
            mIopBitmap.IoBitmap.Invalidate();

            if (mFinder != null)
                mFinder.Angle = new PanoramaAngle(mediaSample.GetPan(), mediaSample.GetTilt(), mediaSample.GetFov());

            // Only the interactive view reports its field of view back to the player.
            if (mViewMode)
                mPlayer.UpdateFov(mediaSample.GetFov());

            // While paused, the player's position follows the displayed sample's time.
            if (mPlayer.State == PanoramaStates.Paused)
                mPlayer.Position = mediaSample.GetTime(); 

            mLastWPFRender = renderingTime;

            // Release our previous IDirectXInputSample if there was one
            if (mLastSample != null)
                mLastSample.Release();

            mLastSample = mediaSample;
        }

        /// <summary>
        /// Only has an effect on the overview, which is the only mode that creates a finder.
        /// </summary>
        public void CountDownStart()
        {
            if (mFinder != null)
                mFinder.CountDownStart();
        }
    }

   
}
