/*
 * Extends the public trim editor model with members kept inside this assembly: left and right trim
 * previews, a dual mode flag and trim calls.
 */
using System.Windows.Threading;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.AudioService.Services;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    internal interface ITrimEditorModelInternal : ITrimEditorModel
    {
        ITrimPreviewModel LeftPreviewModel { get; }
        ITrimPreviewModel RightPreviewModel { get; }

        /// <summary>
        /// Write-only, so implementations receive the UI dispatcher from outside and never expose
        /// it.
        /// </summary>
        Dispatcher UIDispatcher { set; }
        bool IsDualMode { get; set; }

        bool EnterTrim(bool isLeftTrim);
        void DoTrim(int framesCount, bool isLeftTrim, EditActionType actionType);
    }
}
