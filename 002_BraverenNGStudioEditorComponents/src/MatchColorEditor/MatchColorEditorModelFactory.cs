/*
 * Decides whether the Match Color editor can open for a given piece of data, and builds its model.
 * GetRanking rejects transition hints and, when a feature helper is registered, a disabled
 * feature. It then accepts either a list of two to six asset-database items that resolve to
 * picture or video files, or a document selection of three to seven objects whose first is a
 * sequence and the rest are video, image or effect-mask clips. Create makes the model, attaches a
 * command sequence under the caller's sequence and stores the data on the model.
 */
using System;
using System.Collections.Generic;
using Braveren.NGStudio.Api;
using Braveren.AppFramework;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;
using Braveren.NGStudio.JohanssonTools;
using Braveren.LocalizationTools;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents.MatchColorEditor
{
    class MatchColorEditorModelFactory : IEditorModelFactory
    {
        #region IEditorModelFactory Members
        /// <summary>
        /// The hint is not used. The model's command sequence is created as a child of
        /// ParentCommandSequence before the data is attached.
        /// </summary>
        public IEditorModel Create(Object objData, string Hint, ICommandSequence ParentCommandSequence)
        {
            MatchColorEditorModel model = new MatchColorEditorModel();
            model.CreateCommandSequence("MatchColorEditorModel Sequence", ParentCommandSequence);
            model.objData = objData;
            return model;
        }

        public string EditorName
        {
            get { return "Match Color"; }
        }

        public EditorModelRanking GetRanking(Object ObjData, string Hint)
        {
            // Match color is not offered on a transition:
            //in order to hide match color in transition disable match color factory in transition
            if (Hint != null && Hint.Contains("Transition"))
                return EditorModelRanking.NotApplicable;

            // If no helper is registered, the feature check is skipped and the editor stays
            // eligible.
            IPixieHelper helper = PublicInterface.Get<IPixieHelper>();
            if (helper != null && !helper[PixieFeatureenum.ePixMatchColorEditFeatureEnum.ToString()])
                return EditorModelRanking.NotApplicable;

            // Type ids are looked up by name on each call and then compared with every item's
            // AssetType.
            uint imageType = AssetDbHelper.GetTypeId("Picture");
            uint videoType = AssetDbHelper.GetTypeId("Video");

            if(ObjData is IList<IDbObject>)
            {
                IList<IDbObject> list = ObjData as IList<IDbObject>;
                // Two to six items inclusive. A list of 1 or 7 items is NotApplicable.
                if(list.Count <2 || list.Count > 6)
                    return EditorModelRanking.NotApplicable;

                foreach(IDbObject dbObject in list)
                {
                    // A sub-record is judged by the file record above it. An item that resolves to
                    // no file record, or to a file that is neither a picture nor a video, rejects
                    // the whole list.
                    DbSubRecord subrecord = dbObject.Record as DbSubRecord;
                    DbFileRecord record = dbObject.Record as DbFileRecord;
                    if(record == null && subrecord != null)
                        record = subrecord.SuperRecord as DbFileRecord;

                    if( record == null || ((record.AssetType != imageType) && (record.AssetType != videoType) ) )
                        return EditorModelRanking.NotApplicable;

                }

                return EditorModelRanking.OpenFromServerWithMultipleMedia;
            }
            else if(ObjData is IObjectsInDocument)
            {
                IObjectsInDocument objs = ObjData as IObjectsInDocument;
                ID[] ids = objs.AllObjects;
                IDocument document = objs.Document;
                if (ids == null || document == null)
                    return EditorModelRanking.NotApplicable;

                // The first id is the sequence, so 3 to 7 ids means 2 to 6 clips, the same range
                // as the list case. For example, a sequence plus three clips gives Length 4 and
                // passes.
                if (ids.Length < 3 || ids.Length > 7)
                    return EditorModelRanking.NotApplicable;


                ID id = ids[0];
                IObjectSnapshot obj = document.GetObject(id);
                ISequence seq = obj == null ? null : obj.As<ISequence>();

                if (seq == null)
                    return EditorModelRanking.NotApplicable;

                for(int i=1;i<ids.Length;i++)
                {
                    obj = document.GetObject(ids[i]);
                    IBaseClip clip = obj == null ? null : obj.As<IBaseClip>();
                    // Any id whose object is missing, is not a clip, or is a clip of another type
                    // rejects the whole selection.
                    if (clip == null || ((clip.ObjectType != ObjectType.Video) && (clip.ObjectType != ObjectType.Image) && (clip.ObjectType != ObjectType.EffectMask)))
                        return EditorModelRanking.NotApplicable;
                }

                return EditorModelRanking.MatchColorStandardEditor;                
            }
            // Any other kind of data is not applicable.
            return EditorModelRanking.NotApplicable;
        }
    
        /// <summary>
        /// Both methods return false for every input, so the editor is never opened when an item is
        /// added or from a context menu.
        /// </summary>
        public bool CanOpenWhenAdded(object objData, string Hint)
        {
            return false;
        }
        public bool CanOpenFromContextMenu(object objData, string Hint)
        {
            return false;
        }
        public string DataName
        {
            get { return "MatchColor"; }
        }

        #endregion
    }
}
