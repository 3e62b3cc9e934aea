using System.Windows;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The seamless transition's view: SeamlessTransitionControl over a SeamlessTransitionModel.
    /// The control binds to this view, and its thumbs reach the model through it.
    /// </summary>
    public class SeamlessTransitionView : View
    {
        private readonly SeamlessTransitionControl _userControl;
        private double _tabPanelHeight;

        public SeamlessTransitionView()
        {
            _userControl = new SeamlessTransitionControl();
            _userControl.DataContext = this;
        }

        public override string ViewName
        {
            get { return "SeamlessTransitionView"; }
        }

        public override FrameworkElement UIElement
        {
            get { return _userControl; }
        }

        /// <summary>The height of the header of the tab control the view sits in.</summary>
        public double TabPanelHeight
        {
            get { return _tabPanelHeight; }
            set
            {
                if (_tabPanelHeight != value)
                {
                    _tabPanelHeight = value;
                    OnPropertyChanged("TabPanelHeight");
                }
            }
        }

        /// <summary>Floating opens the view in the undock window, as the other editor views do.</summary>
        public override bool IsFloat
        {
            get { return base.IsFloat; }
            set
            {
                if (_isFloatMode != value)
                {
                    OnPropertyChanging("IsFloat");
                    _isFloatMode = value;
                    if (_isFloatMode)
                    {
                        Util.FloatWindow.FloatWindow.OpenUndockWindow(this);
                    }
                    OnPropertyChanged("IsFloat");
                }
            }
        }
    }
}
