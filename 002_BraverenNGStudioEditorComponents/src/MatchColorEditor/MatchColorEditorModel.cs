using System.Collections.Generic;
using System.Collections.ObjectModel;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.JohanssonTools;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents.MatchColorEditor
{
    /// <summary>
    /// Model of the match colour editor: the clips or media it was opened for, each shown as a
    /// thumbnail that can be made the reference or the target, and a preview of the reference and
    /// one of the target.
    /// </summary>
    internal class MatchColorEditorModel : EditorModel
    {
        private IEditorBottomBarModel _editorBBModel;
        private MatchColorPreviewModel _referencePreview;
        private MatchColorPreviewModel _targetPreview;
        private ObservableCollection<InputValueProperty> _inputValues = new ObservableCollection<InputValueProperty>();
        private ISequence _parentSequence;

        public MatchColorEditorModel()
        {
            _editorBBModel = ClassTypeImplementingInterface.CreateInstance<IEditorBottomBarModel>();
            if (_editorBBModel != null)
            {
                AddNestedModel(_editorBBModel);
            }

            _referencePreview = new MatchColorPreviewModel("Reference");
            AddNestedModel(_referencePreview);
            _targetPreview = new MatchColorPreviewModel("Target");
            AddNestedModel(_targetPreview);
        }

        public IList<InputValueProperty> InputValues
        {
            get { return _inputValues; }
        }

        public MatchColorPreviewModel ReferencePreview
        {
            get { return _referencePreview; }
        }

        public MatchColorPreviewModel TargetPreview
        {
            get { return _targetPreview; }
        }

        /// <summary>
        /// Takes the clips of a sequence (the first object is the sequence, the others its clips) or
        /// a list of media. The first input becomes the reference and the second the target.
        /// </summary>
        public override object objData
        {
            set
            {
                base.objData = value;
                _inputValues.Clear();
                _parentSequence = null;

                if (value is IObjectsInDocument)
                {
                    IObjectsInDocument objs = value as IObjectsInDocument;
                    IDocument document = objs.Document;
                    IObjectSnapshot seq = document.GetObject(objs.AllObjects[0]);
                    _parentSequence = seq == null ? null : seq.As<ISequence>();
                    for (int i = 1; i < objs.AllObjects.Length; i++)
                    {
                        IObjectSnapshot obj = document.GetObject(objs.AllObjects[i]);
                        AddInputValue(document, obj == null ? null : obj.As<IBaseClip>(), null);
                    }
                }
                else if (value is IList<IDbObject>)
                {
                    foreach (IDbObject dbObject in value as IList<IDbObject>)
                    {
                        DbSubRecord subrecord = dbObject.Record as DbSubRecord;
                        DbFileRecord record = dbObject.Record as DbFileRecord;
                        if (record == null && subrecord != null)
                            record = subrecord.SuperRecord as DbFileRecord;
                        AddInputValue(null, null, record);
                    }
                }

                if (_inputValues.Count > 1)
                {
                    _inputValues[0].SetAsReferenceOrTarget(true);
                    _inputValues[1].SetAsReferenceOrTarget(false);
                }
            }
        }

        private void AddInputValue(IDocument document, IBaseClip clip, DbFileRecord fileRecord)
        {
            InputValueProperty inputValue = new InputValueProperty();
            inputValue.SetDocument(document, clip, fileRecord);
            // The thumbnail shows the clip's first frame.
            if (inputValue.Clip != null)
                inputValue.SetThumbnail(inputValue.Clip.ClipIn);
            inputValue.refreshReferenceAndTargetSourceEvent = OnRefreshReferenceAndTargetSource;
            _inputValues.Add(inputValue);
        }

        /// <summary>
        /// One input is the reference and one the target: the input just chosen takes the role
        /// from the others and is shown in that role's preview.
        /// </summary>
        private void OnRefreshReferenceAndTargetSource(InputValueProperty args)
        {
            foreach (InputValueProperty inputValue in _inputValues)
            {
                if (inputValue == args)
                    continue;
                if (args.IsReference)
                    inputValue.IsReference = false;
                else
                    inputValue.IsTarget = false;
            }

            if (args.IsReference)
                _referencePreview.SetDocument(args, _parentSequence);
            else
                _targetPreview.SetDocument(args, _parentSequence);
        }
    }
}
