/*
 * Shows a color-graded preview of the clip selected in a timeline media editor, using either a
 * decoded video frame or a still picture. Model property changes and assigning Model call
 * RefreshImage. RefreshImage turns the timeline position into a source time, allowing for speed,
 * reverse, stretch and time freezes, and then seeks a MultiPlayer instance or loads the picture. A
 * CompositionTarget.Rendering handler, throttled to about 100 ms, picks up the frame and keeps an
 * ungraded copy for pixel picking. It runs the active color operators over the pixels, publishes
 * the result through Image and passes the pixels to the model's scope renderer. The flags
 * _imageChanged, _forceUpdateOne and _bNeedUpdateVideoSource carry pending work from refresh calls
 * to render ticks, and Shutdown undoes the event hookups and destroys the player.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.ComponentModel;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;

using Braveren.NGStudio.Components.Utilities;
using Braveren.NGStudio.JohanssonTools;

using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;
using Braveren.PinnacleServices.Metadata;

using System.IO;

using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents.DynamicFxWindows;

using System.Windows.Media.Imaging;
using System.Xml;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Its UI is a ColorGradeControl whose DataContext is this view, so the control binds to Image,
    /// SeekCommand, PlayCommand and the color-selection flags declared here.
    /// </summary>
    public class ColorGradeView : View
    {
        /// <summary>
        /// Created in the constructor and returned by UIElement; RefreshImage and the model event
        /// handlers also call it directly to toggle visibility and open selectors.
        /// </summary>
        protected ColorGradeControl userControl;
      
        #region FIELDS
        /// <summary>
        /// Path of the file currently open in _ImagePlayer; when a refresh names a different path,
        /// the player is reopened instead of only having its frame rate updated.
        /// </summary>
        private string _ImageFile = string.Empty;
        /// <summary>
        /// MultiPlayer handle; 0 means no player exists yet, and ClosePlayer ignores 0.
        /// </summary>
        private ulong _ImagePlayer;
        /// <summary>
        /// Player handle the last seek was issued for; it is set to 0 after a reopen so the
        /// comparison in RefreshImageFromVideo forces a fresh seek on the new player.
        /// </summary>
        private ulong _lastImagePlayer;
        /// <summary>
        /// Source position of the last seek; starting at -1 makes it differ from any first position
        /// of zero or more, so the first refresh always seeks.
        /// </summary>
        private double _lastTime = -1;
        /// <summary>
        /// Set when a seek is issued and cleared once a sample of nonzero size has been read; while
        /// it is set, the render tick re-seeks when no sample is ready and does not publish the
        /// older frame held in _decodeBit.
        /// </summary>
        private bool _bNeedUpdateVideoSource;

        private string    _lastProp = string.Empty;

        /// <summary>
        /// Path of the picture currently held in _pictureSource; RefreshImageFromPicture reloads
        /// only when it changes, and RefreshImageFromVideo clears it so that returning to the same
        /// picture reloads it.
        /// </summary>
        private string    _pictureFile = string.Empty;
        /// <summary>
        /// Decode buffer for video samples; it is reused while the sample size stays the same and
        /// is disposed and recreated when the width or height changes.
        /// </summary>
        private IopBitmap _decodeBit;

        /// <summary>
        /// Graded video frame, 96 dpi Bgr32; it is reused while its size matches the decoded frame
        /// and is published through Image only when no picture result exists.
        /// </summary>
        WriteableBitmap _videoEffectedSource;
        /// <summary>
        /// Timeline frame rate passed with the last seek; a change triggers a new seek even at the
        /// same position.
        /// </summary>
        private double _lastTimelineFrameRate;
        #endregion

        #region VARIABLES
       

        /// <summary>
        /// Picture converted to Bgr32; while it is non-null the render tick takes the picture
        /// branch, and RefreshImageFromVideo sets it to null to switch back to video.
        /// </summary>
        private FormatConvertedBitmap _pictureSource;
        /// <summary>
        /// Graded picture; Image returns it in preference to the video bitmap, so
        /// RefreshImageFromVideo must clear it.
        /// </summary>
        private WriteableBitmap _effectedSource;
        /// <summary>
        /// Ungraded copy of the frame last processed, used by GetRGBFromSourceImg so that sampled
        /// colors are not affected by the current grade.
        /// </summary>
        private WriteableBitmap _imgSourceBack;

        /// <summary>
        /// Time of the last processed render tick; DateTime.MinValue lets the first tick pass the
        /// 100 ms throttle.
        /// </summary>
        private DateTime _lastDateTime = DateTime.MinValue;

        /// <summary>
        /// Set by RefreshImageFromPicture to ask the next render tick to rebuild the picture output
        /// once.
        /// </summary>
        private bool _imageChanged;

        /// <summary>
        /// Asks the next render tick to regrade and republish the current frame even when no new
        /// sample has arrived, for example after a seek, a scope change or a white-balance pick.
        /// </summary>
        private bool _forceUpdateOne;
        #endregion

        #region CONSTRUCTORS
        /// <summary>
        /// Both commands are built without a CanExecute delegate and forward to the model's
        /// color-grading commands.
        /// </summary>
        public ColorGradeView()
		{
            _seekCmd = new ModelCommand(ExecuteSeek, null);
            _playCmd = new ModelCommand(ExecuteTogglePlay, null);

            userControl = new ColorGradeControl();
            userControl.DataContext = this;
           
		}
        #endregion
        /// <summary>
        /// Editing-target, position and color-setting changes need a new source frame, so they call
        /// RefreshImage. Scope changes only need the current frame passed again to
        /// RenderScopeImage, so they just set _forceUpdateOne. The base handler runs after this
        /// view's handling.
        /// </summary>
        public override void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsDualMode":
                    OnPropertyChanged("IsDualModeButtonVisible");
                    break;
                case "CurEditID":
                    // The border is reset before the refresh so the newly selected clip does not
                    // show the previous clip's selection state.
                    userControl.ResetBorder();
                    RefreshImage();
                    break;
                case "CurEditEffect":
                case "Position":
                case "RebuildColor":
                case "CurEditColor":
                case "IsShowColorGradingPreview":
                    RefreshImage();
                    break;
                case "VideoScopeSelectChange":
                case "IsShowVideoScope":
                    _forceUpdateOne = true;
                    break;
                default:
                    break;
            }

            base.OnModelPropertyChanged(sender, e);
        }
        #region PUBLIC FUNCTIONS
        public override string ViewName
        {
            get
            {
                return this.GetType().ToString();
            }
        }

        /// <summary>
        /// Render ticks start only here, after the child views exist; Shutdown removes the same
        /// handler.
        /// </summary>
        public override void CreateChildViews()
        {
            base.CreateChildViews();
            System.Windows.Media.CompositionTarget.Rendering += CompositionTarget_Rendering;
        }

        /// <summary>
        /// Detaches only from the model currently assigned, then destroys the player handle, so
        /// Shutdown must run before the view is dropped to stop render ticks and native resources
        /// from outliving it.
        /// </summary>
        public override void Shutdown()
        {
            var model = Model as TimelineMediaEditorModel;
            if (model != null)
            {
                model.EffectColorBasicWhiteBalance -= TimelineMediaEditorModel_EffectColorBasicWhiteBalance;
                model.ColorHSLAdjust -= TimelineMediaEditorModel_ColorHSLAdjust;
            }

           
           System.Windows.Media.CompositionTarget.Rendering -= CompositionTarget_Rendering;
            ClosePlayer(_ImagePlayer);
            base.Shutdown();
        }

        public override FrameworkElement UIElement
        {
            get { return userControl; }
        }

        /// <summary>
        /// The setter subscribes to the new model's white-balance and HSL events, then calls
        /// RefreshImage so a frame is requested as soon as a model is present.
        /// </summary>
        public override IModel Model
        {
            set
            {
                base.Model = value;
                var model = value as TimelineMediaEditorModel;
                if (model != null)
                {
                    model.EffectColorBasicWhiteBalance += TimelineMediaEditorModel_EffectColorBasicWhiteBalance;
                    model.ColorHSLAdjust += TimelineMediaEditorModel_ColorHSLAdjust;

                }
                RefreshImage();
           }
            get
            {
                return base.Model;
            }
        }

        /// <summary>
        /// Exposes the one-shot re-render request; it is cleared by the render tick after it is
        /// used.
        /// </summary>
        public bool ForceUpdateOne
        {
            get { return _forceUpdateOne; }
            set
            {
                if (_forceUpdateOne != value)
                {
                    _forceUpdateOne = value;
                }
            }
        }

        /// <summary>
        /// True only when an IPixieHelper is registered and reports the dual-video-monitors
        /// feature; it is recomputed on every read, and OnModelPropertyChanged raises its change
        /// notice when IsDualMode changes.
        /// </summary>
        public bool IsDualModeButtonVisible
        {
            get
            {
                IPixieHelper pixieHelper = PublicInterface.Get<IPixieHelper>();
                if (pixieHelper == null || !pixieHelper[PixieFeatureenum.pfeature_DualVideoMonitors.ToString()])
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// x and y are fractions of the image size. For a 1920-pixel-wide frame, x = 0.5 gives
        /// column 960, and x = 1.0 gives 1920, which is clamped to 1919; negative values clamp to
        /// 0. One Bgr32 pixel is copied into an int, so on a little-endian machine blue is the
        /// lowest byte. Returns false, leaving rgb unchanged, until a frame has been processed.
        /// </summary>
        public bool GetRGBFromSourceImg(double x, double y, ref int rgb)
        {
            WriteableBitmap wb = ImgSourceBack;
            if (wb == null) return false;
            int _x = (int)(x * wb.PixelWidth);
            int _y = (int)(y * wb.PixelHeight);
            _x = Math.Min(wb.PixelWidth - 1, Math.Max(0, _x));
            _y = Math.Min(wb.PixelHeight - 1, Math.Max(0, _y));

            Int32Rect rect = new Int32Rect(_x, _y, 1, 1);
            int[] colorBytes = new int[1] { 0 };
            wb.CopyPixels(rect, colorBytes, wb.BackBufferStride, 0);

            rgb = colorBytes[0];

            return true;
        }

        /// <summary>
        /// Null until the first render tick publishes a frame; a graded picture takes precedence
        /// over the graded video frame.
        /// </summary>
        public System.Windows.Media.ImageSource Image
        {
            get 
            {
                if (_effectedSource != null)
                {
                    return _effectedSource;
                }
                else
                {
                    return _videoEffectedSource;
                }
        
            }
        }
        public WriteableBitmap ImgSourceBack
        {
            get { return _imgSourceBack; }
        }
        /// <summary>
        /// True only when the clip is a file-backed asset of type Video and
        /// MultiPlayer.IsMultiPlayerSupported returns 0 for its path. A missing model, clip or
        /// database object, a non-file record and a non-video asset all give false.
        /// </summary>
        private bool IsMultiPlayerNotSupportedVideo()
        {
            var model = Model as TimelineMediaEditorModel;
            if (null == model) return false;
            if (null == model.Clip) return false;
            IDbObject dbObj = SequenceHelper.GetClipDbObject(model.Clip);
            if (null == dbObj) return false;
            if (!(dbObj.Record is DbFileRecord)) return false;
            var fileRecord = dbObj.Record as DbFileRecord;
            IAssetTypeRegistry typeRegistry = PublicInterface.Get<IAssetTypeRegistry>();

            if (fileRecord.AssetType == typeRegistry.GetTypeIdByName("Video"))
            {
                return MultiPlayer.IsMultiPlayerSupported(fileRecord.FullLocation) == 0;
            }

            return false;

        }
        /// <summary>
        /// Maps a timeline offset to source time for a keyframed speed ramp. Keyframe TLPos values
        /// are passed through SourceTimeToTimelineTime, so they are treated as source positions.
        /// Speed is assumed to change linearly in timeline time between the two keyframes around
        /// tlpos, and source advance is v0·d + a·d²/2. For example, keyframes at timeline 0 (source
        /// 0, speed 1) and timeline 2 (speed 2) give a = 0.5, and tlpos = 1 maps to 1 + 0.25 =
        /// 1.25. At least one keyframe is expected.
        /// </summary>
        private double TimelineTimetoSourceTime(ISpeed clip_speed, double tlpos, TimelineMediaEditorModel model)
        {
            double timeLineTemp = tlpos;
            double speedTLPosTemp;
            int keyframesCount = clip_speed.Keyframes.Count;
            bool ifFind = false;
            // The search starts at index 1 because each segment uses keyframe index - 1 as its
            // start; the first keyframe whose timeline time reaches tlpos closes the segment.
            for (int index = 1; index < keyframesCount; index++)
            {
                speedTLPosTemp = clip_speed.SourceTimeToTimelineTime(clip_speed.Keyframes[index].TLPos, model.Sequence.GetClipIn((int)model.TrackIndex, (int)model.ClipIndex));
                if (speedTLPosTemp >= timeLineTemp)
                {
                    double speedTLPosTemp1 = clip_speed.SourceTimeToTimelineTime(clip_speed.Keyframes[index - 1].TLPos, model.Sequence.GetClipIn((int)model.TrackIndex, (int)model.ClipIndex));
                    double a = (clip_speed.Keyframes[index].Speed - clip_speed.Keyframes[index - 1].Speed) / (speedTLPosTemp - speedTLPosTemp1);
                    double initialSpeed = clip_speed.Keyframes[index - 1].Speed;
                    double deltaTimeLine = timeLineTemp - speedTLPosTemp1;
                    timeLineTemp = clip_speed.Keyframes[index - 1].TLPos + (deltaTimeLine * initialSpeed + a * deltaTimeLine * deltaTimeLine / 2);
                    ifFind = true;
                    break;
                }
            }
            // Past the last keyframe, the last keyframe's speed is held constant and source time
            // extrapolates linearly from it; a single keyframe also takes this path.
            if(!ifFind)
            {
                speedTLPosTemp = clip_speed.SourceTimeToTimelineTime(clip_speed.Keyframes[keyframesCount - 1].TLPos, model.Sequence.GetClipIn((int)model.TrackIndex, (int)model.ClipIndex));
                timeLineTemp = clip_speed.Keyframes[keyframesCount - 1].TLPos + clip_speed.Keyframes[keyframesCount - 1].Speed * (timeLineTemp - speedTLPosTemp);
            }
            return timeLineTemp;

        }
        #endregion
        #region INTERNAL FUNCTIONS

        /// <summary>
        /// Each guard returns silently: a preview is produced only for a selected clip in
        /// color-edit mode with the preview enabled, a valid document and a file-backed record.
        /// Playback-unsupported video is skipped here, and white-balance and HSL picking handle
        /// that case by switching the viewer instead.
        /// </summary>
        private void RefreshImage()
        {
            var model = Model as TimelineMediaEditorModel;
            if (model == null) return;

            if (!model.IsSelectClip ||
                model.CurEditEffect != TimelineMediaEditorModel.CurEditEffectType.Color) return;

            if (!model.IsShowColorGradingPreview)
            {
                return;
            }

            if (model.Document == null || !model.Document.IsValid) return;

            IDbObject dbObj = SequenceHelper.GetClipDbObject(model.Clip);
            if (null == dbObj) return;
            if (!(dbObj.Record is DbFileRecord)) return;

            var fileRecord = dbObj.Record as DbFileRecord;
            IAssetTypeRegistry typeRegistry = PublicInterface.Get<IAssetTypeRegistry>();

            if (IsMultiPlayerNotSupportedVideo()) return;
            // When the playhead lies outside the clip's visible span, the preview and transport
            // are hidden and a hint text is shown instead; the last frame stays in the bitmaps but
            // is not visible.
            if (model.Position < model.VisibleStartTime || model.Position >= model.VisibleStartTime + model.VisibleTimespan)
            {
                userControl.previewBorder.Visibility = Visibility.Collapsed;
                userControl.transportPart.Visibility = Visibility.Collapsed;
                userControl.previewToolTipText.Visibility = Visibility.Visible;
                return;
            }
            else
            {
                userControl.previewBorder.Visibility = Visibility.Visible;
                userControl.transportPart.Visibility = Visibility.Visible;
                userControl.previewToolTipText.Visibility = Visibility.Collapsed;
            }

            if (dbObj.Record.AssetType == typeRegistry.GetTypeIdByName("Video"))
            {
                double clipMarkIn = (double)model.Sequence.GetTrack(model.TrackIndex).GetMarkIn(model.ClipIndex);
                double clipMarkOut = (double)model.Sequence.GetTrack(model.TrackIndex).GetMarkOut(model.ClipIndex);
                // Converts the playhead to a source position in the clip: mark-in 10 s, visible
                // start 100 s and position 103 s give 13 s.
                double position = clipMarkIn + model.Position - model.VisibleStartTime;
                ISpeed clip_speed = model.Sequence.GetTrack(model.TrackIndex).GetClipSpeed(model.ClipIndex);
                if (clip_speed != null) 
                {
                    double omarkin = clip_speed.OMarkIn;
                    double omarkout = clip_speed.OMarkOut;
                    double clip_timeline_mark_out = clip_speed.SourceTimeToTimelineTime(clipMarkOut, model.Sequence.GetClipIn((int)model.TrackIndex, (int)model.ClipIndex));
                    double clip_timeline_mark_in = clip_speed.SourceTimeToTimelineTime(clipMarkIn, model.Sequence.GetClipIn((int)model.TrackIndex, (int)model.ClipIndex));
                    if (clip_speed.Stretch)
                    {
                        // Stretch maps the clip's timeline span linearly onto the original span
                        // omarkin..omarkout. With timeline marks 0..4 and original marks 0..8,
                        // position 1 becomes 2; reverse then mirrors it to omarkin + omarkout -
                        // position.
                        position = omarkin + (position - clip_timeline_mark_in) * (omarkout - omarkin) / (clip_timeline_mark_out - clip_timeline_mark_in);
                        if (clip_speed.Reverse)
                        {
                            position = omarkin + omarkout - position;
                        }
                    }
                    else
                    {
                        // Without stretch, the mark range is narrowed to the original marks, and
                        // reverse mirrors the position inside the timeline mark range before any
                        // speed mapping.
                        clipMarkIn = clipMarkIn > omarkin ? clipMarkIn : omarkin;
                        clipMarkOut = clipMarkOut < omarkout ? clipMarkOut : omarkout;
                        clip_timeline_mark_out = clip_speed.SourceTimeToTimelineTime(clipMarkOut, model.Sequence.GetClipIn((int)model.TrackIndex, (int)model.ClipIndex));
                        clip_timeline_mark_in = clip_speed.SourceTimeToTimelineTime(clipMarkIn, model.Sequence.GetClipIn((int)model.TrackIndex, (int)model.ClipIndex));
                        if (clip_speed.Reverse)
                        {
                            position = clip_timeline_mark_out + clip_timeline_mark_in - position;
                        }
                        if (clip_speed.SpeedType == Braveren.PinnacleServices.Commands.Sequence.SpeedTypes.Uniform)
                        {
                            // Uniform speed scales the distance from the anchor: anchor 2, speed 2
                            // and position 5 give 2 + (5 - 2)·2 = 8.
                            position = position * clip_speed.ConstSpeed - clip_speed.Anchor * clip_speed.ConstSpeed + clip_speed.Anchor;

                        }
                        else if (clip_speed.SpeedType == Braveren.PinnacleServices.Commands.Sequence.SpeedTypes.Keyframe)
                        {
                            // For keyframed speed, the position is shifted by the anchor's
                            // timeline offset and floored at 0 before the keyframe integration
                            // runs.
                            double timeLineAnchor = clip_speed.Anchor - clip_speed.SourceTimeToTimelineTime(clip_speed.Anchor, model.Sequence.GetClipIn((int)model.TrackIndex, (int)model.ClipIndex));
                            if (position > timeLineAnchor)
                            {
                                position = position - timeLineAnchor;
                            }
                            else
                            {
                                position = 0;
                            }
                            position = TimelineTimetoSourceTime(clip_speed, position, model);
                        }
                        // Whatever the speed mapping produced is clamped into the narrowed mark
                        // range so the seek stays inside the usable source.
                        if (position < clipMarkIn)
                        {
                            position = clipMarkIn;
                        }
                        if (position > clipMarkOut)
                        {
                            position = clipMarkOut;
                        }
                    }
                }
                // Time freezes apply only to clips without a speed object. Each freeze holds frame
                // Start for Duration, and later freezes shift by the total duration of earlier
                // ones. Inside a freeze, the position becomes that freeze's Start; otherwise the
                // durations of freezes that begin before the position are subtracted. Example: one
                // freeze at 5 s lasting 2 s, with position 8, gives 8 - 2 = 6.
                if (clip_speed == null) 
                {
                    TimeFreezeItem[] freezes = SequenceHelper.GetTimeFreeze(model.Sequence.GetTrack(model.TrackIndex), model.ClipIndex);
                    if (freezes != null && freezes.Length > 0)
                    {
                        bool isFreeze = false;
                        double pos = 0;
                        double start;
                        foreach (TimeFreezeItem freeze in freezes)
                        {
                            start = freeze.Start + pos;
                            if (position >= start && position <= start + freeze.Duration)
                            {
                                isFreeze = true;
                                position = freeze.Start;
                                break;
                            }

                            pos += freeze.Duration;
                        }
                        if (!isFreeze)
                        {
                            double duration = 0;
                            pos = 0;
                            foreach (TimeFreezeItem freeze in freezes)
                            {
                                start = freeze.Start + pos;
                                if (start < position)
                                {
                                    duration += freeze.Duration;
                                }

                                pos += freeze.Duration;
                            }

                            position -= duration;
                        }
                    }
                }
                // Convert.ToInt32 rounds to the nearest frame, with ties going to the even frame;
                // 1.0 s at a frame length of 0.04 s gives frame 25.
                int frameidx = System.Convert.ToInt32(position / model.FrameLength);
                RefreshImageFromVideo(fileRecord.FullLocation, position, frameidx, model.FrameRate);
            }
            else if (dbObj.Record.AssetType == typeRegistry.GetTypeIdByName("Picture"))
            {
                RefreshImageFromPicture(fileRecord.FullLocation, model.Clip);
            }
        }
        private void ClosePlayer(ulong id)
        {
            if (id != 0) MultiPlayer.Destroy(id);
        }
        /// <summary>
        /// Any existing player is destroyed first, so a single handle is held at a time; the new
        /// player opens at the timeline frame rate given.
        /// </summary>
        private void OpenPlayer(ref ulong id, string fileName, double dTLFrameRate)
        {
            ClosePlayer(id);
            id = MultiPlayer.Create();
            MultiPlayer.Open(id, fileName, 0, 0, dTLFrameRate);
        }

        /// <summary>
        /// The picture is reloaded only when the path changes, and the conversion to Bgr32 runs
        /// only when the low-latency request reports Loaded at once; otherwise _pictureSource keeps
        /// its previous value. _imageChanged is set on every call so the next tick regrades with
        /// the current settings even for an unchanged picture.
        /// </summary>
        private void RefreshImageFromPicture(string fileName, IBaseClip clip)
        {
            if (_pictureFile != fileName && clip != null)
            {
                _pictureFile = fileName;
                var imageSource = clip.As<IImageSource>();
                if (imageSource != null)
                {
                    var parameters = new ImageParameters() { GrabOptions = GrabOptions.Fill, DontKeepAspect = true };
                    var grabImage = new GrabImage();
                    ICacheRequest request = imageSource.GetImage(grabImage, parameters, ThumbnailRequestOptions.LowLatency, null);
                    if (request.State == CacheRequestState.Loaded)
                    {
                        _pictureSource = new FormatConvertedBitmap();
                        _pictureSource.BeginInit();
                        _pictureSource.Source = grabImage._bitmapSource;
                        _pictureSource.DestinationFormat = System.Windows.Media.PixelFormats.Bgr32;
                        _pictureSource.EndInit();
                    }
                }
            }
            _imageChanged = true;
        }
        private void RefreshImageFromVideo(string fileName, double position, int frameidx,double dTLFrameRate)
        {
            // Clearing all picture state makes the render tick take the video branch and makes
            // Image fall back to the video bitmap.
            _pictureFile = string.Empty;
            _pictureSource = null;
            _effectedSource = null;
            _imageChanged = false;
            // A new file reopens the player and seeks it to 0 first; the same file only has its
            // timeline frame rate refreshed.
            if (_ImageFile != fileName)
            {
                OpenPlayer(ref _ImagePlayer, fileName,dTLFrameRate);
                MultiPlayer.Seek(_ImagePlayer, 0, 0, null);
                _ImageFile = fileName;
                _lastImagePlayer = 0;

            }
            else
            {
                MultiPlayer.SetTimelineFrameRate(_ImagePlayer, dTLFrameRate);
            }

            // A seek is issued only when the player, position or frame rate differs from the last
            // seek, so repeated refreshes at one position reuse the pending or decoded frame.
            if (_ImagePlayer != _lastImagePlayer ||
                _lastTime != position || _lastTimelineFrameRate != dTLFrameRate)
            {
                _bNeedUpdateVideoSource = true;
                _lastTimelineFrameRate = dTLFrameRate;
                _lastImagePlayer = _ImagePlayer;
                _lastTime = position;
                // Position is sent in units of 1/10,000,000, so 1.5 becomes 15,000,000, together
                // with the frame index for the decoder.
                MultiPlayer.Seek(_ImagePlayer, (ulong)(position * 10 * 1000 * 1000), frameidx, null);

            }
             
           
            // Set even without a new seek so that setting changes, such as color edits at an
            // unchanged position, regrade the frame already decoded.
            _forceUpdateOne = true;
        
        }

        
        /// <summary>
        /// Serializes one color operator as &lt;Property Effect="n"&gt; with a Parameter child per
        /// supported value, where n is 1 for enhance, 2 for tone curve, 3 for HSL tuning and 4 for
        /// color wheel. Any other ID gets no Effect attribute. Returns null when there is no model
        /// or property, the property is inactive, a value cannot be read, or any exception is
        /// thrown.
        /// </summary>
        private string GetEffectProperty(OperatorId ID)
        {
            try
            {
                var model = Model as TimelineMediaEditorModel;
                if (model == null) return null;
                IOperatorProperty prop = model.GetColorProperty(ID);
                if (prop == null) return null;

                if (!prop.IsActive)
                    return null;

                XmlDocument doc = new XmlDocument();
                XmlElement propertyString = doc.CreateElement("Property");
                if (ID == TimelineMediaEditorModel.enhanceID)
                {
                    propertyString.SetAttribute("Effect", "1");
                }
                else if (ID == TimelineMediaEditorModel.ToneCurveID)
                {
                    propertyString.SetAttribute("Effect", "2");
                }
                else if (ID == TimelineMediaEditorModel.HSLTuningID)
                {
                    propertyString.SetAttribute("Effect", "3");
                }
                else if (ID == TimelineMediaEditorModel.ColorWheelID)
                {
                    propertyString.SetAttribute("Effect", "4");
                }
                if (!GetStringFromProperty(prop, doc, propertyString, model))
                {
                    return null;
                }
                doc.AppendChild(propertyString);
                return doc.InnerXml;
            }
            catch
            {
                ResDebug.wPrintf(0x339, 2, "GetEffectProperty throw exception\r\n");
                return null;
            }
        }

      
        /// <summary>
        /// Same serialization for the property currently being edited, but it also requires the
        /// property's ID to match the operator selected by CurEditColor; any mismatch or other
        /// color type gives null.
        /// </summary>
        private string GetEffectProperty()
        {
            try
            {
                var model = Model as TimelineMediaEditorModel;
                if (model == null) return null;
                IOperatorProperty prop = model.GetCurColorProperty();
                if (prop == null) return null;

                if (!prop.IsActive)
                    return null;

                XmlDocument doc = new XmlDocument();
                XmlElement propertyString = doc.CreateElement("Property");

                switch (model.CurEditColor)
                {
                    case TimelineMediaEditorModel.ColorType.Basic_Video:

                        if (prop.ID != TimelineMediaEditorModel.enhanceID)
                            return null;
                        propertyString.SetAttribute("Effect", "1");
                        break;
                    case TimelineMediaEditorModel.ColorType.ToneCurve_Video:
                        if (prop.ID != TimelineMediaEditorModel.ToneCurveID)
                            return null;
                        propertyString.SetAttribute("Effect", "2");
                        break;

                    case TimelineMediaEditorModel.ColorType.HSLTuning:
                        if (prop.ID != TimelineMediaEditorModel.HSLTuningID)
                            return null;
                        propertyString.SetAttribute("Effect", "3");
                        break;

                    case TimelineMediaEditorModel.ColorType.ColorWheel:
                        if (prop.ID != TimelineMediaEditorModel.ColorWheelID)
                            return null;
                        propertyString.SetAttribute("Effect", "4");
                        break;

                    default: return null;
                }

                if (!GetStringFromProperty(prop, doc, propertyString, model))
                {
                    return null;
                }
                doc.AppendChild(propertyString);
                return doc.InnerXml;
            }
            catch
            {
                ResDebug.wPrintf(0x339, 2, "GetEffectProperty throw exception\r\n");
                return null;
            }
        }
        /// <summary>
        /// Writes Double, Int32 (as "Long") and Binary (as hex) parameter values sampled at the
        /// effect editor's current position. Curve, string, point and other types reach continue,
        /// which skips AppendChild, so they are left out. Any missing or wrongly typed value
        /// returns false, and the caller drops the whole property. Numbers are formatted with the
        /// current culture.
        /// </summary>
        private bool GetStringFromProperty(IOperatorProperty iop, XmlDocument doc, XmlElement property, TimelineMediaEditorModel model)
        {
            foreach (IParameter para in iop.Parameters)
            {
                XmlElement xmlParameter = doc.CreateElement("Parameter");
                xmlParameter.SetAttribute("id", para.ID.ToString());

                switch (para.ValueType)
                {
                    case ParameterType.eParmType_Double:
                        {
                            xmlParameter.SetAttribute("type", "Double");
                            // The cast assumes EffectEditor is an EffectPropertyModel; if not, the
                            // InvalidCastException is caught by the calling GetEffectProperty,
                            // which returns null.
                            ParameterValue parameterValue = para.InterpolatedValue(((EffectPropertyModel)model.EffectEditor).CurrentPos);
                            if (parameterValue == null)
                            {
                                return false;
                            }
                            var value = parameterValue as TypedParameterValue<double>;
                            if (value == null)
                            {
                                return false;
                            }
                            xmlParameter.SetAttribute("value", value.Value.ToString());
                            break;
                        }
                    case ParameterType.eParmType_Int32:
                        {
                            xmlParameter.SetAttribute("type", "Long");
                            ParameterValue parameterValue = para.InterpolatedValue(((EffectPropertyModel)model.EffectEditor).CurrentPos);
                            if (parameterValue == null)
                            {
                                return false;
                            }
                            var value = parameterValue as TypedParameterValue<int>;
                            if (value == null)
                            {
                                return false;
                            }
                            xmlParameter.SetAttribute("value", value.Value.ToString());
                            break;
                        }
                    case ParameterType.eParmType_Curve:
                        {
                            continue;
                        }
                    case ParameterType.eParmType_Binary:
                        {
                            xmlParameter.SetAttribute("type", "Binary");
                            ParameterValue parameterValue = para.InterpolatedValue(((EffectPropertyModel)model.EffectEditor).CurrentPos);
                            if (parameterValue == null)
                            {
                                return false;
                            }
                            var value = parameterValue as TypedParameterValue<byte[]>;
                            if (value == null)
                            {
                                return false;
                            }
                            xmlParameter.SetAttribute("value", ConvertHelper.ByteArrayToHexString(value.Value));
                            break;
                        }
                    case ParameterType.eParmType_String:
                        {
                            continue;
                        }
                    case ParameterType.eParmType_Point:
                        {
                            continue;
                        }
                    default:
                        {
                            continue;
                        }
                }
                property.AppendChild(xmlParameter);
            }

            // Only logs; both callers have already rejected inactive properties before calling
            // this method.
            if (!iop.IsActive)
            {
                ResDebug.wPrintf(0x190, 15, "not active \r\n");
            }
            return true;
        }

        /// <summary>
        /// Runs on each WPF render frame but does work at most once per 100 ms. The white-balance
        /// flag is read once before processing, so one frame is graded under a single mode.
        /// </summary>
        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            var timeSpan = DateTime.Now - _lastDateTime;
            if (timeSpan.TotalMilliseconds < 100) return;

            bool skipEffect = IsColorBasicWhiteBalance;

            _lastDateTime = DateTime.Now;
            if (_pictureSource != null)
            {
                if (_imageChanged || _forceUpdateOne)
                {
                    _forceUpdateOne = false;
                    _imageChanged = false;
                    // Stride comes from the converted format; Bgr32 is 32 bits per pixel, so a
                    // 1920-wide picture gives 7680 bytes per row.
                    int stride = _pictureSource.PixelWidth * _pictureSource.Format.BitsPerPixel / 8;
                    byte[] rawData = new byte[stride * _pictureSource.PixelHeight];
                    _pictureSource.CopyPixels(rawData, stride, 0);

                      // The ungraded copy is written before ApplyEffect changes rawData in place,
                      // which keeps GetRGBFromSourceImg sampling original colors.
                      _imgSourceBack = new WriteableBitmap(_pictureSource.PixelWidth,
                        _pictureSource.PixelHeight, 
                        _pictureSource.DpiX, 
                        _pictureSource.DpiY, 
                        _pictureSource.Format, 
                        null);
                    _imgSourceBack.WritePixels(new Int32Rect(0, 0, _pictureSource.PixelWidth, _pictureSource.PixelHeight), rawData, stride, 0);

                    ApplyEffect(skipEffect, rawData, _pictureSource.PixelWidth, _pictureSource.PixelHeight);

                    _effectedSource = new WriteableBitmap(_pictureSource.PixelWidth,
                        _pictureSource.PixelHeight,
                        _pictureSource.DpiX,
                        _pictureSource.DpiY,
                        _pictureSource.Format,
                        null);

  
                    _effectedSource.WritePixels(new Int32Rect(0, 0, _pictureSource.PixelWidth, _pictureSource.PixelHeight), rawData, stride, 0);

                    TimelineMediaEditorModel model = Model as TimelineMediaEditorModel;
                    if (model != null)
                    {
                        // Width and height are pushed to the model only when they change, and the
                        // vector-color refresh is triggered only then.
                        if (model.CurImageWidth != _pictureSource.PixelWidth || model.CurImageHeight != _pictureSource.PixelHeight)
                        {
                            model.CurImageWidth = _pictureSource.PixelWidth;
                            model.CurImageHeight = _pictureSource.PixelHeight;
                            if (model.RefreshVectorColorEvent != null)
                            {
                                model.RefreshVectorColorEvent(false);
                            }
                        }
                        // Scopes receive the graded pixels, so they reflect the current grade.
                        model.RenderScopeImage(rawData, _pictureSource.PixelWidth, _pictureSource.PixelHeight);
                    }

                    OnPropertyChanged("Image");
                }
            }
            else
            {
                bool bUpdateVideoSource = false;
                // A zero handle means no decoded sample is ready yet.
                ulong sample = MultiPlayer.GetCurrentSample(_ImagePlayer);
                if (sample != 0)
                {
                    var rctSample = new MultiPlayerInlaySample(sample);
                    int w = rctSample.GetWidth();
                    int h = rctSample.GetHeight();
                    // A sample of zero width or height stops the player, and nothing is read from
                    // it.
                    if (w == 0 || h == 0)
                    {
                        MultiPlayer.Stop(_ImagePlayer);
                    }
                    else
                    {
                        bUpdateVideoSource = true;
                        // The decode buffer is rebuilt only on a size change, so same-size frames
                        // reuse it.
                        if (_decodeBit != null)
                        {
                            if (_decodeBit.Width != w || _decodeBit.Height != h)
                            {
                                _decodeBit.Dispose();
                                _decodeBit = null;
                            }
                        }

                        if (_decodeBit == null)
                        {
                            _decodeBit = new IopBitmap(w, h, false);
                        }

                        // A readable sample satisfies the outstanding seek, which allows
                        // publishing below.
                        _bNeedUpdateVideoSource = false;
                        rctSample.ReadBuffer(_decodeBit.RawData);
                    }
                    // Every sample handle obtained here is released, including zero-size ones.
                    rctSample.Release();
                }
                else if (_bNeedUpdateVideoSource)
                {
                    var model = Model as TimelineMediaEditorModel;
                    int frameidx = System.Convert.ToInt32(_lastTime / model.FrameLength);
                    MultiPlayer.Seek(_ImagePlayer, (ulong)(_lastTime * 10 * 1000 * 1000), frameidx, null);
                }

                // A frame is published only when a decoded buffer exists and no newer seek is
                // pending; a new sample or a forced update is also required.
                if (_decodeBit != null && !_bNeedUpdateVideoSource)
                {
                    if (bUpdateVideoSource || _forceUpdateOne)
                    {
                        _forceUpdateOne = false;
                        int width = _decodeBit.Width;
                        int height = _decodeBit.Height;

                        if (_videoEffectedSource != null)
                        {
                            if (_videoEffectedSource.Width != width || _videoEffectedSource.Height != height)
                                _videoEffectedSource = null;
                        }
                        if (_videoEffectedSource == null)
                        {
                            _videoEffectedSource = new WriteableBitmap(width,
                                                          height,
                                                          96,
                                                          96,
                                                          System.Windows.Media.PixelFormats.Bgr32,
                                                          null);
                        }


                        // The ungraded copy is recreated only on a size change and is otherwise
                        // overwritten in place.
                        if (_imgSourceBack == null || _imgSourceBack.Width != width || _imgSourceBack.Height != height)
                        {
                            _imgSourceBack = new WriteableBitmap(width,    
                                height,
                                96,
                                96,
                                System.Windows.Media.PixelFormats.Bgr32,
                                null);
                        }
                        // Bgr32 uses 4 bytes per pixel, so the stride is width·4 with no padding,
                        // matching the buffer passed to CopyPixels.
                        int stride = width * 4;
                        byte[] data = new byte[stride * height];
                        _decodeBit.IoBitmap.CopyPixels(data, stride, 0);
                        _imgSourceBack.WritePixels(new Int32Rect(0, 0, width, height), data, stride, 0);

                        // Grading runs in place on data after the ungraded copy has been written,
                        // and the result goes to the published bitmap.
                        ApplyEffect(skipEffect, data, width, height);
                        _videoEffectedSource.WritePixels(new Int32Rect(0, 0, width, height), data, stride, 0);

                        TimelineMediaEditorModel model = Model as TimelineMediaEditorModel;
                          if (model != null)
                        {
                            if (model.CurImageWidth != width || model.CurImageHeight != height)
                            {
                                model.CurImageWidth = width;
                                model.CurImageHeight = height;
                                if (model.RefreshVectorColorEvent != null)
                                {
                                    model.RefreshVectorColorEvent(false);
                                }
                            }
                            model.RenderScopeImage(data, width, height);
                        }
                        OnPropertyChanged("Image");
                    }
                }
            }
        }

        /// <summary>
        /// In white-balance picking mode, a single call with an empty effect string replaces
        /// grading. Otherwise up to four operators run in place, in a fixed order: enhance, tone
        /// curve, HSL, color wheel. Each works on the previous one's output, so changing the order
        /// changes the result; inactive or unreadable operators are skipped.
        /// </summary>
        private void ApplyEffect(bool skipEffect, byte[] data, int width, int height)
        {
            if (skipEffect)
            {
                MultiPlayer.ApplyEffect(data, data, width, height, string.Empty);
            }
            else
            {
                string effectString = GetEffectProperty(TimelineMediaEditorModel.enhanceID);
                if (!string.IsNullOrEmpty(effectString))
                {
                    MultiPlayer.ApplyEffect(data, data, width, height, effectString);
                }

                effectString = GetEffectProperty(TimelineMediaEditorModel.ToneCurveID);
                if (!string.IsNullOrEmpty(effectString))
                {
                    MultiPlayer.ApplyEffect(data, data, width, height, effectString);
                }

                effectString = GetEffectProperty(TimelineMediaEditorModel.HSLTuningID);
                if (!string.IsNullOrEmpty(effectString))
                {
                    MultiPlayer.ApplyEffect(data, data, width, height, effectString);
                }

                effectString = GetEffectProperty(TimelineMediaEditorModel.ColorWheelID);
                if (!string.IsNullOrEmpty(effectString))
                {
                    MultiPlayer.ApplyEffect(data, data, width, height, effectString);
                }
            }
        }

        /// <summary>
        /// True while either white-balance or HSL color picking is active; both setters raise its
        /// change notice.
        /// </summary>
        public bool IsColorSelect
        {
            get
            {

                return IsColorBasicWhiteBalance || IsHSLAdjust;
            }
        }

        /// <summary>
        /// Besides driving the selector bindings, it makes the render tick skip normal grading.
        /// </summary>
        public bool IsColorBasicWhiteBalance
        {
            get { return _isColorBasicWhiteBalance; }
            set
            {
                if (_isColorBasicWhiteBalance != value)
                {
                    _isColorBasicWhiteBalance = value;
                    OnPropertyChanged("IsColorBasicWhiteBalance");
                    OnPropertyChanged("IsColorSelect");
                }
            }
        }

        public WhiteBalanceSelectorValueProperty WhiteBalanceValue { set; get; }

        /// <summary>
        /// Raises change notices without changing any state, so bindings read the current values
        /// again.
        /// </summary>
        public void ResetIsColorSelectArea()
        {
            OnPropertyChanged("IsColorSelectArea");
            OnPropertyChanged("IsColorSelect");
        }


        /// <summary>
        /// Acts only when the parent movie model's active viewers do not include iopView. The
        /// viewer is switched to iopView alone for playback-unsupported video, or to iopView plus
        /// syView otherwise. The picked value is stored, picking mode is enabled and one re-render
        /// is forced. The selector in the control opens only for supported video.
        /// </summary>
        private void TimelineMediaEditorModel_EffectColorBasicWhiteBalance(object sender, EffectColorBasicWhiteBalanceEventArgs args)
        {
            var timelineEditorModel = Model as TimelineMediaEditorModel;
            if (timelineEditorModel != null)
            {
                var movieModel = timelineEditorModel.FindParentModel(typeof(IMovieEditorModel)) as IMovieEditorModel;
                if (movieModel != null && !movieModel.ActiveViewers.Contains(PlayerBarViewModes.iopView))
                {
                    movieModel.ViewerMode = IsMultiPlayerNotSupportedVideo() ? PlayerBarViewModes.iopView : (PlayerBarViewModes.iopView | PlayerBarViewModes.syView);
                    
                    WhiteBalanceValue = args.Value;
                    IsColorBasicWhiteBalance = true;
                    _forceUpdateOne = true;

                    if (!IsMultiPlayerNotSupportedVideo())
                    {
                        userControl.WhiteBalanceSelector();
                    }
                }
            }
        }

        /// <summary>
        /// Setting it also raises IsColorSelect so bindings that depend on either picking mode
        /// update.
        /// </summary>
        public bool IsHSLAdjust
        {
            get { return _isHSLAdjust; }
            set
            {
                if (_isHSLAdjust != value)
                {
                    _isHSLAdjust = value;
                    OnPropertyChanged("IsHSLAdjust");
                    OnPropertyChanged("IsColorSelect");
                }
            }
        }

        public ValuePropertyBinary HSLValue { get; set; }

        /// <summary>
        /// Re-raises the change notice without changing the value, so bindings read IsHSLAdjust
        /// again.
        /// </summary>
        public void ResetIsHSLAdjust()
        {
            OnPropertyChanged("IsHSLAdjust");
        }

        /// <summary>
        /// Follows the same viewer-switch rules as the white-balance handler, storing the HSL value
        /// and enabling HSL picking. Unlike that handler, it does not force a re-render.
        /// </summary>
        private void TimelineMediaEditorModel_ColorHSLAdjust(object sender, ColorHSLAdjustEventArgs args)
        {
            var timelineEditorModel = Model as TimelineMediaEditorModel;
            if (timelineEditorModel != null)
            {
                var movieModel = timelineEditorModel.FindParentModel(typeof(IMovieEditorModel)) as IMovieEditorModel;
                if (movieModel != null && !movieModel.ActiveViewers.Contains(PlayerBarViewModes.iopView))
                {
                    movieModel.ViewerMode = IsMultiPlayerNotSupportedVideo() ? PlayerBarViewModes.iopView : (PlayerBarViewModes.iopView | PlayerBarViewModes.syView);
                    HSLValue = args.Value;
                    IsHSLAdjust = true;

                    if (!IsMultiPlayerNotSupportedVideo())
                    {
                        userControl.HSLColorSelector();
                    }
                }
            }
        }

        public ICommand SeekCommand
        {
            get { return _seekCmd; }
        }

        /// <summary>
        /// Forwards to the model's color-grading seek command when both the model and the command
        /// exist; otherwise it does nothing.
        /// </summary>
        protected virtual void ExecuteSeek(object parameter)
        {
            var model = Model as TimelineMediaEditorModel;
            if (model == null) return;
            if (model.ColorGradingSeekCommand != null)
            {
                model.ColorGradingSeekCommand.Execute(parameter);
            }
        }

        public ICommand PlayCommand
        {
            get { return _playCmd; }
        }

        /// <summary>
        /// Forwards play/pause to the model's color-grading play command, with the same null checks
        /// as ExecuteSeek.
        /// </summary>
        protected virtual void ExecuteTogglePlay(object parameter)
        {
            var model = Model as TimelineMediaEditorModel;
            if (model == null) return;
            if (model.ColorGradingPlayCommand != null)
            {
                model.ColorGradingPlayCommand.Execute(parameter);
            }
        }

        #endregion

        #region Method about white balance

        /// <summary>
        /// Backing fields for IsColorBasicWhiteBalance and IsHSLAdjust; they change only through
        /// those setters so that change notices are raised.
        /// </summary>
        private bool _isColorBasicWhiteBalance;
        private bool _isHSLAdjust;
       
        #endregion

        #region Command
        /// <summary>
        /// Assigned once in the constructor and exposed as SeekCommand and PlayCommand.
        /// </summary>
        private ModelCommand _seekCmd;
        private ModelCommand _playCmd;
        #endregion
    }
}
