/*
 * A WPF UserControl base class that exposes a StateModelCommand dependency property and an
 * Orientation dependency property, and raises INotifyPropertyChanged notifications through a
 * hand-written event. When Command changes, a static callback forwards to the virtual
 * OnCommandChanged, which does nothing here, so derived controls override it to react. Orientation
 * defaults to horizontal and has no change callback.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Windows.Markup;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework.WPF.Animation;
using Braveren.NGStudio.BiosHost;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class FxCategoriesControlBase : UserControl, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Implementation

        private PropertyChangedEventHandler propertyChanged;

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler handler;
                // Reads the current delegate, builds the combined list, and stores it only if no
                // other thread replaced the field in between; otherwise it retries with the fresh
                // value, so concurrent subscriptions are not lost.
                do
                {
                    handler = propertyChanged;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Combine(handler, value);
                    if (System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref propertyChanged, newHandler, handler) == handler)
                        break;
                } while (true);
            }
            remove
            {
                PropertyChangedEventHandler handler;
                // Same compare-and-swap retry as add; removing a handler that is not subscribed
                // leaves the list unchanged.
                do
                {
                    handler = propertyChanged;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Remove(handler, value);
                    if (System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref propertyChanged, newHandler, handler) == handler)
                        break;
                } while (true);
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Raises the event with this control as sender, and does nothing when no handler is
            // subscribed.
            if (propertyChanged != null)
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Defaults to null; every change, including setting it back to null, runs
        /// OnCommandPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(StateModelCommand), typeof(FxCategoriesControlBase),
                                                  new FrameworkPropertyMetadata(null,
                                            new PropertyChangedCallback(OnCommandPropertyChanged)));

        public StateModelCommand Command
        {
            get
            {
                return (StateModelCommand)GetValue(CommandProperty);
            }
            set
            {
                SetValue(CommandProperty, value);
            }
        }

        /// <summary>
        /// Dependency property callbacks are static, so this routes the change to the instance's
        /// virtual hook.
        /// </summary>
        private static void OnCommandPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FxCategoriesControlBase).OnCommandChanged();
        }
        
        public virtual void OnCommandChanged()
        {

        }

        public static readonly DependencyProperty OrientationProperty = 
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(FxCategoriesControlBase),
                                        new FrameworkPropertyMetadata(Orientation.Horizontal));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

    }
}
