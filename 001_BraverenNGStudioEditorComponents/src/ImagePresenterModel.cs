/*
 * Keeps an original bitmap, a list of applied image operators and a list of operators still being
 * edited, and renders the images a pan-and-zoom view displays from them. Edits enter through
 * AddOperatorToUserOperations, ApplyCurrentUserOperation and the collection and property handlers,
 * and all of them end in TriggerResizeOrRerender. That method recomputes the content size on the
 * PanAndZoomCalculator and then either renders a full-size image through PreviewGeometryChanged or
 * builds an ImageViewer request. The request runs synchronously or on a worker thread, and worker
 * results are handed back to the dispatcher of the constructing thread. At most one worker request
 * runs at a time and at most one waits, and a newer request replaces the waiting one. A separately
 * rendered "before" image feeds the split view, and the applied operators can be read from and
 * written to XML text.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;

using System.Text;

using System.Threading;
using System.Windows.Threading;

using Braveren.NGStudio.EditorComponents.Util;

using Braveren.PinnacleServices;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// View model for one image editor; nearly every public entry point does nothing while no
    /// original image is loaded.
    /// </summary>
    public class ImagePresenterModel : Model, IImageOperatorOvelayControlHost
    {
        /// <summary>
        /// Static, so it is shared by all instances and the RTFx2Wrapper registration in the
        /// constructor runs only for the first instance created.
        /// </summary>
        private static bool bRTFx2Initialized = false;

        /// <summary>
        /// Frozen Bgr32 bitmap at 96 dpi, or null when nothing is loaded or decoding failed; most
        /// methods return early on null.
        /// </summary>
        private WriteableBitmap _OriginalImage;
        private PanAndZoomCalculator _PnZ;
        /// <summary>
        /// Applied operators, kept in ProcessingOrder sequence by the private
        /// AddOperatorToUserOperations overload.
        /// </summary>
        private ImageOperations _UserOperations;
        private BitmapSource _UserImage;
        /// <summary>
        /// Operators currently being edited; a preview renders them on top of the applied ones.
        /// </summary>
        private ImageOperations _CurrentUserOperations;
        /// <summary>
        /// Set by every property change of a current operator and cleared after each collection
        /// change of the current list or each apply. It decides whether removing an operator needs
        /// a rerender and what ApplyCurrentUserOperation reports as modified.
        /// </summary>
        private bool _bCurrentUserOperationsPropertyChanged;
        /// <summary>
        /// True only inside ApplyCurrentUserOperation, so that its Remove does not request a
        /// rerender that the following add already triggers.
        /// </summary>
        private bool _bApplyWillFollow;
        /// <summary>
        /// Zoom factor copied from PnZ in PreviewGeometryChanged; it scales both the crop rectangle
        /// and optimized previews.
        /// </summary>
        private double _PreviewScaleFactor;
        /// <summary>
        /// Intermediate preview kept from the last completed request for reuse; a geometry change
        /// discards it.
        /// </summary>
        private BitmapSource _PreviewSizedImage;
        private BitmapSource _DisplayImage;
        /// <summary>
        /// Render at scale 1 covering the whole PnZ.ContentRect. When it is the same object as
        /// _DisplayImage, PreviewCropRect reports an empty rect.
        /// </summary>
        private BitmapSource _FullSizeDisplayImage;
        private DispatcherTimer _FullSizeDisplayImageRenderTimer;
        private BitmapSource _DisplaySplitImage;
        private bool _SplitActive;
        /// <summary>
        /// Request currently running on a worker thread, or null when none is running.
        /// </summary>
        private ImageViewer _CurrentRequest;
        /// <summary>
        /// Single waiting request; a newer one replaces it, and it is started when the running one
        /// completes.
        /// </summary>
        private ImageViewer _NextRequest;
        private string _OriginalFileName = "";
        private string _OriginalXMLFileName = "";
        /// <summary>
        /// The same version is passed to FromString when loading and to ToString when saving.
        /// </summary>
        private readonly double XMLVersion = 0.1;
        /// <summary>
        /// Part of the zoomed content that stays visible when the content sticks out of the canvas;
        /// a zero rect means no crop.
        /// </summary>
        private Rect _PreviewCropRect = new Rect(0, 0, 0, 0);
        private Rect _DisplayScreenRect = new Rect(0, 0, 0, 0);
        private Rect _ContentRect = new Rect(0, 0, 0, 0);
        /// <summary>
        /// Lock object guarding every read and write of _DisplaySplitImage.
        /// </summary>
        private object _DisplaySplitImageAccess = new object();
        /// <summary>
        /// Captured on the constructing thread; the timer runs on it, and worker results are
        /// invoked back onto it.
        /// </summary>
        private Dispatcher _myDispatcher = Dispatcher.CurrentDispatcher;

        #region construction/initialization

        public ImagePresenterModel()
        {
            ResDebug.wPrintf(RD.User, RD.IPMMessage, "ImagePresenterModel::ImagePresenterModel\n");

            // Insert position for operators not yet present: red-eye, rotate, straighten, crop,
            // image correction, then lens correction.
            ProcessingOrder = new ImageOperatorIDList();
            ProcessingOrder.Add(ImageOperator.RedEyeID );
            ProcessingOrder.Add(ImageOperator.RotateID);
            ProcessingOrder.Add(ImageOperator.StraightenID);
            ProcessingOrder.Add(ImageOperator.CropID);
            ProcessingOrder.Add(ImageOperator.ImageCorrectionID);
            ProcessingOrder.Add(ImageOperator.LensCorrectionID);

            _UserOperations = new ImageOperations();
            // Collection changes of either list go through handlers that attach per-operator
            // property handlers and decide on rerendering.
            _UserOperations.CollectionChanged += OnUserOperationsChanged;
            _CurrentUserOperations = new ImageOperations();
            _CurrentUserOperations.CollectionChanged += OnCurrentUserOperationsChanged;

            _RotateRightCommand = new StateModelCommand(RotateRightCommandExecute, DefaultCommandCanExecute, false);
            _RotateLeftCommand = new StateModelCommand(RotateLeftCommandExecute, DefaultCommandCanExecute, false);
            _ResetAllCommand = new ModelCommand(ResetAllCommandExecute, DefaultCommandCanExecute);


            _NoSplitCommand = new ModelCommand(NoSplitCommandExecute, DefaultCommandCanExecute);

            _SplitCommand = new StateModelCommand(SplitCommandExecute, SplitCommandCanExecute,false);

            // One-second timer at Background priority on the captured dispatcher; it is created
            // disabled.
            _FullSizeDisplayImageRenderTimer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Background, FullSizeDisplayImageRenderTimerCallback, _myDispatcher);
            _FullSizeDisplayImageRenderTimer.IsEnabled = false;

            // The effect registration is done once for the whole process rather than for each
            // editor.
            if (!bRTFx2Initialized)
            {
                RTFx2Wrapper lRTFx2Wrapper = new RTFx2Wrapper();
                lRTFx2Wrapper.RegisterEffect(ModuleDef.RedEye);
                lRTFx2Wrapper.CleanJob();

                bRTFx2Initialized = true;
            }
        }

        /// <summary>
        /// Assigning null to OriginalImage runs InitWithNewOriginalImage, which empties both
        /// operator lists and every cached image; assigning null to PnZ detaches its
        /// PropertyChanged handler.
        /// </summary>
        public override bool Shutdown()
        {
            base.Shutdown();

            _FullSizeDisplayImageRenderTimer.IsEnabled = false;
            _FullSizeDisplayImageRenderTimer.Tick -= FullSizeDisplayImageRenderTimerCallback;
            OriginalImage = null;
            PnZ = null;
            return true;
        }

        /// <summary>
        /// Adds delta (±90) to the latest ImageRotate in the applied list, or inserts a new one.
        /// Every current operator is first moved into the applied list so the rotation is placed
        /// relative to them, and afterwards each one is moved back. Example: with a crop being
        /// edited and no red-eye present, the crop is applied and the rotation is inserted at index
        /// 0, ahead of it.
        /// </summary>
        private void Rotate(int delta)
        {
            if (_OriginalImage == null)
                return;

            WantFinalClipping();

            //depending on the processing order, existing changes should possibly be
            //applied beneath the rotate to not alter an existing current user operation

            //remove all active operators from CurrentUserOperations (= apply them)
            ImageOperations lTempOperations = new ImageOperations();
            // Each RemoveAt raises OnCurrentUserOperationsChanged, which can already request a
            // rerender for the removed operator.
            while (0 < _CurrentUserOperations.Count)
            {
                IImageOperator lOperator = _CurrentUserOperations[0];
                lTempOperations.Add(lOperator);
                _CurrentUserOperations.RemoveAt(0);
                AddOperatorToUserOperations(lOperator);
            }

            //add rotation operator
            int lIndex = _UserOperations.GetLatestInstanceIndex<ImageRotate>();
            if (-1 == lIndex)
            {
                ImageRotate lRotation = new ImageRotate();
                lRotation.Rotate += delta;
                AddOperatorToUserOperations(lRotation);
            }
            else
            {
                // The existing instance is modified in place; passing it in again replaces it with
                // itself, re-attaches its handler and triggers the rerender.
                ImageRotate lRotation = (ImageRotate)_UserOperations[lIndex];
                lRotation.Rotate += delta;
                AddOperatorToUserOperations(lRotation);
            }

            //move recreatd active operators back to CurrentUserOperations
            for (int i = 0; i < lTempOperations.Count; i++)
            {
                // Looks the operator up by ID so that the entry now in the applied list is the one
                // placed back into the current list.
                int index = _UserOperations.GetLatestInstanceIndex(lTempOperations[i].ID );
                _CurrentUserOperations.Add(_UserOperations[index]);
            }

            lTempOperations.Clear();
            lTempOperations = null;
            
            // Raised as a notification name only, so listeners learn that a rotation happened.
            OnPropertyChanged("Rotate");
        }

        #endregion

        #region command handling

        /// <summary>
        /// Every command is disabled until an original image is loaded.
        /// </summary>
        private bool DefaultCommandCanExecute(object Parameter)
        {
            return (_OriginalImage != null);
        }

        private StateModelCommand _RotateRightCommand;
        public ICommand RotateRightCommand
        {
            get { return _RotateRightCommand; }
        }

        void RotateRightCommandExecute(object Parameter)
        {
            Rotate(90);
        }

        private StateModelCommand _RotateLeftCommand;
        public ICommand RotateLeftCommand
        {
            get { return _RotateLeftCommand; }
        }

        void RotateLeftCommandExecute(object Parameter)
        {
            Rotate(-90);
        }

        private ModelCommand _ResetAllCommand;
        public ICommand ResetAllCommand
        {
            get { return _ResetAllCommand; }
        }

        void ResetAllCommandExecute(object Parameter)
        {
            OnPropertyChanged("ResetAll");
        }

        private ModelCommand _NoSplitCommand;
        public ICommand NoSplitCommand
        {
            get { return _NoSplitCommand; }
        }

        /// <summary>
        /// Clears both the split flag and the toggle state of the split command.
        /// </summary>
        void NoSplitCommandExecute(object Parameter)
        {
            SplitActive = false;
            _SplitCommand.State = false;
        }

        private StateModelCommand _SplitCommand;
        public ICommand SplitCommand
        {
            get { return _SplitCommand; }
        }

        /// <summary>
        /// Toggles the command state and mirrors it into SplitActive, which renders the before
        /// image when none is cached.
        /// </summary>
        void SplitCommandExecute(object Parameter)
        {
            _SplitCommand.State = !_SplitCommand.State;
            SplitActive = _SplitCommand.State;
        }

        /// <summary>
        /// Split is refused while any current operator is a geometry operator or an overlay.
        /// OnCurrentUserOperationsChanged also calls this check to switch split off.
        /// </summary>
        bool SplitCommandCanExecute(object Parameter)
        {
            if (!DefaultCommandCanExecute(Parameter))
                return false;

            //these operators are assumend to take place afterwards
            return (-1 == _CurrentUserOperations.GetLatestInstanceIndex<IImageGeometryOperator>())
                    && (-1 == _CurrentUserOperations.GetLatestInstanceIndex<IImageOperatorOverlay>());
        }

        #endregion

        #region access to und creation of a new original image

        /// <summary>
        /// Returns an empty Size while no image is loaded.
        /// </summary>
        public Size OriginalImageSize
        {
            get
            {
                if (_OriginalImage == null)
                    return new Size();

                return new Size(_OriginalImage.PixelWidth, _OriginalImage.PixelHeight);
            }
        }

        public BitmapSource OriginalImage
        {
            get
            {
                return _OriginalImage;
            }
            // Null clears everything; split is always switched off afterwards.
            set
            {
                InitWithNewOriginalImage(value);
                NoSplitCommandExecute(null);
            }
        }

        public string OriginalFileName
        {
            get
            {
                return _OriginalFileName;
            }
            // Only the file name part is stored, but the full value is used to build the Uri, so
            // it must be an absolute path or URI or the Uri constructor throws.
            set
            {
                _OriginalFileName = System.IO.Path.GetFileName(value);
                OnPropertyChanged("OriginalFileName");

                BitmapImage bitMap = new BitmapImage();
                bitMap.BeginInit();
                bitMap.UriSource = new Uri(value);
                bitMap.EndInit();
                bitMap.Freeze();

                InitWithNewOriginalImage(bitMap);

                //in case of memory problems the image is shrinked down to less than 1mio pixels
                while (null == _OriginalImage && bitMap.PixelHeight * bitMap.PixelWidth > 1000000)
                {
                    int lWidth = bitMap.PixelWidth / 2;
                    int lHeight = bitMap.PixelHeight / 2;

                    bitMap = null;
                    bitMap = new BitmapImage();
                    bitMap.BeginInit();
                    bitMap.DecodePixelWidth = lWidth;
                    bitMap.DecodePixelHeight = lHeight;
                    bitMap.UriSource = new Uri(value);
                    bitMap.EndInit();
                    bitMap.Freeze();

                    InitWithNewOriginalImage(bitMap);
                }
                bitMap = null;

                NoSplitCommandExecute(null);
            }
        }

        /// <summary>
        /// Resets all state and then adopts bitMap as the original. Handlers are detached while the
        /// lists are cleared so the clears raise no rerender or notification. On null or failure
        /// _OriginalImage stays null and no OriginalImage notification is sent.
        /// </summary>
        private void InitWithNewOriginalImage(BitmapSource bitMap)
        {
            _CurrentUserOperations.CollectionChanged -= OnCurrentUserOperationsChanged;
            _CurrentUserOperations.Clear();
            _CurrentUserOperations.CollectionChanged += OnCurrentUserOperationsChanged;

            _UserOperations.CollectionChanged -= OnUserOperationsChanged;
            _UserOperations.Clear();
            _UserOperations.CollectionChanged += OnUserOperationsChanged;

            _PreviewSizedImage = null;

            _DisplayImage = null;
            OnPropertyChanged("DisplayImage");

            _UserImage = null;
            OnPropertyChanged("UserImage");

            _OriginalImage = null;
            _FullSizeDisplayImage = null;
            DisplaySplitImage = null;

            if (_PnZ != null)
                _PnZ.OriginalContentSize = Size.Empty;

            if (null == bitMap)
            {
                _OriginalImage = null;
                return;
            }

            try
            {
                // Bgr32 fixes the layout at 4 bytes per pixel, which the stride computation below
                // relies on.
                if (bitMap.Format != PixelFormats.Bgr32)
                    bitMap = new FormatConvertedBitmap(bitMap, PixelFormats.Bgr32, null, 0);

                // WPF sizes a bitmap in device-independent units derived from its dpi, so pixels
                // are copied into a new 96 dpi bitmap to make those units equal pixel counts.
                // Example: 1000 px wide gives a stride of 4000 bytes.
                if (bitMap.DpiX != 96.0 || bitMap.DpiY != 96.0 )
                {
                    int lStride = bitMap.PixelWidth * 4;
                    byte[] lPixels = new byte[lStride * bitMap.PixelHeight];
                    bitMap.CopyPixels(lPixels, lStride, 0);

                    _OriginalImage = new WriteableBitmap(bitMap.PixelWidth, bitMap.PixelHeight, 96, 96, PixelFormats.Bgr32, null);
                    _OriginalImage.WritePixels(new Int32Rect(0, 0, bitMap.PixelWidth, bitMap.PixelHeight), lPixels, lStride, 0);
                }
                else if (!(bitMap is WriteableBitmap))
                    _OriginalImage = new WriteableBitmap(bitMap);
                else
                    _OriginalImage = bitMap as WriteableBitmap;

                // Freezing makes the bitmap immutable, which WPF requires before worker threads in
                // TransformPreviewAsync may read it.
                _OriginalImage.Freeze();
            }
            catch (Exception e)
            {

                // The null left here is what the OriginalFileName setter checks before retrying at
                // a smaller decode size.
                _OriginalImage = null;
                ResDebug.wPrintf(RD.User, RD.Error, "ImagepresenterModel.InitWithNewOriginalImage Exception  " + e.Message + "\n");
                return;
            }

            OnPropertyChanged("OriginalImage");
            if (_PnZ != null)
            {
                _PnZ.OriginalContentSize = new Size(_OriginalImage.PixelWidth, _OriginalImage.PixelHeight);
                // A new content size makes the view zoom to fit.
                _PnZ.ZoomMode = Api.ZoomModes.ZoomToFit;
            }
        }

        /// <summary>
        /// Reads the whole file at _OriginalXMLFileName. When parsing succeeds the list object is
        /// replaced and the handler moved to it; otherwise the current list is kept. In both cases
        /// the PnZ content size is recomputed and listeners are notified, and read or parse errors
        /// are only logged.
        /// </summary>
        private void LoadXML()
        {
            if (File.Exists(_OriginalXMLFileName))
            {
                try
                {
                    StreamReader lXMLStream = File.OpenText(_OriginalXMLFileName);
                    string lXML = lXMLStream.ReadToEnd();
                    lXMLStream.Close();

                    ImageOperations lNewOps = new ImageOperations();
                    if (lNewOps.FromString(lXML, XMLVersion))
                    {
                        _UserOperations.CollectionChanged -= OnUserOperationsChanged;
                        _UserOperations = lNewOps;
                        _UserOperations.CollectionChanged += OnUserOperationsChanged;
                    }

                    SetPreviewCalculationStartRect();

                    OnPropertyChanged("UserOperations");
                }
                catch (Exception e)
                {
                    ResDebug.wPrintf(RD.User, RD.Error, "ImagepresenterModel.OriginalFileName.set Exception reading " + _OriginalXMLFileName + " " + e.Message + "\n");
                }
            }
        }

        /// <summary>
        /// Overwrites the file (append is false) with the applied operators serialized as UTF-16
        /// text; nothing is written while the file name is empty, and errors are only logged.
        /// </summary>
        private void SaveXML()
        {
            if (_OriginalXMLFileName != "")
            {
                try
                {
                    string lXML = UserOperations.ToString(XMLVersion);


                    StreamWriter lXMLWriter = new StreamWriter(_OriginalXMLFileName, false, Encoding.Unicode);

                    lXMLWriter.Write(lXML);

                    lXMLWriter.Flush();
                    lXMLWriter.Close();
                }
                catch (Exception e)
                {
                    ResDebug.wPrintf(RD.User, RD.Error, "ImagepresenterModel.OnUserOperationsHistoryChanged Exception writing " + _OriginalXMLFileName + " " + e.Message + "\n");
                }
            }
        }
        #endregion

        #region access to und creation of a new PnZ

        public PanAndZoomCalculator PnZ
        {
            get
            {
                return _PnZ;
            }
            // Moves the PropertyChanged subscription to the new calculator and re-runs the preview
            // geometry, which returns early until both canvas and content sizes are known.
            set
            {
                if (value != _PnZ)
                {
                    if (_PnZ != null)
                    {
                        _PnZ.PropertyChanged -= PnZChanged;
                    }
                    _PnZ = value;
                    if (_PnZ != null)
                    {
                        _PnZ.PropertyChanged += PnZChanged;
                    }

                    PreviewGeometryChanged();

                    OnPropertyChanged("PnZ");
                }
            }
        }

        /// <summary>
        /// Only the two properties that change what is visible lead to a re-layout.
        /// </summary>
        private void PnZChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ContentRect" || e.PropertyName == "OriginalContentSize")
                PreviewGeometryChanged();
        }

        #endregion

        #region access to UserOperations

        public ImageOperations UserOperations  
        { 
            get 
            { 
                return _UserOperations; 
            } 
            // value must not be null, because the handler is attached to it directly; the whole
            // preview is then rerendered from the applied operators.
            set 
            {
                _UserOperations.CollectionChanged -= OnUserOperationsChanged;
                _UserOperations = value; 
                _UserOperations.CollectionChanged += OnUserOperationsChanged;
                TriggerResizeOrRerender(ImageViewerStartPoint.StartAtUserOperations);                
                OnPropertyChanged("UserOperations");
            }
        }

        public BitmapSource UserImage
        {
            get
            {
                return _UserImage;
            }
        }
        
        /// <summary>
        /// Requires a loaded original. Each geometry consumer receives the original pixel size and
        /// the whole applied list.
        /// </summary>
        private void UpdateGeometricConsumers()
        {
            Size lSize = new Size(_OriginalImage.PixelWidth, _OriginalImage.PixelHeight );
            IImageOperator lOperator;
            foreach (object o in _UserOperations)
            {
                lOperator = o as IImageOperator;
                if (lOperator is IImageGeometryConsumer)
                    (lOperator as IImageGeometryConsumer).UpdateGeometry(lSize, _UserOperations);
            }
        }

        private void OnUserOperationsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("UserOperations");
        }

        /// <summary>
        /// Only XML, EffectProperty and IsUserDisabled changes of an applied operator refresh the
        /// geometry consumers and rerender.
        /// </summary>
        private void OnUserOperationsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "XML" || e.PropertyName == "EffectProperty" || e.PropertyName == "IsUserDisabled")
            {
                UpdateGeometricConsumers();
                TriggerResizeOrRerender(ImageViewerStartPoint.StartAtUserOperations);
            }
        }

        /// <summary>
        /// When an operator with the same ID exists, its latest instance is replaced in place and
        /// keeps its position. Otherwise the operator goes right after the latest instance of the
        /// nearest earlier ID in procorder, at index 0 when none is present, and IDs absent from
        /// procorder are appended. Example: [RedEye, Crop] plus Straighten: Rotate is absent,
        /// RedEye sits at 0, so the insert at 1 gives [RedEye, Straighten, Crop].
        /// </summary>
        private void AddOperatorToUserOperations(ImageOperations ops, IImageOperator op, ImageOperatorIDList procorder)
        {
            int lIndex = ops.GetLatestInstanceIndex(op.ID);
            if (lIndex != -1)
            {
                ops[lIndex].PropertyChanged -= OnUserOperationsPropertyChanged;
                ops[lIndex] = op;
                ops[lIndex].PropertyChanged += OnUserOperationsPropertyChanged;
            }
            else
            {
                op.PropertyChanged += OnUserOperationsPropertyChanged;

                lIndex = procorder.IndexOf(op.ID);
                if (-1 == lIndex)
                    ops.Add(op);
                else
                {
                    int lWhere = 0;
                    // The loop stops at the first hit, because a hit makes lWhere at least 1.
                    for (int i = lIndex - 1; i >= 0 && 0 == lWhere; i--)
                    {
                        int lWhereTest = ops.GetLatestInstanceIndex(procorder[i]);
                        if (-1 != lWhereTest)
                            lWhere = lWhereTest + 1;
                    }
                    ops.Insert(lWhere, op);
                }
            }
        }

        /// <summary>
        /// Adds or replaces a single operator, then refreshes the geometry consumers and rerenders
        /// from the applied operators.
        /// </summary>
        public void AddOperatorToUserOperations(IImageOperator op)
        {
            if (_UserOperations == null || null == _OriginalImage)
                return;

            AddOperatorToUserOperations(_UserOperations, op, ProcessingOrder);

            UpdateGeometricConsumers();

            TriggerResizeOrRerender(ImageViewerStartPoint.StartAtUserOperations);
        }

        /// <summary>
        /// Adds every operator first and rerenders once at the end. A split before image is
        /// rendered again only when at least one geometry operator was added.
        /// </summary>
        public void AddOperatorToUserOperations(ImageOperations ops)
        {
            if (!(_UserOperations == null || null == _OriginalImage))
            {
                bool bGeoChanges = false;
                foreach (IImageOperator lOperator in ops)
                {
                    AddOperatorToUserOperations(_UserOperations, lOperator, ProcessingOrder);
                    bGeoChanges |= lOperator is IImageGeometryOperator;
                }

                if (bGeoChanges)
                    RenderBeforeImage();

                UpdateGeometricConsumers();

                TriggerResizeOrRerender(ImageViewerStartPoint.StartAtUserOperations);
            }
        }

        /// <summary>
        /// Drops the full-size cache and recomputes the content size. Unless a current operator
        /// asks for an optimized preview, PreviewGeometryChanged renders the full-size image
        /// synchronously. Otherwise a scaled and cropped preview is rendered inline when any
        /// operator demands NoThreading, and queued for a worker thread when none does.
        /// </summary>
        private void TriggerResizeOrRerender(ImageViewerStartPoint rerenderstart )
        {
            if (_OriginalImage == null)
                return;

            _FullSizeDisplayImage = null;
            SetPreviewCalculationStartRect();

            if (_FullSizeDisplayImage == null)
            {
                if (!(WantOptimizedPreview() && null == _FullSizeDisplayImage))
                {
                    PreviewGeometryChanged();
                    return;
                }

                if (NoThreading())
                    DoPreview( rerenderstart );
                else
                    AddAsyncPreviewRequest( rerenderstart );
            }
        }
        #endregion

        #region access to current user operations

        public ImageOperations CurrentUserOperations
        {
            get
            {
                return _CurrentUserOperations;
            }
        }

        /// <summary>
        /// Attaches or detaches property handlers and decides whether to rerender. An added overlay
        /// that wants an uncropped image changes the final clipping. A removed operator needs a
        /// rerender when it was active or edited, unless an apply follows. A replacement needs one
        /// when the new operator is active or is such an overlay. Other actions only reach the
        /// common steps below.
        /// </summary>
        private void OnCurrentUserOperationsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            bool bRerenderRequest = false;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (IImageOperator o in e.NewItems)
                    {
                        o.PropertyChanged += OnCurrentUserOperationsPropertyChanged;
                        if (o is IImageOperatorOverlay)
                            bRerenderRequest |= ((o as IImageOperatorOverlay).OverlayFlags & ImageOperatorOverlayFlags.WantUncroppedPreviewImage) == ImageOperatorOverlayFlags.WantUncroppedPreviewImage; 
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (IImageOperator o in e.OldItems)
                    {
                        o.PropertyChanged -= OnCurrentUserOperationsPropertyChanged;
                        bRerenderRequest |= (_bCurrentUserOperationsPropertyChanged || o.IsActive ) && !_bApplyWillFollow;                                                                                    
                    }
                    break;

                case NotifyCollectionChangedAction.Replace:
                    foreach (IImageOperator i in e.NewItems)
                    {
                        i.PropertyChanged += OnCurrentUserOperationsPropertyChanged;
                        bRerenderRequest |= i.IsActive;
                        if (i is IImageOperatorOverlay)
                            bRerenderRequest |= ((i as IImageOperatorOverlay).OverlayFlags & ImageOperatorOverlayFlags.WantUncroppedPreviewImage) == ImageOperatorOverlayFlags.WantUncroppedPreviewImage;                                             
                    }
                    foreach (IImageOperator o in e.OldItems)
                    {
                        o.PropertyChanged -= OnCurrentUserOperationsPropertyChanged;
                    }
                    break;
            }

            // An operator that makes split impossible switches split off.
            if( !SplitCommandCanExecute( this ))
                NoSplitCommandExecute( this );

            if (bRerenderRequest)
                TriggerResizeOrRerender(ImageViewerStartPoint.StartAtUserOperations);
        
            OnPropertyChanged("CurrentUserOperations");
            _SplitCommand.OnCanExecuteChanged();

            // Every collection change resets the edited flag, so ApplyCurrentUserOperation reads
            // the flag before removing the operator.
            _bCurrentUserOperationsPropertyChanged = false;
        }

        /// <summary>
        /// The edited flag is saved before Remove, because the collection handler clears it. The
        /// operator is applied only when it is active or was edited, and is otherwise dropped;
        /// bModified receives whether it was edited.
        /// </summary>
        public void ApplyCurrentUserOperation(IImageOperator op, ref bool bModified)
        {
            if (null == op)
                return;

            bool bPropChange = _bCurrentUserOperationsPropertyChanged;

            _bApplyWillFollow = true;

            _CurrentUserOperations.Remove(op);

            if (op.IsActive || bPropChange)
                AddOperatorToUserOperations(op);

            _bApplyWillFollow = false;
            
            bModified = bPropChange;
            _bCurrentUserOperationsPropertyChanged = false;
        }        

        /// <summary>
        /// Overlays flagged DoNotApplyForPreview never rerender. In optimized mode the first change
        /// since the last reset renders from the applied operators, and later changes reuse the
        /// cached user image, because the flag is set only after the render is triggered.
        /// </summary>
        private void OnCurrentUserOperationsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            bool bPreviewChanged = true;
            if (sender is IImageOperatorOverlay)
                if( ((sender as IImageOperatorOverlay).OverlayFlags & ImageOperatorOverlayFlags.DoNotApplyForPreview) != 0 )
                    bPreviewChanged = false;

            if (bPreviewChanged)
            {
                ImageViewerStartPoint lStart = (WantOptimizedPreview() && _bCurrentUserOperationsPropertyChanged) ? ImageViewerStartPoint.StartAtUserImage : ImageViewerStartPoint.StartAtUserOperations;
                TriggerResizeOrRerender(lStart);
            }
            OnPropertyChanged("CurrentUserOperationsProperty");
    
             _bCurrentUserOperationsPropertyChanged = true;
        }

        /// <summary>
        /// Used as procorder whenever operators are inserted into the applied list.
        /// </summary>
        public ImageOperatorIDList ProcessingOrder { get; set; }
        #endregion

        #region access to und creation of a new Preview

        /// <summary>
        /// Empty when the full-size render is on display, since nothing is cropped then.
        /// </summary>
        public Rect PreviewCropRect
        {
            get
            {
                if (_FullSizeDisplayImage == _DisplayImage )
                    return new Rect(0, 0, 0, 0);
                else
                    return _PreviewCropRect;
            }
        }

        public BitmapSource DisplayImage
        {
            get
            {
                return _DisplayImage;
            }
            // The setters below notify only when the value actually changes.
            internal set
            {
                if (_DisplayImage != value)
                {
                    _DisplayImage = value;
                    OnPropertyChanged("DisplayImage");
                }
            }
        }

        public Rect DisplayScreenRect
        {
            get
            {
                return _DisplayScreenRect;
            }
            internal set
            {
                if (value != _DisplayScreenRect)
                {
                    _DisplayScreenRect = value;
                    OnPropertyChanged("DisplayScreenRect");
                }
            }
        }

        public Rect ContentRect
        {
            get
            {
                return _ContentRect;
            }
            internal set
            {
                if (value != _ContentRect)
                {
                    _ContentRect = value;
                    OnPropertyChanged("ContentRect");
                }
            }
        }

        /// <summary>
        /// Returns false as soon as any current overlay asks for an uncropped preview image; with
        /// no current operators it returns true.
        /// </summary>
        private bool WantFinalClipping()
        {
            bool rc = true;
            for (int i = 0; i < _CurrentUserOperations.Count; i++)
            {
                if (_CurrentUserOperations[i] is IImageOperatorOverlay)
                    if (((_CurrentUserOperations[i] as IImageOperatorOverlay).OverlayFlags & ImageOperatorOverlayFlags.WantUncroppedPreviewImage) != 0)
                        rc = false;
            }
            return rc;
        }

        /// <summary>
        /// Returns true when any current operator with parameters sets OptimzePreviewForSpeed.
        /// </summary>
        private bool WantOptimizedPreview()
        {
            bool lWantOptimizedPreview = false;
            for (int i = 0; i < _CurrentUserOperations.Count; i++)
            {
                if (_CurrentUserOperations[i] is IImageOperatorParameters )
                    if( ( (_CurrentUserOperations[i] as IImageOperatorParameters).EditFlags & ImageOperatorEditFlags.OptimzePreviewForSpeed) != 0 )
                        lWantOptimizedPreview = true;
            }
            return lWantOptimizedPreview;
        }

        /// <summary>
        /// Returns true when any current operator, or any active applied one, sets NoThreading;
        /// either makes rendering synchronous.
        /// </summary>
        private bool NoThreading()
        {
            for (int i = 0; i < _CurrentUserOperations.Count; i++)
            {
                if (_CurrentUserOperations[i] is IImageOperatorParameters)
                    if (((_CurrentUserOperations[i] as IImageOperatorParameters).EditFlags & ImageOperatorEditFlags.NoThreading) != 0)
                        return true;
            }

            for (int i = 0; i < _UserOperations.Count; i++)
            {
                if (_UserOperations[i].IsActive && _UserOperations[i] is IImageOperatorParameters)
                    if (((_UserOperations[i] as IImageOperatorParameters).EditFlags & ImageOperatorEditFlags.NoThreading) != 0)
                        return true;
            }


            return false;
        }
        /// <summary>
        /// Content size after the applied geometry operators, floored to whole pixels. Example:
        /// 1000.7 x 600.2 becomes 1000 x 600.
        /// </summary>
        private void SetPreviewCalculationStartRect()
        {
            if (_OriginalImage == null || _PnZ == null)
                return;

            Size lContentSize = new Size(_OriginalImage.PixelWidth, _OriginalImage.PixelHeight);
            GeometricProcessingHelper lHelper = new GeometricProcessingHelper(_UserOperations, lContentSize, WantFinalClipping());

            Size lResizedSize = lHelper.GetResultSize();
            lResizedSize.Width = Math.Floor(lResizedSize.Width);
            lResizedSize.Height = Math.Floor(lResizedSize.Height);

            _PnZ.OriginalContentSize = lResizedSize;
        }

        /// <summary>
        /// Runs only when the canvas size and content size are known and an image is loaded. It
        /// computes the crop, shows the cached full-size image or renders one synchronously, drops
        /// the preview cache because scale or crop may have changed, and copies the content rect
        /// into both rect properties.
        /// </summary>
        private void PreviewGeometryChanged()
        {
            if (_PnZ == null || _PnZ.CanvasSize.IsEmpty || _PnZ.OriginalContentSize.IsEmpty || _OriginalImage == null )
                return;


            ResDebug.wPrintf(RD.User, RD.IPMMessage, "ImagePresenterModel.PreviewGeometryChanged\n");

            _PreviewScaleFactor = _PnZ.ZoomFactor;

            //PreviewCrop = areas that sticks out
            Rect lCanvasRect = new Rect(_PnZ.CanvasSize);
            Rect lScaledRect = _PnZ.ContentRect;

            if (!lCanvasRect.Contains(lScaledRect))
            {
                // Rect.Scale multiplies both position and size. Example: zoom 2 turns
                // (100,50,400,300) into (200,100,800,600).
                _PreviewCropRect = _PnZ.DisplayedContentRect;
                _PreviewCropRect.Scale(_PreviewScaleFactor, _PreviewScaleFactor);
            }
            else
            {
                _PreviewCropRect = new Rect(0, 0, 0, 0);


            }

            if (_FullSizeDisplayImage == null)
                RenderFullSizeDisplayImage(true);
            else
            {
                _DisplayImage = _FullSizeDisplayImage;
                OnPropertyChanged("DisplayImage");
            }

            _PreviewSizedImage = null;

            if (!_DisplayScreenRect.Equals( PnZ.ContentRect ) )
                DisplayScreenRect = PnZ.ContentRect;

            if (!_ContentRect.Equals(PnZ.ContentRect))
                ContentRect = PnZ.ContentRect;            

       }

        #endregion

        #region access to und creation of a new split view

        /// <summary>
        /// The lock is held while OnPropertyChanged runs inside the setter.
        /// </summary>
        public BitmapSource DisplaySplitImage
        {
            get
            {
                lock (_DisplaySplitImageAccess)
                {
                    return _DisplaySplitImage;
                }
            }

            internal set
            {
                lock (_DisplaySplitImageAccess)
                {
                    if (_DisplaySplitImage != value)
                    {
                        _DisplaySplitImage = value;
                        OnPropertyChanged("DisplaySplitImage");
                    }
                }
            }
        }

        public bool SplitActive
        {
            get
            {
                return _SplitActive;
            }
            // The before image is rendered only when switching on and none is cached.
            set
            {
                if (_SplitActive != value)
                {
                    if (null == DisplaySplitImage)
                        if( value )
                            RenderBeforeImage();
                    
                    _SplitActive = value;
                    _SplitCommand.State = value;
                    OnPropertyChanged("SplitActive");
                }
            }
        }

        /// <summary>
        /// Renders the before image synchronously for the split view. Both queued requests are
        /// marked cancelled first, so TransformPreviewPerformed discards their results.
        /// </summary>
        private void RenderBeforeImage()
        {

            if (_OriginalImage == null)
                return;

            if (_CurrentRequest != null)
                _CurrentRequest.Cancel = true;

            if (_NextRequest != null)
                _NextRequest.Cancel = true;

            ResDebug.wPrintf(RD.User, RD.IPMMessage, "ImagePresenterModel.DoPreview\n");

            ImageViewer lImageViewer = CreatePreviewRequest( ImageViewerStartPoint.StartAtUserOperations);
            lImageViewer.RenderBeforeImage();
            DisplaySplitImage = lImageViewer.ResultImage;
        }
        #endregion

        #region preview transformation

        /// <summary>
        /// Builds a request from the current lists and cached images. In optimized mode it also
        /// receives the crop (only when its width is nonzero), the zoom scale and a target equal to
        /// the canvas intersected with the content rect; Rect.Intersect yields Rect.Empty when they
        /// do not overlap.
        /// </summary>
        private ImageViewer CreatePreviewRequest(ImageViewerStartPoint startpoint)
        {
            ImageViewer lTransform = new ImageViewer();
            lTransform.UserOperations = _UserOperations;
            lTransform.CurrentOperations = _CurrentUserOperations;
            lTransform.Source = _OriginalImage;
            lTransform.UserImage = _UserImage;
            lTransform.PreviewImage = _PreviewSizedImage;
            lTransform.StartPoint = startpoint;

            if (WantOptimizedPreview())
            {
                if (_PreviewCropRect.Width != 0)
                    lTransform.PreviewCrop = _PreviewCropRect;
                lTransform.PreviewScale = new ScaleTransform(_PreviewScaleFactor, _PreviewScaleFactor);
                Rect lCanvasRect = new Rect(_PnZ.CanvasSize);
                Rect lScaledRect = _PnZ.ContentRect;
                lTransform.TargetRect = Rect.Intersect(lCanvasRect, lScaledRect);
            }

            lTransform.WantFinalClipping = WantFinalClipping();

            return lTransform;
        }

        /// <summary>
        /// Applies a finished request on the UI thread; a cancelled one is only cleaned. Clean runs
        /// in every case, also after an exception.
        /// </summary>
        private void TransformPreviewPerformed(ImageViewer i)
        {
            ResDebug.wPrintf(RD.User, RD.IPMMessage, "ImagePresenterModel.TransformPreviewPerformed\n");

            if (i.Cancel)
            {
                ResDebug.wPrintf(RD.User, RD.IPMMessage, "ImagePresenterModel.TransformPreviewPerformed request cancelled\n");
            }
            else
            {
                try
                {
                    //UserImage and PreviewSizedImage are available for reuse for next operator for speed improvement in combination with optimized preview
                    if ((i.StartPoint <= ImageViewerStartPoint.StartAtUserOperations && _UserImage != i.UserImage) || null == _UserImage)
                    {
                        _UserImage = i.UserImage;
                        OnPropertyChanged("UserImage");
                    }

                    if (i.StartPoint <= ImageViewerStartPoint.StartAtPreviewImage)
                    {
                        _PreviewSizedImage = i.PreviewImage;
                    }

                    ResDebug.wPrintf(RD.User, RD.IPMMessage, "ImagePresenterModel.TransformPreviewPerformed update properties\n");

                    if (!i.TargetRect.IsEmpty)
                        DisplayScreenRect = i.TargetRect;

                    DisplayImage = i.ResultImage;

                    // The result counts as full-size only when it covers the whole content rect. A
                    // cropped optimized preview has a smaller target, so the cache stays null.
                    _FullSizeDisplayImage = ( i.TargetRect.IsEmpty || i.TargetRect == _PnZ.ContentRect ) ? DisplayImage : null;

                    ResDebug.wPrintf(RD.User, RD.IPMMessage, "ImagePresenterModel.TransformPreviewPerformed properties updated\n");

                }
                catch (Exception e)
                {
                    ResDebug.wPrintf(RD.User, RD.Error, "ImagePresenterModel.TransformPreviewPerformed EXCEPTION " + e.ToString() + "\n");
                }
            }

            i.Clean();
        }

        /// <summary>
        /// Synchronous render. Queued requests are marked cancelled; the worker still reports back
        /// later, but its result is discarded.
        /// </summary>
        private void DoPreview(ImageViewerStartPoint startpoint)
        {
            if (_OriginalImage == null)
                return;

            if( _CurrentRequest != null )
                _CurrentRequest.Cancel = true;

            if( _NextRequest != null )
                _NextRequest.Cancel = true;

            ResDebug.wPrintf(RD.User, RD.IPMMessage, "ImagePresenterModel.DoPreview\n");
            ImageViewer lImageViewer = CreatePreviewRequest( startpoint );
            lImageViewer.TransformPreview();
            TransformPreviewPerformed(lImageViewer);
        }

        /// <summary>
        /// Does nothing while a full-size render is already cached.
        /// </summary>
        private void FullSizeDisplayImageRenderTimerCallback(object sender, EventArgs e)
        {
            if (_FullSizeDisplayImage != null)
                return;

            RenderFullSizeDisplayImage(false);
        }

        /// <summary>
        /// Renders the whole content at scale 1 into ContentRect and caches it. In immediate mode
        /// queued requests are cancelled and the result is shown. In background mode it gives up
        /// while a worker request runs, and the result is only cached.
        /// </summary>
        private void RenderFullSizeDisplayImage(bool bForImmediateDisplay)
        {
            if (_OriginalImage == null)
                return;

            ResDebug.wPrintf(RD.User, RD.IPMMessage, "RenderFullSizeDisplayImage\n");

            if (bForImmediateDisplay)
            {
                if (_CurrentRequest != null)
                    _CurrentRequest.Cancel = true;
                if (_NextRequest != null)
                    _NextRequest.Cancel = true;
            }
            else
            {
                if (_CurrentRequest != null)
                    return;
            }
            
            ImageViewer lTransform = CreatePreviewRequest(ImageViewerStartPoint.StartAtUserOperations);
            lTransform.PreviewCrop = new Rect(0, 0, 0, 0);
            lTransform.PreviewScale = new ScaleTransform(1.0f, 1.0f);
            lTransform.TargetRect = _PnZ.ContentRect;
            
            lTransform.TransformPreview();
            _FullSizeDisplayImage = lTransform.ResultImage;
            
            if( bForImmediateDisplay )
                TransformPreviewPerformed(lTransform);
            else
                lTransform.Clean();


            _FullSizeDisplayImageRenderTimer.IsEnabled = false;
        }


        /// <summary>
        /// Starts the request on a thread-pool thread through delegate BeginInvoke when none is
        /// running. Otherwise it replaces the waiting request and inherits its target rect when it
        /// has none. Example: waiting target (10,10,300,200), new non-optimized request with an
        /// empty target: it inherits that rect.
        /// </summary>
        private void AddAsyncPreviewRequest(ImageViewerStartPoint startpoint)
        {
            if (_OriginalImage == null)
                return;

            ImageViewer lTransform = CreatePreviewRequest( startpoint );

            if (_CurrentRequest == null )
            {
                ResDebug.wPrintf(RD.User, RD.IPMMessage, "ImagePresenterModel.AddAsyncPreviewRequest: UI thread " + Thread.CurrentThread.ManagedThreadId + " calls TransformPreviewAsync\n");
                _CurrentRequest = lTransform;
                AsyncImageViewer lDelegate = new AsyncImageViewer(TransformPreviewAsync);
                lDelegate.BeginInvoke( _CurrentRequest, null, null);
            }
            else
            {
                Rect lTargetRect = Rect.Empty;
                
                if (_NextRequest != null)
                    lTargetRect = _NextRequest.TargetRect;

                _NextRequest = lTransform;
                
                if (_NextRequest.TargetRect.IsEmpty)
                    _NextRequest.TargetRect = lTargetRect;
            }
        }

        /// <summary>
        /// Runs on the worker thread; an exception marks the request cancelled so its result is
        /// discarded. Invoke is synchronous, so the worker blocks until the UI thread has handled
        /// the result.
        /// </summary>
        internal void TransformPreviewAsync(ImageViewer i)
        {
            try
            {
                i.TransformPreview();
            }
            catch (Exception e)
            {
                i.Cancel = true;
                ResDebug.wPrintf(RD.User, RD.Error, "ImagePresenterModel.TransformPreviewAsync EXCEPTION " + e.ToString() + "\n");
            }
            AsyncImageViewer lDelegate = new AsyncImageViewer(TransformPreviewAsyncPerformed);
            _myDispatcher.Invoke(DispatcherPriority.Normal, lDelegate, i);
        }

        /// <summary>
        /// Runs on the UI thread. It applies the result and promotes the waiting request. Before
        /// starting it, the promoted request gets the user image and preview that were just
        /// updated, so it can reuse them.
        /// </summary>
        internal void TransformPreviewAsyncPerformed(ImageViewer i)
        {
            TransformPreviewPerformed(i);
            _CurrentRequest = _NextRequest;
            _NextRequest = null;
                        
            if (_CurrentRequest != null)
            {
                ResDebug.wPrintf(RD.User, RD.IPMMessage, "ImagePresenterModel.TransformPreviewAsyncPerformed: UI thread " + Thread.CurrentThread.ManagedThreadId + " calls TransformPreviewAsync\n");
                _CurrentRequest.UserImage = _UserImage;
                _CurrentRequest.PreviewImage = _PreviewSizedImage;
                AsyncImageViewer lDelegate = new AsyncImageViewer(TransformPreviewAsync);
                lDelegate.BeginInvoke( _CurrentRequest, null, null);
            }
        }

        #endregion
    }
}
