// Stand-in for the host application's asset type registry: the asset types by their names and
// ids, as the editor components ask for them.
using System.Collections.Generic;
using Braveren.PinnacleServices.AssetDb;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Gives each asset type name an id of its own, the first time the name is asked for (ids
    /// start at 1; 0 is no type), and tells the types the host's players play and load.
    /// </summary>
    public class AssetTypeRegistry : IAssetTypeRegistry
    {
        /// <summary>The media types the host's players play and load.</summary>
        static readonly string[] PlayableTypes = { "Video", "Audio", "Picture", "Title" };

        readonly List<string> _names = new List<string>();

        /// <summary>The id of the asset type with the name.</summary>
        public int GetTypeIdByName(string name)
        {
            if (!_names.Contains(name))
                _names.Add(name);
            return _names.IndexOf(name) + 1;
        }

        /// <summary>The name of the asset type with the id; null for an id no name has.</summary>
        public string GetTypeNameById(int assetType)
        {
            return assetType >= 1 && assetType <= _names.Count ? _names[assetType - 1] : null;
        }

        /// <summary>Playable and loadable for the media types, nothing for the others.</summary>
        public AssetTypeOptions GetAssetTypeOptions(int assetType)
        {
            return System.Array.IndexOf(PlayableTypes, GetTypeNameById(assetType)) >= 0
                ? AssetTypeOptions.AssetTypePlayable | AssetTypeOptions.AssetTypeLoadable
                : AssetTypeOptions.None;
        }
    }
}
