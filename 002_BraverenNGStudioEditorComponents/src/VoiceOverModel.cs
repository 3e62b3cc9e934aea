/*
 * Records a voice-over narration against the movie timeline and then hands the result to the media
 * library and the sequence. StartRecord checks the filename, mutes the player if asked and opens a
 * recorder on a temporary file. It then plays a preroll lead-in of up to PrerollTimeSeconds before
 * a one-shot timer starts the recorder, and when the sequence has an active range a second timer
 * stops it after that range's length. StopRecord rewinds the player, restores mute and controls,
 * and raises RecordingStopped. The caller then calls AcceptAudioFile (move, import, insert as
 * narration) or RefuseAudioFile (delete the temp file), and Reset can cancel at any stage.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    using Braveren.AppFramework;
    using Braveren.AppFramework.WPF;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
    using Braveren.PinnacleServices;
    using Braveren.PinnacleServices.AssetDb;
    using Braveren.PinnacleServices.Commands.Sequence;
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Media;
    using System.Windows;
    using System.Windows.Threading;
    using System.IO;
    using System.Security;

    public class VoiceOverModel : Model, IVoiceOverModel, IPublicInterface
    {
        /// <summary>
        /// Lead-in before the recorder starts, in seconds, as used for the timer delays and
        /// compared directly against timeline positions in StartRecord.
        /// </summary>
        private const int PrerollTimeSeconds = 3;

        private const string AudioFileTag = "Voiceover";
        private const string AudioFileExtenstion = ".wav";

        private const string VoiceOverSettingsTagPath = "VoiceOverModel";
        private const string VoiceOverSettingsTagNameDefaultDirectory = "DefaultDirectory";
        private const string VoiceOverSettingsTagNameDefaultFilename = "DefaultFilename";
        private const string VoiceOverSettingsTagNameMuteAllAudioDuringRecording = "MuteAllAudioDuringRecording";

        private bool _isRecording;
        private bool _isPrerollState;
        /// <summary>
        /// Timeline position where recording begins; set by StartPrerollPlaying and read by
        /// StopRecord to rewind and by AcceptAudioFile to place the narration clip.
        /// </summary>
        private double _startRecordingTime;
        /// <summary>
        /// Length of the sequence's active range, or null to record until stopped;
        /// OnStartRecordingTimerTick consumes it once to schedule the stop timer.
        /// </summary>
        private double? _recordingDuration;
        private DispatcherTimer _stopTimer;
        private DispatcherTimer _startTimer;
        private DispatcherTimer _prerollTimer;
        /// <summary>
        /// Final .wav path chosen by StartRecord; the temporary recording is moved here only when
        /// AcceptAudioFile is called.
        /// </summary>
        private String _audioFileDestinationPath;
        private String _audioFileTempPath;
        private bool _muteAllAudio;
        /// <summary>
        /// Player mute state captured before StartRecord changes it, restored by StopRecord and by
        /// Reset.
        /// </summary>
        private bool _wasMuted;
        private IVoiceRecorder _recorder;
        /// <summary>
        /// Enabled states saved when IsRecording turns true and put back when it turns false, so
        /// the UI returns to how it was rather than to a fixed state.
        /// </summary>
        private bool _wasTransportEnabled;
        private bool _wasTimelineRulerEnabled;
        private object _viewModel;

        public event EventHandler RecordingStopped;

        private Braveren.NGStudio.EditorComponents.ClipEditorComponents.TransportModel TransportModel
        {
            get
            {
                return this.FindParentModel(typeof(Braveren.NGStudio.EditorComponents.ClipEditorComponents.TransportModel), true) as Braveren.NGStudio.EditorComponents.ClipEditorComponents.TransportModel;
            }
        }

        public bool IsRecording
        {
            get { return this._isRecording; }
            // Acts only on a real change, so the saved states always come from the latest
            // false-to-true transition; setting true twice would otherwise overwrite them with the
            // already-disabled values.
            private set
            {
                if (this._isRecording != value)
                {
                    this._isRecording = value;

                    if (this._isRecording == true)
                    {
                        this._wasTransportEnabled = this.TransportModel.IsEnabled;
                        this.TransportModel.IsEnabled = false;
                        this._wasTimelineRulerEnabled = this.TimelineModel.IsRulerEnabled;
                        this.TimelineModel.IsRulerEnabled = false;
                    }
                    else
                    {
                        this.TransportModel.IsEnabled = this._wasTransportEnabled;
                        this.TimelineModel.IsRulerEnabled = this._wasTimelineRulerEnabled;
                    }

                    OnPropertyChanged("IsRecording");
                }
            }
        }

        public bool IsPrerollState
        {
        	get { return _isPrerollState; }
        	set 
        	{ 
        		if (_isPrerollState != value)
        		{
        			_isPrerollState = value;
        		    OnPropertyChanged("IsPrerollState");
        		}
        	}
        }

        /// <summary>
        /// Releases the recorder, if one was obtained, before the base shutdown.
        /// </summary>
        public override bool Shutdown()
        {
            if (_recorder != null)
            {
                _recorder.Release();
            }

            return base.Shutdown();
        }

        /// <summary>
        /// Needs _recorder to have been set by StartAudioMeter or StartRecord first.
        /// </summary>
        public double GetVolumeLevel()
        {
            return _recorder.GetVolumeLevel();
        }

        private System.Timers.Timer timerAudioLevels;
        private double _audioInCurrentLevel = 1.0;
        /// <summary>
        /// Starts as a single-channel level of zero until the first meter tick replaces it.
        /// </summary>
        private AudioMeterLevels _audioLevel = new AudioMeterLevels(new double[1]);
        private Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
       
        /// <summary>
        /// Reuses an existing recorder or fetches one, starts its metering, and polls the input
        /// level every 300 milliseconds through OnAudioLevelsTimedEvent.
        /// </summary>
        public void StartAudioMeter()
        {
              if (_recorder == null)
              {
                  _recorder = PublicInterface.Get<IVoiceRecorder>();
              }
            _recorder.StartAudioMeter();
            timerAudioLevels = new System.Timers.Timer();
            this.timerAudioLevels.Elapsed += new System.Timers.ElapsedEventHandler(this.OnAudioLevelsTimedEvent);
            this.timerAudioLevels.Interval = 300;
            timerAudioLevels.Enabled = true;
            timerAudioLevels.Start();
        }

        /// <summary>
        /// Drops the polling timer if present; the recorder's meter is stopped on every call.
        /// </summary>
        public void StopAudioMeter()
        {
            if (timerAudioLevels != null)
            {
                timerAudioLevels.Stop();
                timerAudioLevels = null;
            }
            _recorder.StopAudioMeter();
        }

        /// <summary>
        /// Runs on each timer tick; wraps the single input reading in a one-element array so the
        /// AudioLevel change notification carries a fresh object.
        /// </summary>
        private void OnAudioLevelsTimedEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            double audioLevel = (double)this._recorder.GetAudioInputLevel();
        	AudioLevel = new AudioMeterLevels(new double[1] { audioLevel });
        }

        public AudioMeterLevels AudioLevel
        {
            get { return this._audioLevel; }
            set
            {
                this._audioLevel = value;
                OnPropertyChanged("AudioLevel");
            }
        }

        /// <summary>
        /// Copies the delegate to a local so the null check and the call use the same subscriber
        /// list.
        /// </summary>
        protected virtual void OnRecordingStopped()
        {
            EventHandler handler = this.RecordingStopped;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #region 4.0
        
        /// <summary>
        /// Starts at 1.0; the setter forwards every value to the recorder even when unchanged, but
        /// raises the change notification only on a real change.
        /// </summary>
        public double AudioInCurrentLevel
		{
			get
			{
				return this._audioInCurrentLevel;
			}
			set
			{
				_recorder.SetVolumeLevel(value);
				if (this._audioInCurrentLevel != value)
				{
					this._audioInCurrentLevel = value;
					base.OnPropertyChanged("AudioInCurrentLevel");
				}
			}
		}	    

        #endregion

        public string Description
        {
            get { return "Voice Over Model"; }
        }

        /// <summary>
        /// Creates a one-shot timer on the current dispatcher at Send priority; the tick stops the
        /// timer before running the action so it runs once, and the timer is returned so callers
        /// can cancel it early.
        /// </summary>
        private DispatcherTimer DispatchInvocation(Action action, double delaySeconds)
        {
            DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Send);
            timer.Interval = TimeSpan.FromSeconds(delaySeconds);
            timer.Tick += delegate
            {
                timer.Stop();
                action();
            };
            timer.Start();

            return timer;
        }

        /// <summary>
        /// Packs the sequence's active range into a Point, start in X and end in Y; returns null
        /// when there is no sequence or no active range.
        /// </summary>
        private Point? GetTimelineRange()
        {
            Point? result = null;
            ISequence sequence = this.TimelineModel.Sequence;
            MTime startTime;
            MTime endTime;
            if (sequence != null && sequence.GetActiveRange(out startTime, out endTime))
            {
                result = new Point((double)startTime, (double)endTime);
            }

            return result;
        }

        /// <summary>
        /// Throws a VoiceOverException for an empty name or one with characters invalid in file
        /// names; each offending character appears once, quoted, so "a?b?" reports "?" only once.
        /// </summary>
        public void StartRecord(String directory, String filename, bool muteAllAudio)
        {
            if (String.IsNullOrEmpty(filename))
            {
                throw new VoiceOverException(StringTranslator.GetString("MECNS.VoiceOverModel.Exception.FileCannotBeEmpty"));
            }

            var invalidFileNameChars = filename.Intersect(Path.GetInvalidFileNameChars()).ToList();
            if (invalidFileNameChars.Any())
            {
                throw new VoiceOverException(
                    String.Format(StringTranslator.GetString("MECNS.VoiceOverModel.Exception.FileCannotContainChars"), String.Join(", ", invalidFileNameChars.Select(c => "\"" + c + "\"").ToArray())));
            }

            // Remember the current mute state before applying the requested one, so StopRecord or
            // Reset can undo it.
            this._muteAllAudio = muteAllAudio;
            IBasePlayerModel playerModel = this.BasePlayerModel;
            if (playerModel != null)
            {
                this._wasMuted = playerModel.Mute;
                playerModel.Mute = this._muteAllAudio;
            }

            // Any recorder left from an earlier session is released before a new one is created.
            if (this._recorder != null)
            {
                this._recorder.Release();
            }
            // Path.GetTempFileName creates a new empty file with a unique name; the recorder
            // writes into it.
            this._audioFileTempPath = Path.GetTempFileName();

            // GetRecorder obtains the recorder and sets the format to 2 channels, 16 bits per
            // sample and 48000 samples per second.
            this._recorder = GetRecorder(this._audioFileTempPath);

            // Recorder failures above happen outside the try block and reach the caller without
            // localization.
            double startRecordTime;

            string fullFileName;

            try
            {
                // The result of FileUtil.AutonameFile becomes the destination that AcceptAudioFile
                // later moves the recording to.
                fullFileName = Path.Combine(directory, filename + AudioFileExtenstion);
                fullFileName = FileUtil.AutonameFile(fullFileName);
                this._audioFileDestinationPath = fullFileName;

                // With an active range, recording starts at its start and lasts its length, e.g.
                // range 10 to 25 gives start 10 and duration 15; without one it starts at the
                // scrubber and runs until stopped.
                Point? timelineRange = this.GetTimelineRange();
                if (timelineRange.HasValue)
                {
                    startRecordTime = timelineRange.Value.X;

                    double endTime = timelineRange.Value.Y;
                    this._recordingDuration = endTime - startRecordTime;
                }
                else
                {
                    startRecordTime = this.TimelineModel.ScrubberTime;
                    this._recordingDuration = null;
                }
                // The start timer is always PrerollTimeSeconds away, and playback is arranged
                // below so the playhead reaches startRecordTime exactly when it fires.
                this._startTimer = this.DispatchInvocation(this.OnStartRecordingTimerTick, PrerollTimeSeconds);
                this.IsPrerollState = true;

                // From 10, playback starts now at 7 and reaches 10 after 3 seconds. From 1, a
                // timer waits 3 - 1 = 2 seconds and then plays from 0, so the playhead reaches 1
                // as the start timer fires.
                if (startRecordTime >= PrerollTimeSeconds)
                {
                    this.StartPrerollPlaying(PrerollTimeSeconds, startRecordTime);
                }
                else
                {
                    this._prerollTimer = this.DispatchInvocation(() => this.StartPrerollPlaying(startRecordTime, startRecordTime), PrerollTimeSeconds - startRecordTime);
                }
            }
            catch (ArgumentNullException ex)
            {
                throw CreateLocalizedException(ex);
            }
            catch (ArgumentException ex)
            {
                throw CreateLocalizedException(ex);
            }
            catch (SecurityException ex)
            {
                throw CreateLocalizedException(ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw CreateLocalizedException(ex);
            }
            catch (NotSupportedException)
            {
                throw new VoiceOverException(StringTranslator.GetString("MECNS.VoiceOverModel.StartRecord.NotSupportedException") + Environment.NewLine +
                                             StringTranslator.GetString("MECNS.VoiceOverModel.StartRecord.NotSupportedException.MessageSubstitution"));
            }
            catch (PathTooLongException ex)
            {
                throw CreateLocalizedException(ex);
            }

        }

        /// <summary>
        /// Ends the preroll: clears the start timer, schedules the stop when a range length was
        /// stored, then starts the recorder and sets IsRecording.
        /// </summary>
        private void OnStartRecordingTimerTick()
        {
            if (this._startTimer != null)
            {
                this._startTimer.Stop();
            }
            this._startTimer = null;

            this.IsPrerollState = false;

            // The duration is cleared after use so a later session without a range does not
            // inherit it.
            if (this._recordingDuration.HasValue)
            {
                this._stopTimer = this.DispatchInvocation(this.StopRecord, this._recordingDuration.Value);
                this._recordingDuration = null;
            }
            this.StartRecordingCore();
        }

        /// <summary>
        /// Positions the player prerollTime before the recording start and plays; the check rejects
        /// leads longer than the start, which would give a negative position.
        /// </summary>
        private void StartPrerollPlaying(double prerollTime, double startRecordingTime)
        {
            if (this._prerollTimer != null)
            {
                this._prerollTimer.Stop();
            }
            this._prerollTimer = null;

            if (prerollTime > startRecordingTime)
            {
                throw new ArgumentException("prerollTime cannot be bigger than startRecordingTime", "prerollTime");
            }
            this.BasePlayerModel.Player.Position = (MTime)(startRecordingTime - prerollTime);
            // Stored only here, so a session reset before this runs leaves the previous start time
            // in place.
            this._startRecordingTime = startRecordingTime;
            this.BasePlayerModel.Play();
        }

        /// <summary>
        /// Starts the recorder if present; IsRecording is set either way, which disables the
        /// transport and timeline ruler.
        /// </summary>
        private void StartRecordingCore()
        {
            if (this._recorder != null)
            {
                this._recorder.StartRecord();
            }
            this.IsRecording = true;
        }

        /// <summary>
        /// Reached from the stop timer or directly; cancelling the stop timer first keeps a pending
        /// tick from calling this a second time.
        /// </summary>
        public void StopRecord()
        {
            if (this._stopTimer != null)
            {
                this._stopTimer.Stop();
            }
            this._stopTimer = null;

            // The recorder is released right after stopping, so each recording needs a new
            // StartRecord.
            if (this._recorder != null)
            {
                this._recorder.StopRecord();
                this._recorder.Release();
            }

            this.StopPlaying();

            // Rewinds to where recording began and restores the saved mute state.
            var playerModel = this.BasePlayerModel;
            if (playerModel != null)
            {
                playerModel.Position = (MTime)this._startRecordingTime;
                playerModel.Mute = this._wasMuted;
            }

            // Restores the controls before RecordingStopped is raised, so handlers see the editor
            // back in its normal state.
            this.IsRecording = false;

            OnRecordingStopped();
        }

        /// <summary>
        /// Cancels pending preroll, start and stop timers, then undoes whichever stage was active.
        /// </summary>
        public void Reset()
        {
            if (this._prerollTimer != null && this._prerollTimer.IsEnabled)
            {
                this._prerollTimer.Stop();
                this._prerollTimer = null;
            }
            if (this._startTimer != null && this._startTimer.IsEnabled)
            {
                this._startTimer.Stop();
                this._startTimer = null;
            }
            if (this._stopTimer != null && this._stopTimer.IsEnabled)
            {
                this._stopTimer.Stop();
                this._stopTimer = null;
            }
            // The preroll flag is read before it is cleared, to tell a cancelled preroll from an
            // idle model.
            bool wasPreroll = this.IsPrerollState;
            this.IsPrerollState = false;
            // While recording, StopRecord does the full stop and raises RecordingStopped.
            if (this.IsRecording)
            {
                this.StopRecord();
                this.IsRecording = false;
            }
            else if (wasPreroll)
            {
                if (this._recorder != null)
                {
                    this._recorder.Release();
                }
                this.StopPlaying();
                var playerModel = this.BasePlayerModel;
                if (playerModel != null)
                {
                    playerModel.Mute = this._wasMuted;
                }
            }
        }

        /// <summary>
        /// Moves the temporary recording to its destination and wraps any listed file error in a
        /// VoiceOverException with the original as inner exception.
        /// </summary>
        public void AcceptAudioFile()
        {
            Boolean isMoved = false;
            try
            {
                File.Move(this._audioFileTempPath, this._audioFileDestinationPath);
                isMoved = true;
            }
            catch (ArgumentNullException ex)
            {
                throw CreateException(ex);
            }
            catch (ArgumentException ex)
            {
                throw CreateException(ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw CreateException(ex);
            }
            catch (NotSupportedException ex)
            {
                throw CreateException(ex);
            }
            catch (PathTooLongException ex)
            {
                throw CreateException(ex);
            }
            catch (FileNotFoundException ex)
            {
                throw CreateException(ex);
            }
            catch (DirectoryNotFoundException ex)
            {
                throw CreateException(ex);
            }
            catch (IOException ex)
            {
                throw CreateException(ex);
            }
            
            if (isMoved == false)
            {
                return;   
            }
            
            String fileName = this._audioFileDestinationPath;

            // Runs a one-file import job: begin, prepare with the file size, report the full size
            // as progress, import tagged "Voiceover", end.
            IMediaImportAccess mediaImporter = PublicInterface.Get<IMediaImportAccess>();
            mediaImporter.BeginJob(new MediaImportJobSummary());

            long? fileLength = null;
            try
            {
                fileLength = new System.IO.FileInfo(fileName).Length;
            }
            catch (FileNotFoundException ex)
            {
                throw CreateException(ex);
            }
            catch (IOException ex)
            {
                throw CreateException(ex);
            }

            // With an imported record, a narration insert command is built for the recording's
            // start position and run through the timeline's command sequence.
            if (fileLength.HasValue)
            {
                DbFileRecord record = null;
                try
                {
                    MediaImportFileMetaData metaData = new MediaImportFileMetaData() { FileSize = fileLength.Value };
                    mediaImporter.PrepareFileImport(fileName, metaData);

                    mediaImporter.ReportProgress(fileLength.Value);

                    MediaImportFilePostMetaData postMetaData = new MediaImportFilePostMetaData();
                    postMetaData.Tags.Add(AudioFileTag);
                    record = mediaImporter.ImportFile(postMetaData);

                    mediaImporter.EndJob(false, null, false);
                }
                catch (MediaImportException ex)
                {
                    throw CreateException(ex);
                }

                if (record != null)
                {
                    ISequence sequence = this.TimelineModel.Sequence;
                    // Inserts only into a valid sequence with a valid object id, in NoSync edit
                    // mode.
                    if (sequence != null && sequence.Valid && !sequence.ObjectId.IsInvalid())
                    {
                        ISequenceInsertNarrationCommand insertNarrationCommand = this.TimelineModel.CreateCommand<ISequenceInsertNarrationCommand>();
                        insertNarrationCommand.Position = (MTime)this._startRecordingTime;
                        insertNarrationCommand.AddInsertInfo(new RecordInsertInfo(record.Guid));
                        insertNarrationCommand.SetSequence(sequence.ObjectId);
                        insertNarrationCommand.SetEditMode(SequenceEditMode.NoSync);
                        TimelineModel.CommandSequence.Execute(insertNarrationCommand);
                    }
                }
            }

        }
        /// <summary>
        /// Writes each value only when it differs from what the Load methods return, including
        /// their defaults, so saving unchanged values writes nothing.
        /// </summary>
        public void SaveSettings(String directoryPath, String filename, bool muteAllAudioDuringRecording)
        {
            ISettings settings = PublicInterface.Get<ISettings>();
            if (directoryPath != this.LoadSettingVoiceOverDirectory())
            {
                settings.WriteSettingString(VoiceOverSettingsTagPath, VoiceOverSettingsTagNameDefaultDirectory, directoryPath);
            }
            if (filename != this.LoadSettingVoiceOverFilename())
            {
                settings.WriteSettingString(VoiceOverSettingsTagPath, VoiceOverSettingsTagNameDefaultFilename, filename);
            }
            if (muteAllAudioDuringRecording != this.LoadSettingMuteAllAudioDuringRecording())
            {
                settings.WriteSettingBool(VoiceOverSettingsTagPath, VoiceOverSettingsTagNameMuteAllAudioDuringRecording, muteAllAudioDuringRecording);
            }
        }

        /// <summary>
        /// Index of the first track the sequence reports as a narrator track, or null when none is
        /// found.
        /// </summary>
        private uint? NarratorTrackIndex
        {
            get
            {
                for (uint i = 0; i < this.TimelineModel.Sequence.GetTrackCount(); ++i)
                {
                    if (this.TimelineModel.Sequence.IsTrackNarrator(i))
                    {
                        return i;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Looks only at the first narrator track; true when that track exists and is protected.
        /// </summary>
        public bool IsExistProtectedNarratorTrack
        {
            get
            {
                uint? narratorTrackIndex = this.NarratorTrackIndex;
                return narratorTrackIndex != null && this.TimelineModel.Sequence.IsTrackProtected(narratorTrackIndex.Value);
            }           
        }

        /// <summary>
        /// Deletes the temporary recording if it still exists; the listed file errors are wrapped
        /// in VoiceOverExceptions and anything else is swallowed by the final catch.
        /// </summary>
        public void RefuseAudioFile()
        {
            try
            {
                if (File.Exists(this._audioFileTempPath))
                {
                    File.Delete(this._audioFileTempPath);
                }
            }
            catch (ArgumentNullException ex)
            {
                throw CreateException(ex);
            }
            catch (ArgumentException ex)
            {
                throw CreateException(ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw CreateException(ex);
            }
            catch (NotSupportedException ex)
            {
                throw CreateException(ex);
            }
            catch (PathTooLongException ex)
            {
                throw CreateException(ex);
            }
            catch (DirectoryNotFoundException ex)
            {
                throw CreateException(ex);
            }
            catch (IOException ex)
            {
                throw CreateException(ex);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds the message key from the exception's type name, e.g.
        /// "MECNS.VoiceOverModel.StartRecord.PathTooLongException", and puts the original message
        /// on the next line.
        /// </summary>
        private static VoiceOverException CreateLocalizedException(Exception ex)
        {
            string localizedMessage = StringTranslator.GetString("MECNS.VoiceOverModel.StartRecord." + ex.GetType().Name) + Environment.NewLine + ex.Message;
            return CreateException(ex, localizedMessage);
        }

        private static VoiceOverException CreateException(Exception ex)
        {
            return CreateException(ex, ex.Message);
        }

        /// <summary>
        /// Logs the full type, message and stack trace to the debug log, then wraps the exception
        /// with the given message.
        /// </summary>
        private static VoiceOverException CreateException(Exception ex, String message)
        {
            string trace = ex.GetType().FullName + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace;
            DebugLog.Trace(912u, 0u, "Voice Over: " + trace + Environment.NewLine);
            return new VoiceOverException(message, ex);
        }

        /// <summary>
        /// Rejects an empty path, then gets a recorder from PublicInterface and initializes it to
        /// write into that file.
        /// </summary>
        private static IVoiceRecorder GetRecorder(String audioFilePath)
        {
            if (String.IsNullOrEmpty(audioFilePath))
            {
                throw new ArgumentException("audio file path is null or empty", "audioFilePath");
            }
            IVoiceRecorder recorder = PublicInterface.Get<IVoiceRecorder>();
            recorder.Init(audioFilePath, 2, 16, 48000);
            return recorder;
        }

        /// <summary>
        /// Pauses only when the player is playing, so calling it while idle does nothing.
        /// </summary>
        public void StopPlaying()
        {
            if (this.BasePlayerModel.IsPlaying)
            {
                this.BasePlayerModel.Player.Pause();
            }
        }

        /// <summary>
        /// Adds a narrator track when none exists or the first one found is protected, e.g. a
        /// sequence whose only narrator track is protected gets a new one; the track name is
        /// translated.
        /// </summary>
        public void AddNarrationTrack()
        {
            if (!this.NarratorTrackIndex.HasValue ||
                this.IsExistProtectedNarratorTrack)
            {
                ISequence sequence = this.TimelineModel.Sequence;
                if (sequence != null && sequence.Valid && !sequence.ObjectId.IsInvalid())
                {
                    ISequenceAddNarratorTrackCommand addNarratorCommand = this.TimelineModel.CreateCommand<ISequenceAddNarratorTrackCommand>();
                    addNarratorCommand.TrackName = StringTranslator.GetString("MECNS.VoiceOverModel.VoiceOverTrack");
                    addNarratorCommand.SetSequence(sequence.ObjectId);
                    addNarratorCommand.SetEditMode(SequenceEditMode.NoSync);
                    TimelineModel.CommandSequence.Execute(addNarratorCommand);
                }
            }
        }

        public void MakeBeep()
        {
            SystemSounds.Beep.Play();
        }

        private IVolumeOperator VolumeOperator
        {
            get
            {
                return this.FindParentModel(typeof(IVolumeOperator), true) as IVolumeOperator;
            }
        }

        /// <summary>
        /// Found by searching parent models on every access.
        /// </summary>
        private TimelineModel TimelineModel
        {
            get
            {
                return this.FindParentModel(typeof(TimelineModel), true) as TimelineModel;
            }
        }

        /// <summary>
        /// Searched from the root model down, unlike the timeline and transport, which are parent
        /// lookups.
        /// </summary>
        private IBasePlayerModel BasePlayerModel
        {
            get
            {
                return (this.FindRootModel().FindModel(typeof(IBasePlayerModel), true) as IBasePlayerModel);
            }
        }

        public String DefaultVoiceOverFilename
        {
            get { return this.LoadSettingVoiceOverFilename(); }
        }

        /// <summary>
        /// Notifies only when a different object reference is assigned.
        /// </summary>
        public object ViewModel
        {
            get { return this._viewModel; }
            set
            {
                if (this._viewModel != value)
                {
                    this._viewModel = value;
                    OnPropertyChanged("ViewModel");
                }
            }
        }

        /// <summary>
        /// Falls back to the user's Music folder when no directory has been saved.
        /// </summary>
        public String LoadSettingVoiceOverDirectory()
        {
            ISettings settings = PublicInterface.Get<ISettings>();
            String result = settings.ReadSettingString(VoiceOverSettingsTagPath, VoiceOverSettingsTagNameDefaultDirectory, Environment.GetFolderPath(Environment.SpecialFolder.MyMusic));
            return result;
        }

        /// <summary>
        /// Falls back to a translated default name when none has been saved.
        /// </summary>
        public String LoadSettingVoiceOverFilename()
        {
            ISettings settings = PublicInterface.Get<ISettings>();
            String result = settings.ReadSettingString(VoiceOverSettingsTagPath, VoiceOverSettingsTagNameDefaultFilename,
                                                           StringTranslator.GetString("MECNS.VoiceOverModel.DefaultFilename"));
            return result;
        }

        /// <summary>
        /// Muting during recording defaults to true when no value has been saved.
        /// </summary>
        public bool LoadSettingMuteAllAudioDuringRecording()
        {
            ISettings settings = PublicInterface.Get<ISettings>();
            bool result = settings.ReadSettingBool(VoiceOverSettingsTagPath, VoiceOverSettingsTagNameMuteAllAudioDuringRecording, true);
            return result;
        }
    }
}
