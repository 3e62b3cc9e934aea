using System.Windows.Media;
using System.Windows.Threading;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;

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
