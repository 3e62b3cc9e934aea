/*
 * Pairs an integer parameter identifier with a double value in a small mutable struct.
 */
using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public struct ActionParameter
    {
        public ActionParameter(int p, double v)
        {
            paramID = p;
            value = v;
        }

        public int paramID;
        public double value;
    }
}
