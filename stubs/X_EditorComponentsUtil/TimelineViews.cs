// Stand-in for the host application's editor-components utility assembly (X_EditorComponentsUtil):
// the timeline panel that places its items by time, the reloadable thumbnail and the effect
// parameter property of the keyframe strips, with only the members the timeline views call.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Braveren.AppFramework;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.Util
{
    public enum DelayImageLoadOptions { None, Delayed }

    /// <summary>
    /// A thumbnail image that reloads when asked; the stand-in renders nothing and hands back the
    /// image source it is given.
    /// </summary>
    public class BaseReloadableThumbnail : FrameworkElement
    {
        public int ThumbnailWidth { get; set; }
        public int ThumbnailHeight { get; set; }

        public void PushReloadRequest() { }

        protected virtual void SetImageParametersOverride(ref ImageParameters imgParam, ref ThumbnailRequestOptions requestOptions) { }

        protected virtual ImageSource CreateImageSource(object imgSrc, DelayImageLoadOptions loadOptions, ImageSource delayLoadDefault)
        {
            return imgSrc as ImageSource ?? delayLoadDefault;
        }

        protected virtual void UpdateThumbnailSize(Size renderSize) { }

        protected virtual bool UseLowQualityThumb()
        {
            return true;
        }
    }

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
    /// keyframes and the drag it is given.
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

        /// <summary>Whether keyframes may be switched on for the parameter (the plus button shows).</summary>
        public bool IsKeyframesEnabled { get; set; }

        /// <summary>Tells the strips that the keyframes changed.</summary>
        public void RefreshKeyframes()
        {
            Notify("Keyframes");
        }
    }
}

namespace Braveren.NGStudio.EditorComponents.EditorComponentsUtil { public class EditorComponentsUtilPlaceholder { } }
