/*
 * Builds preview images in three stages: user operations on the source, then preview scaling and
 * cropping, then the current operations on that preview. Callers set Source, the two operation
 * lists, scale and crop, then call TransformPreview or RenderBeforeImage and read ResultImage.
 * Each stage's output is kept in a field, so StartPoint lets TransformPreview skip earlier stages
 * and reuse the stored image. Non-geometric effects run as RTFx2Wrapper jobs and geometric ones
 * through GeometricProcessingHelper. An OutOfMemoryException halves the source and retries; other
 * exceptions are only logged.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Braveren.AppFramework;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    public class ImageViewer
    {
        /// <summary>
        /// The setters store value.Clone(), or a new empty list for null, and TransformPreview
        /// later edits these fields in place.
        /// </summary>
        private ImageOperations _UserOperations = new ImageOperations();
        private ImageOperations _CurrentOperations = new ImageOperations();
        /// <summary>
        /// The out-of-memory handlers replace this with a half-size version, so the reduction
        /// carries into later calls until Source is set again.
        /// </summary>
        private BitmapSource _source;
        /// <summary>
        /// Caches the user-operation stage; while it is null, TransformPreview rebuilds that stage
        /// whatever StartPoint says.
        /// </summary>
        private BitmapSource _UserImage;
        private ScaleTransform _scale = null;
        private System.Windows.Rect _PreviewCrop = new System.Windows.Rect(0,0,0,0);
        private BitmapSource _PreviewImage;
        private BitmapSource _ResultImage;


        /// <summary>
        /// TransformPreview reads this to pick its first stage and may move it back when a cache is
        /// missing; RenderBeforeImage overwrites it.
        /// </summary>
        public ImageViewerStartPoint StartPoint;
        public System.Windows.Rect TargetRect = Rect.Empty;
        public bool WantFinalClipping = true;
        public object Tag;
        /// <summary>
        /// Checked only on entry to the two render methods; setting it during a run does not stop
        /// that run.
        /// </summary>
        public bool Cancel;
    
        public BitmapSource Source
        { set { _source = value; } }

        public ImageOperations UserOperations
        { set { if (value == null) {_UserOperations = new ImageOperations();} else {_UserOperations = value.Clone();} } }

        public ImageOperations CurrentOperations
        { set { if (value == null) {_CurrentOperations = new ImageOperations();} else {_CurrentOperations = value.Clone();} } }

        public BitmapSource UserImage
        { 
            get { return _UserImage; }
            set { _UserImage = value; }
        }

        /// <summary>
        /// The transform is frozen on assignment so it can be read from another thread; assigning
        /// null throws when Freeze is called.
        /// </summary>
        public ScaleTransform PreviewScale
        { set { _scale = value; _scale.Freeze(); } }
        /// <summary>
        /// A zero Width turns cropping off, and the initial value is all zeros.
        /// </summary>
        public Rect PreviewCrop
        { set { _PreviewCrop = value; } }

        public BitmapSource PreviewImage
        {
            get { return _PreviewImage; }
            set { _PreviewImage = value; }
        } 

        public BitmapSource ResultImage
        { get { return _ResultImage; } }

        /// <summary>
        /// Produces the before image: the geometric part of the user operations, then preview scale
        /// and crop, copied into a new Bgr32 bitmap. It runs no RTFx effects and leaves _UserImage
        /// untouched.
        /// </summary>
        public void RenderBeforeImage()
        {
            ResDebug.wPrintf(RD.User, RD.PIMMessage, "ImageViewer.RenderBeforeImage in thread " + Thread.CurrentThread.ManagedThreadId + "\n");
            if (Cancel)
            {
                ResDebug.wPrintf(RD.User, RD.PIMMessage, "ImageViewer.RenderBeforeImage cancelled.\n");
                return;
            }

            BitmapSource targetImage = _source;
            // These forced values persist, so a later TransformPreview starts from the user stage
            // with final clipping on.
            StartPoint = ImageViewerStartPoint.StartAtUserOperations;
            WantFinalClipping = true;

            try {

            GeometricProcessingHelper ai;

            if (StartPoint == ImageViewerStartPoint.StartAtUserOperations)
            {
                ResDebug.wPrintf(RD.User, RD.PIMMessage, "ImageViewer.RenderBeforeImage: Apply geo \n");
                ai = new GeometricProcessingHelper(_UserOperations, new Size(targetImage.PixelWidth, targetImage.PixelHeight),WantFinalClipping);
                targetImage = ai.Apply(targetImage);
            }

            if (StartPoint <= ImageViewerStartPoint.StartAtPreviewScaling)
            {
                if (_scale != null)
                {
                    if (_scale.ScaleX != 1.0 || _scale.ScaleY != 1.0)
                    {
                        ResDebug.wPrintf(RD.User, RD.PIMMessage, "ImageViewer.RenderBeforeImage Preview Scale (" + (int)(_scale.ScaleX * 100) + "," + (int)(_scale.ScaleY * 100) + ")\n");
                        TransformedBitmap tbi = new TransformedBitmap(targetImage, _scale);
                        targetImage = tbi;
                    }
                }
                if (_PreviewCrop.Width != 0)
                {
                    ResDebug.wPrintf(RD.User, RD.PIMMessage, "ImageViewer.RenderBeforeImage Preview Crop (" + _PreviewCrop.X + "," + _PreviewCrop.Y + "," + _PreviewCrop.Width + "," + _PreviewCrop.Height + ")\n");
                    Int32Rect or = new Int32Rect((int)_PreviewCrop.X, (int)_PreviewCrop.Y, (int)_PreviewCrop.Width, (int)_PreviewCrop.Height);
                    // Width and height are clamped to the image. For an 800x600 image, crop
                    // (700,500,200,200) becomes (700,500,100,100).
                    if (or.Width + or.X > targetImage.PixelWidth) or.Width = targetImage.PixelWidth - or.X;
                    if (or.Height + or.Y > targetImage.PixelHeight) or.Height = targetImage.PixelHeight - or.Y;
                    CroppedBitmap cbi = new CroppedBitmap(targetImage, or);
                    targetImage = cbi;
                }
               
                _PreviewImage = targetImage;
                _PreviewImage.Freeze();
            }
            
            targetImage = _PreviewImage;
            ResDebug.wPrintf(RD.User, RD.PIMMessage, "ImageViewer.RenderBeforeImage Copy result\n");
			// The stride is 4 bytes per pixel, matching Bgr32. A 640x480 image gives 2560-byte
			// rows and a 1,228,800-byte buffer.
			int Srcstride = targetImage.PixelWidth * 4;
			byte[] pixels = new byte[targetImage.PixelHeight * Srcstride];
			targetImage.CopyPixels(pixels,Srcstride, 0);
			_ResultImage = BitmapSource.Create(targetImage.PixelWidth, targetImage.PixelHeight, targetImage.DpiX, targetImage.DpiY, PixelFormats.Bgr32, null, pixels, Srcstride);
            _ResultImage.Freeze();

            }
            catch (OutOfMemoryException)
            {
                // Resample the image and retry
                try {
                ResDebug.wPrintf(RD.User, RD.Error, "ImageViewer.RenderBeforeImage EXCEPTION OutOfMemory: reduce source image size\n");

                ScaleTransform st = new ScaleTransform(0.5, 0.5);
                TransformedBitmap tbi = new TransformedBitmap(_source, st);

                // Halving both axes cuts pixel memory to a quarter; 4000x3000 becomes 2000x1500.
                _source = tbi;

                _source.Freeze();
                // The retry runs TransformPreview rather than this method, so the halved source
                // gets the full pipeline, including RTFx effects.
                TransformPreview();
                targetImage = ResultImage;
                
                } catch(Exception e1)
                {
                ResDebug.wPrintf(RD.User, RD.Error, "ImageViewer.RenderBeforeImage EXCEPTION while reducing source image size\n" + e1.ToString() + "\n");
                }
            }

            catch (Exception e)
            {
            // The exception is swallowed, and ResultImage keeps its previous value, which may be
            // null.
            ResDebug.wPrintf(RD.User, RD.Error, "ImageViewer.RenderBeforeImage EXCEPTION " + e.ToString() + "\n");
            }



            ResDebug.wPrintf(RD.User, RD.PIMMessage, "ImageViewer.RenderBeforeImage in thread " + Thread.CurrentThread.ManagedThreadId + " finished.\n");
        }


        // Transform the source preview image from user defined values and current settings
        public void TransformPreview()
        {
            ResDebug.wPrintf(RD.User, RD.PIMMessage, "ImageViewer.TransformPreview in thread " + Thread.CurrentThread.ManagedThreadId + "\n");
            if (Cancel)
            {
                ResDebug.wPrintf(RD.User, RD.PIMMessage, "ImageViewer.TransformPreview cancelled.\n");
                return;
            }

            ResDebug.wPrintf(RD.User, RD.PIMMessage, "ImageViewer.TransformPreview StartPoint: " + StartPoint + " \n");
            BitmapSource targetImage = _source;

            try {

            // Later stages need a cached user image, so without one the user stage is forced.
            if(_UserImage == null) StartPoint = ImageViewerStartPoint.StartAtUserOperations;

            if (StartPoint == ImageViewerStartPoint.StartAtUserOperations)
            {
                //Using the latest instance of the non geo processing and adding them as new instanceof the user operation if they don't exist

                ImageOperations userOps = _UserOperations.CreateExtractedNonGeoProcessing(true);
                // Merges current operations into the user list. Walking backwards stops
                // RemoveAt(k) from shifting entries not yet visited. When a current operation's ID
                // has a latest user instance that is an ImageOperator, what happens depends on
                // that index. If it is below the count of the extracted list, the user entry
                // becomes a clone and the current entry is removed. Otherwise the user entry is
                // flagged IsUserDisabled and the current entry stays.
                for (int k = _CurrentOperations.Count - 1; k >= 0; k--)
                {
                    IImageOperator currOp = _CurrentOperations[k];
                    int index = _UserOperations.GetLatestInstanceIndex(currOp.ID);
                    if ((index != -1) && (_UserOperations[index] is ImageOperator))
                    {
                        if (index < userOps.Count)
                        {
                            _UserOperations[index] = currOp.Clone();
                            _CurrentOperations.RemoveAt(k);
                        }
                        else
                        {
                            _UserOperations[index].IsUserDisabled = true;
                        }
                    }
                }
                

                // Extracted again so that the effect job uses the merged list.
                userOps = _UserOperations.CreateExtractedNonGeoProcessing(true);
                if (userOps.Count > 0)
                {
                    ResDebug.wPrintf(RD.User, RD.PIMMessage, "ImageViewer.TransformPreview RTFx before geo\n");
                    // Every RTFx job runs InitJob, then AddEffectToJob for each operator, then
                    // RunJob and CleanJob, in that order.
                    RTFx2Wrapper rtfx = new RTFx2Wrapper();
                    rtfx.InitJob();
                    foreach (ImageOperator imop in userOps)
                    {
                        rtfx.AddEffectToJob((imop as RTFxImageOperator).GetRTFxEffect());
                    }
                    rtfx.RunJob(targetImage, out targetImage);
                    rtfx.CleanJob();
                }

                // Geometry is sized from the image after the first effects, and its output becomes
                // the cached user image.
                GeometricProcessingHelper ai = new GeometricProcessingHelper(_UserOperations, new Size(targetImage.PixelWidth, targetImage.PixelHeight), WantFinalClipping);
                targetImage = ai.Apply(targetImage);
                _UserImage = targetImage;

                // The second job applies the post-geometry user effects, then the current effects;
                // _UserImage changes only if RunJob returns true.
                ImageOperations userOps2 = _UserOperations.CreateExtractedNonGeoProcessing(false);
                ImageOperations currentOps = _CurrentOperations.CreateExtractedNonGeoProcessing(false,false);

                if ((userOps2.Count + currentOps.Count) > 0)
                {
                    ResDebug.wPrintf(RD.User, RD.PIMMessage, "ImageViewer.TransformPreview RTFx after geo\n");
                    RTFx2Wrapper rtfx = new RTFx2Wrapper();
                    rtfx.InitJob();
                    foreach (ImageOperator imop in userOps2)
                        rtfx.AddEffectToJob((imop as RTFxImageOperator).GetRTFxEffect());
                    foreach (ImageOperator imop in currentOps)
                        rtfx.AddEffectToJob((imop as RTFxImageOperator).GetRTFxEffect());
                    if (rtfx.RunJob(_UserImage, out targetImage)) _UserImage = targetImage;
                    rtfx.CleanJob();
                }
            }

            _UserImage.Freeze();
            targetImage = _UserImage;

            // There is no preview to reuse, so it is rebuilt from _UserImage.
            if (_PreviewImage == null && (StartPoint > ImageViewerStartPoint.StartAtPreviewScaling)) StartPoint = ImageViewerStartPoint.StartAtPreviewScaling;

            if (StartPoint <= ImageViewerStartPoint.StartAtPreviewScaling)
            {
                if (_scale != null)
                {
                    if (_scale.ScaleX != 1.0 || _scale.ScaleY != 1.0)
                    {
                        ResDebug.wPrintf(RD.User, RD.PIMMessage, "ImageViewer.TransformPreview Preview Scale (" + (int)(_scale.ScaleX * 100) + "," + (int)(_scale.ScaleY * 100) + ")\n");
                        TransformedBitmap tbi = new TransformedBitmap(targetImage, _scale);
                        targetImage = tbi;
                    }
                }

                if (_PreviewCrop.Width != 0)
                {
                    ResDebug.wPrintf(RD.User, RD.PIMMessage, "ImageViewer.TransformPreview Preview Crop (" + _PreviewCrop.X + "," + _PreviewCrop.Y + "," + _PreviewCrop.Width + "," + _PreviewCrop.Height + ")\n");
                    Int32Rect or = new Int32Rect((int)_PreviewCrop.X, (int)_PreviewCrop.Y, (int)_PreviewCrop.Width, (int)_PreviewCrop.Height);
                    if (or.Width + or.X > targetImage.PixelWidth) or.Width = targetImage.PixelWidth - or.X;
                    if (or.Height + or.Y > targetImage.PixelHeight) or.Height = targetImage.PixelHeight - or.Y;
                    CroppedBitmap cbi = new CroppedBitmap(targetImage, or);
                    targetImage = cbi;
                }

                _PreviewImage = targetImage;
                _PreviewImage.Freeze();

            }

            targetImage = _PreviewImage;
            // Geometric current operations act on the preview-sized image, not on the source.
            GeometricProcessingHelper gp = new GeometricProcessingHelper(_CurrentOperations, new Size(targetImage.PixelWidth, targetImage.PixelHeight), WantFinalClipping);
            _ResultImage = gp.Apply(targetImage);
            targetImage = _ResultImage;

            // The third job runs the current operations extracted with (true,true). targetImage
            // takes RunJob's output only on success. The assignment after the catch blocks
            // therefore replaces whatever a failed RunJob left in _ResultImage.
            ImageOperations opsNGS = _CurrentOperations.CreateExtractedNonGeoProcessing(true,true);
            if (opsNGS.Count > 0)
            {
                ResDebug.wPrintf(RD.User, RD.PIMMessage, "ImageViewer.TransformPreview RTFx CurrentOperation\n");
                RTFx2Wrapper rtfx = new RTFx2Wrapper();
                rtfx.InitJob();
                foreach (ImageOperator imop in opsNGS) rtfx.AddEffectToJob((imop as RTFxImageOperator).GetRTFxEffect());
                if (rtfx.RunJob(targetImage, out _ResultImage)) targetImage = _ResultImage;
                rtfx.CleanJob();
            }
            }
            catch (OutOfMemoryException)
            {
                // Resample the image and retry
                try
                {
                    ResDebug.wPrintf(RD.User, RD.Error, "ImageViewer.TransformPreview EXCEPTION OutOfMemory: reduce source image size\n");

                    ScaleTransform st = new ScaleTransform(0.5, 0.5);
                    TransformedBitmap tbi = new TransformedBitmap(_source, st);

                    _source = tbi;
                    _source.Freeze();
                    // The recursive call starts over on the halved source. Another
                    // OutOfMemoryException halves it again, so retries go on until a run fits or a
                    // different exception ends them.
                    TransformPreview();
                    targetImage = ResultImage;

                }
                catch (Exception e1)
                {
                    ResDebug.wPrintf(RD.User, RD.Error, "ImageViewer.TransformPreview EXCEPTION while reducing source image size\n" + e1.ToString() + "\n");
                }
            }

            catch (Exception e)
            {
                // targetImage still holds the last stage reached, possibly the unprocessed source,
                // and the lines below publish it as ResultImage.
                ResDebug.wPrintf(RD.User, RD.Error, "ImageViewer.TransformPreview EXCEPTION " + e.ToString() + "\n");
            }

            // Every path not stopped by Cancel ends here, so ResultImage is frozen before callers
            // read it.
            _ResultImage = targetImage;
            _ResultImage.Freeze();
            ResDebug.wPrintf(RD.User, RD.PIMMessage, "ImageViewer.TransformPreview in thread " + Thread.CurrentThread.ManagedThreadId + " finished.\n");
        }

        public void Clean()
        {
            ResDebug.wPrintf(RD.User, RD.PIMMessage, "ImageViewer.Clean\n");
            // Operations, scale, crop and StartPoint are kept. Source must be set again, and the
            // next TransformPreview rebuilds the user stage.
            _source = null;
            _UserImage = null;
            _PreviewImage = null;
            _ResultImage = null;
            Tag = null;
        }
    }
}
