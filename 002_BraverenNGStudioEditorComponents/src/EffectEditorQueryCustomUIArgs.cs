/*
 * Routed event arguments that carry an effect query to its handlers and bring a result back: the
 * constructor stores the two identifiers and a native window handle, and res starts as null until
 * something assigns it.
 */
using System;
using System.Windows;

using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class EffectEditorQueryCustomUIArgs : RoutedEventArgs
    {
        public EffectEditorQueryCustomUIArgs(ID id, OperatorId EffID, IntPtr hMainWnd)
        {
            this.id = id;
            this.EffID = EffID;
            this.hMainWnd = hMainWnd;
            res = null;
        }

        public ID id
        {
            get;
            set;
        }

        public OperatorId EffID
        {
            get;
            set;
        }

        public IntPtr hMainWnd
        {
            get;
            set;
        }

        public IOperatorProperty res
        {
            get;
            set;
        }
    }
}
