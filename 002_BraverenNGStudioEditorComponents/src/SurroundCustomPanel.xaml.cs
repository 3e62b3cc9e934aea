/*
 * Forwards the start and end of panner and LFE drags, and committed selection changes, to the
 * surround model's UpdateSurroundTrackData. It passes true when a drag begins and false when it
 * ends or a selection commits. The model is read from View.Model on first use and cached, so View
 * must be set before any handler runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class SurroundCustomPanel : UserControl
    {
        public SurroundCustomPanel()
        {
            InitializeComponent();
        }  

        #region public properties


        public SurroundPanelView View { get; set; }
        
        public ISurroundPanelModel SurroundModel
        {
            get
            {
                // Once a model is found it is never read again, so a later change of View.Model
                // goes unseen. If View.Model is not an ISurroundPanelModel, the cast is retried on
                // every access and the handlers do nothing. A null View throws here.
                if(_surroundPanelModel == null)
                {
                    _surroundPanelModel = View.Model as ISurroundPanelModel;
                }            
                return _surroundPanelModel;
            }
        }
        #endregion public properties
        #region Event handlers


        public void OnPannerPositionStartChanging()
        {
            if(SurroundModel != null)
            {
                SurroundModel.UpdateSurroundTrackData( true );
            }
        }

        public void OnPannerPositionStopChanging()
        {
            if(SurroundModel != null)
            {
                SurroundModel.UpdateSurroundTrackData( false );
            }
        }

        public void OnLfeValueStartChanging()
        {
            if(SurroundModel != null)
            {
                SurroundModel.UpdateSurroundTrackData( true );
            }
        }

        public void OnLfeValueStopChanging()
        {
            if(SurroundModel != null)
            {
                SurroundModel.UpdateSurroundTrackData( false );
            }
        }

        public void SelectionChangeCommitted( object sender, EventArgs e )
        {
            // The model can turn off committed selection changes; when it does, no update is sent.
            if( SurroundModel != null && !SurroundModel.IsSelectionChangeCommitDisabled )
            {
                SurroundModel.UpdateSurroundTrackData( false );
            }
        }
        #endregion //Event handlers
        #region private fields 
        
        private ISurroundPanelModel _surroundPanelModel;
        #endregion //private fields
    }
}
