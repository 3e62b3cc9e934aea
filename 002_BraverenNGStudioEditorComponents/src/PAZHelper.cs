/*
 * Rewrites arrays of pan-and-zoom keyframe edit actions for the zoom, horizontal, vertical and
 * rotation parameters before they are applied to an operator.
 * CheckOperatorInterpolationActionsForSmooth patches the keys of the array in place. The other two
 * public methods replace the caller's array through a ref parameter. An edit at time zero rebuilds
 * all four keyframes through CreateKeyframeActions, while an edit at another time changes each
 * parameter's anchor list through CreateAnchorInterpolationAction. Both paths then pass the
 * anchors through AlignAnchors, which, when a frame length is known, drops anchors lying strictly
 * inside the frame window computed from the edit time.
 */
using System;
using System.Collections.Generic;
using Braveren.PinnacleServices;
using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class PAZHelper : IPAZHelper
        , IPublicInterface
    {
        #region IPAZHelper Members

        /// <summary>
        /// Fixed identifying text for this helper; it does not depend on any state.
        /// </summary>
        public string Description
        {
            get { return "PAZHelper"; }
        }

        /// <summary>
        /// Only actions whose ParameterID lies in the ZOOM..ROTATION range are touched. Other
        /// actions keep their keys unchanged.
        /// </summary>
        public void CheckOperatorInterpolationActionsForSmooth(OperatorInterpolationAction[] InterpolationActions,TimeInterpolation ti)
        {
            for (int i = 0; i < InterpolationActions.Length; i++)
            {
                if (IsPZMainParameter(InterpolationActions[i].ParameterID))
                {
                    Keyframe old_key = InterpolationActions[i].key;
                    // The replacement key copies the old key point, anchors and interpolation
                    // type, so only the time interpolation changes to ti.
                    Keyframe new_key = new Keyframe(old_key.key, old_key.AnchorPoints, old_key.Interpolation,ti);
                    InterpolationActions[i].key = new_key;
                }
            }
        }


        /// <summary>
        /// Collects the values carried by actions 0 to 3 into newPZP. It then replaces the whole
        /// array: at time zero with four fresh keyframe actions, and at any other time with anchor
        /// edits at the time of the first action's key.
        /// </summary>
        public void ChangeOperatorInterpolationActionsForKeyframsMode(PanAndZoomEditMode mode, MTime position, PZParameter pzp, IOperatorProperty iop, TimeInterpolation ti, MTime frameLength, ref OperatorInterpolationAction[] InterpolationActions)
        {
            MTime duration = iop.Duration;
            // No edit mode, or a position at the very end of the operator, leaves the array as it
            // was.
            if (mode == PanAndZoomEditMode.NONE || position == duration)
                return;
            // The name aside, this is only true for a nonzero position, and it selects the anchor
            // path below instead of rebuilding the keyframes.
            bool HasKeyframe = (position != new MTime(0.0));

            // Fields not carried by any action keep the values from pzp. An action with only ID 0
            // still yields four keyframe actions, with x, y and r taken from pzp.
            PZParameter newPZP = pzp;
            bool bCreateAction = false;
            // The IDs are matched as literals 0 to 3, and each one sets a single field. IDs
            // outside 0 to 3 are ignored and do not trigger a rebuild.
            for (int i = 0; i < InterpolationActions.Length; i++)
            {
                switch (InterpolationActions[i].ParameterID)
                {
                    case 0:
                        {
                            ParameterPoint param = InterpolationActions[i].key.key;
                            newPZP.zoom = (param.Value as TypedParameterValue<double>).Value;
                            bCreateAction = true;
                        }
                        break;
                    case 1:
                        {
                            ParameterPoint param = InterpolationActions[i].key.key;
                            newPZP.x = (param.Value as TypedParameterValue<double>).Value;
                            bCreateAction = true;
                        }
                        break;
                    case 2:
                        {
                            ParameterPoint param = InterpolationActions[i].key.key;
                            newPZP.y = (param.Value as TypedParameterValue<double>).Value;
                            bCreateAction = true;
                        }
                        break;

                    case 3:
                        {
                            ParameterPoint param = InterpolationActions[i].key.key;
                            newPZP.r = (param.Value as TypedParameterValue<double>).Value;
                            bCreateAction = true;
                        }
                        break;
                }
            }
            // If no action had an ID from 0 to 3, the caller's array is returned unchanged.
            if (bCreateAction)
            {
                if (HasKeyframe)
                {
                    // The anchor path keeps one action per input action. Every anchor is placed at
                    // the time of element 0's key, not at position.
                    InterpolationActions = CreateAnchorInterpolationActions(InterpolationActions, InterpolationActions[0].key.key.Time, iop, frameLength);
                }
                else
                {
                    // At time zero the result is always four actions, one for each main parameter,
                    // whatever the input length was.
                    InterpolationActions = CreateKeyframeActions(OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables, newPZP, ti, position, iop, frameLength);
                }
            }
        }

        /// <summary>
        /// For every action, this produces a ModifyAction whose ModifiedKey is the original
        /// keyframe minus its anchor at position.
        /// </summary>
        public void ChangeOperatorInterpolationActionsForRemoveKeyframe(MTime position, IOperatorProperty iop, ref OperatorInterpolationAction[] InterpolationActions)
        {
            // The first and last times of the operator are never removed, and the array is left
            // untouched for them.
            if (position == MTime.Zero || iop.Duration == position)
                return;

            List<OperatorInterpolationAction> actions = new List<OperatorInterpolationAction>();
            foreach (OperatorInterpolationAction actin in InterpolationActions)
            {
                // key keeps the original keyframe, and ModifiedKey receives the edited copy built
                // below.
                OperatorInterpolationAction newActin = new OperatorInterpolationAction();
                newActin.ParameterID = actin.ParameterID;
                newActin.type = OperatorInterpolationActionType.ModifyAction;
                newActin.key = actin.key;
                Keyframe k = actin.key;
                ParameterPoint[] points = k.AnchorPoints;
                List<ParameterPoint> s = new List<ParameterPoint>();
                // A null or empty anchor array becomes an empty list, so the removal loop simply
                // does nothing.
                if (points != null && points.Length > 0)
                    s = new List<ParameterPoint>(points);
                // Only the first anchor whose time equals position is removed. The break also
                // leaves the foreach before the changed list is enumerated again.
                foreach (ParameterPoint item in s)
                {
                    if (item.Time == position)
                    {
                        s.Remove(item);
                        break;
                    }
                }
                Keyframe old_key = actin.key;
                ParameterPoint key = old_key.key;
                ParameterPoint[] anchors = s.ToArray();
                InterpolationTypes it = old_key.Interpolation;
                // The key point, interpolation type and time interpolation are carried over
                // unchanged; only the anchors differ.
                Keyframe new_key = new Keyframe(key,anchors,it,old_key.TimeInterpolation);

                newActin.ModifiedKey = new_key;
                actions.Add(newActin);
            }
            InterpolationActions = actions.ToArray();
        }


        #endregion

        #region Private Methodes

        /// <summary>
        /// Both bounds are inclusive.
        /// </summary>
        private bool IsPZMainParameter(int ParameterID)
        {
            return (ParameterID >= (int)PZMembers.ZOOM && ParameterID <= (int)PZMembers.ROTATION);
        }

        /// <summary>
        /// Builds ZOOM, H_FLOAT, V_FLOAT and ROTATION actions in that order, each a BEZIER keyframe
        /// at Position carrying the matching field of param.
        /// </summary>
        private OperatorInterpolationAction[] CreateKeyframeActions(OperatorInterpolationActionType type, PZParameter param, TimeInterpolation ti, MTime Position, IOperatorProperty iop, MTime frameLength)
        {
            OperatorInterpolationAction[] actions = new OperatorInterpolationAction[4];
            ParameterPoint[] anchors = null;
            for (int i = 0; i < 4; i++)
            {
                actions[i].type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            }
            actions[0].ParameterID = (int)PZMembers.ZOOM;
            // Existing anchors are taken over only at time zero, from the parameter's first
            // keyframe. At a nonzero Position, anchors stays null and the keyframes get no
            // anchors.
            if (Position == MTime.Zero && iop.GetParameter((int)PZMembers.ZOOM).Keyframes.Count > 0)
            {
                Keyframe k = iop.GetParameter((int)PZMembers.ZOOM).Keyframes[0];
                anchors = k.AnchorPoints;
            }
            // The anchors variable is reused for the next parameters. When their condition is
            // false, they receive this already aligned array.
            bool bAligned = AlignAnchors(Position, frameLength, ref anchors);
            actions[0].key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, param.zoom), Position), anchors, InterpolationTypes.BEZIER, ti);

            actions[1].ParameterID = (int)PZMembers.H_FLOAT;
            if (Position == MTime.Zero && iop.GetParameter((int)PZMembers.H_FLOAT).Keyframes.Count > 0)
            {
                Keyframe k = iop.GetParameter((int)PZMembers.H_FLOAT).Keyframes[0];
                anchors = k.AnchorPoints;
            }
            bool bAligned1 = AlignAnchors(Position, frameLength, ref anchors);
            actions[1].key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, param.x), Position), anchors, InterpolationTypes.BEZIER, ti);

            actions[2].ParameterID = (int)PZMembers.V_FLOAT;
            if (Position == MTime.Zero && iop.GetParameter((int)PZMembers.V_FLOAT).Keyframes.Count > 0)
            {
                Keyframe k = iop.GetParameter((int)PZMembers.V_FLOAT).Keyframes[0];
                anchors = k.AnchorPoints;
            }
            bool bAligned2 = AlignAnchors(Position, frameLength, ref anchors);
            actions[2].key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, param.y), Position), anchors, InterpolationTypes.BEZIER, ti);

            actions[3].ParameterID = (int)PZMembers.ROTATION;
            // Only ROTATION is checked for a null parameter before its keyframes are read.
            if (Position == MTime.Zero && iop.GetParameter((int)PZMembers.ROTATION) != null && iop.GetParameter((int)PZMembers.ROTATION).Keyframes.Count > 0)
            {
                anchors = iop.GetParameter((int)PZMembers.ROTATION).Keyframes[0].AnchorPoints;
            }
            bool bAligned3 = AlignAnchors(Position, frameLength, ref anchors);
            actions[3].key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, param.r), Position), anchors, InterpolationTypes.BEZIER, ti);

            return actions;
        }

        /// <summary>
        /// Produces one action per input action, at the same index, all placed at the shared time.
        /// </summary>
        private OperatorInterpolationAction[] CreateAnchorInterpolationActions(OperatorInterpolationAction[] InterpolationActions, MTime time, IOperatorProperty iop, MTime frameLength)
        {
            OperatorInterpolationAction[] actions = new OperatorInterpolationAction[InterpolationActions.Length];
            for (int i = 0; i < InterpolationActions.Length; i++)
            {

                // Parameters with keyframes disabled get their key passed through as an
                // AddOrModifyKeyAndAnchorables action instead of an anchor edit.
                if (!iop.Parameters[InterpolationActions[i].ParameterID].KeyframesEnabled)
                {
                    OperatorInterpolationAction action = new OperatorInterpolationAction();
                    action.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
                    action.key = InterpolationActions[i].key;
                    action.ParameterID = InterpolationActions[i].ParameterID;
                    actions[i] = action;
                }
                else
                {
                    // The anchor value comes from the input key's double value.
                    actions[i] = CreateAnchorInterpolationAction(InterpolationActions[i].ParameterID, time, (InterpolationActions[i].key.key.Value as TypedParameterValue<double>).Value, iop, frameLength);
                }

            }
            return actions;

        }

        /// <summary>
        /// Puts a point with the given value at time into the anchor list of the parameter's first
        /// keyframe, and returns a ModifyAction from the old keyframe to the updated one.
        /// </summary>
        private OperatorInterpolationAction CreateAnchorInterpolationAction(int ParameterID, MTime time, double value, IOperatorProperty iop, MTime frameLength)
        {
            ParameterPoint point = new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, value), time);
            OperatorInterpolationAction action = new OperatorInterpolationAction();
            // Assumes the parameter already has at least one keyframe.
            Keyframe k = iop.Parameters[ParameterID].Keyframes[0];
            ParameterPoint[] points = k.AnchorPoints;
            List<ParameterPoint> anchors = new List<ParameterPoint>();
            if (points != null && points.Length > 0)
                anchors = new List<ParameterPoint>(points);
            // The default index is the end, so a time after every anchor is appended.
            int index = anchors.Count;
            int modifiedIndex = -1;
            // Walks the list in order. An anchor at the same time is replaced, otherwise the point
            // goes before the first later anchor. For example, with anchors at 10, 20 and 30, time
            // 25 gives 10, 20, 25, 30, and time 20 replaces the anchor at 20. A list that was in
            // time order stays in order.
            foreach (ParameterPoint anchor in anchors)
            {
                if (anchor.Time == time)
                {
                    modifiedIndex = anchors.IndexOf(anchor);
                    break;
                }
                if (anchor.Time > time)
                {
                    index = anchors.IndexOf(anchor);
                    break;
                }
            }
            if (modifiedIndex != -1)
            {
                anchors[modifiedIndex] = point;
            }
            else
            {
                anchors.Insert(index, point);
            }

            // Runs after the insert, so the new point is itself removed if it falls strictly
            // inside the frame window.
            bool bAligned = AlignAnchors(time, frameLength, ref anchors);

            action.type = OperatorInterpolationActionType.ModifyAction;
            action.key = k;
            // Keeps k's key point and interpolation settings; only the anchor list is replaced.
            action.ModifiedKey = new Keyframe(k.key, anchors.ToArray(), k.Interpolation ,k.TimeInterpolation);
            action.ParameterID = ParameterID;
            return action;
        }

        /// <summary>
        /// Returns true only if at least one anchor was removed.
        /// </summary>
        private bool AlignAnchors(MTime time, MTime frameLength, ref List<ParameterPoint> anchors)
        {
            MTime frame = frameLength;
            // Without a usable frame length, or with no anchors, nothing is removed.
            if (frame.IsUnassigned || frame.IsInfinity || anchors == null || anchors.Count == 0)//no frames info
                return false;

            // The window runs from truncateTime to one frame later, with both ends excluded. For
            // example, with truncateTime 80 and a frame of 40, anchors at 90 and 119 are removed,
            // while anchors at 80 and 120 stay.
            MTime truncateTime = time.Trunc((double)frame);
            MTime nextFrameTime = truncateTime + frame;

            bool aligned = false;
            for (int i = 0; i < anchors.Count; i++)
            {
                MTime anchorsTime = anchors[i].Time;
                if (anchorsTime > truncateTime && anchorsTime < nextFrameTime)//remove anchors inside the current frame
                {
                    anchors.RemoveAt(i);
                    // Steps back so the element shifted into slot i is also checked.
                    i--;
                    aligned = true;
                }
            }
            return aligned;
        }

        /// <summary>
        /// Array wrapper around the list overload. A null array returns false, and the caller's
        /// array is replaced only when something was removed.
        /// </summary>
        private bool AlignAnchors(MTime time, MTime frameLength, ref ParameterPoint[] anchors)
        {
            if (anchors == null)
                return false;

            List<ParameterPoint> newAnchors = new List<ParameterPoint>(anchors);
            if (AlignAnchors(time, frameLength, ref newAnchors))
            {
                anchors = newAnchors.ToArray();
                return true;
            }

            return false;
        }



        #endregion
    }
}
