/*
 * Hosts a user control that exposes an inspector register container list as a dependency property,
 * defaulting to an application resource. Also defines a layout-settings object for the mask editor
 * that keeps one shared instance, clamps the effect list width to a minimum and raises change
 * notifications so bindings update. Its other widths are fixed constants.
 */
using System;
using System.Linq;
using Braveren.AppFramework.WPF;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// MaskEffectSettingsPanel.xaml 的交互逻辑
    /// </summary>
    public partial class MaskEffectSettingsPanel : UserControl
    {
        #region Public Properties

        /// <summary>
        /// Register containers shown in the inspector
        /// </summary>
        public InspectorRegisterContainerList RegisterContainers
        {
            get { return (InspectorRegisterContainerList)GetValue(RegisterContainersProperty); }
            set { SetValue(RegisterContainersProperty, value); }
        }

        #endregion

        #region Dependency Properties

        /// <summary>
        /// The default is looked up once, when the type is initialized, so Application.Current must
        /// exist with that resource present, and every panel shares that same list object until
        /// RegisterContainers is set.
        /// </summary>
        public static DependencyProperty RegisterContainersProperty = DependencyProperty.Register("RegisterContainers",
                                                                                                  typeof(InspectorRegisterContainerList),
                                                                                                  typeof(MaskEffectSettingsPanel),
                                                                                                  new PropertyMetadata(Application.Current.FindResource("MaskEditorInspectorRegisterContainerList")));

        #endregion

        #region Constructors and Cleanup

        /// <summary>
        /// Constructor
        /// </summary>
        public MaskEffectSettingsPanel()
        {
            InitializeComponent();
        }

        #endregion

        
    }

    class MaskEditorDefine : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion

        #region singleton

        static MaskEditorDefine _instance;

        /// <summary>
        /// The first read constructs an instance whose constructor stores itself in _instance, so
        /// later reads return that one; any further construction replaces the stored instance.
        /// </summary>
        public static MaskEditorDefine Instance
        {
            get
            {
                if (_instance == null)
                {
                    return new MaskEditorDefine();
                }
                else
                {
                    return _instance;
                }
            }
        }

        #endregion
        double _minEffectListWidth = 420;
        double _effectListWidth = 420;

        public MaskEditorDefine()
        {
            _instance = this;
        }

        public double EffectListWidth
        {
            get
            {
                return _effectListWidth;
            }
            set
            {
                // Values below the minimum are raised to it, e.g. setting 300 stores 420; the
                // event fires only when the stored width actually changes, so repeated sets that
                // clamp to the same value raise nothing.
                value = Math.Max(value, _minEffectListWidth);

                if (_effectListWidth != value)
                {
                    _effectListWidth = value;
                    OnPropertyChanged("EffectListWidth");
                }
            }
        }

        /// <summary>
        /// These widths are constants with no setter, so they never raise PropertyChanged.
        /// </summary>
        public double ScrollGridWidth
        {
            get
            {
                return 17;
            }
        }

        public double ShadowGridWidth
        {
            get
            {
                return 20;
            }
        }

        public double MinKeyframeListWidth
        {
            get
            {
                return 30;
            }
        }
    }
}
