using System;
using System.Collections.Generic;
using System.Windows;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The media editor's clip as its keyframe strips (TimelineKeyframeControl) see it: its place on
    /// the timeline, and the strips selected with the rubber band, whose keyframes move together
    /// with the one that is dragged.
    /// </summary>
    public partial class TimelineMediaEditorModel
    {
        /// <summary>The last shift a drag gave the selected strips; their drags end with it.</summary>
        private double _selectDragShift;

        public double RecIn
        {
            get { return _recIn; }
        }

        /// <summary>The clip's length on the timeline.</summary>
        public double Duration
        {
            get { return _recOut - _recIn; }
        }

        /// <summary>The length of one frame of the sequence; 0 while no sequence is edited.</summary>
        public double FrameLength
        {
            get { return _timelineModel == null ? 0 : _timelineModel.FrameLength; }
        }

        /// <summary>The keyframes of a clip on a locked (protected) track may not be moved.</summary>
        public bool IsKeyFrameLocked()
        {
            return _seq != null && _seq.IsTrackProtected(_trackIndex);
        }

        /// <summary>
        /// The keyframes of the same parameter of the same effect on the clips of the other tracks
        /// at the clip's start; none when the property is no parameter of the edited effect.
        /// </summary>
        public MediaEditorKeyframeParameter[] GetKeyframes(object property)
        {
            ValuePropertyBase valueProperty = property as ValuePropertyBase;
            IOperatorProperty own = EffectEditor == null ? null : EffectEditor.TheEffectProperty;
            if (valueProperty == null || own == null || _seq == null || EffectEditor.EffectPropertyBag == null)
                return null;
            int parameterId = EffectEditor.EffectPropertyBag.GetParameterIDForValueProperty(valueProperty);
            if (parameterId < 0)
                return null;

            List<MediaEditorKeyframeParameter> result = new List<MediaEditorKeyframeParameter>();
            for (uint trackIndex = 0; trackIndex < _seq.GetTrackCount(); trackIndex++)
            {
                if (trackIndex == _trackIndex)
                    continue;
                ITrack track = _seq.GetTrack(trackIndex);
                uint clipIndex;
                uint lastIndex;
                if (track == null || !track.GetRange((MTime)_recIn, (MTime)_recIn, out clipIndex, out lastIndex))
                    continue;
                IEffectCollection effects = track.GetClipEffects(clipIndex);
                if (effects == null)
                    continue;
                for (int i = 0; i < effects.Count; i++)
                {
                    IOperatorProperty other = effects[i].GetProperty(effects[i].Categories);
                    if (other == null || other.ID != own.ID)
                        continue;
                    MediaEditorKeyframeParameter parameter = new MediaEditorKeyframeParameter();
                    parameter.IEP = other;
                    parameter.TrackIndex = trackIndex;
                    parameter.Duration = track.GetDuration(clipIndex);
                    parameter.RecIn = track.GetRecIn(clipIndex);
                    parameter.PID = parameterId;
                    parameter.IsEffect = true;
                    result.Add(parameter);
                }
            }
            return result.ToArray();
        }

        /// <summary>The properties of the strips selected with the rubber band.</summary>
        public object GetSelectProperties()
        {
            List<ExtendedParameterValueProperty> properties = new List<ExtendedParameterValueProperty>();
            foreach (TimelineKeyframeControl control in SelectKeyframeControl)
            {
                ExtendedParameterValueProperty property = control.DataContext as ExtendedParameterValueProperty;
                if (property != null)
                    properties.Add(property);
            }
            return properties;
        }

        /// <summary>
        /// The drag of the keyframe at keyframeTime (clip time): the selected keyframes are those
        /// under the rubber band, or the dragged one alone when nothing is selected.
        /// </summary>
        public object GetDragParameter(double keyframeTime, double panelTime, object panel)
        {
            DragKeyframeParameter parameter = new DragKeyframeParameter();
            parameter.DragTime = keyframeTime;
            parameter.SelectFromTime = keyframeTime;
            parameter.SelectToTime = keyframeTime;
            TimelinePanel timelinePanel = panel as TimelinePanel;
            if (timelinePanel != null && SelectKeyframeControl.Count > 0 && !SelectKeyframeRect.IsEmpty && PresentationSource.FromVisual(timelinePanel) != null)
            {
                // The band is kept in screen coordinates; its ends become clip times on this panel.
                double left = timelinePanel.PointFromScreen(SelectKeyframeRect.TopLeft).X;
                double right = timelinePanel.PointFromScreen(SelectKeyframeRect.BottomRight).X;
                double offset = panelTime - keyframeTime;
                parameter.SelectFromTime = timelinePanel.GetTimeFromX(left, timelinePanel.ActualWidth) - offset;
                parameter.SelectToTime = timelinePanel.GetTimeFromX(right, timelinePanel.ActualWidth) - offset;
            }
            _selectDragShift = 0;
            return parameter;
        }

        /// <summary>
        /// While a keyframe is dragged past either end of its strip, the visible span scrolls with
        /// the drag, within the clip.
        /// </summary>
        public void Thumb_DragDelta(object panel, double delta, Point point, double newTime)
        {
            FrameworkElement element = panel as FrameworkElement;
            if (element == null)
                return;
            if ((point.X < 0 && delta > 0) || (point.X > element.ActualWidth && delta < 0))
            {
                double start = Math.Max(_recIn, _visibleStartTime - delta);
                VisibleStartTime = Math.Min(start, Math.Max(_recIn, _recOut - _VisibleTimespan));
            }
        }

        /// <summary>The other selected strips' keyframes follow the dragged one by the same shift.</summary>
        public void SyncDisplayKeyframe(double shift, object dragParameter, double lockTimeShift)
        {
            DragKeyframeParameter parameter = dragParameter as DragKeyframeParameter;
            if (parameter == null || parameter.SelectProperty == null)
                return;
            _selectDragShift = shift;
            foreach (ExtendedParameterValueProperty property in parameter.SelectProperty)
            {
                if (property == parameter.DragProperty)
                    continue;
                if (property.DragParameter == null)
                    property.StartDragKeyframe(parameter);
                property.DragKeyframeDelta(shift);
                property.Notify("CurDragKeyframeTime");
            }
        }

        /// <summary>Ends the drags of the selected strips with the last shift and drops the selection.</summary>
        public void ClearKeyframeSelect()
        {
            foreach (ExtendedParameterValueProperty property in (List<ExtendedParameterValueProperty>)GetSelectProperties())
            {
                if (property.DragParameter != null)
                    property.EndDragKeyframe(_selectDragShift);
            }
            _selectDragShift = 0;
            SelectKeyframeControl.Clear();
            SelectKeyframeRect = new Rect();
        }
    }
}
