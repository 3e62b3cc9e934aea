/*
 * Renders a clip thumbnail on the timeline, positioned by track index, clip index and time
 * position. Changing any of those three properties pushes a reload request to the base thumbnail
 * loader. When the related clip is a placeholder with a split-screen area number, an 80-by-80
 * black square showing that number in white replaces the loaded image. Otherwise the base class
 * produces the image. Thumbnail size is rounded up to 32-pixel tiles and only ever grows.
 */
using System;
using System.Linq;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.PinnacleServices;
using System.Windows;
using Braveren.AppFramework;
using System.Windows.Media;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class ClipThumbnail : BaseReloadableThumbnail
    {
        /// <summary>
        /// AffectsRender makes a change of aspect ratio trigger a re-render; 0 means no aspect
        /// ratio is applied in UpdateThumbnailSize.
        /// </summary>
        public static readonly DependencyProperty AspectRatioProperty =
            DependencyProperty.Register("AspectRatio", typeof(double), typeof(ClipThumbnail),
            new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.AffectsRender));       
        /// <summary>
        /// One-shot flag: CreateImageSource reads it, resets it to false and then loads without
        /// delay options.
        /// </summary>
        public static readonly DependencyProperty InvalidateTriggerProperty =
            DependencyProperty.Register("InvalidateTrigger", typeof(bool), typeof(ClipThumbnail));       
        /// <summary>
        /// Position, ClipIndex and TrackIndex each have a change callback that calls
        /// PushReloadRequest, so the shown frame follows any of them.
        /// </summary>
        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register("Position", typeof(MTime), typeof(ClipThumbnail),
             new UIPropertyMetadata(new MTime(0), new PropertyChangedCallback(OnPositionChanged)));
        public static readonly DependencyProperty ClipIndexProperty =
            DependencyProperty.Register("ClipIndex", typeof(UInt32), typeof(ClipThumbnail),
             new UIPropertyMetadata(new PropertyChangedCallback(OnClipIndexChanged)));
        public static readonly DependencyProperty TrackIndexProperty =
            DependencyProperty.Register("TrackIndex", typeof(UInt32), typeof(ClipThumbnail),
             new UIPropertyMetadata(new PropertyChangedCallback(OnTrackIndexChanged)));

        #region Overrides

        /// <summary>
        /// Copies the clip coordinates into the request, forces tile numbering on and clears
        /// scaling, whatever options arrive.
        /// </summary>
        protected override void SetImageParametersOverride(ref ImageParameters imgParam, ref ThumbnailRequestOptions requestOptions)
        {
            imgParam.Position = Position;
            imgParam.ClipIndex = ClipIndex;
            imgParam.TrackIndex = TrackIndex;
            requestOptions |= ThumbnailRequestOptions.TileNumbering;
            requestOptions &= ~ThumbnailRequestOptions.Scaled;            
        }

        protected override ImageSource CreateImageSource(object imgSrc, DelayImageLoadOptions loadOptions, ImageSource delayLoadDefault)
        {
            // When triggered, delay loading is turned off for this one image and the flag is
            // cleared so later loads use the normal options.
            if (InvalidateTrigger)
            {
                loadOptions = DelayImageLoadOptions.None;
                InvalidateTrigger = false;
            }
            // The split-screen number image wins over the regular thumbnail whenever it can be
            // produced.
            ImageSource imgSrcPS = CreateNumberImageSource(imgSrc, loadOptions);
            if (imgSrcPS != null)
                return imgSrcPS;

            return base.CreateImageSource(imgSrc, loadOptions, delayLoadDefault);
        }

        /// <summary>
        /// Returns null unless the source is a sequence whose clip at TrackIndex/ClipIndex is a
        /// placeholder with a non-negative split-screen area number.
        /// </summary>
        private ImageSource CreateNumberImageSource(object imgSrc, DelayImageLoadOptions loadOptions)
        {
            IBaseClip clip = SequenceHelper.GetRelatedClip(imgSrc as ISequence, TrackIndex, ClipIndex);
            if (clip == null)
                return null;

            IPlaceholder placeholder = clip.As<IPlaceholder>();
            if (placeholder == null || placeholder.GetSplitScreenAreaNumber() < 0)
                return null;

            // Fixed 80-unit square canvas in which the number is drawn at font size 50.
            double imageSizePre = 80;
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext drawingContext = visual.RenderOpen())
            {
                // draw background
                SolidColorBrush backGround = new SolidColorBrush(Colors.Black); 
                drawingContext.DrawRectangle(backGround, null, new Rect(0, 0, imageSizePre, imageSizePre));

                // draw PNP Postion text on the background
                int pos =  placeholder.GetSplitScreenAreaNumber();
                FormattedText text = new FormattedText(pos.ToString(), 
                                                        System.Globalization.CultureInfo.CurrentCulture, 
                                                        System.Windows.FlowDirection.LeftToRight,
                                                        new Typeface("Segoe UI"),
                                                        50,
                                                        new SolidColorBrush(Colors.White));
                // Centers the text: a 30-wide, 66-high text lands at (25, 7).
                drawingContext.DrawText(text, new Point((imageSizePre - text.Width) / 2, (imageSizePre - text.Height) / 2));
            }
            
            // return drawingImage
            DrawingImage drawingImage = new DrawingImage(visual.Drawing);
            return drawingImage;
        }

        const double THUMBNAIL_SIZE_ADDON = 5;
        /// <summary>
        /// Uses the larger render dimension, widened to Height times AspectRatio when that is
        /// bigger, plus 5, then rounds up to a multiple of 32. Example: 100x60 with ratio 16/9
        /// gives 106.7, plus 5 is 111.7, and ceil(111.7 / 32) * 32 = 128.
        /// </summary>
        protected override void UpdateThumbnailSize(Size renderSize)
        {          
            double minimalDimension;

            minimalDimension = Math.Max(renderSize.Width, renderSize.Height);
            if (AspectRatio != 0)
                minimalDimension = Math.Max(renderSize.Height * AspectRatio, minimalDimension);

            minimalDimension += THUMBNAIL_SIZE_ADDON;

            // size has to fit into a tile
            int tileDimension = (int)Math.Ceiling(minimalDimension / 32) * 32;
            // The square thumbnail size is only raised, never reduced, so shrinking the control
            // keeps the larger thumbnail.
            if (tileDimension > Math.Max(ThumbnailWidth, ThumbnailHeight))
            {
                ThumbnailWidth = tileDimension;
                ThumbnailHeight = tileDimension;
            }
        }

        /// <summary>
        /// Always requests full-quality thumbnails.
        /// </summary>
        protected override bool UseLowQualityThumb()
        {
            return false;
        }

        #endregion

        #region Helpers

        public double AspectRatio
        {
            get { return (double)GetValue(AspectRatioProperty); }
            set { SetValue(AspectRatioProperty, value); }
        }

        public bool InvalidateTrigger
        {
            get { return (bool)GetValue(InvalidateTriggerProperty); }
            set { SetValue(InvalidateTriggerProperty, value); }
        } 

        public MTime Position
        {
            get { return (MTime)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }
        private static void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ClipThumbnail view = d as ClipThumbnail;
            if (view != null)
                view.PushReloadRequest();
        }

        public UInt32 ClipIndex
        {
            get { return (UInt32)GetValue(ClipIndexProperty); }
            set { SetValue(ClipIndexProperty, value); }
        }
        private static void OnClipIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ClipThumbnail view = d as ClipThumbnail;
            if (view != null)
                view.PushReloadRequest();
        }

        public UInt32 TrackIndex
        {
            get { return (UInt32)GetValue(TrackIndexProperty); }
            set { SetValue(TrackIndexProperty, value); }
        }
        private static void OnTrackIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ClipThumbnail view = d as ClipThumbnail;
            if (view != null)
                view.PushReloadRequest();
        }



        #endregion
    }
}
