using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for StorylineConnectorViewControl.xaml: the element of a
    /// StorylineConnectorView, bound to the view and so to its storyline (top) and timeline
    /// (bottom) pins.
    /// </summary>
    public partial class StorylineConnectorViewControl : UserControl
    {
        /// <summary>
        /// The pins' range ends as screen points: the storyline's (top) and the timeline's (bottom).
        /// </summary>
        public static readonly DependencyProperty TopStartProperty = DependencyProperty.Register("TopStart", typeof(Point), typeof(StorylineConnectorViewControl), new PropertyMetadata(new Point(), OnPinPointChanged));
        public static readonly DependencyProperty TopEndProperty = DependencyProperty.Register("TopEnd", typeof(Point), typeof(StorylineConnectorViewControl), new PropertyMetadata(new Point(), OnPinPointChanged));
        public static readonly DependencyProperty BottomStartProperty = DependencyProperty.Register("BottomStart", typeof(Point), typeof(StorylineConnectorViewControl), new PropertyMetadata(new Point(), OnPinPointChanged));
        public static readonly DependencyProperty BottomEndProperty = DependencyProperty.Register("BottomEnd", typeof(Point), typeof(StorylineConnectorViewControl), new PropertyMetadata(new Point(), OnPinPointChanged));

        public StorylineConnectorViewControl()
        {
            InitializeComponent();

            // The pins' points, read through the view that is the DataContext.
            SetBinding(TopStartProperty, new Binding("TopPin.ConnectionStart"));
            SetBinding(TopEndProperty, new Binding("TopPin.ConnectionEnd"));
            SetBinding(BottomStartProperty, new Binding("BottomPin.ConnectionStart"));
            SetBinding(BottomEndProperty, new Binding("BottomPin.ConnectionEnd"));
        }

        private static void OnPinPointChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as StorylineConnectorViewControl).UpdateConnector();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            UpdateConnector();
        }

        /// <summary>
        /// The band runs from the storyline's range on the top edge to the timeline's range on the
        /// bottom edge; only the X of the pins' screen points counts. A control not yet shown on a
        /// screen has no screen points and draws nothing.
        /// </summary>
        private void UpdateConnector()
        {
            if (PresentationSource.FromVisual(this) == null)
                return;

            double height = ActualHeight;
            connector.Points = new PointCollection
            {
                new Point(PointFromScreen((Point)GetValue(TopStartProperty)).X, 0),
                new Point(PointFromScreen((Point)GetValue(TopEndProperty)).X, 0),
                new Point(PointFromScreen((Point)GetValue(BottomEndProperty)).X, height),
                new Point(PointFromScreen((Point)GetValue(BottomStartProperty)).X, height),
            };
        }
    }
}
