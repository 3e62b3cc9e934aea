/*
 * Builds MorphingTransitionEditorModel instances and tells the editor framework when to choose
 * this editor. It is chosen only when the hint names a morphing transition, and it is never opened
 * automatically on add or from a context menu.
 */
using System;
using Braveren.NGStudio.Api;
using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents.TimelineMediaEditor
{
    internal class MorphingTransitionEditorModelFactory : IEditorModelFactory
    {
        public IEditorModel Create(object objData, string Hint, PinnacleServices.ICommandSequence ParentCommandSequence)
        {
            MorphingTransitionEditorModel m = new MorphingTransitionEditorModel();
            // The command sequence is set up with the caller's parent sequence before objData is
            // assigned.
            m.CreateCommandSequence("MorphingTransitionEditor Sequence", ParentCommandSequence);

            m.objData = objData;

            return m;
        }

        public string EditorName
        {
            get { return "Morphing Transition Editor"; }
        }

        public EditorModelRanking GetRanking(object ObjData, string Hint)
        {
            // Case-insensitive match on the hint alone; ObjData is ignored, and a null hint yields
            // ERank_NoSpecific.
            if (Hint != null && Hint.ToLower().Equals("morphingtransition"))
            {
                return EditorModelRanking.ERank_Editor;
            }
            return EditorModelRanking.ERank_NoSpecific;
        }

        public bool CanOpenWhenAdded(object objData, string Hint)
        {
            return false;
        }

        public bool CanOpenFromContextMenu(object objData, string Hint)
        {
            return false;
        }

        public string DataName
        {
            get { return "MorphingTransition"; }
        }
    }
}
