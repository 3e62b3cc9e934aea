/*
 * Routed event arguments that add no data or behaviour to RoutedEventArgs.
 */
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class EffectQueryStabilizeArgs : RoutedEventArgs
    {
        public EffectQueryStabilizeArgs()
        {
        }
    }
}
