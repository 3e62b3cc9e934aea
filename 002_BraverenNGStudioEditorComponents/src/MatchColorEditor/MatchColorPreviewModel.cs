using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Util;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents.MatchColorEditor
{
    /// <summary>
    /// Wraps a preview player and pan/zoom model for the match-color editor and extracts pixels of
    /// the current frame.
    /// </summary>
    internal class MatchColorPreviewModel : Model, Braveren.AppFramework.IPublicInterface
    {
        private IPreviewMediaPlayerModel _previewModel;
        private IPanZoomModel _panZoomModel;

        private double _visibleTimespan;
        private double _visibleStartTime;

        private IBaseClip _clip;
        private MTime _clipRecin;
        private MTime _clipMarkin;
        private IView _inlay;
        private IView _transportButtonsView;

        public string Description
        {
            get { return "Match Color Preview Model"; }
        }

        private string _previewName = string.Empty;
        public MatchColorPreviewModel(string previewName)
        {
            _previewName = previewName;

            // CreateInstance may yield null; only the player setup is guarded, and the model is
            // still added as nested.
            _previewModel = ClassTypeImplementingInterface.CreateInstance<IPreviewMediaPlayerModel>();
            if (_previewModel != null)
            {
                _previewModel.M_Player.PlaybackQualityMode = PlaybackQuality.PlaybackHighQuality;
                _previewModel.PropertyChanged += OnPreviewModelChanged;
            }

            this.AddNestedModel(_previewModel);

            _panZoomModel = ClassTypeImplementingInterface.CreateInstance<IPanZoomModel>();
            this.AddNestedModel(_panZoomModel);
        }

        /// <summary>
        /// Detaches the preview handler before base shutdown so no property change reaches this
        /// model during teardown.
        /// </summary>
        public override bool Shutdown()
        {
            if (_previewModel != null)
            {
                _previewModel.PropertyChanged -= OnPreviewModelChanged;
            }

            base.Shutdown();

            return true;
        }


        #region SourceModel/RecordModel Members

        public IPreviewMediaPlayerModel PreviewModel
        {
            get { return _previewModel; }
        }

        public IPanZoomModel PanZoomModel
        {
            get { return _panZoomModel; }
        }

        private void OnPreviewModelChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "OriginalSize")
            {
                // Keeps pan/zoom content size in step with the media's native size whenever the
                // player reports it.
                _panZoomModel.OriginalContentSize = _previewModel.OriginalSize;
            }
        }

        #endregion


        #region visibleTimeRange

        public double VisibleTimespan
        {
            get { return _visibleTimespan; }
            set { if (_visibleTimespan != value) { _visibleTimespan = value; OnPropertyChanged("VisibleTimespan"); } }
        }

        public double VisibleStartTime
        {
            get { return _visibleStartTime; }
            set { if (_visibleStartTime != value) { _visibleStartTime = value; OnPropertyChanged("VisibleStartTime"); } }
        }
        #endregion

        #region SetDocument

        public void SetDocument(InputValueProperty inputValueProperty, ISequence parentSequence)
        {
            if (inputValueProperty == null)
            {
                // A null input clears the player document but leaves _clip and the cached
                // recin/markin as they were.
                _previewModel.SetDocument(null);
                return;
            }

            // Without both a document and a clip the call does nothing, keeping the previous clip
            // shown.
            if (inputValueProperty.Document != null && inputValueProperty.Clip != null)
            {
                _clip = inputValueProperty.Clip;

                if (_clip == null)
                    return;

                MTime startPos, duration;
                // Standalone clip: timeline position and source position are both ClipIn, so their
                // offset is zero.
                if (parentSequence == null)
                {
                    startPos = _clip.ClipIn;
                    duration = _clip.ClipDuration;
                    _clipMarkin = _clipRecin = _clip.ClipIn;
                }
                else
                {
                    uint trackindex, clipindex;
                    parentSequence.GetTrackAndIndex(_clip.ObjectId, out trackindex, out clipindex);

                    ITrack track = parentSequence.GetTrack(trackindex);
                    // In a sequence, recin is the clip's position on the track and markin its
                    // source in-point; both are kept for mapping the player position to a source
                    // frame.
                    _clipRecin = startPos = track.GetRecIn(clipindex);
                    _clipMarkin = track.GetMarkIn(clipindex);
                    duration = track.GetDuration(clipindex);
                }

                setPreviewModelClipAndTime(_clip, startPos, duration);
            }
        }

        private void setPreviewModelClipAndTime(IBaseClip clip, MTime startTime, MTime duration)
        {
            _previewModel.SetClip(clip, startTime);

            VisibleStartTime = (double)startTime;
            VisibleTimespan = (double)duration;

            // NOTE: the following frequently trigger an AttemptPosition
            // which triggers a Player Update operation. The player updates itself
            // when the Start/End are changed, and then a second update can occur if
            // the position is out of the selected range.
            // The following sequence of code results in a minimum number of updates.
            _previewModel.M_Player.StartPos = startTime;
            // Range end is exclusive-style start + duration, e.g. start 10 s, duration 5 s gives
            // end 15 s.
            _previewModel.M_Player.EndPos = startTime + duration;
            _previewModel.M_Player.Player.Start = startTime;
            _previewModel.M_Player.Player.End = startTime + duration;

            _previewModel.M_Transport.MarkIn = startTime;
            _previewModel.M_Transport.MarkOut = startTime + duration;
            // Position is set last, after the range, so it already lies inside Start/End and no
            // extra range correction update occurs.
            _previewModel.M_Player.Position = startTime;
            _previewModel.M_Transport.Position = startTime;

        }
        #endregion

        #region Inlay View

        public IView Inlay
        {
            get { return _inlay; }
        }

        public IView CreateInlayView()
        {
            _inlay = ModelViewManager.GetView(_previewModel, new MvViewHint(MvExpertLevel.Novice, "Inlay"));

            return _inlay;
        }

        #endregion

        #region TransportButtonsView

        public IView TransportButtonsView
        {
            get { return _transportButtonsView; }
        }

        public IView CreateTransportButtonsView()
        {
            IModel transportModel = _previewModel.M_Transport;
            _transportButtonsView = ModelViewManager.GetView(transportModel, new MvViewHint(MvExpertLevel.Intermediate, "TransportControls"));

            return _transportButtonsView;
        }
        
        #endregion

        #region ImageStreamReceived, GetFrameBufferArray

        // needed by the brightness/contrast paint effect
        // The returned array should not be retained beyond
        // the usage by the effect - it's associated with the
        // current frame and will be replaced by the next frame
        public void GetFrameBufferArray(ref byte[] rgbaArray, ref int pixelWidth, ref int pixelHeight)
        {
            // Uses the clip from the last successful SetDocument; calling this before one leaves
            // _clip null.
            IDbObject clip = SequenceHelper.GetClipDbObject(_clip);

            // Create model and then set the clip to the MC, it will query the stream and then will see the callback
            IPreviewMediaPlayerModel model = ClassTypeImplementingInterface.CreateInstance<IPreviewMediaPlayerModel>();
            // A separate throwaway player forced to CPU display so decoded frames can be read as
            // pixels, independent of the visible preview.
            model.M_Player.ForceCPUDisplay = true;
            model.Initialize(new MVCInfo());
            model.M_Player.PlaybackQualityMode = PlaybackQuality.PlaybackHighRes;
            model.M_Player.PlaybackDisplayMode = PlaybackDisplayMode.FrameForward;

            #region use Invoke to prevent a lockup.

            // since we're copying the pixels from a background thread, we
            // have to do this synchronously (that's the distinction between Send and
            // BeginInvoke). Also, we use the second form of Invoke, where we pass in
            // the method that's invoked. Even though we don't need to pass any arguments,
            // using the first form, Invoke(Action<Object>, Object), can result in a dispatcher lockup,
            // which is why we use the version described below, where we Invoke a genericized
            // Action, which wraps our call to SetClip

            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Send,
                new Action(() =>
                {
                    // SetClip runs synchronously at Send priority on the calling thread's
                    // dispatcher so the clip is loaded before the image query below.
                    model.SetClip(clip);
                })
            );

            #endregion


            // load the current frame and get the pixels into a local byte array.
            IImageSource inputValue = (model.M_Player.Clip != null && model.M_Player.Clip.Valid) ?
                 model.M_Player.Clip.As<IImageSource>() : null;

            if (inputValue != null)
            {
                ImageParameters imageParams = new ImageParameters();

                // Maps the preview's timeline position into source time, e.g. position 12 s, recin
                // 10 s, markin 3 s reads source frame 5 s.
                imageParams.Position = _previewModel.Position - _clipRecin + _clipMarkin;

                DelayLoadedMrThumbnail dataHandler = new DelayLoadedMrThumbnail();
                // IgnoreCache forces a fresh decode of this exact frame rather than a cached
                // thumbnail.
                ICacheRequest cacheRequest = inputValue.GetImage(dataHandler, imageParams, ThumbnailRequestOptions.Full | ThumbnailRequestOptions.IgnoreCache, null);
                BitmapSource bitmapSource = null;
                if (cacheRequest.State == CacheRequestState.Loaded)
                {
                    bitmapSource = dataHandler.BitmapSource;
                }

                // On any failure the ref arguments are left untouched, so callers must preset them
                // to detect no frame.
                if (bitmapSource != null)
                {
                    pixelWidth = bitmapSource.PixelWidth;
                    pixelHeight = bitmapSource.PixelHeight;

                    // Tightly packed rows: e.g. 1920 pixels at 32 bpp gives a stride of 7680
                    // bytes; the array's layout follows the bitmap's own format.
                    int stride = bitmapSource.PixelWidth * bitmapSource.Format.BitsPerPixel / 8;
                    rgbaArray = new byte[bitmapSource.PixelHeight * stride];
                    bitmapSource.CopyPixels(rgbaArray, stride, 0);
                }
            }

            model.Shutdown();
        }

        #endregion
        public string PreviewName
        {
            get { return _previewName; }
            set { if (_previewName != value) { _previewName = value; OnPropertyChanged("PreviewName"); } }
        }
    }
}
