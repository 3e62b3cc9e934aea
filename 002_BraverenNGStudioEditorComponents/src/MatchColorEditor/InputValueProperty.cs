/*
 * Holds one input of a color-matching editor as a bindable model: a document and its clip, an
 * optional database file record, a thumbnail, and reference or target flags. SetDocument chooses
 * the clip, falling back to the document's root object when none is passed, and SetThumbnail
 * renders a frame from that clip. The two flags block each other through the switch-enable
 * properties, and SetAsReferenceOrTarget sets one flag and then calls the registered refresh
 * delegate.
 */
using Braveren.AppFramework;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;
using Braveren.NGStudio.Api;
using System.ComponentModel;
using System.Windows.Media;
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents.MatchColorEditor
{
    class InputValueProperty : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;



        /// <summary>
        /// Property names are passed as plain strings, so renaming a property means updating the
        /// matching string here.
        /// </summary>
        private void OnPropertyChanged(string propname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propname));
            }
        }
        //Model properties
        private bool _isReference;
        private bool _isTarget;

        private IDocument _document;
        private IBaseClip _clip;
        private DbFileRecord _fileRecord;
        private ImageSource _thumbnail;

        public delegate void RefreshReferenceAndTargetSourceEvent(InputValueProperty args);

        public RefreshReferenceAndTargetSourceEvent refreshReferenceAndTargetSourceEvent;

        /// <summary>
        /// With a null document, _clip keeps its earlier value. Both switch-enable notifications
        /// fire before _fileRecord is stored, so a handler that reads FileRecord during them sees
        /// the previous record.
        /// </summary>
        public void SetDocument(IDocument document, IBaseClip clip = null, DbFileRecord fileRecord = null)
        {
            _document = document;
            if (_document != null)
            {
                _clip = clip;
                if(_clip == null)
                {
                    IObjectSnapshot rootobj = _document.GetObject(_document.RootObjectId);
                    if(rootobj != null)
                    {
                        _clip = rootobj.As<IBaseClip>();
                    }
                }
            }
            OnPropertyChanged("IsSwitchToReferenceEnable");
            OnPropertyChanged("IsSwitchToTargetEnable");
            _fileRecord = fileRecord;
        }

        public bool IsReference
        {
            get => _isReference;
            set
            {
                if (_isReference != value)
                {
                    _isReference = value;
                    OnPropertyChanged("IsReference");
                    // Marking this input as reference changes whether it may become target, so
                    // that dependent property is notified too.
                    OnPropertyChanged("IsSwitchToTargetEnable");
                }
            }
        }
        public bool IsSwitchToReferenceEnable
        {
            get
            {
                // For example, with _isTarget false and a clip present this is true; once IsTarget
                // becomes true it turns false.
                return !_isTarget && _clip != null;
            }
        }
        public bool IsTarget
        {
            get => _isTarget;
            set
            {
                if(_isTarget != value)
                {
                    _isTarget = value;
                    OnPropertyChanged("IsTarget");
                    OnPropertyChanged("IsSwitchToReferenceEnable");
                }
            }
        }
        public bool IsSwitchToTargetEnable
        {
            get
            {
                return !_isReference && _clip != null;
            }
        }

        public IDocument Document => _document;
        public IBaseClip Clip => _clip;

        public DbFileRecord FileRecord => _fileRecord;

        public ImageSource Thumbnail => _thumbnail;

        /// <summary>
        /// Does nothing for a missing or invalid clip. Only a request already in the Loaded state
        /// replaces _thumbnail and raises its notification; any other state leaves the old
        /// thumbnail.
        /// </summary>
        public void SetThumbnail(MTime position)
        {
            IImageSource imageSource = _clip != null && _clip.Valid ? _clip.As<IImageSource>() : null;
            if(imageSource != null)
            {
                ImageParameters imageParameters = new ImageParameters() { Position = position};
                DelayLoadedMrThumbnail thumbnail = new DelayLoadedMrThumbnail();
                ICacheRequest req = imageSource.GetImage(thumbnail, imageParameters, ThumbnailRequestOptions.Display, null);
                if(req.State == CacheRequestState.Loaded)
                {
                    _thumbnail = thumbnail.BitmapSource;
                    OnPropertyChanged("Thumbnail");
                }
            }
        }

        /// <summary>
        /// Only sets the chosen flag to true and never clears the other one. The refresh delegate
        /// runs even when the flag was already set.
        /// </summary>
        public void SetAsReferenceOrTarget(bool isReference)
        {
            if (isReference)
                IsReference = true;
            else
                IsTarget = true;

            if(refreshReferenceAndTargetSourceEvent != null)
                refreshReferenceAndTargetSourceEvent(this);
        }
    }
}
