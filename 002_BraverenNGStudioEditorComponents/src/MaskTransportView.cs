/*
 * Transport view of type "Mask" that shows a SourceTLTransportControl bound to itself and nests
 * the expert-level transport controls of the preview model's transport. It fills a zoom combo list
 * with a fit entry and seven percentage entries, each tagged with its FitZoomEnum value, and
 * exposes the selected index with change notification. When the control loads, it raises a change
 * for that index so the binding picks up the stored value. That value starts at 0, the fit entry.
 */
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.JohanssonTools;
using System.Collections.ObjectModel;


namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class MaskTransportView : CommonTransportView
    {

        /// <summary>
        /// Index into _fitZoomComboList. The default of 0 selects the first item added, which is
        /// the fit entry.
        /// </summary>
        private int _fitZoomSelectedIndex;

        private ObservableCollection<ComboBoxItem> _fitZoomComboList =
            new ObservableCollection<ComboBoxItem>();

        public MaskTransportView()
        {
            // The control's DataContext is this view, so its bindings read FitZoomComboList and
            // FitZoomSelectedIndex from here.
            _userControl = new SourceTLTransportControl();
            _userControl.DataContext = this;
            _userControl.Loaded += OnUserControlLoaded;

            // The order of these calls fixes the combo indexes: fit sits at 0, and the percentage
            // entries take 1 to 7 in the order they are added.
            AddFitZoomComboItem(StringTranslator.GetString("TimelineTransportView.FitZoom.Fit"), FitZoomEnum.fit);
            AddFitZoomComboItem(StringTranslator.GetString("TimelineTransportView.FitZoom.Persent_10"), FitZoomEnum.persent_10);
            AddFitZoomComboItem(StringTranslator.GetString("TimelineTransportView.FitZoom.Persent_25"), FitZoomEnum.persent_25);
            AddFitZoomComboItem(StringTranslator.GetString("TimelineTransportView.FitZoom.Persent_50"), FitZoomEnum.persent_50);
            AddFitZoomComboItem(StringTranslator.GetString("TimelineTransportView.FitZoom.Persent_75"), FitZoomEnum.persent_75);
            AddFitZoomComboItem(StringTranslator.GetString("TimelineTransportView.FitZoom.Persent_100"), FitZoomEnum.persent_100);
            AddFitZoomComboItem(StringTranslator.GetString("TimelineTransportView.FitZoom.Persent_200"), FitZoomEnum.persent_200);
            AddFitZoomComboItem(StringTranslator.GetString("TimelineTransportView.FitZoom.Persent_400"), FitZoomEnum.persent_400);

        }

        public void OnUserControlLoaded(object sender, RoutedEventArgs e)
        {
            //for zoom ratio set default value
            OnPropertyChanged("FitZoomSelectedIndex");
            
        }

        public override string ViewName
        {
            get
            {
                return "MaskTransportView";
            }
        }

        public override string TransportType
        {
            get
            {
                return "Mask";
            }
        }

        public override bool IsPipSwitchAllowed
        {
            get
            {
                return false;
            }
        }

        public override void CreateChildViews()
        {
            // A direct cast, so it throws if GenericPreviewModel is not an
            // IPreviewMediaPlayerModel.
            ITransportModel tlTransportModel = ((IPreviewMediaPlayerModel)GenericPreviewModel).M_Transport;
            PublicInterface.Get<IPixieHandler>();

            if (tlTransportModel != null)
            {
                // The mark-duration flag is cleared only when a transport model exists. GetView
                // below is still called either way.
                tlTransportModel.IsNeedMarkDuration = false;
            }
            // The "as" cast yields null if the returned view is not an ITransportView, and in that
            // case nothing is nested.
            ITransportView transportView = ModelViewManager.GetView(tlTransportModel, new MvViewHint(MvExpertLevel.Expert,"TransportControls")) as ITransportView;
            
            if (transportView != null)
            {
                // Only scrub, playback controls and the in/out indicator are shown in this
                // transport.
                transportView.Elements = TransportElements.Scrub | TransportElements.PlaybackControl | TransportElements.InOutIndicator;
                AddNestedView(transportView);
                TransportView = transportView;
            }
        }

        public override bool IsFitZoomAllowed
        {
            get { return true; }
        }

        public override ObservableCollection<ComboBoxItem> FitZoomComboList
        { get { return _fitZoomComboList; } }

        private void AddFitZoomComboItem(string content,
            FitZoomEnum tag)
        {
            _fitZoomComboList.Add(new ComboBoxItem() { Content = content, Tag = tag });
        }

        public override int FitZoomSelectedIndex
        {
            get
            {
                return _fitZoomSelectedIndex;
            }
            set
            {
                // Assigning the current index again raises no notification.
                if (_fitZoomSelectedIndex != value)
                {
                    _fitZoomSelectedIndex = value;
                    OnPropertyChanged("FitZoomSelectedIndex");
                }
            }
        }
    }
}
