using System;
using System.Windows.Media;
using System.Windows.Threading;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents.TimelineMediaEditor;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The TFP editor: a roll edit of one edit point, shown with the frames left and right of it.
    /// The timeline's arrow keys roll the edit point it holds. Like the trim editor it has a
    /// preview on each side of the edit point and one transport for both.
    /// </summary>
    public class TFPEditorModel : Model, ITFPEditorModel, ITrimEditorModel
    {
        private readonly TFPEditorTransportModel _transportModel = new TFPEditorTransportModel();
        private bool _isShowQuadView;
        private ImageSource _leftImage;
        private ImageSource _rightImage;

        public TFPEditorModel()
        {
            LeftPreviewModel = new GenericPreviewModel();
            AddNestedModel(LeftPreviewModel);

            RightPreviewModel = new GenericPreviewModel();
            AddNestedModel(RightPreviewModel);
        }

        /// <summary>The track of the edit point being rolled.</summary>
        public uint CurRollingTrackIndex { get; set; }

        /// <summary>The clip of the edit point being rolled.</summary>
        public uint CurRollingClipIndex { get; set; }

        /// <summary>Which side of the edit point the roll moves (0 the left handle).</summary>
        public int CurRollingType { get; set; }

        /// <summary>The preview of the left side of the edit point.</summary>
        public IGenericPreviewModel LeftPreviewModel { get; private set; }

        /// <summary>The preview of the right side of the edit point.</summary>
        public IGenericPreviewModel RightPreviewModel { get; private set; }

        /// <summary>The transport shared by both previews.</summary>
        public ITransportModel M_Transport
        {
            get { return _transportModel; }
        }

        public Dispatcher UIDispatcher { get; set; }

        /// <summary>
        /// The video format of both previews and the transport; the left preview's is read.
        /// </summary>
        public VideoFormat VideoFormat
        {
            get { return LeftPreviewModel.VideoFormat; }
            set
            {
                LeftPreviewModel.VideoFormat = value;
                RightPreviewModel.VideoFormat = value;
                _transportModel.VideoFormat = value;

                OnPropertyChanged("VideoFormat");
            }
        }

        /// <summary>Whether each side shows its quad view instead of the single frame.</summary>
        public bool IsShowQuadView
        {
            get { return _isShowQuadView; }
            set
            {
                if (_isShowQuadView != value)
                {
                    _isShowQuadView = value;
                    OnPropertyChanged("IsShowQuadView");
                }
            }
        }

        /// <summary>
        /// Taken as every trim editor takes it; the TFP editor's edit point is moved by the
        /// timeline's roll edit, so it asks for no trim point.
        /// </summary>
        public EventHandler<SetTrimPointEventArgs> OnSetTrimPoint { private get; set; }

        /// <summary>Taken as every trim editor takes it; the roll edit, not a trim request, rolls the cut.</summary>
        public EventHandler<DoTrimEventArgs> OnDoTrim { private get; set; }

        /// <summary>The sequence whose edit point the previews show.</summary>
        public ISequence Sequence { get; private set; }

        /// <summary>Keeps the sequence of the edit point being rolled.</summary>
        public void Activate(ISequence sequence, uint referenceDocVersion)
        {
            Sequence = sequence;
        }

        /// <summary>Loads the document into both previews, with no position to start at.</summary>
        public void SetDocument(IDocument document)
        {
            SetDocument(document, null, false, MTime.Unassigned);
        }

        /// <summary>Loads the document into both previews, with no position to start at.</summary>
        public void SetDocument(IDocument document, object customPlayerInfo)
        {
            SetDocument(document, customPlayerInfo, false, MTime.Unassigned);
        }

        /// <summary>Loads the document into both previews, with no position to start at.</summary>
        public void SetDocument(IDocument document, bool bCloseDocument)
        {
            SetDocument(document, null, bCloseDocument, MTime.Unassigned);
        }

        /// <summary>Loads the document into both previews, with no position to start at.</summary>
        public void SetDocument(IDocument document, object customPlayerInfo, bool bCloseDocument)
        {
            SetDocument(document, customPlayerInfo, bCloseDocument, MTime.Unassigned);
        }

        /// <summary>
        /// Loads the document into both previews at the edit point: the left one on the last frame
        /// before it, the right one on the first frame after it.
        /// </summary>
        public void SetDocument(IDocument document, object customPlayerInfo, bool bCloseDocument, MTime initialPos)
        {
            // Without a position both previews start where their players put them.
            MTime leftPos = initialPos.IsAssigned ? initialPos - VideoFormat.FrameLength : initialPos;
            LeftPreviewModel.SetDocument(document, customPlayerInfo, bCloseDocument, leftPos);
            RightPreviewModel.SetDocument(document, customPlayerInfo, bCloseDocument, initialPos);

            // The one transport drives the right preview's player, the one at the edit point, as
            // the trim editor's drives its preview's; both players take its display mode.
            _transportModel.SetPlayer(RightPreviewModel.Player, RightPreviewModel.M_Transport.IsPlayable);
            _transportModel.SetNestedPlayers(LeftPreviewModel.Player, RightPreviewModel.Player);

            // The same two frames of the track being rolled, for the quad and single frame views.
            if (Sequence != null && initialPos.IsAssigned)
            {
                LeftImage = MorphingTransitionHelper.GetFrameFromSeqence(Sequence, CurRollingTrackIndex, leftPos);
                RightImage = MorphingTransitionHelper.GetFrameFromSeqence(Sequence, CurRollingTrackIndex, initialPos);
            }
        }

        /// <summary>Opens both previews on the clip.</summary>
        public void SetClip(IBaseClip clip, MTime InitialPosition)
        {
            LeftPreviewModel.SetClip(clip, InitialPosition);
            RightPreviewModel.SetClip(clip, InitialPosition);
        }

        /// <summary>The frame left of the edit point; a change is told as "ImageSource".</summary>
        public ImageSource LeftImage
        {
            get { return _leftImage; }
            set
            {
                _leftImage = value;
                OnPropertyChanged("ImageSource");
            }
        }

        /// <summary>The frame right of the edit point; a change is told as "ImageSource".</summary>
        public ImageSource RightImage
        {
            get { return _rightImage; }
            set
            {
                _rightImage = value;
                OnPropertyChanged("ImageSource");
            }
        }
    }
}
