/*
 * Shows the chapter markers of a ChapterMarkerModel taken from the DataContext, and attaches a
 * SelectionAdorner on load that uses this control as its ISelectionInfo source. Range selection
 * picks markers by start time, and Left/Right navigation moves to the visually neighbouring
 * ChapterThumbControl. A double-click opens the description dialog when any marker is selected;
 * otherwise it moves the scrubber and adds a chapter at the clicked time. The mouse-up that
 * follows a handled double-click is marked handled.
 */
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Windows.Threading;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api.MovieEditor;
using Braveren.NGStudio.Api.AssetWatcher;
using Braveren.NGStudio.Api.Playback;
using Braveren.NGStudio.Services;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.PinUnitxx;
using Braveren.NGStudio.Api.AudioHW;
using Braveren.NGStudio.Api.VideoHW;
using Braveren.NGStudio.Api.AssetMediaEngine;
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// Interaction logic for ChapterTrackViewControl.xaml
	/// </summary>
	public partial class ChapterTrackViewControl : ChapterTrackViewControlBase, ISelectionInfo<ChapterThumbControl, IChapterMarkerItem>
	{
		#region Fields

		/// <summary>
		/// Cached model. It is replaced only when the new DataContext is a ChapterMarkerModel, so a
		/// null or different DataContext keeps the previous one. The description dialog can also
		/// replace it.
		/// </summary>
		ChapterMarkerModel _model;
		/// <summary>
		/// Exists only between a load that found a selection model and the next unload.
		/// </summary>
		SelectionAdorner<ChapterThumbControl, IChapterMarkerItem> _selectionAdorner;
        /// <summary>
        /// Makes repeated Loaded events without an Unloaded in between do nothing, so only one
        /// adorner is attached.
        /// </summary>
        bool _isLoaded;
		/// <summary>
		/// Set by a handled double-click and consumed by the next mouse-up.
		/// </summary>
		bool _chainSelectRefuse;
		#endregion Fields

        #region Constructors
		public ChapterTrackViewControl()
        {
			InitializeComponent();
			DataContextChanged += OnDataContextChanged;
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
        }        
		#endregion Constructors


		#region Methods

		void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (DataContext is ChapterMarkerModel)
			{
				_model = DataContext as ChapterMarkerModel;
			}
		}

		void OnLoaded(object sender, RoutedEventArgs e)
		{
			// The adorner is built once per load. If no ChapterMarkerModel is set at load time,
			// none is created, and a later DataContext change does not create one until the next
			// unload/load cycle.
			if (_isLoaded)
			{
				return;
			}
			_isLoaded = true;

			if (_model == null)
			{
				return;
			}
			
			SelectionModel<IChapterMarkerItem> selectionModel = _model.ChapterSelectionModel; 
			if (selectionModel != null)
			{
				_selectionAdorner = new SelectionAdorner<ChapterThumbControl, IChapterMarkerItem>(this, this, selectionModel);
				_selectionAdorner.EnableSelectionChangeEndedAfterDragging = false;
                _selectionAdorner.IsLassoEnabled = false;
			}           
		}

		void OnUnloaded(object sender, RoutedEventArgs e)
		{
            // Clearing the flag lets the next Loaded rebuild the adorner after it is detached
            // below.
            _isLoaded = false;

            if (_selectionAdorner != null)
			{
				_selectionAdorner.Detach();
				_selectionAdorner = null;
            }
		}

		/// <summary>
		/// ISelectionInfo接口方法
		/// </summary>
		public IEnumerable<IChapterMarkerItem> GetItemsInRange(ChapterThumbControl beginElement, IChapterMarkerItem beginItem, ChapterThumbControl endElement, IChapterMarkerItem endItem)
		{
			// Reads DataContext directly rather than the cached model. It returns null when there
			// is no model or when either end item is missing.
			ChapterMarkerModel model = this.DataContext as ChapterMarkerModel;
			if (model == null)
			{
				return null;
			}
            ChapterMarkerCollection chapterMarkers = model.ChapterList;
			if (beginItem == null || endItem == null)
			{
				return null;
			}
			// Orders the ends by start time. For example, with begin at 30 s and end at 10 s they
			// are swapped, and every marker whose StartTime lies in [10, 30] inclusive is
			// returned, in collection order.
			if (beginItem.StartTime > endItem.StartTime)
			{
				IChapterMarkerItem tmp = endItem;
				endItem = beginItem;
				beginItem = tmp;
			}
			List<IChapterMarkerItem> list = new List<IChapterMarkerItem>();
			foreach (IChapterMarkerItem marker in chapterMarkers)
			{
				if (marker.StartTime >= beginItem.StartTime && marker.StartTime <= endItem.StartTime)
				{
					list.Add(marker);
				}
			}
			return list;
		}

        /// <summary>
        /// ISelectionInfo接口方法
        /// </summary>
		public IEnumerable<IChapterMarkerItem> GetAllItems()
		{
			return null;
		}

        /// <summary>
        /// ISelectionInfo接口方法
        /// </summary>
		public IEnumerable<IChapterMarkerItem> GetItemsInRect(Rect rect)
		{
			return null;
		}

        /// <summary>
        /// ISelectionInfo接口方法
        /// </summary>
		public IEnumerable<IChapterMarkerItem> GetSelectableItems(ChapterThumbControl testElement, HitTestParameters adornedParam, HitTestParameters hitParam)
		{
				// Always returns exactly one element. If the thumb's DataContext is not a
				// ChapterMarkerItem, that element is null.
				return new ChapterMarkerItem[] { testElement.DataContext as ChapterMarkerItem };				
		}

        /// <summary>
        /// ISelectionInfo接口方法
        /// </summary>
		public void Navigate(ChapterThumbControl originElement, IChapterMarkerItem originItem, SelectionAdornerNavigationPoint nav, object param, out ChapterThumbControl visual, out IChapterMarkerItem item)
		{
			// Only Left and Right are handled. Any other value leaves predictFocus null, so the
			// origin is returned unchanged. WPF PredictFocus picks the neighbour by layout, not by
			// start time, and the model is asked to scroll to it.
			DependencyObject predictFocus = null;
			if (nav == SelectionAdornerNavigationPoint.Left)
			{
				predictFocus = originElement.PredictFocus(FocusNavigationDirection.Left);
			}
			else if (nav == SelectionAdornerNavigationPoint.Right)
			{
				predictFocus = originElement.PredictFocus(FocusNavigationDirection.Right);
			}
			ChapterThumbControl thumb = predictFocus as ChapterThumbControl;
			if (thumb != null)
			{
				visual = thumb;
				item = thumb.DataContext as IChapterMarkerItem;
                if (_model != null)
                {
                   _model.UpdateScrollArea(item);
                }
            }
			else
			{
				visual = originElement;
				item = originItem;
			}
		}

        private void ChapterDescription()
        {
            // The dialog is modal. After it closes, PutoutModel overwrites the cached _model,
            // while DataContext is left as it was.
            MovieEditorComponents.ChapterMarker.ChapterMarkerDescription description = new ChapterMarker.ChapterMarkerDescription(_model);
            description.ShowDialog();
            description.PutoutModel(out _model);
        }

        protected void ChapterClick(object sender, RoutedEventArgs e)
        {
            ChapterDescription();
        }
        
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            // GetTimeFromX maps the click X across ActualWidth to a time. The loop stops at the
            // first selected chapter; only when none is selected are the scrubber moved and a
            // chapter added at that time.
            if (_model != null && _model.TimelineModel != null)
            {
                double time = GetTimeFromX(e.GetPosition(this).X, this.ActualWidth);
                bool isSelect = false;
                for (int i = 0; i < _model.ChapterCount; ++i)
                {
                    if (_model.ChapterList[i].IsSelected)
                    {
                        isSelect = true;
                        break;
                    }
                }
                if (isSelect)
                {
                    ChapterDescription();
                }
                else
                {
                    _model.TimelineModel.ScrubberTime = time;
                    _model.AddChapterCommand.Execute(time);
                }
                // Set in both branches, so the next mouse-up is always swallowed after a handled
                // double-click.
                _chainSelectRefuse = true;
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            // The flag is reset here, so only a single mouse-up is marked handled.
            if (_chainSelectRefuse)
            {
                _chainSelectRefuse = false;
                e.Handled = true;
            }
        }
		#endregion Methods
	}
}
