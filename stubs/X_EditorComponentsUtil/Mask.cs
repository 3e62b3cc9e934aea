// Stand-in for the host's editor-component assemblies as the mask editor calls them: namespaces
// it imports and takes nothing from (each holds a marker type so that its using directive
// resolves), the float window that undocks a view, and the effect parameter property of the
// keyframe strips with the drag that moves their keyframes.
namespace Braveren.NGStudio.EditorComponents.EffectEditor { public class EffectEditorPlaceholder { } }

namespace Braveren.NGStudio.EditorComponents.Util.FloatWindow
{
    /// <summary>The window a view floats in when it is undocked.</summary>
    public static class FloatWindow
    {
        public static void OpenUndockWindow(Braveren.AppFramework.WPF.View view)
        {
        }
    }
}

namespace Braveren.NGStudio.EditorComponents.Util
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Input;
    using Braveren.AppFramework;
    using Braveren.PinnacleServices;

    /// <summary>What a keyframe drag carries: the dragged property, the selected ones and the selected span.</summary>
    public class DragKeyframeParameter
    {
        public double DragTime { get; set; }
        public double SelectFromTime { get; set; }
        public double SelectToTime { get; set; }
        public ExtendedParameterValueProperty DragProperty { get; set; }
        public List<ExtendedParameterValueProperty> SelectProperty { get; set; }
    }

    /// <summary>
    /// An effect parameter with its keyframes as a keyframe strip shows it; the stand-in keeps the
    /// keyframes, the position and the drag it is given.
    /// </summary>
    public class ExtendedParameterValueProperty : ValuePropertyBase, INotifyPropertyChanged
    {
        readonly List<Keyframe> _keyframes = new List<Keyframe>();

        public ExtendedParameterValueProperty(string name) : base(name)
        {
            LockTime = double.NaN;
            CurTime = double.NaN;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The value property the parameter's value is edited through.</summary>
        public ValuePropertyBase ValueProperty { get; set; }
        public IList<Keyframe> Keyframes { get { return _keyframes; } }
        public bool KeyframesEnabled { get; set; }
        /// <summary>Whether the parameter's keyframe strip is open.</summary>
        public bool IsKeyframeExpand { get; set; }
        /// <summary>The position within the effect that the strip's playhead marks.</summary>
        public double Position { get; set; }
        public bool CanPasteKeyframe { get; set; }
        public double LockTime { get; set; }
        public double CurTime { get; set; }
        public Keyframe DragKey { get; set; }
        public double CurDragKeyframeTime { get; set; }
        public ICommand ToggleKeyframeCommand { get; set; }
        public DragKeyframeParameter DragParameter { get; private set; }

        public bool GetCanPasteKeyframe()
        {
            return CanPasteKeyframe;
        }

        public void CopyKeyframe(bool cut) { }

        public void PasteKeyframe() { }

        public void SetDragFrameLength(double frameLength) { }

        public void StartDragKeyframe(DragKeyframeParameter parameter)
        {
            DragParameter = parameter;
        }

        public void DragKeyframeDelta(double shift) { }

        public void EndDragKeyframe(double shift)
        {
            DragParameter = null;
        }

        public void Notify(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

namespace Braveren.NGStudio.EditorComponents.Util
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>The editable name of an effect or shape in the editors' lists; it raises EffectNameChangedEvent when edited.</summary>
    public class EffectNameControl : Control
    {
        public static readonly RoutedEvent EffectNameChangedEvent =
            EventManager.RegisterRoutedEvent("EffectNameChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EffectNameControl));

        /// <summary>The name as the user typed it.</summary>
        public string EditText { get; set; }
    }
}
