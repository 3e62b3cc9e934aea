/*
 * Builds trim editor views from a view hint whose config string names the view, and ranks itself
 * high only for trim editor models that ask for one of its two views.
 */
using System;
using System.Collections.Generic;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;


namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class TrimEditorViewFactory : IViewFactory
    {
        /// <summary>
        /// Must list the same names as the cases in Create, or ranking and creation disagree.
        /// </summary>
        private List<string> SupportedViews = new List<string>(new string[] { "TrimEditor", "TrimEditorTransport" });

        public IView Create(IModel model, MvViewHint hint)
        {
            // A config that is not a string becomes null and falls through to the default case,
            // which returns null; the model is not checked here.
            String viewConfig = hint.config as String;
            switch (viewConfig)
            {
                case "TrimEditor":
                    return new TrimEditorView();

                case "TrimEditorTransport":
                    return new TrimEditorTransportView();

                default:
                    return null;
            }
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            if ((model is ITrimEditorModel) && (this.SupportedViews.Contains(hint.config as string)))
            {
                return MvRanking.High;
            }

            return MvRanking.None;
        }
    }
}
