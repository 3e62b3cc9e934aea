using System;
using System.ComponentModel;
using System.Windows;

using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// One step of the image processing, applied to the image presenter's image. It raises
    /// PropertyChanged "XML" whenever its settings change and "IsUserDisabled" when that flag does.
    /// </summary>
    public interface IImageOperator : INotifyPropertyChanged
    {
        /// <summary>
        /// Operations keep at most one operator of each ID.
        /// </summary>
        OperatorId ID { get; }

        /// <summary>
        /// True when the operator changes the image.
        /// </summary>
        bool IsActive { get; }

        /// <summary>
        /// A disabled operator stays in its list but is not applied.
        /// </summary>
        bool IsUserDisabled { get; set; }

        /// <summary>
        /// The operator with its settings, as an XML element.
        /// </summary>
        string XML { get; set; }

        /// <summary>
        /// An independent copy with the same settings and no PropertyChanged subscribers.
        /// </summary>
        IImageOperator Clone();
    }

    /// <summary>
    /// An operator that moves pixels. Each method gets the size of the image the operator is applied
    /// to. Cropping is not applied by the operator itself: it narrows the clipping rect that is passed
    /// along the chain, and FinalClipping applies that rect at the end.
    /// </summary>
    public interface IImageGeometryOperator : IImageOperator
    {
        Size ResultDimensions(Size source);
        Rect ResultCropping(Size source, Rect cropping);
        Point TransformPoint(Size source, Point point);
        Point InvertTransformPoint(Size source, Point point);
    }

    /// <summary>
    /// An operator whose settings depend on the original image size and the other operations.
    /// </summary>
    public interface IImageGeometryConsumer
    {
        void UpdateGeometry(Size original, ImageOperations operations);
    }

    [Flags]
    public enum ImageOperatorOverlayFlags
    {
        None = 0,
        WantUncroppedPreviewImage = 1,
        DoNotApplyForPreview = 2
    }

    /// <summary>
    /// An operator that is edited through an overlay control drawn over the image.
    /// </summary>
    public interface IImageOperatorOverlay
    {
        ImageOperatorOverlayFlags OverlayFlags { get; }
    }

    [Flags]
    public enum ImageOperatorEditFlags
    {
        None = 0,
        OptimzePreviewForSpeed = 1,
        NoThreading = 2
    }

    /// <summary>
    /// An operator whose parameters are edited live.
    /// </summary>
    public interface IImageOperatorParameters
    {
        ImageOperatorEditFlags EditFlags { get; }
    }

    /// <summary>
    /// The model that hosts the overlay controls of the operators.
    /// </summary>
    public interface IImageOperatorOvelayControlHost
    {
    }

    /// <summary>
    /// Creates the published operators by their ID.
    /// </summary>
    public interface IImageOperatorManager
    {
        IImageOperator CreateOperator(OperatorId id);
    }

    /// <summary>
    /// The stages of ImageViewer in order: a render that starts at a later stage reuses the cached
    /// image of the stage before it.
    /// </summary>
    public enum ImageViewerStartPoint
    {
        StartAtUserOperations,
        StartAtUserImage,
        StartAtPreviewScaling,
        StartAtPreviewImage
    }

    public delegate void AsyncImageViewer(ImageViewer viewer);
}
