/*
 * Keeps a list of clip control factories and chooses among them by view id. An extender
 * registration declares no dependencies and publishes one name, IClipControlRegister; its Init
 * creates the register and publishes it through PublicInterface. Factories stay in the order they
 * were registered. Matching asks each factory in turn until one accepts, and creation uses the
 * highest-ranked factory.
 */
using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    internal class ClipControlRegisterRegister : ExtenderRegistration
    {
#pragma warning disable IDE1006 // naming rule violation

        static string[] dependon = new string[] { };
        static string[] publish = { nameof(IClipControlRegister) };

        /// <summary>
        /// Both out parameters receive the shared static arrays, so every call hands back the same
        /// array instances.
        /// </summary>
        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = dependon;
            publishing = publish;
            return Error.OK;
        }

        public override Error Init()
        {
            PublicInterface.Publish<IClipControlRegister>(new ClipControlRegister());
            return Error.OK;
        }
    }

    class ClipControlRegister : IClipControlRegister, IPublicInterface
    { 
        /// <summary>
        /// Registration order decides ties in CreateControl. Duplicates are not filtered, so a
        /// factory registered twice is consulted twice.
        /// </summary>
        readonly private List<IClipControlFactory> _factoryList = new List<IClipControlFactory>();

        #region IPublicInterface
        public string Description => "ClipControlRegister";
        #endregion

        #region IClipControlRegister

        public void Register(IClipControlFactory factory)
        {
            _factoryList.Add(factory);
        }

        public bool IsControlMatchViewId(object control, string viewId)
        {
            // Stops at the first factory that accepts the pair. With an empty list the result is
            // false.
            foreach(var factory in _factoryList)
            { 
                if (factory.IsControlMatchViewId(control, viewId))
                    return true;
            }
            return false;
        }
            

        /// <summary>
        /// Picks the factory with the highest ranking. Since the comparison is &gt;=, a later
        /// registration wins ties. A factory that ranks None doesn't serve the view id, so returns
        /// null when no factory serves it.
        /// </summary>
        public ITimelineClipControl CreateControl(string viewId)
        {
            MvRanking maxRanking = MvRanking.None;
            IClipControlFactory maxFactory = null;

            foreach (var factory in _factoryList)
            {
                var ranking = factory.GetRanking(viewId);
                // Example: rankings None, R, R from three factories leave the third one selected,
                // because equal rankings pass the >= test.
                if (ranking > MvRanking.None && ranking >= maxRanking)
                {
                    maxFactory = factory;
                    maxRanking = ranking;
                }
            }

            return maxFactory?.Create();         
        }
        #endregion
    }
}
