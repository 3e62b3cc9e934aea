/*
 * Writes a bitmap to a file as a single BMP frame when the object is constructed. A null image or
 * filename writes nothing, and FileMode.Create overwrites any existing file.
 */
using System.Windows.Media.Imaging;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    internal class DebugImageOut
    {
        public DebugImageOut(BitmapSource img, string filename)
        {
            if (img == null || filename == null) return;

            System.IO.FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Create);
            BmpBitmapEncoder imgEncoder = new BmpBitmapEncoder();
            imgEncoder.Frames.Add(BitmapFrame.Create(img));
            imgEncoder.Save(fs);
            fs.Close();
        }
    }
}
