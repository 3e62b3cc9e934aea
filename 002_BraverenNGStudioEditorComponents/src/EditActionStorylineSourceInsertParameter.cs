/*
 * Carries the arguments for a source insert on the storyline: the insert index, an untyped data
 * payload, and flags for replacing and for forcing scrubbing, all read-only after construction.
 */
using System;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class EditActionStorylineSourceInsertParameter : EditActionParameterBase
    {
        private UInt32 _insertStorylineIndex;
        /// <summary>
        /// Typed as object, so consumers must check or cast the payload themselves; it may be null,
        /// since the constructor does not check it.
        /// </summary>
        private object _data;
        private bool _replace;
        private bool _forceScrubbing;

        public UInt32 InsertStorylineIndex
        {
            get { return _insertStorylineIndex; }
        }

        public object Data
        {
            get { return _data; }
        }

        public bool Replace
        {
            get { return _replace; }
        }

        public bool ForceScrubbing
        {
            get { return _forceScrubbing; }
        }

        public EditActionStorylineSourceInsertParameter(UInt32 insertStorylineIndex, object data, bool replace, bool forceScrubbing)
        {
            _insertStorylineIndex = insertStorylineIndex;
            _data = data;
            _replace = replace;
            _forceScrubbing = forceScrubbing;
        }
    }
}
