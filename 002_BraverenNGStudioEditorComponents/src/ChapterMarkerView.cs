/*
 * Wraps a ChapterMarkerControl as a framework view. The constructor builds the control from the
 * model, and setting Model also makes it the control's DataContext. Shutdown clears the control's
 * bindings and releases it before the base shutdown runs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

using Braveren.NGStudio.Interfaces;
using Braveren.NGStudio.Api.MovieEditor;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class ChapterMarkerView : View, IChapterMarkerView
    {
        private ChapterMarkerControl _UserControl;
		public FrameworkElement OverlayDropControl
		{
			set
			{
				// The value is forwarded only when the control's chapter track child exists;
				// otherwise it is dropped.
				if (_UserControl.chapterTrackViewControl != null)
				{
					_UserControl.chapterTrackViewControl.OverlayDropControl = value;
				}
			}
		}
        public string Description { get { return "Chapter Marker View"; } }
		public override string ViewName { get { return "ChapterMarkerView"; } }
		public override IModel Model
		{
			set
			{
				base.Model = value;
				_UserControl.DataContext = Model;
			}
		}
		public override void Shutdown()
		{
            BindingOperations.ClearAllBindings(_UserControl);
			_UserControl.DataContext = null;

			// From here on UIElement returns null, so the view is not usable after Shutdown.
			_UserControl = null;

            base.Shutdown();
		}
		public override FrameworkElement UIElement
		{
			get
			{
				return _UserControl;
			}
		}
		public override FrameworkElement GetElementByName(string name)
		{
			return null;
		}
		public override void Initialize(Braveren.AppFramework.WPF.MVCInfo info)
		{
            base.Initialize(info);
        }
        public ChapterMarkerView(IModel model)
		{
            _UserControl = new ChapterMarkerControl(model);

		}
	}
}
