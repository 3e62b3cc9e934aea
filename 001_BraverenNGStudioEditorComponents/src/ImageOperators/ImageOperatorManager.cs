using System;
using System.Collections.Generic;

using Braveren.AppFramework;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// Handles all image operators: creates the operator types published for IImageOperator by their
    /// ID.
    /// </summary>
    public class ImageOperatorManager : IImageOperatorManager
    {
        /// <summary>
        /// ID -> published operator type, shared by all managers. Filled on first use from the
        /// published types; ClearDictionary empties it when the extender shuts down.
        /// </summary>
        private static readonly Dictionary<OperatorId, Type> _Operators = new Dictionary<OperatorId, Type>();

        public static void ClearDictionary()
        {
            _Operators.Clear();
        }

        /// <summary>
        /// A new operator of the type published for the ID, or null when none is.
        /// </summary>
        public IImageOperator CreateOperator(OperatorId id)
        {
            if (_Operators.Count == 0)
            {
                foreach (Type lPublished in ClassTypeImplementingInterface.GetTypes<IImageOperator>())
                    _Operators[((IImageOperator)Activator.CreateInstance(lPublished)).ID] = lPublished;
            }

            Type lType;
            if (!_Operators.TryGetValue(id, out lType))
                return null;
            return (IImageOperator)Activator.CreateInstance(lType);
        }
    }
}
