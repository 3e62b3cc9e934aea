using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.AppFramework.Framework.Settings;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Core;
using Braveren.NGStudio.EditorComponents.DataTypes;
using Braveren.NGStudio.EditorComponents.Util.FloatWindow;
using Braveren.LocalizationTools;
using Braveren.NGStudio.Api.Settings;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices.DataTypes;
using util = Braveren.NGStudio.EditorComponents.Util;   
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// Source-clip preview: adds inlay, transport ruler and source transport as nested views,
	/// offers the clip for drag as a copy, and maps asset type names to "cannot preview" messages.
	/// </summary>
	public class SourcePreviewView : GenericPreviewView, ISourcePreviewView
	{
		private DragManager _dragManager = null;		
		public SourcePreviewView()
		{
			_userControl = new GenericPreviewControl();
            _cannotPreviewGenericString = StringTranslator.GetString("Braveren.NGStudio.EditorComponents.MovieEditorComponents.SourcePreviewItemNotPreviewble");
		}
		public override void Shutdown()
		{
			// Dropping the callback and command lets the host and this view be released
			// independently after shutdown.
			GetSourcePreviewData = null;
            _insertToTimelineCommand = null;
			base.Shutdown();
		}
		public override string ViewName
		{
			get { return "SourcePreviewView"; }
		}

		public override void CreateChildViews()
		{
			// The base create some children
			base.CreateChildViews();			

			//Create Inlay mode   
			IView inlayView = ModelViewManager.GetView(GenericPreviewModel,
				new MvViewHint(MvExpertLevel.Expert, "Inlay"));
			if (inlayView != null)
			{
				this.AddNestedView(inlayView as IView);
				InlayView = inlayView as IInlayView;

				// we don't want Wave Scrubbing for Source Viewer.  EnableWavePreviewScrubZoom is different
				// from wave preview turned on/off.  If EnableWavePreviewScrubZoom is false, the wave
				// is fixed in size, and not interactive.
				((IPreviewMediaPlayerModel)GenericPreviewModel).EnableWavePreviewScrubZoom = false;

                // Drag starts only from the inlay element, and only when an inlay view was
                // created; without one the panel offers no drag.
                _dragManager = new DragManager(inlayView.UIElement);
                _dragManager.BeginDrag += new DraggingEventHandler(OnDragManagerBeginDrag);
			}

			//Create transport ruler   
			IView transportRulerView = ModelViewManager.GetView(GenericPreviewModel,
				new MvViewHint(MvExpertLevel.Expert, "Timeline"));
			if (transportRulerView != null)
			{
				AddNestedView(transportRulerView as IView);
				TransportRulerView = transportRulerView as ITransportRulerView;
			}

			//Create transport
			IView transportView = ModelViewManager.GetView(GenericPreviewModel,
				new MvViewHint(MvExpertLevel.Expert, "SourceTransport"));
			if (transportView != null)
			{
				AddNestedView(transportView as IView);
				TransportView = transportView as ITransportView;
			}

            // Transport parts stay hidden until an asset is loaded; this only ever narrows the
            // visibility the base set up, never widens it.
            IsTransportPartsVisible = IsTransportPartsVisible && IsSourceSelected;
		}

		public override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnModelPropertyChanged(sender, e);
			switch (e.PropertyName)
			{
				case "IsDualMode":
					base.OnPropertyChanged("IsDualModeButtonVisible");
					break;

				case "IsAssetLoaded":
					base.OnPropertyChanged("IsSourceSelected");
                    // Keeps transport visibility in step with load state, so unloading a clip
                    // hides the transport again.
                    IsTransportPartsVisible = IsSourceSelected;
					break;

				case "DBAssetTypeName":
					if (this.Model is IPreviewModelAssetInfo)
					{
						string sourceString = (this.Model as IPreviewModelAssetInfo).DBAssetTypeName;
						if (String.IsNullOrEmpty(sourceString))
						{
							this.NoPreviewMessage = NothingSelectedMessage;
						}
						else
						{
							// A non-empty type name means an item is selected but may not be
							// previewable, so it gets a type-specific message instead of the
							// nothing-selected one.
							this.NoPreviewMessage = GetCannotPreviewMessageFromDB(sourceString);
						}
					}
					break;
            }

        }
        void OnDragManagerBeginDrag(object sender, DraggingEventArgs e)
        {
            IDataObject data = new DataObject();

            if (GetSourcePreviewData != null)
                GetSourcePreviewData(data);     // Fill in the meat of the data

            e.DataObject = data;
            e.AllowedEffects = DragDropEffects.Copy;// allow DragDropEffects.Move etc

            // InlayView is set together with the drag manager, so it exists whenever this handler
            // can run.
            DragFeedbackControl feedback = new DragFeedbackControl(InlayView.UIElement);
            e.DragFeedback = feedback;
            e.MouseEventArgs.Handled = true;// Else draging on the TransportBar interferes with scrubbing
        }
		public override bool IsFloat
		{
			get { return base.IsFloat; }
			set
			{
				// Opens the undock window only on the change to float; setting false just clears
				// the flag and raises the notifications.
				if (_isFloatMode != value)
				{
					OnPropertyChanging("IsFloat");
					_isFloatMode = value;
					if (_isFloatMode)
					{
						FloatWindow.OpenUndockWindow(this, null);
					}
					OnPropertyChanged("IsFloat");
				}
			}
		}

		public override string FloatTitle
		{
			get
			{
				return StringTranslator.GetString("MNS.MovieEditor.Preview.Source.TabDisplayName");
			}
			// The title always comes from the localized string, so assignments are ignored.
			set
			{
			}
		}

		public override bool IsSourcePartsVisible
		{
			get { return true; }
		}
		public override bool IsDualModeButtonVisible
		{
			// Determines visibility of the Vert/Horiz layout btns at top of SrcPreviewUserCtrl.xaml
			get
			{
                IFeatureService featureService = this.GenericPreviewModel as IFeatureService;
				// The dual-layout buttons show only when the feature is enabled and the model is
				// not already in dual mode.
				if (featureService == null || !featureService.IsFeatureEnabled[PixieFeatureenum.FulfillerDualViews.ToString()])
					return false;

				return !this.GenericPreviewModel.IsDualMode;
			}
		}

		public override Boolean IsSourceSelected
		{
			get { return ((IPreviewMediaPlayerModel)GenericPreviewModel).IsAssetLoaded; }
		}
		public override string NothingSelectedMessage
		{
			get
			{
				//don't load until we need it
				if (string.IsNullOrEmpty(_nothingString))
				{
					_nothingString =
				StringTranslator.GetString("Braveren.NGStudio.EditorComponents.MovieEditorComponents.SourcePreviewNothingSelected");
				}
				return _nothingString;
			}
		}

        /// <summary>
        /// This creates the mapping of DBAssetTypeNames -> DisplayStrings
        /// The keys are persisted into the videoEngine in VideoEngineDataSources
		/// Note: We have previous Strings that can not preview in the Primary transport ns
		///       with the very generic "Braveren.NGStudio.EditorComponents.MovieEditorComponents.SourcePreviewItemNotPreviewble"
        /// </summary>
		private string GetCannotPreviewMessageFromDB(string DBAssetTypeName)
		{
			// Cached per type name, so each lookup against the localization store happens once per
			// name.
			if (_cannotPreviewStringsMap.ContainsKey(DBAssetTypeName))
				return _cannotPreviewStringsMap[DBAssetTypeName];

			// Falls back to the generic message when no type-specific key exists, e.g. type "Foo"
			// looks up the key ending in "_Foo".
			string resultString = _cannotPreviewGenericString;
			string langKey = "Braveren.NGStudio.EditorComponents.MovieEditorComponents.SourcePreviewItemNotPreviewble_" + DBAssetTypeName;
			if (StringTranslator.ContainsString(langKey))
				resultString = StringTranslator.GetString(langKey);

			_cannotPreviewStringsMap[DBAssetTypeName] = resultString;
			return _cannotPreviewStringsMap[DBAssetTypeName];
		}



        /// <summary>
        /// Gets or sets the insert to timeline command for the transport bar view.
        /// </summary>
        /// <value>The insert to timeline command.</value>
        public ICommand InsertToTimelineCommand
        {
            get { return _insertToTimelineCommand; }
            set
            {
                if (_insertToTimelineCommand != value)
                {
                    // TransportView must be an ISourceTransportView by the time a new command is
                    // assigned, otherwise the cast yields null and the assignment throws.
                    ISourceTransportView sourceView = TransportView as ISourceTransportView;
                    sourceView.InsertToTimelineCommand = value;

                    _insertToTimelineCommand = value;
                    OnPropertyChanged("InsertToTimelineCommand");
                }
            }
        }

        public Action<IDataObject> GetSourcePreviewData { get; set; }

        #region Cached strings
        private string _nothingString;
        private string _cannotPreviewGenericString;
        private ICommand _insertToTimelineCommand;

        #endregion
        // cache the strings for each AssetType.  we get these alot, and we dont need to
        // hit the database each time
		private Dictionary<string, string> _cannotPreviewStringsMap = new Dictionary<string, string>();
    }
}
