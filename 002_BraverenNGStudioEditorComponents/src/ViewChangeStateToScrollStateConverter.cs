/*
 * Translates between the editor's view-change states and ScrollState in both directions for
 * binding. Line steps pair with small changes, page steps with viewport changes, and top and
 * bottom with minimum and maximum.
 */
using System;

using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class ViewChangeStateToScrollStateConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// The targetType, parameter and culture arguments are ignored, and the result is always a
        /// ScrollState.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value of another type, or a state with no case here, converts to ScrollState.None
            // instead of throwing.
            if (value is ViewChangeStates)
            {
                ViewChangeStates scrollState = (ViewChangeStates)value;

                switch (scrollState)
                {
                    // Down maps to an increase and Up to a decrease, and ConvertBack inverts each
                    // pair, so a mapped state survives a round trip unchanged.
                    case ViewChangeStates.LineLevelDown:
                        return ScrollState.SmallIncrease;
                    case ViewChangeStates.LineLevelUp:
                        return ScrollState.SmallDecrease;
                    case ViewChangeStates.PageLevelDown:
                        return ScrollState.ViewportIncrease;
                    case ViewChangeStates.PageLevelUp:
                        return ScrollState.ViewportDecrease;
                    case ViewChangeStates.TopLevel:
                        return ScrollState.SetToMinimum;
                    case ViewChangeStates.BottomLevel:
                        return ScrollState.SetToMaximum;
                }
            }
            return ScrollState.None;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Non-ScrollState input, ScrollState.None and any unmatched value all give
            // ViewChangeStates.None.
            if (value is ScrollState)
            {
                ScrollState scrollState = (ScrollState)value;

                switch (scrollState)
                {
                    case ScrollState.SmallIncrease:
                        return ViewChangeStates.LineLevelDown;
                    case ScrollState.SmallDecrease:
                        return ViewChangeStates.LineLevelUp;
                    case ScrollState.ViewportIncrease:
                        return ViewChangeStates.PageLevelDown;
                    case ScrollState.ViewportDecrease:
                        return ViewChangeStates.PageLevelUp;
                    case ScrollState.SetToMinimum:
                        return ViewChangeStates.TopLevel;
                    case ScrollState.SetToMaximum:
                        return ViewChangeStates.BottomLevel;
                }
            }
            return ViewChangeStates.None;
        }

        #endregion
    }
}
