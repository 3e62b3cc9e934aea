/*
 * Looks up the current media sample for a player id, taking the view or the pre sample as bView
 * chooses, and wraps any nonzero handle in a PAZSample.
 */
using System;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class PAZConnector
    {
        public static PAZSample GetCurrentMediaSample(UInt64 id, bool bView)
        {
            UInt64 sampleID = 0;

            if (bView)
            {
                sampleID = PAZCDC2Player.GetCurrentViewSample(id);
            }
            else
            {
                sampleID = PAZCDC2Player.GetCurrentPreSample(id);
            }

            // A zero handle means there is no sample, so callers get null and must check for it.
            if (sampleID != 0)
            {
                return new PAZSample(sampleID);
            }

            return null;
        }
    }
}
