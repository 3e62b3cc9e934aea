/*
 * Makes trim-editor transport views for the view framework: GetRanking claims a perfect match only
 * for an IGenericPreviewModel whose hint config is the one supported string, and Create builds the
 * view for that string without looking at the model.
 */
using System.Collections.Generic;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class TransportPartFactory : IViewFactory
    {
        private static readonly List<string> SupportedViews = new List<string>
                                                  {
                                                      "TrimEditorTransport"
                                                  };

        public IView Create(IModel model, MvViewHint hint)
        {
            // A config that is not a string becomes null, matches no case, and makes Create return
            // null.
            var configString = (hint.config as string);
            switch (configString)
            {
                case "TrimEditorTransport":
                    return new TrimEditorTransportView();
            }
            return null;
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            if (model is IGenericPreviewModel && SupportedViews.Contains(hint.config as string))
            {
                return MvRanking.Perfect;
            }

            return MvRanking.None;
        }
    }
}
