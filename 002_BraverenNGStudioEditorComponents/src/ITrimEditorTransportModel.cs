/*
 * Combines transport and playback switching for trim editing.
 */
using System;

using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.AudioService.Services;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  internal interface ITrimEditorTransportModel : ITransportModel, IPlaybackSwitcherModel
  {
    /// <summary>
    /// When several handlers subscribe, invoking a Func event returns only the last handler's
    /// result.
    /// </summary>
    event Func<bool> OnStartPlayback;

    /// <summary>
    /// Takes two players, one for each side.
    /// </summary>
    void SetNestedPlayers(IPlayer leftPlayer, IPlayer rightPlayer);
  }
}
