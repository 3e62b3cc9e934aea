/*
 * Represents one input slot of a montage clip as a drop target. It holds the slot index, the
 * owning sequence clip model and a fixed can-drop flag, derives a display name from the index,
 * builds an image source for the clip in that slot on first request, and offers a command that
 * issues the PASTE_INPUT_TO_MONTAGE edit action on the clip's sequence model for that slot.
 */
using System;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	public class MontageDropZoneItemModel
	{
		private uint _index;
		private bool _canDrop;
		private IImageSource _imageSource;
		private ISequenceClipModel _clipModel;

		private readonly ModelCommand _pasteToDropZoneCommand;

		public MontageDropZoneItemModel(ISequenceClipModel clipModel, uint index, bool canDrop)
		{
			_index = index;
			_clipModel = clipModel;
			_canDrop = canDrop;

			// No can-execute delegate is given; dropping is gated separately through CanDrop.
			_pasteToDropZoneCommand = new ModelCommand(ExecutePasteToDropZone, null);
		}

		public string Name
		{
			// Index 2 gives "Drop Zone 2".
			get { return "Drop Zone " + _index.ToString(); }
		}

		public IImageSource ImageSource
		{
			get
			{
				// A found image is cached; every failed step returns null without caching, so the
				// lookup repeats on the next read.
				if (_imageSource != null)
					return _imageSource;

				// Resolves the slot's input id, fetches that object from the document, builds an
				// input playee for it, and uses the playee's display sequence as the image.
				IInputList inputList = _clipModel.BaseClip.As<IInputList>();

				if (inputList == null)
					return null;

				ID clipId = inputList.GetInput(_index);

				IBaseClip clip = null;
				IObjectSnapshot o = _clipModel.SequenceModel.Document.GetObject(clipId);
				if (o != null)
					clip = o.As<IBaseClip>();
				if (clip == null)
					return null;

				IPlayeeController playeeController = PublicInterface.Get<IPlayeeController>();
				IPlayee playee = playeeController.CreateEWPInputPlayee(_clipModel.BaseClip.ObjectId, clip.ObjectId);

				// Only a sequence playee exposes a display sequence; any other playee yields no
				// image.
				if (!(playee is ISequencePlayee))
					return null;

				ISequence displaySequence = ((ISequencePlayee)playee).DisplaySequence;

				if (displaySequence == null)
					return null;
				
				_imageSource = displaySequence.As<IImageSource>();

				return _imageSource;
			}
		}

		public uint Index
		{
			get { return _index; }
		}

		public ICommand PasteToDropZoneCommand
		{
			get { return _pasteToDropZoneCommand; }
		}

		private void ExecutePasteToDropZone(object parameter)
		{
			// Pastes the clipboard into input slot _index. The parameter takes the clip index
			// before the track index.
			_clipModel.SequenceModel.DoEditAction(EditActions.PASTE_INPUT_TO_MONTAGE, EditActionType.DoIt,
			new EditActionParameterPasteInputToMontage(_clipModel.ClipIndex, _clipModel.TrackIndex, _index));
		}

		public bool CanDrop
		{
			get { return _canDrop; }
		}
	}
}
