using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;

using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// Operator IDs in the order their operators are applied.
    /// </summary>
    public class ImageOperatorIDList : List<OperatorId>
    {
    }

    /// <summary>
    /// The operators applied to an image, in order.
    /// </summary>
    public class ImageOperations : ObservableCollection<IImageOperator>
    {
        /// <summary>
        /// Clones every operator, so changing the copy's operators leaves these untouched.
        /// </summary>
        public ImageOperations Clone()
        {
            ImageOperations lClone = new ImageOperations();
            foreach (IImageOperator lOperator in this)
                lClone.Add(lOperator.Clone());
            return lClone;
        }

        /// <summary>
        /// Index of the last operator that is a T, or -1.
        /// </summary>
        public int GetLatestInstanceIndex<T>()
        {
            for (int i = Count - 1; i >= 0; i--)
                if (this[i] is T)
                    return i;
            return -1;
        }

        /// <summary>
        /// Index of the last operator with this ID, or -1.
        /// </summary>
        public int GetLatestInstanceIndex(OperatorId id)
        {
            for (int i = Count - 1; i >= 0; i--)
                if (this[i].ID == id)
                    return i;
            return -1;
        }

        /// <summary>
        /// The geometric operators that are not user-disabled, in order. The list holds the same
        /// operator instances, so they can be passed back to GeometricProcessingHelper as EndWith or
        /// StartAt.
        /// </summary>
        public ImageOperations CreateExtractedGeoProcessing()
        {
            ImageOperations lResult = new ImageOperations();
            foreach (IImageOperator lOperator in this)
                if (lOperator is IImageGeometryOperator && !lOperator.IsUserDisabled)
                    lResult.Add(lOperator);
            return lResult;
        }

        /// <summary>
        /// Without a geometric operator in the list, all effects count as after the geometry.
        /// </summary>
        public ImageOperations CreateExtractedNonGeoProcessing(bool bBeforeGeo)
        {
            return CreateExtractedNonGeoProcessing(bBeforeGeo, !bBeforeGeo);
        }

        /// <summary>
        /// The non-geometric operators that are not user-disabled and stand before (bBeforeGeo) or
        /// after the first geometric operator. Without a geometric operator in the list, all of them
        /// are taken when bAllWithoutGeo is set and none otherwise.
        /// </summary>
        public ImageOperations CreateExtractedNonGeoProcessing(bool bBeforeGeo, bool bAllWithoutGeo)
        {
            ImageOperations lResult = new ImageOperations();
            int lFirstGeo = GetFirstInstanceIndex<IImageGeometryOperator>();
            if (lFirstGeo == -1 && !bAllWithoutGeo)
                return lResult;

            for (int i = 0; i < Count; i++)
            {
                if (this[i] is IImageGeometryOperator || this[i].IsUserDisabled)
                    continue;
                if (lFirstGeo == -1 || (i < lFirstGeo) == bBeforeGeo)
                    lResult.Add(this[i]);
            }
            return lResult;
        }

        private int GetFirstInstanceIndex<T>()
        {
            for (int i = 0; i < Count; i++)
                if (this[i] is T)
                    return i;
            return -1;
        }

        /// <summary>
        /// The operations as an ImageOperations element of the given version holding each operator's
        /// XML.
        /// </summary>
        public string ToString(double version)
        {
            XElement lRoot = new XElement("ImageOperations", new XAttribute("Version", version));
            foreach (IImageOperator lOperator in this)
                lRoot.Add(XElement.Parse(lOperator.XML));
            return lRoot.ToString();
        }

        /// <summary>
        /// Replaces the operations with those of the XML. Returns false, and keeps the operations,
        /// when the XML was written by a newer version or names an operator that is not published.
        /// </summary>
        public bool FromString(string xml, double version)
        {
            XElement lRoot = XElement.Parse(xml);
            if ((double)lRoot.Attribute("Version") > version)
                return false;

            ImageOperatorManager lManager = new ImageOperatorManager();
            List<IImageOperator> lOperators = new List<IImageOperator>();
            foreach (XElement lElement in lRoot.Elements("Operator"))
            {
                OperatorId lID = new OperatorId((Guid)lElement.Attribute("Engine"), (Guid)lElement.Attribute("Effect"), (Guid)lElement.Attribute("UI"));
                IImageOperator lOperator = lManager.CreateOperator(lID);
                if (lOperator == null)
                    return false;
                lOperator.XML = lElement.ToString();
                lOperators.Add(lOperator);
            }

            Clear();
            foreach (IImageOperator lOperator in lOperators)
                Add(lOperator);
            return true;
        }
    }
}
