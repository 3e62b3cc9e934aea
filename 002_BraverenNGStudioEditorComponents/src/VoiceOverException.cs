/*
 * Defines an exception type for voice-over errors, whose constructors pass their arguments
 * straight to ApplicationException.
 */
using System;
using System.Runtime.Serialization;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    class VoiceOverException : System.ApplicationException
    {
        public VoiceOverException() 
            : base() 
        {

        }

        public VoiceOverException(String message) 
            : base(message) 
        { 
             
        }

        public VoiceOverException(String message, Exception innerException)
            : base(message, innerException)
        { 
             
        }

        /// <summary>
        /// Rebuilds the exception from serialized data during deserialization.
        /// </summary>
        protected VoiceOverException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }

    }
}
