using System.Windows;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

using Braveren.NGStudio.Api;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    // ========================================================
    //                    PreviewMediaPlayerTransportView
    // ========================================================

    /// <summary>
    /// <para>Description:</para>
    /// <item /> This is the view for a source clip's media organized in a standalone transport
	/// <item /> This class acts as an internal interface to the user control
    /// </summary>
    public class PreviewMediaPlayerTransportView : View, IPreviewMediaPlayerTransportView, IPublicInterface
    {
        /// <summary>
        /// Created in the constructor, so it exists before the Model setter and Initialize use it.
        /// </summary>
        PreviewMediaPlayerTransportControl _UserControl;
        // IPublicInterface Members

        public string Description
        {
            get { return "Preview Media Player Transport View"; }
        }

        public override string ViewName
        {
            get { return "PreviewMediaPlayerTransport"; }
        }

        public override IModel Model
        {
            set
            {
                base.Model = value;
                // The inner grid carries the model because the toggle handler reads it from there.
                _UserControl.ViewModelContext.DataContext = Model;
            }
        }

        public override void Shutdown()
        {
            // Detaches the nested elements before shutdown. A WPF element can have only one
            // parent, so they could not be placed elsewhere while still attached here.
            _UserControl.SliderHolder.Child = null;
            _UserControl.ButtonsHolder.Child = null;

            base.Shutdown();
        }

        public override FrameworkElement UIElement
        {
            get { return _UserControl; }
        }

		/// <summary>
		/// Returns null for every name.
		/// </summary>
		public override FrameworkElement GetElementByName ( string name)
		{
			return null;
		}

        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);

			// Model must be a PreviewMediaPlayerModel. Otherwise pmp_mdl is null and reading
			// M_Transport throws.
			PreviewMediaPlayerModel pmp_mdl = Model as PreviewMediaPlayerModel;

			IModel mdl = pmp_mdl.M_Transport;
			// If no view matches this hint, the slider area stays empty.
			IView v = ModelViewManager.GetView(mdl, new MvViewHint(MvExpertLevel.Intermediate, "Preview"));
			if (v != null)
			{
				AddNestedView(v);
				
				System.Windows.UIElement elem = v.UIElement;
				if (elem != null)
				{
					_UserControl.SliderHolder.Child = elem;
				}
			}
			// The transport's buttons fill ButtonsHolder the same way.
			IView buttons = ModelViewManager.GetView(mdl, new MvViewHint(MvExpertLevel.Intermediate, "TransportControls"));
			if (buttons != null)
			{
				AddNestedView(buttons);
				_UserControl.ButtonsHolder.Child = buttons.UIElement;
			}
        }

        public override void CreateChildViews()
        {
        }

        public PreviewMediaPlayerTransportView()
        {
            _UserControl = new PreviewMediaPlayerTransportControl();    // UI Layout Description
        }
    }
}
