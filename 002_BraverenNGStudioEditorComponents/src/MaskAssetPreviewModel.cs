/*
 * Makes a generic preview edit the mark in and mark out of a mask asset. The constructor swaps the
 * base transport for a MaskAssetTransportModel bound to the given mask editor. The two mark
 * methods then forward to that transport: SetMarkInOut pushes marks out to the mask editor, and
 * RefreshMarkInOut pulls them back in.
 */
using System;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.AppFramework.WPF;
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class MaskAssetPreviewModel : GenericPreviewModel
    {
        private MaskEditorModel _maskEditorModel = null;
        public MaskAssetPreviewModel(MaskEditorModel maskEdiotrModel)
        {
            if (maskEdiotrModel == null)
            {
                throw new System.ArgumentException();
            }

            _maskEditorModel = maskEdiotrModel;

            // The swap happens only when the base has already created a transport; otherwise the
            // casts in the mark methods give null, and those methods do nothing beyond the base
            // call.
            if (this._M_Transport != null)
            {
                // Unhooking before removal stops the discarded transport from still raising
                // TransportPropertyChanged on this model.
                this._M_Transport.PropertyChanged -= TransportPropertyChanged;
                this.RemoveNestedModel(this._M_Transport);

                this._M_Transport = new MaskAssetTransportModel(_maskEditorModel);

                if (this._M_Transport != null)
                {
                    this.AddNestedModel(this._M_Transport as Model);
                    this._M_Transport.PropertyChanged += TransportPropertyChanged;
                }
            }

        }
        public MaskEditorModel MaskModel
        {
            get
            {
                return _maskEditorModel;
            }
        }

        public override void SetMarkInOut(double MarkIn, double MarkOut, bool Simulation)
        {
            base.SetMarkInOut(MarkIn, MarkOut, Simulation);
            MaskAssetTransportModel assetTransportModel = this._M_Transport as MaskAssetTransportModel;
            // With Simulation set, only the base preview's marks change and the mask editor is
            // left as it was.
            if (!Simulation && assetTransportModel != null)
            {
                assetTransportModel.ExecuteSetMarkInOutCommand();
            }
        }
        public void RefreshMarkInOut()
        {
            MaskAssetTransportModel assetTransportModel = this._M_Transport as MaskAssetTransportModel;
            if (assetTransportModel != null)
            {
                assetTransportModel.RefreshMarkInOut();
            }
        }
    }
}
