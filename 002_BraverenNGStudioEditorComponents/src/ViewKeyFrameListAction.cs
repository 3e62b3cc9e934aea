/*
 * Handler returning a fader key action; position is passed by reference, so it may change.
 */
using System.Windows.Controls;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
     public delegate ViewKeyFrameListAction AskForFaderKeyTypeEventHandler(ref MTime position, MTime snap);
}
