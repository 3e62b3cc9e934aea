using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Xml.Linq;

using Braveren.PinnacleServices;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents.Helper;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// A point relative to an image size, so it holds for the image at any scale: (0.5, 0.5) is the
    /// centre.
    /// </summary>
    public struct RelPoint
    {
        private readonly double _X;
        private readonly double _Y;

        public RelPoint(Size size, Point point)
        {
            _X = point.X / size.Width;
            _Y = point.Y / size.Height;
        }

        public Point ToPoint(Size size)
        {
            return new Point(_X * size.Width, _Y * size.Height);
        }
    }

    /// <summary>
    /// Receives the final clipping rect in GeometricProcessingHelper.ObjectListToSource/ToResult.
    /// </summary>
    public class FinalGeoDimensions
    {
        public Rect Rect { get; set; }
    }

    /// <summary>
    /// Mirrors the image left to right.
    /// </summary>
    public class ImageFlipX : RTFxImageOperator, IImageGeometryOperator
    {
        public ImageFlipX()
            : base(FlipXID, ModuleDef.FlipX)
        {
        }

        public Size ResultDimensions(Size source)
        {
            return source;
        }

        public Rect ResultCropping(Size source, Rect cropping)
        {
            if (cropping.IsEmpty)
                return cropping;
            return new Rect(source.Width - cropping.Right, cropping.Y, cropping.Width, cropping.Height);
        }

        public Point TransformPoint(Size source, Point point)
        {
            return new Point(source.Width - point.X, point.Y);
        }

        public Point InvertTransformPoint(Size source, Point point)
        {
            return TransformPoint(source, point);
        }
    }

    /// <summary>
    /// Mirrors the image top to bottom.
    /// </summary>
    public class ImageFlipY : RTFxImageOperator, IImageGeometryOperator
    {
        public ImageFlipY()
            : base(FlipYID, ModuleDef.FlipY)
        {
        }

        public Size ResultDimensions(Size source)
        {
            return source;
        }

        public Rect ResultCropping(Size source, Rect cropping)
        {
            if (cropping.IsEmpty)
                return cropping;
            return new Rect(cropping.X, source.Height - cropping.Bottom, cropping.Width, cropping.Height);
        }

        public Point TransformPoint(Size source, Point point)
        {
            return new Point(point.X, source.Height - point.Y);
        }

        public Point InvertTransformPoint(Size source, Point point)
        {
            return TransformPoint(source, point);
        }
    }

    /// <summary>
    /// Turns the image in steps of 90 degrees.
    /// </summary>
    public class ImageRotate : RTFxGeometricImageOperator, IImageGeometryOperator
    {
        private int _Rotate;

        public ImageRotate()
            : base(RotateID)
        {
        }

        /// <summary>
        /// Clockwise turn in degrees, a multiple of 90; negative values turn left.
        /// </summary>
        public int Rotate
        {
            get { return _Rotate; }
            set
            {
                if (_Rotate != value)
                {
                    _Rotate = value;
                    OnPropertyChanged("XML");
                }
            }
        }

        /// <summary>
        /// Clockwise quarter turns, 0 to 3: -90 gives 3, 450 gives 1.
        /// </summary>
        private int QuarterTurns
        {
            get { return ((_Rotate / 90) % 4 + 4) % 4; }
        }

        public override bool IsActive
        {
            get { return base.IsActive && QuarterTurns != 0; }
        }

        public Size ResultDimensions(Size source)
        {
            return (QuarterTurns % 2 == 1) ? new Size(source.Height, source.Width) : source;
        }

        public Rect ResultCropping(Size source, Rect cropping)
        {
            return GeometricProcessingHelper.BoundingRect(TransformPoint(source, cropping.TopLeft), TransformPoint(source, cropping.TopRight),
                TransformPoint(source, cropping.BottomLeft), TransformPoint(source, cropping.BottomRight));
        }

        /// <summary>
        /// Each quarter turn takes (x, y) of a w x h image to (h - y, x) of the h x w one.
        /// </summary>
        public Point TransformPoint(Size source, Point point)
        {
            Size lSize = source;
            for (int i = 0; i < QuarterTurns; i++)
            {
                point = new Point(lSize.Height - point.Y, point.X);
                lSize = new Size(lSize.Height, lSize.Width);
            }
            return point;
        }

        public Point InvertTransformPoint(Size source, Point point)
        {
            Size lSize = ResultDimensions(source);
            for (int i = 0; i < QuarterTurns; i++)
            {
                point = new Point(point.Y, lSize.Width - point.X);
                lSize = new Size(lSize.Height, lSize.Width);
            }
            return point;
        }

        protected override void WriteSettings(XElement element)
        {
            element.SetAttributeValue("Rotate", _Rotate);
        }

        protected override void ReadSettings(XElement element)
        {
            Rotate = (int)element.Attribute("Rotate");
        }
    }

    /// <summary>
    /// Turns the image by a small angle about its centre and crops it to the largest rect of the
    /// same proportions that the turned image fills, so no empty corners show. The angle is kept
    /// within StraightenHelper's limit.
    /// </summary>
    public class ImageStraighten : RTFxGeometricImageOperator, IImageGeometryOperator, IImageOperatorParameters
    {
        private StraightenHelper _Helper = new StraightenHelper();

        public ImageStraighten()
            : base(StraightenID)
        {
            _Helper.PropertyChanged += OnHelperPropertyChanged;
        }

        /// <summary>
        /// Clockwise angle in degrees.
        /// </summary>
        public double Angle
        {
            get { return _Helper.Angle; }
        }

        public void ApplyAngle(double angle)
        {
            _Helper.ApplyAngle(angle);
        }

        private void OnHelperPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("XML");
        }

        public override bool IsActive
        {
            get { return base.IsActive && Angle != 0; }
        }

        /// <summary>
        /// The angle is dragged, so the preview is rendered for speed.
        /// </summary>
        public ImageOperatorEditFlags EditFlags
        {
            get { return ImageOperatorEditFlags.OptimzePreviewForSpeed; }
        }

        public override IImageOperator Clone()
        {
            ImageStraighten lClone = (ImageStraighten)base.Clone();
            lClone._Helper = new StraightenHelper();
            lClone._Helper.ApplyAngle(Angle);
            lClone._Helper.PropertyChanged += lClone.OnHelperPropertyChanged;
            return lClone;
        }

        public Size ResultDimensions(Size source)
        {
            return source;
        }

        /// <summary>
        /// A w x h rect turned by a keeps a centred rect k*w x k*h filled, where
        /// k = min(w / (w cos a + h sin a), h / (w sin a + h cos a)); at 45 degrees a square keeps
        /// 1/sqrt(2) of its side.
        /// </summary>
        public Rect ResultCropping(Size source, Rect cropping)
        {
            double lRad = Math.Abs(Angle) * Math.PI / 180.0;
            double lCos = Math.Cos(lRad);
            double lSin = Math.Sin(lRad);
            double w = cropping.Width;
            double h = cropping.Height;
            double k = Math.Min(w / (w * lCos + h * lSin), h / (w * lSin + h * lCos));
            Point lCenter = TransformPoint(source, GeometricProcessingHelper.GetCenter(cropping.TopLeft, cropping.BottomRight));
            return new Rect(lCenter.X - k * w / 2.0, lCenter.Y - k * h / 2.0, k * w, k * h);
        }

        public Point TransformPoint(Size source, Point point)
        {
            return Turn(source, point, Angle);
        }

        public Point InvertTransformPoint(Size source, Point point)
        {
            return Turn(source, point, -Angle);
        }

        private static Point Turn(Size source, Point point, double angle)
        {
            Point lCenter = GeometricProcessingHelper.GetCenter(source);
            double lRad = angle * Math.PI / 180.0;
            double dx = point.X - lCenter.X;
            double dy = point.Y - lCenter.Y;
            return new Point(lCenter.X + dx * Math.Cos(lRad) - dy * Math.Sin(lRad), lCenter.Y + dx * Math.Sin(lRad) + dy * Math.Cos(lRad));
        }

        protected override void WriteSettings(XElement element)
        {
            element.SetAttributeValue("Angle", Angle);
        }

        protected override void ReadSettings(XElement element)
        {
            ApplyAngle((double)element.Attribute("Angle"));
        }
    }

    /// <summary>
    /// Cuts the image down to a rect. The rect is kept relative to the image, so it holds at any
    /// preview size. The crop only narrows the clipping rect; the image keeps its size until
    /// FinalClipping, so the crop overlay can show the whole image.
    /// </summary>
    public class ImageCrop : RTFxGeometricImageOperator, IImageGeometryOperator, IImageOperatorOverlay
    {
        private static readonly Rect Whole = new Rect(0, 0, 1, 1);

        private Rect _RelativeRect = Whole;

        public ImageCrop()
            : base(CropID)
        {
        }

        public override bool IsActive
        {
            get { return base.IsActive && _RelativeRect != Whole; }
        }

        public ImageOperatorOverlayFlags OverlayFlags
        {
            get { return ImageOperatorOverlayFlags.WantUncroppedPreviewImage; }
        }

        /// <summary>
        /// The crop rect in an image of the given size; with bClipToImage, only its part inside the
        /// image.
        /// </summary>
        public Rect GetTargetRect(Size source, bool bClipToImage)
        {
            Rect lRect = new Rect(_RelativeRect.X * source.Width, _RelativeRect.Y * source.Height,
                _RelativeRect.Width * source.Width, _RelativeRect.Height * source.Height);
            if (bClipToImage)
                lRect.Intersect(new Rect(source));
            return lRect;
        }

        /// <summary>
        /// Sets the crop rect, given in an image of the given size. With bClipToImage only its part
        /// inside the image is kept, and a rect wholly outside the image leaves the crop as it was.
        /// </summary>
        public void SetTargetRect(Size source, Rect target, bool bClipToImage)
        {
            if (bClipToImage)
            {
                target.Intersect(new Rect(source));
                if (target.IsEmpty)
                    return;
            }
            Rect lRelative = new Rect(target.X / source.Width, target.Y / source.Height, target.Width / source.Width, target.Height / source.Height);
            if (lRelative != _RelativeRect)
            {
                _RelativeRect = lRelative;
                OnPropertyChanged("XML");
            }
        }

        public Size ResultDimensions(Size source)
        {
            return source;
        }

        public Rect ResultCropping(Size source, Rect cropping)
        {
            return Rect.Intersect(cropping, GetTargetRect(source, true));
        }

        public Point TransformPoint(Size source, Point point)
        {
            return point;
        }

        public Point InvertTransformPoint(Size source, Point point)
        {
            return point;
        }

        protected override void WriteSettings(XElement element)
        {
            element.SetAttributeValue("Rect", _RelativeRect.ToString(CultureInfo.InvariantCulture));
        }

        protected override void ReadSettings(XElement element)
        {
            SetTargetRect(new Size(1, 1), Rect.Parse((string)element.Attribute("Rect")), false);
        }
    }

    /// <summary>
    /// Cuts the image to the clipping rect gathered along the chain. GeometricProcessingHelper
    /// appends it last. An empty clipping rect leaves the image uncut.
    /// </summary>
    public class FinalClipping : ImageOperator, IImageGeometryOperator
    {
        private readonly Size _Source;
        private readonly Rect _Clipping;

        public FinalClipping(Size source, Rect clipping)
            : base(new OperatorId())
        {
            _Source = source;
            _Clipping = clipping;
        }

        /// <summary>
        /// The size of the image it cuts, as given when it was made; the argument is not needed.
        /// </summary>
        public Size SourceDimensions(Size result)
        {
            return _Source;
        }

        public Size ResultDimensions(Size source)
        {
            return _Clipping.IsEmpty ? source : _Clipping.Size;
        }

        /// <summary>
        /// The clipping rect it applies, whatever is passed.
        /// </summary>
        public Rect ResultCropping(Size source, Rect cropping)
        {
            return _Clipping;
        }

        public Point TransformPoint(Size source, Point point)
        {
            return _Clipping.IsEmpty ? point : new Point(point.X - _Clipping.X, point.Y - _Clipping.Y);
        }

        public Point InvertTransformPoint(Size source, Point point)
        {
            return _Clipping.IsEmpty ? point : new Point(point.X + _Clipping.X, point.Y + _Clipping.Y);
        }
    }

    /// <summary>
    /// All rotations and the final clipping of a chain as one engine effect: the source size, the
    /// clipping rect in the turned image and the clockwise angle.
    /// </summary>
    public class CombinedGeoProcessing : RTFxGeometricImageOperator
    {
        private readonly Size _Source;
        private readonly Rect _Cropping;
        private readonly double _Angle;

        public CombinedGeoProcessing(Size source, Rect cropping, double angle)
            : base(Image2dID)
        {
            _Source = source;
            _Cropping = cropping;
            _Angle = angle;
        }

        /// <summary>
        /// Active when it turns the image or cuts something off it.
        /// </summary>
        public override bool IsActive
        {
            get { return base.IsActive && (_Angle % 360 != 0 || !(_Cropping.IsEmpty || _Cropping == new Rect(_Source))); }
        }

        protected override object[] GetEffectParameters()
        {
            return new object[] { _Source, _Cropping, _Angle };
        }
    }
}
