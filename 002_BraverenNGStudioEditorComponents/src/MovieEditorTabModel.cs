/*
 * Holds the view state of a tab that hosts a library browser, a timeline editor and a mask editor,
 * and drives those three nested models. The constructor creates the child models and nests them;
 * SetDocumentAndSequence and the CommandSequence setter pass shared state down to the editors.
 * Layout properties such as dual mode, floating panes and column widths only store a value and
 * raise change notifications. IsActive, CurTab and the two float flags together decide which
 * editor is active: a floating editor is always active, otherwise one is active only while this
 * model is active and its tab is the current one.
 */
using System;
using System.ComponentModel;
using System.Windows;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// ViewModel for MovieEditorTabView's library and editor.
    /// </summary>
    public class MovieEditorTabModel : EditorModel
    {
                /// <summary>
        /// Gets the browser model.
        /// </summary>
        /// <value>The browser model.</value>
        public IRichLibraryModel BrowserModel
        {
            get
            {
                return _browserModel;
            }
        }

        /// <summary>
        /// Gets the timeline editor model.
        /// </summary>
        /// <value>The editor model.</value>
        public TimelineMediaEditorModel MediaEditorModel
        {
            get
            {
                return _mediaEditorModel;
            }
        }

        /// <summary>
        /// Gets the mask editor model.
        /// </summary>
        /// <value>The editor model.</value>
        public MaskEditorModel MaskEditorModel
        {
            get
            {
                return _maskEditorModel;
            }
        }
        /// <summary>
        /// May stay null: the constructor only nests it when the factory returns an instance, so
        /// readers of BrowserModel must allow for null.
        /// </summary>
        private IRichLibraryModel _browserModel;

        private TimelineMediaEditorModel _mediaEditorModel;

        private MaskEditorModel _maskEditorModel;

        private bool _isDualMode;

        private bool _isShowDual;

        /// <summary>
        /// The only flag that starts true, so dual mode is allowed until something turns it off.
        /// </summary>
        private bool _isDualModeEnable = true;

        private bool _isLibFloat;

        private bool _isEditorFloat;

        private bool _isMaskFloat;

        private bool _isSingleContent;
        /// <summary>
        /// Star weights: the library starts at 1* and the editor at 0*, so the library takes all
        /// shared width until EditorColWidth is given a weight.
        /// </summary>
        private double _libraryColwidth = 1.0;

        private double _editorColwidth;

        /// <summary>
        /// A plain public field, so assigning it raises no change notification.
        /// </summary>
        public double MinEditorColWidth = 420;

        private CurTabType _curTab;

        /// <summary>
        /// Initializes a new instance of the <see cref="MovieEditorTabModel"/> class.
        /// </summary>
        public MovieEditorTabModel()
        {
            // get composition browser model for the library
            _browserModel = ClassTypeImplementingInterface.CreateInstance<IRichLibraryModel>();
            // Only a returned instance is nested; otherwise BrowserModel stays null and the loops
            // over NestedModels never see it.
            if (null != _browserModel)
            {
                this.AddNestedModel(_browserModel);
            }

            // create timeline editor model for the editor
            _mediaEditorModel = new TimelineMediaEditorModel();
            // Nesting puts the editors into NestedModels, which the IsActive, IsEditorFloat and
            // CurTab setters walk to push state down.
            this.AddNestedModel(_mediaEditorModel);

            _maskEditorModel = new MaskEditorModel();
            this.AddNestedModel(_maskEditorModel);
        }

        /// <summary>
        /// Sets the document and sequence.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="sequence">The sequence.</param>
        public virtual void SetDocumentAndSequence(IDocument document, ISequence sequence)
        {
            // set document and sequence on models
            if (null != _mediaEditorModel)
            {
                // Both editors receive the same document and sequence; the library model is not
                // given them here.
                _mediaEditorModel.SetDocumentAndSequence(document, sequence);
            }

            if (null != _maskEditorModel)
            {
                _maskEditorModel.SetDocumentAndSequence(document, sequence);
            }
        }

        public override ICommandSequence CommandSequence
        {
            get
            {
                return base.CommandSequence;
            }
            set
            {
                // The base stores the sequence first; only the timeline editor then gets it,
                // through the CommandEnabledModel property, while the mask and library models are
                // not given it here.
                base.CommandSequence = value;

                // send command sequence to models
                if (null != _mediaEditorModel)
                {
                    ((CommandEnabledModel)_mediaEditorModel).CommandSequence = value;
                }
            }
        }

        public bool IsDualMode
        {
            get
            {
                return _isDualMode;
            }
            set
            {
                // Like the other setters, an unchanged value returns early so bindings get no
                // redundant notifications.
                if (_isDualMode != value)
                {
                    _isDualMode = value;
                    OnPropertyChanged("IsDualMode");
                    // FisrtTabMargin is computed from IsDualMode, so it must be re-read whenever
                    // this flag changes.
                    OnPropertyChanged("FisrtTabMargin");
                }
            }
        }

        public bool IsShowDual
        {
            get
            {
                return _isShowDual;
            }
            set
            {
                if (_isShowDual != value)
                {
                    _isShowDual = value;
                    OnPropertyChanged("IsShowDual");
                }
            }
        }

        public bool IsLibFloat
        {
            get
            {
                return _isLibFloat;
            }
            set
            {
                if (_isLibFloat != value)
                {
                    _isLibFloat = value;
                    OnPropertyChanged("IsLibFloat");
                }
            }
        }

        public bool IsEditorFloat
        {
            get
            {
                return _isEditorFloat;
            }
            set
            {
                if (_isEditorFloat != value)
                {
                    _isEditorFloat = value;
                    OnPropertyChanged("IsEditorFloat");
                    // Floating changes which editor counts as active, so activity is recomputed
                    // before the editor model is told it floats.
                    RefreshModelActive();
                    // Stops at the first TimelineMediaEditorModel found in NestedModels; the
                    // constructor nests _mediaEditorModel there.
                    foreach (IModel model in NestedModels)
                    {
                        if (model is TimelineMediaEditorModel)
                        {
                            TimelineMediaEditorModel editorModel = model as TimelineMediaEditorModel;
                            editorModel.IsEditorTabFloat = _isEditorFloat;
                            break;
                        }
                    }
                }
            }
        }

        public bool IsMaskFloat
        {
            get
            {
                return _isMaskFloat;
            }
            set
            {
                if (_isMaskFloat != value)
                {
                    _isMaskFloat = value;
                    OnPropertyChanged("IsMaskFloat");
                    // Unlike the editor flag, the mask flag only triggers the activity refresh and
                    // is not pushed into the mask model.
                    RefreshModelActive();
                }
            }
        }

        public bool IsDualModeEnable
        {
            get
            {
                return _isDualModeEnable;
            }
            set
            {
                if (_isDualModeEnable != value)
                {
                    _isDualModeEnable = value;
                    OnPropertyChanged("IsDualModeEnable");
                }
            }
        }

        public bool IsSingleContent
        {
            get
            {
                return _isSingleContent;
            }
            set
            {
                if (_isSingleContent != value)
                {
                    _isSingleContent = value;
                    OnPropertyChanged("IsSingleContent");
                }
            }
        }

        public Thickness FisrtTabMargin
        {
            get
            {
                // In dual mode the first tab gets a 10-unit right margin, Thickness(0, 0, 10, 0);
                // otherwise it gets no margin.
                if (IsDualMode)
                {
                    return new Thickness(0, 0, 10, 0);
                }
                else
                {
                    return new Thickness(0);
                }
            }
        }

        public GridLength LibraryColWidth
        {
            get
            {
                return new GridLength(_libraryColwidth, GridUnitType.Star);
            }

            set
            {
                // Only the numeric Value is kept and the unit type is dropped, so a 300-pixel
                // GridLength is read back as 300*.
                if (_libraryColwidth == (double)value.Value)
                {
                    return;
                }

                _libraryColwidth = (double)value.Value;
                OnPropertyChanged("LibraryColWidth");
            }
        }

        public GridLength EditorColWidth
        {
            get
            {
                return new GridLength(_editorColwidth, GridUnitType.Star);
            }

            set
            {
                // Same rule as LibraryColWidth: an Auto or pixel length is stored as its number
                // and returned as a star weight.
                if (_editorColwidth == (double)value.Value)
                {
                    return;
                }

                _editorColwidth = (double)value.Value;
                OnPropertyChanged("EditorColWidth");
            }
        }

        public CurTabType CurTab
        {
            get
            {
                return _curTab;
            }
            set
            {
                if (_curTab != value)
                {
                    _curTab = value;
                    OnPropertyChanged("CurTab");
                    // The tooltip text is chosen from _curTab, so it changes together with the
                    // tab.
                    OnPropertyChanged("UndockButtonToolTip");
                    // Changing tabs may move activity between the timeline and mask editors.
                    RefreshModelActive();
                    foreach (IModel model in NestedModels)
                    {
                        if (model is TimelineMediaEditorModel)
                        {
                            TimelineMediaEditorModel editorModel = model as TimelineMediaEditorModel;
                            // The editor model is told whether its tab is the selected one,
                            // regardless of floating.
                            editorModel.IsSelectedEditorTab = _curTab == CurTabType.Editor;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes the two editors' activity from _isActive, _curTab and the float flags; for
        /// example active, not floating and CurTab Mask gives the timeline editor false and the
        /// mask editor true, while a floating editor stays true even when this model is inactive.
        /// </summary>
        private void RefreshModelActive()
        {
            // check the floating state of the tabs
            if (IsEditorFloat)
            {
                _mediaEditorModel.IsActive = true;
            }
            else
            {
                // refresh the timeline editor model by combining the parent's active state and the own active state
                _mediaEditorModel.IsActive = _isActive && (_curTab == CurTabType.Editor);
            }

            // check the floating state of the tabs
            if (IsMaskFloat)
            {
                _maskEditorModel.IsActive = true;
            }
            else
            {
                // refresh the mask editor model by combining the parent's active state and the own active state
                _maskEditorModel.IsActive = _isActive && (_curTab == CurTabType.Mask);
            }
        }

        /// <summary>
        /// Backing field read by RefreshModelActive; the IsActive getter and setter here do not
        /// call the base property.
        /// </summary>
        private bool _isActive;

        /// <summary>
        /// Gets/sets the IsActive property.
        /// </summary>
        public override bool IsActive
        {
            get
            {
                return _isActive;
            }

            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    OnPropertyChanged("IsActive");

                    // propagate value changes to models
                    foreach (IModel model in NestedModels)
                    {
                        if (model is TimelineMediaEditorModel)
                        {
                            TimelineMediaEditorModel editorModel = model as TimelineMediaEditorModel;
                            // As in RefreshModelActive, a floating editor or mask stays active
                            // whatever the tab state.
                            editorModel.IsActive = IsEditorFloat || (value && (CurTab == CurTabType.Editor));
                        }
                        else if (model is MaskEditorModel)
                        {
                            MaskEditorModel maskeditorModel = model as MaskEditorModel;
                            maskeditorModel.IsActive = IsMaskFloat || (value && (CurTab == CurTabType.Mask));
                        }
                        else if (model is IEditorModel)
                        {
                            IEditorModel editorModel = model as IEditorModel;
                            // A nested editor that is shutting down is kept inactive even when
                            // this model becomes active.
                            editorModel.IsActive = value && !editorModel.IsShuttingDown;
                        }
                    }
                }
            }
        }

        public string UndockButtonToolTip
        {
            get
            {
                string retString = String.Empty;
                // A tab value matching none of the three cases leaves the tooltip empty.
                switch (_curTab)
                {
                    case CurTabType.Library:
                        retString = StringTranslator.GetString("MovieEditorTab.MovieEditorTabControl.UndockTheLibrary");
                        break;
                    case CurTabType.Editor:
                        retString = StringTranslator.GetString("MovieEditorTab.MovieEditorTabControl.UndockTheEditor");
                        break;
                    case CurTabType.Mask:
                        retString = StringTranslator.GetString("MovieEditorTab.MovieEditorTabControl.UndockTheMask");
                        break;
                }

                return retString;
            }
        }
    }
}
