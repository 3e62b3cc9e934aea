/*
 * Holds the drawing settings for a panel of clips. The font and the text, background, selection,
 * focus and block brushes are each registered with AffectsRender, so setting any of them schedules
 * a redraw. The thumbnail image source and the dimmed flag are registered without that flag. The
 * class adds no layout or drawing of its own, only these bindable properties and a PropertyChanged
 * event raised through OnPropertyChanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xaml;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    public class SceneControlBase : Panel, System.ComponentModel.INotifyPropertyChanged
    {
        #region constructions

        public SceneControlBase()
        {
        }

        #endregion

        #region Dependency properties

        public Typeface ClipFont
        {
            get { return (Typeface)GetValue(ClipFontProperty); }
            set { SetValue(ClipFontProperty, value); }
        }

        /// <summary>
        /// The default is Verdana with normal style, weight and stretch, shared by every instance
        /// that keeps the default.
        /// </summary>
        public static readonly DependencyProperty ClipFontProperty 
            = DependencyProperty.Register("ClipFont", typeof(Typeface), typeof(SceneControlBase), 
          new FrameworkPropertyMetadata(new Typeface("Verdana"), FrameworkPropertyMetadataOptions.AffectsRender, null));


        public Brush ClipForeGround
        {
            get { return (Brush)GetValue(ClipForeGroundProperty); }
            set { SetValue(ClipForeGroundProperty, value); }
        }

        public static readonly DependencyProperty ClipForeGroundProperty 
            = DependencyProperty.Register("ClipForeGround", typeof(Brush), typeof(SceneControlBase), 
          new FrameworkPropertyMetadata(Brushes.Gray, FrameworkPropertyMetadataOptions.AffectsRender, null));


        public Brush ClipBackGround
        {
            get { return (Brush)GetValue(ClipBackGroundProperty); }
            set { SetValue(ClipBackGroundProperty, value); }
        }
        public static readonly DependencyProperty ClipBackGroundProperty 
            = DependencyProperty.Register("ClipBackGround", typeof(Brush), typeof(SceneControlBase),
          new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender, null));


        public Brush ClipSelectionBrush
        {
            get { return (Brush)GetValue(ClipSelectionBackGroundProperty); }
            set { SetValue(ClipSelectionBackGroundProperty, value); }
        }
        /// <summary>
        /// The property is registered under the name ClipSelectionBrush, so bindings and styles
        /// must use that name rather than the field's name.
        /// </summary>
        public static readonly DependencyProperty ClipSelectionBackGroundProperty 
            = DependencyProperty.Register("ClipSelectionBrush", typeof(Brush), typeof(SceneControlBase),
          new FrameworkPropertyMetadata(Brushes.Blue, FrameworkPropertyMetadataOptions.AffectsRender, null));


        public Brush ClipFocusBrush
        {
            get { return (Brush)GetValue(ClipFocusBrushProperty); }
            set { SetValue(ClipFocusBrushProperty, value); }
        }
        public static readonly DependencyProperty ClipFocusBrushProperty 
            = DependencyProperty.Register("ClipFocusBrush", typeof(Brush), typeof(SceneControlBase),
          new FrameworkPropertyMetadata(Brushes.Red, FrameworkPropertyMetadataOptions.AffectsRender, null));


        public Brush ClipBlockBrush
        {
            get { return (Brush)GetValue(ClipBlockBrushProperty); }
            set { SetValue(ClipBlockBrushProperty, value); }
        }
        public static readonly DependencyProperty ClipBlockBrushProperty 
            = DependencyProperty.Register("ClipBlockBrush", typeof(Brush), typeof(SceneControlBase), 
          new FrameworkPropertyMetadata(Brushes.Gray, FrameworkPropertyMetadataOptions.AffectsRender, null));


        public IImageSource ThumbnailSource
        {
            get { return (IImageSource)GetValue(ThumbnailSourceProperty); }
            set { SetValue(ThumbnailSourceProperty, value); }
        }

        /// <summary>
        /// Null by default. Without a render flag, assigning a new source does not by itself redraw
        /// the panel.
        /// </summary>
        public static readonly DependencyProperty ThumbnailSourceProperty 
            = DependencyProperty.Register("ThumbnailSource", typeof(IImageSource), typeof(SceneControlBase), 
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, null));

        #endregion

        #region Event Handler

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name only when there are listeners. None of the
        /// dependency properties here call it, so a derived class must call it for any property it
        /// wants reported.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Dependency properties - IsDimmed

        public bool IsDimmed
        {
            get { return (bool)GetValue(IsDimmedProperty); }
            set { SetValue(IsDimmedProperty, value); }
        }

        /// <summary>
        /// Unlike the brushes, changing IsDimmed triggers no automatic redraw; anything that draws
        /// the dimmed state must invalidate the panel itself.
        /// </summary>
        public static readonly DependencyProperty IsDimmedProperty 
            = DependencyProperty.Register("IsDimmed", typeof(bool), typeof(SceneControlBase), 
          new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, null));

        #endregion
    }
}
