/*
 * Drives the corrections part of the timeline media editor. RebuildEffectEditor_Corrections loads
 * the selected correction effect into EffectEditor and then refreshes the correction stack.
 * CurCorrectionButtons chooses which application button resource the view shows, based on the
 * source category and clip type. InitCorrections clears the current correction and asks the view
 * to re-read those buttons.
 */
using System;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.JohanssonTools;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents.Commands;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands.Sequence;
using PRCFixedPoint = System.Double;
using PRCTimeInt = System.Int64;
using PRCTime = System.Double;
using PRCVideoFrame = System.Int64;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TimelineMediaEditorModel : EditorModel, IMediaEditorKeyframeContentModel
    {
        /// <summary>
        /// Returns early without an EffectEditor. An out-of-range SelectedCorrectionsIdx clears the
        /// editor instead of loading an effect.
        /// </summary>
        protected void RebuildEffectEditor_Corrections()
        {
            if (EffectEditor == null)
                return;

            bool bDemo = false;
            IEffectCollection effects = GetCurCorrectionColloction();

            if (SelectedCorrectionsIdx >= FxCorrections.Count || SelectedCorrectionsIdx < 0)
            {
                EditEffect(null, EffectEditor, bDemo);
            }
            else
            {
                int iIndex = -1;

                // Effect-based corrections are found in the correction list. Adjustments, Crop and
                // Straighten are found in the property-override list. Any other type leaves iIndex
                // at -1.
                switch (CurEditCorrections)
                {
                    case CorrectionsType.Enhance_Video:
                    case CorrectionsType.Stabilize:
                    case CorrectionsType.LensCorrection:
                    case CorrectionsType.Equalize:
                    case CorrectionsType.Compressor:
                    case CorrectionsType.Expander:
                    case CorrectionsType.DeEsser:
                    case CorrectionsType.NoiseReduction:
                    case CorrectionsType.RedEye:
                        iIndex = _effects.GetIndex_Correction(_effectCategories, FxCorrections[SelectedCorrectionsIdx].EffectId);
                        break;

                    case CorrectionsType.Adjustments_Video:
                    case CorrectionsType.Adjustments_Audio:
                    case CorrectionsType.Crop:
                    case CorrectionsType.Straighten:
                        iIndex = _effects.GetIndex_PropertyOverrides(_effectCategories, FxCorrections[SelectedCorrectionsIdx].EffectId);
                        break;
                }

                // An effect that cannot be found returns before the stack refresh, so the stack is
                // only refreshed when something was loaded or cleared.
                if (iIndex < 0)
                    return;

                EditEffect(effects[iIndex], EffectEditor, bDemo);
            }

            RefreshFxStack(FxCorrections, EffectEditor);
        }

        public object CurCorrectionButtons
        {
            get
            {
                // Video uses a second test on the clip's object type. A missing source or clip
                // yields null. Audio has one button set, and any other category yields null.
                if (EffectCategories == SourceCategories.Video)
                {
                    IBaseClip baseClip = _source == null ? null : _source.As<IBaseClip>();
                    if (baseClip == null) return null;
                    ObjectType objectType = baseClip.ObjectType;
                    // Any object type other than GT_Video gets "correctionButtons_video". GT_Video
                    // gets "correctionButtons_picture".
                    if (objectType != ObjectType.GT_Video)
                        return System.Windows.Application.Current.FindResource("correctionButtons_video");
                    else
                        return System.Windows.Application.Current.FindResource("correctionButtons_picture");
                }
                else if (EffectCategories == SourceCategories.Audio)
                    return System.Windows.Application.Current.FindResource("correctionButtons_audio");
                else
                    return null;
            }
        }

        /// <summary>
        /// Resets to no correction and re-raises CurCorrectionButtons so the view reloads the set
        /// that matches the current source.
        /// </summary>
        private void InitCorrections()
        {
            CurEditCorrections = CorrectionsType.None;
            OnPropertyChanged("CurCorrectionButtons");
        }
    }
}
