namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    using Braveren.PinnacleServices.AssetDb;

    public partial class TimelineModel
    {
        /// <summary>
        /// The placeholder image's record that mask clips are built on; null while the library
        /// does not hold it.
        /// </summary>
        public DbFileRecord PlaceHolderRecord
        {
            get
            {
                GetPlaceHolderImgInfo();
                return _placeHolderRecord;
            }
        }
    }
}
