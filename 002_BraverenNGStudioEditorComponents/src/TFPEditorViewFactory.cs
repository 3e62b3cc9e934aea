/*
 * Creates views for the TFP editor. A hint whose config is the string "TFPEditorTransport" yields
 * a transport view whatever the model is. Otherwise a TFPEditorModel yields the editor view and
 * any other model yields null.
 */
using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class TFPEditorViewFactory : IViewFactory
    {
        #region IViewFactory Members

        public IView Create(IModel model, MvViewHint hint)
        {
            #region TFPEditorTransport
            // A non-string config becomes null here, matches no case and falls through to the
            // model check.
            string hintAsString = hint.config as string;
            switch (hintAsString)
            {
                case "TFPEditorTransport":
                    return new TrimEditorTransportView();
            }
            #endregion

            if (model is TFPEditorModel)
                return new TFPEditorView();
            return null;
        }
        private List<string> SupportedViews = new List<string>()
        {
            "TFPEditor",
        };
        /// <summary>
        /// Ranking looks only at the model type and ignores the hint.
        /// </summary>
        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            if (model is TFPEditorModel)
            {
                return MvRanking.Perfect;

            }
            else
                return MvRanking.None;
        }

        #endregion



    }
}
