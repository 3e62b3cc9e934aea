/*
 * Storyline clip model: adds the owning storyline model, a gap flag and a settable storyline index
 * to the shared sequence clip data.
 */
using System.Windows;
using System.Runtime.CompilerServices;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    internal interface IStorylineClipModel : ISequenceClipModel
    {
        IStorylineModelInternal StorylineModel
        {
            get;
            set;
        }
        bool IsGap
        {
            get;
        }        
        uint StorylineClipIndex
        {
            get;
            set;
        }
    }
}
