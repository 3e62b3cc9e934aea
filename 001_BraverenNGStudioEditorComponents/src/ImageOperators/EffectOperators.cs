using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// Removes red eyes. No setting of it is called here, so the engine's effect runs with its defaults.
    /// </summary>
    public class ImageRedEye : RTFxImageOperator
    {
        public ImageRedEye()
            : base(RedEyeID, ModuleDef.RedEye)
        {
        }
    }

    /// <summary>
    /// Turns the image into shades of grey. No setting of it is called here, so the engine's effect runs with its defaults.
    /// </summary>
    public class ImageBlackAndWhite : RTFxImageOperator
    {
        public ImageBlackAndWhite()
            : base(BlackAndWhiteID, ModuleDef.BlackAndWhite)
        {
        }
    }

    /// <summary>
    /// Tones the image in sepia. No setting of it is called here, so the engine's effect runs with its defaults.
    /// </summary>
    public class ImageSepia : RTFxImageOperator
    {
        public ImageSepia()
            : base(SepiaID, ModuleDef.Sepia)
        {
        }
    }

    /// <summary>
    /// Gives the image a soft glow. No setting of it is called here, so the engine's effect runs with its defaults.
    /// </summary>
    public class ImageDreamGlow : RTFxImageOperator
    {
        public ImageDreamGlow()
            : base(DreamGlowID, ModuleDef.DreamGlow)
        {
        }
    }

    /// <summary>
    /// Sharpens the image. No setting of it is called here, so the engine's effect runs with its defaults.
    /// </summary>
    public class ImageSharpness : RTFxImageOperator
    {
        public ImageSharpness()
            : base(SharpnessID, ModuleDef.Sharpness)
        {
        }
    }

    /// <summary>
    /// Blurs the image. No setting of it is called here, so the engine's effect runs with its defaults.
    /// </summary>
    public class ImageBlur : RTFxImageOperator
    {
        public ImageBlur()
            : base(BlurID, ModuleDef.Blur)
        {
        }
    }

    /// <summary>
    /// Draws a border round the image. No setting of it is called here, so the engine's effect runs with its defaults.
    /// </summary>
    public class ImageBorder : RTFxImageOperator
    {
        public ImageBorder()
            : base(BorderID, ModuleDef.Border)
        {
        }
    }

    /// <summary>
    /// Corrects the image's colour and exposure. No setting of it is called here, so the engine's effect runs with its defaults.
    /// </summary>
    public class ImageCorrection : RTFxImageOperator
    {
        public ImageCorrection()
            : base(ImageCorrectionID, ModuleDef.ImageCorrection)
        {
        }
    }

    /// <summary>
    /// Corrects the lens distortion of the image. No setting of it is called here, so the engine's effect runs with its defaults.
    /// </summary>
    public class LensCorrection : RTFxImageOperator
    {
        public LensCorrection()
            : base(LensCorrectionID, ModuleDef.LensCorrection)
        {
        }
    }
}
