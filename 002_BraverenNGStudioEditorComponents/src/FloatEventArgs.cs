/*
 * Event data that carries the name of a float button, set once in the constructor and read through
 * a read-only property.
 */
using System;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class FloatEventArgs : EventArgs
    {
        public string FloatButtonName
        {
            get { return this._floatButtonName; }
        }

        private string _floatButtonName = String.Empty;

        public FloatEventArgs(string btName)
        {
            this._floatButtonName = btName;
        }
    } 

}
