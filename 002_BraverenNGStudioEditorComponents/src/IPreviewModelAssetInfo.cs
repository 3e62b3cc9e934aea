/*
 * Gives a preview model's asset type name as a read-only string.
 */
using System;
using System.Windows;
using Braveren.PinnacleServices;
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    internal interface IPreviewModelAssetInfo
    {
        String DBAssetTypeName
        {
            get;
        }
    }
}
