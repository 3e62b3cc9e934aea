/*
 * A user control whose Radius dependency property drives two plain properties,
 * SmallEllipseDiameter and BigEllipseDiameter, which report changes through INotifyPropertyChanged
 * so bindings can follow them. When Radius changes, the registered callback calls RadiusChange,
 * which sets the small value to Radius and the big one to twice Radius. Until Radius first
 * changes, the diameters keep their starting values of 9 and 18.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// PivotItem.xaml 的交互逻辑
    /// </summary>
    public partial class PivotItem : UserControl , INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when a handler is attached; the diameter setters call it only when
        /// the value really differs.
        /// </summary>
        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        public double Radius
        {
            get { return (double)GetValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        }

        /// <summary>
        /// The metadata gives no default, so Radius starts at 0.0, and the callback runs only when
        /// the value changes.
        /// </summary>
        public static readonly DependencyProperty RadiusProperty =
            DependencyProperty.Register("Radius", typeof(double), typeof(PivotItem), new UIPropertyMetadata(OnRadiusChanged));

        public static void OnRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A sender of another type is ignored.
            var s = d as PivotItem;
            if (s == null) { return; }
            s.RadiusChange();
        }

        private double _smallEllipseDiameter = 9;
        private double _bigEllipseDiameter = 18;
        public double SmallEllipseDiameter
        {
            get { return _smallEllipseDiameter; }
            set
            {
                if (_smallEllipseDiameter != value)
                {
                    _smallEllipseDiameter = value;
                    OnPropertyChanged("SmallEllipseDiameter");
                }
            }
        }
        public double BigEllipseDiameter
        {
            get { return _bigEllipseDiameter; }
            set
            {
                if (_bigEllipseDiameter != value)
                {
                    _bigEllipseDiameter = value;
                    OnPropertyChanged("BigEllipseDiameter");
                }
            }
        }

        private void RadiusChange()
        {
            // For example, Radius 9 gives 9 and 18, which equal the starting values, so neither
            // setter raises PropertyChanged.
            SmallEllipseDiameter = Radius;
            BigEllipseDiameter = Radius * 2;
        }

        public PivotItem()
        {
            InitializeComponent();
        }
    }
}
