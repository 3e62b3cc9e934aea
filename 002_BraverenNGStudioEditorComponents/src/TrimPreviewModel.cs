/*
 * Keeps the trim state of a preview on top of the generic preview model: track, trim object,
 * monitor position, trim type and trimmed time. Each setter raises a change only when the value
 * differs, and some also raise names for values derived from them. TrimType drives both
 * IsOverTrimPoint and the frame flag. ShowTrimModeFrame also depends on the base IsTrimMode, which
 * is why change notices for IsTrimMode are forwarded as ShowTrimModeFrame.
 */
using System;
using Braveren.AppFramework.WPF;
using System.Windows;
using Braveren.PinnacleServices;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices.VideoEngine;
using Braveren.NGStudio.JohanssonTools;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    internal class TrimPreviewModel : GenericPreviewModel, ITrimPreviewModel
    {
        private uint _trackIndex;
        private MTime _trimmedTime;
        private MTime _trimMonitorPosition;
        private ID _trimObjectId;
        private TrimType _trimType;
        private bool _showTrimModeFrame;

        public TrimPreviewModel() :
            base()
        {
            // Goes through the setter, so if the field already holds TrimTypeNone, nothing is
            // raised.
            this.TrimType = TrimType.TrimTypeNone;
        }

        /// <summary>
        /// Re-raising ShowTrimModeFrame calls this override again with that name, which matches no
        /// case, so it does not loop.
        /// </summary>
        protected override void OnPropertyChanged(string PropName)
        {
            base.OnPropertyChanged(PropName);

            switch (PropName)
            {
                case "IsTrimMode":
                    this.OnPropertyChanged("ShowTrimModeFrame");
                    break;
            }
        }

        #region IPreviewModel
        /// <summary>
        /// Get the ShowTrimModeFrame property. This flag is used for the setup of trim preview's "out of trim mode" border.
        /// </summary>
        /// <returns> True if only frame should be displayed. </returns>
        public override bool ShowTrimModeFrame
        {
            // True only when the flag is set and the model is in trim mode; a set flag outside
            // trim mode still gives false.
            get { return (this._showTrimModeFrame && this.IsTrimMode); }
        }

        /// <summary>
        /// Raises the change even when the value is unchanged.
        /// </summary>
        protected void SetShowTrimModeFrame(bool value)
        {
            this._showTrimModeFrame = value;
            this.OnPropertyChanged("ShowTrimModeFrame");
        }

        #endregion

        #region ITrimPreviewModel Members

        public uint TrackIndex
        {
            get { return this._trackIndex; }
            set
            {
                if (this._trackIndex != value)
                {
                    this._trackIndex = value;
                    OnPropertyChanged("TrackIndex");
                }
            }
        }

        public MTime TrimMonitorPosition
        {
            get { return _trimMonitorPosition; }
            set 
            {
                if (_trimMonitorPosition != value)
                {
                    _trimMonitorPosition = value;
                    OnPropertyChanged("TrimMonitorPosition");
                }
            }
        }

        public TrimType TrimType
        {
            get { return this._trimType; }
            set
            {
                if (this._trimType != value)
                {
                    this._trimType = value;
                    OnPropertyChanged("TrimType");
                    // IsOverTrimPoint has no field of its own, so its change is announced wherever
                    // TrimType changes.
                    OnPropertyChanged("IsOverTrimPoint");
                    // The frame flag follows IsOverTrimPoint, so the frame is shown whenever
                    // TrimType is anything but TrimTypeNone.
                    this.SetShowTrimModeFrame(this.IsOverTrimPoint);
                }
            }
        }

        public bool IsOverTrimPoint
        {
            get { return (this.TrimType != TrimType.TrimTypeNone); }
        }

        public ID TrimObjectId
        {
            get { return this._trimObjectId; }
            set
            {
                if (this._trimObjectId != value)
                {
                    this._trimObjectId = value;
                    OnPropertyChanged("TrimObjectId");
                }
            }
        }

        public MTime TrimmedTime
        {
            get { return this._trimmedTime; }
            set
            {
                if (this._trimmedTime != value)
                {
                    _trimmedTime = value;
                    OnPropertyChanged("TrimmedTime");
                    // TrimmedFrames is computed from this field, so both names are raised
                    // together.
                    OnPropertyChanged("TrimmedFrames");
                }
            }
        }

        public int TrimmedFrames
        {
            get
            {
                // Rounds the ratio of trimmed time to frame length to the nearest whole frame,
                // with halves going up: 2.4 gives floor(2.9) = 2, 2.5 gives 3, and -2.6 gives
                // floor(-2.1) = -3. An unassigned time counts as 0 frames.
                int TrimmedFrames = _trimmedTime.IsAssigned ? (int)Math.Floor(_trimmedTime / VideoFormat.FrameLength + 0.5) : 0;
                // Reading this property also writes the count into a static field chosen by
                // BraverenStudio.leftOrRight, so that field holds the value of the last read.
                if(BraverenStudio.leftOrRight)
                {
                    BraverenStudio.trimLeftIndex = TrimmedFrames;
                }else
                {
                    BraverenStudio.trimRightIndex = TrimmedFrames;
                }

                return TrimmedFrames;
            }
        }

        #endregion
    }
}
