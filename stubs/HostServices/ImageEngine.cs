// Stand-in for the host's image effect engine (the RTFx wrapper) and the operator ids and
// parameters of its effects, as the clip editor's image operators call them. The engine keeps
// the effects it is given and hands the image back unchanged.
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Braveren.PinnacleServices
{
    /// <summary>The engine's image effect modules.</summary>
    public enum ModuleDef
    {
        RedEye, BlackAndWhite, Sepia, DreamGlow, Sharpness, Blur, Border, ImageCorrection,
        LensCorrection, FlipX, FlipY, Image2d
    }

    /// <summary>An effect of an engine job: its module and parameters.</summary>
    public class RTFxEffect
    {
        public RTFxEffect(ModuleDef module, params object[] parameters)
        {
            Module = module;
            Parameters = parameters;
        }

        public ModuleDef Module { get; private set; }
        public object[] Parameters { get; private set; }
    }

    /// <summary>A job of the image effect engine: the effects added to it run over an image.</summary>
    public class RTFx2Wrapper
    {
        readonly List<ModuleDef> _registered = new List<ModuleDef>();
        readonly List<RTFxEffect> _job = new List<RTFxEffect>();

        public void RegisterEffect(ModuleDef module)
        {
            _registered.Add(module);
        }

        public void InitJob()
        {
            _job.Clear();
        }

        public void AddEffectToJob(RTFxEffect effect)
        {
            _job.Add(effect);
        }

        public void RunJob(BitmapSource source, ref BitmapSource result)
        {
            result = source;
        }

        public bool RunJob(ImageSource source, out BitmapSource result)
        {
            result = source as BitmapSource;
            return true;
        }

        public void CleanJob()
        {
            _job.Clear();
        }
    }
}

namespace Braveren.NGStudio.Api
{
    public enum ZoomModes { ZoomToFit, FitNoGrow }
}
