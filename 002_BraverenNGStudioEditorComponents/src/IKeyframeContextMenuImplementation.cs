namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Each method doubles as a query: with testOnly true it must leave the clip unchanged and only
    /// report whether the action is enabled.
    /// </summary>
    public interface IKeyframeContextMenuImplementation
    {
        /// <summary>
        /// This method is in charge of adding a Keyframe to the clip. Typically, this is to create a new grouped keyframe, meaning that all effects in this clip with the same EffectProperty class will get a new keyframe.
        /// </summary>
        /// <param name="testOnly">
        /// If this parameter is true, the method is just used to determine whether or not the option should be enabled or disabled. It should nt actually modify anything.
        /// </param>
        /// <returns>
        /// returns true if the operation is valid in the current context. This value determines whether or not the operation is enabled in the context menu.
        /// </returns>
        bool AddKeyframe(bool testOnly);

        /// <summary>
        /// This method is in charge of deleting a Keyframe from the clip. Typically, this is to delete a specific grouped keyframe, meaning that all effects in this clip with the same EffectProperty class will get delete that keyframe.
        /// </summary>
        /// <param name="testOnly">
        /// If this parameter is true, the method is just used to determine whether or not the option should be enabled or disabled. It should nt actually modify anything.
        /// </param>
        /// <returns>
        /// returns true if the operation is valid in the current context. This value determines whether or not the operation is enabled in the context menu.
        /// </returns>
        bool DeleteKeyframe(bool testOnly);

        /// <summary>
        /// This method is in charge of deleting ALL Keyframes from the clip.
        /// </summary>
        /// <param name="testOnly">
        /// If this parameter is true, the method is just used to determine whether or not the option should be enabled or disabled. It should nt actually modify anything.
        /// </param>
        /// <returns>
        /// returns true if the operation is valid in the current context. This value determines whether or not the operation is enabled in the context menu.
        /// </returns>
        bool DeleteAllKeyframes(bool testOnly);
    }
}
