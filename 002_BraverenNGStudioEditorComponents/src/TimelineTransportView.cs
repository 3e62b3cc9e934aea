/*
 * Transport view for the timeline preview: it hosts a nested transport-control view and a fit/zoom
 * combo box. CreateChildViews creates the nested view, picks its buttons by whether timeline trim
 * mode is enabled, and stores that button set. Afterwards, a model change rebinds the nested view
 * to the new transport model, and a change of IsTrimMode swaps between a reduced trim button set
 * and the stored set. The combo list is filled once in the constructor, and the selected index is
 * re-announced when the control loads.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.JohanssonTools;
using System.Collections.ObjectModel;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class TimelineTransportView : CommonTransportView
    {        
        /// <summary>
        /// Button set chosen in CreateChildViews; restored whenever trim mode is off.
        /// </summary>
        private TransportElements _initialTimelineTransportButtons;
        /// <summary>
        /// Set at the end of CreateChildViews; until then Model changes do not touch the nested
        /// view.
        /// </summary>
        private bool _initialized = false;
        private int _fitZoomSelectedIndex;
        /// <summary>
        /// Items are added in the constructor in fixed order: index 0 is fit, then 10, 25, 50, 75,
        /// 100, 200 and 400 percent.
        /// </summary>
        private ObservableCollection<ComboBoxItem> _fitZoomComboList = new ObservableCollection<ComboBoxItem>();
		/// <summary>
		/// Returned by IsPipSwitchAllowed; defaults to true.
		/// </summary>
		public bool _isPipSwitchAllowed = true;

        public TimelineTransportView()
        {
            _userControl = new SourceTLTransportControl();
            _userControl.DataContext = this;
            _userControl.Loaded += OnUserControlLoaded;

            AddFitZoomComboItem(StringTranslator.GetString("TimelineTransportView.FitZoom.Fit"), FitZoomEnum.fit);
            AddFitZoomComboItem(StringTranslator.GetString("TimelineTransportView.FitZoom.Persent_10"), FitZoomEnum.persent_10);
            AddFitZoomComboItem(StringTranslator.GetString("TimelineTransportView.FitZoom.Persent_25"), FitZoomEnum.persent_25);
            AddFitZoomComboItem(StringTranslator.GetString("TimelineTransportView.FitZoom.Persent_50"), FitZoomEnum.persent_50);
            AddFitZoomComboItem(StringTranslator.GetString("TimelineTransportView.FitZoom.Persent_75"), FitZoomEnum.persent_75);
            AddFitZoomComboItem(StringTranslator.GetString("TimelineTransportView.FitZoom.Persent_100"), FitZoomEnum.persent_100);
            AddFitZoomComboItem(StringTranslator.GetString("TimelineTransportView.FitZoom.Persent_200"), FitZoomEnum.persent_200);
            AddFitZoomComboItem(StringTranslator.GetString("TimelineTransportView.FitZoom.Persent_400"), FitZoomEnum.persent_400);
        }

        /// <summary>
        /// Re-raising the change once loaded makes bindings read the current index, 0 (fit) unless
        /// already changed.
        /// </summary>
        public void OnUserControlLoaded(Object sender, RoutedEventArgs e)
        {
            OnPropertyChanged("FitZoomSelectedIndex");
        }

        public override string ViewName
        {
            get { return "TimelineTransportView"; }
        }

        public override string TransportType
        {
            get { return "Timeline";}
        }

        public override bool IsPipSwitchAllowed
        {
            get { return _isPipSwitchAllowed; }
        }

        public override void CreateChildViews()
        {
            // Requires Model to implement IGenericPreviewModel and an IPixieHandler to be
            // registered; both are dereferenced without a null check.
            ITransportModel transportModel = GenericPreviewModel.M_Transport;
            IPixieHandler pixMgr = PublicInterface.Get<IPixieHandler>();

            //This should never be a problem because the RecordMarks buttons are only visibile in source 
            if (transportModel != null)
            {
                // The transport model is told not to need a mark duration before its view is
                // created.
                transportModel.IsNeedMarkDuration = false;
            }
            
            ITransportView timelineTransportView = ModelViewManager.GetView(transportModel, new MvViewHint(MvExpertLevel.Intermediate, "TransportControls")) as ITransportView;
            if (timelineTransportView != null)
            {
                // With timeline trim mode enabled, all elements are shown; otherwise only AV,
                // play, next/previous jump and loop.
                if (pixMgr.IsFeatureEnabled(PixieFeatureenum.TIMELINE_TRIM_MODE))
                {
                    timelineTransportView.Elements = TransportElements.All;  // Need audio play buttons to play reversed
                }
                else
                {
                    timelineTransportView.Elements = TransportElements.AV | TransportElements.Play | TransportElements.JumpToNext | TransportElements.JumpToPrevious | TransportElements.Loop;
                }
                AddNestedView(timelineTransportView);
                TransportView = timelineTransportView;
                // Stores the chosen set so ReinitTransportButtons can restore it when leaving trim
                // mode.
                _initialTimelineTransportButtons = timelineTransportView.Elements;
            }

            // Set even when no nested view was obtained; ReinitTransportButtons then returns early
            // because TransportView is null.
            _initialized = true;
        }

        public override IModel Model
        {
            get
            {
                return base.Model;
            }
            set
            {
                base.Model = value;

                // Only after CreateChildViews, and only for a non-null model, is the nested view
                // pointed at the new transport model and its buttons reapplied for the current
                // trim state.
                if (_initialized && value != null)
                {
                    TransportView.Model = GenericPreviewModel.M_Transport;
                    ReinitTransportButtons();
                }
            }
        }

        public override void OnModelPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            base.OnModelPropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                case "IsTrimMode":
                    // Only IsTrimMode changes reshape the buttons; other properties are left to
                    // the base handler.
                    ReinitTransportButtons();
                    break;
                default:
                    break;
            }
        }

        private void ReinitTransportButtons()
        {
            ITransportView transportView = TransportView as ITransportView;
            if (transportView == null)
                return;

            // No change is made when the current model has no transport model.
            ITransportModel transportModel = GenericPreviewModel.M_Transport;
            if (transportModel == null)
                return;

            //
            // In trim mode, only AV switching and jumping are allowed.
            // Otherwise the initial buttons are restored.
            //
            if (transportModel.IsTrimMode)
            {
                // Trim mode shows only AV, jump-to-last and jump-to-next, so Loop is not part of
                // the set afterwards.
                transportView.Elements = TransportElements.AV | TransportElements.JumpToLast | TransportElements.JumpToNext;

                if ((transportView.Elements & TransportElements.Loop) != 0)
                {
                    transportView.Elements &= ~TransportElements.Loop;
                }
            }
            else
            {
                transportView.Elements = _initialTimelineTransportButtons;
                // Leaving trim mode restores the stored buttons and resets looping to none.
                transportModel.LoopState = (int)LoopMode.None;
            }
        }

        #region Fit Zoom Combo

        public override bool IsFitZoomAllowed
        {
            get
            {
                return true;
            }
        }

        public override ObservableCollection<System.Windows.Controls.ComboBoxItem> FitZoomComboList
        {
            get
            {
                return _fitZoomComboList;
            }
        }

        private void AddFitZoomComboItem(String content, FitZoomEnum tag)
        {
            _fitZoomComboList.Add(new ComboBoxItem() {Content = content, Tag = tag});
        }

        public override int FitZoomSelectedIndex
        {
            get
            {
                return _fitZoomSelectedIndex;
            }
            set
            {
                // Notifies only on a real change, so assigning the same index raises no event.
                if (_fitZoomSelectedIndex != value)
                {
                    _fitZoomSelectedIndex = value;
                    OnPropertyChanged("FitZoomSelectedIndex");
                }
            }
        }

        #endregion

    }
}
