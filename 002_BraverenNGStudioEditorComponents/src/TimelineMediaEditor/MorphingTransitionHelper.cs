/*
 * Helpers for a morphing transition. They grab a sequence frame as a bitmap, pass its pixels to
 * the native MorphingTransitionAutoSegment library to get adjust points, and turn those points
 * into an effect interpolation command that writes them as keyframes. The X and Y of each point go
 * to a pair of parameter IDs: 1 and 2 for the start frame, 3 and 4 for the end frame.
 * GetStartFrameAndEndFramePosition computes where those two frames sit in time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using Braveren.AppFramework;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AudioSuite;
using Braveren.PinnacleServices.Commands;
using Braveren.PinnacleServices.Commands.Edits;
using Braveren.PinnacleServices.Commands.Sequence;
using Braveren.PinnacleServices.Commands.Effect;
using Braveren.PinnacleServices.Utils;
using Braveren.NGStudio.EditorComponents.Util;


namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents.TimelineMediaEditor
{
 internal class MorphingTransitionHelper
  {
        /// <summary>
        /// These are public static fields, not constants, so changing them at runtime changes which
        /// ID pairs GetAdjustPointListCmd accepts.
        /// </summary>
        public static int StartFrameAdjustPointListParameterIDX = 1;
        public static int StartFrameAdjustPointListParameterIDY = 2;
        public static int EndFrameAdjustPointListParameterIDX = 3;
        public static int EndFrameAdjustPointListParameterIDY = 4;

        /// <summary>
        /// Native entry point that takes raw pixel bytes and dimensions. It returns, through
        /// adjustPointListPtr and size, a buffer that the managed overload reads as size X,Y pairs
        /// of doubles.
        /// </summary>
        [DllImport("MorphingTransitionAutoSegment.dll", CharSet = CharSet.Unicode)]
        public extern static void GetAdjustPointList(byte[] pBuffer, int width, int height, ref System.IntPtr adjustPointListPtr, ref int size);

        /// <summary>
        /// Requests one thumbnail at the given position on a track, with track effects ignored and
        /// the WaitForMediaRecorder option. Returns null when the sequence has no IImageSource or
        /// the request is not in the Loaded state.
        /// </summary>
        public static BitmapSource GetFrameFromSeqence(ISequence sequence,uint trackIndex ,MTime position )
        {
            IImageSource iis = ((IQueryInterface)sequence).As<IImageSource>();
            if (iis == null)
            {
                return null;
            }
            ImageParameters ip = new ImageParameters();
            ip.TrackIndex = trackIndex;
            ip.Position = position;
            ip.IgnoreTrackEffect = true;

            DelayLoadedMrThumbnail thumbnail = new DelayLoadedMrThumbnail();
            ICacheRequest iCacheRequest = iis.GetImage(thumbnail, ip, ThumbnailRequestOptions.WaitForMediaRecorder, null);

            BitmapSource bitmapSource = null;

            if (iCacheRequest.State == CacheRequestState.Loaded)
                bitmapSource = thumbnail.BitmapSource;

            return bitmapSource;

        }

        /// <summary>
        /// Only the exact ID pairs (1,2) and (3,4) add actions; any other pair yields a command
        /// with an empty action list. The command targets the transition's ObjectId, snaps keys
        /// within one frame length and is not simulated. It takes its effect duration from the
        /// COMPOSITE property when that property exists.
        /// </summary>
        public static IEffectInterpolationCommand GetAdjustPointListCmd(List<Point> adjustPointList, ITransition transition,int parameterIDX,int parameterIDY,MTime frameLength)
        {
            ICommandRegistry commandRegistry = PublicInterface.Get<ICommandRegistry>();
            IEffectInterpolationCommand iecmd = commandRegistry.CreateCommand<IEffectInterpolationCommand>();
            List<OperatorInterpolationAction> listOiaAction = new List<OperatorInterpolationAction>();


            if (parameterIDX == StartFrameAdjustPointListParameterIDX && parameterIDY == StartFrameAdjustPointListParameterIDY) //开始帧的编辑帧ID为1，2
            {
                GetPointListInterpolationAction(adjustPointList, StartFrameAdjustPointListParameterIDX, StartFrameAdjustPointListParameterIDY, transition, ref listOiaAction);
            }
            else if (parameterIDX == EndFrameAdjustPointListParameterIDX && parameterIDY == EndFrameAdjustPointListParameterIDY) //结束帧的编辑帧ID为3，4
            {
                GetPointListInterpolationAction(adjustPointList, EndFrameAdjustPointListParameterIDX, EndFrameAdjustPointListParameterIDY, transition, ref listOiaAction);
            }

            iecmd.EffectId = transition.ObjectId;
            iecmd.SetActions(listOiaAction.ToArray());
            iecmd.KeySnapTolerance = frameLength;
            iecmd.Simulate = false;
            iecmd.SubCommand = false;
            iecmd.SyncKeyframes = false;

            IOperatorProperty iopProperty = ((IAccessProperty)transition).GetProperty(SourceCategories.COMPOSITE);
            if (iopProperty != null)
                iecmd.EffectDuration = iopProperty.Duration;

            
            return iecmd;
        }

        static int i = 0;
        /// <summary>
        /// Builds a DeleteKeyframePoint action for one parameter at the given time, with the
        /// keyframe value fixed at 0. A null list is replaced by a new one, which is why the list
        /// is passed by ref.
        /// </summary>
        private static void DeleteDouleValueKeyFrameAction(double time, int parameterID, ref List<OperatorInterpolationAction> actions)
        {
            if (actions == null)
            {
                actions = new List<OperatorInterpolationAction>();
            }

            OperatorInterpolationAction opa = new OperatorInterpolationAction();
            {
                opa.type = OperatorInterpolationActionType.DeleteKeyframePoint;
                opa.key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, 0), time));

                opa.ParameterID = parameterID;
            }

            actions.Add(opa);
        }

        /// <summary>
        /// Same shape as the delete helper, but it builds a Set action that carries the real value.
        /// </summary>
        private static void AddDouleValueKeyFrameAction(double value, double time, int parameterID, ref List<OperatorInterpolationAction> actions)
        {
            if (actions == null)
            {
                actions = new List<OperatorInterpolationAction>();
            }

            OperatorInterpolationAction opa = new OperatorInterpolationAction();
            {
                opa.type = OperatorInterpolationActionType.Set;
                opa.key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, value), time));

                opa.ParameterID = parameterID;
            }

            actions.Add(opa);
        }

        /// <summary>
        /// Point i becomes a keyframe at time i on both the X and Y parameter, so keyframe times
        /// are point indexes, not media positions.
        /// </summary>
        public static void GetPointListInterpolationAction(List<Point> pointList, int parameterIDX, int parameterIDY, ITransition transition, ref List<OperatorInterpolationAction> actions)
        {
            if (actions == null)
            {
                actions = new List<OperatorInterpolationAction>();
            }

            for (int i = 0; i < pointList.Count; i++)
            {
                AddDouleValueKeyFrameAction(pointList[i].X, i, parameterIDX, ref actions);
                AddDouleValueKeyFrameAction(pointList[i].Y, i, parameterIDY, ref actions);
            }

            // The existing keyframe counts come from the transition's current property, before the
            // command runs. Indexes from pointList.Count up to the larger of the two counts are
            // deleted; for example, 3 new points over 5 existing keyframes set indexes 0 to 2 and
            // delete 3 and 4.
            IOperatorProperty iopProperty = ((IAccessProperty)transition).GetProperty(SourceCategories.COMPOSITE);

            int countOfXFrame = iopProperty.GetParameter(parameterIDX).Keyframes.Count;
            int countOfYFrame = iopProperty.GetParameter(parameterIDY).Keyframes.Count;

            int maxCount = Math.Max(countOfXFrame, countOfYFrame);

            if (maxCount > pointList.Count)
            {
                for (int i = pointList.Count ; i < maxCount; i++)
                {
                    DeleteDouleValueKeyFrameAction(i, parameterIDX, ref actions);
                    DeleteDouleValueKeyFrameAction(i, parameterIDY, ref actions);
                }
            }
        }

        /// <summary>
        /// Centres a window of length tDur on tCT, measured from recIn for FadeIn or recOut for
        /// FadeOut, then shifts it one frame earlier for FadeIn or later for FadeOut. FadeIn with
        /// recIn 0, tCT 10, tDur 4 and frameLength 1 gives 7 and 11. Other types leave both ref
        /// values unchanged.
        /// </summary>
        public static void GetStartFrameAndEndFramePosition(TransitionType type, MTime recIn, MTime recOut, MTime tDur, MTime tCT, MTime frameLength, ref MTime startFramePosition, ref MTime endFramePosition)
        {
            if (type == TransitionType.FadeIn)
            {
                 startFramePosition = recIn + tCT - (tDur / 2) - frameLength;
                endFramePosition = recIn + tCT + (tDur / 2) - frameLength;
            }
            else if (type == TransitionType.FadeOut)
            {
                startFramePosition = recOut + tCT - (tDur / 2) + frameLength;
                endFramePosition = recOut + tCT + (tDur / 2) + frameLength;
            }
        }

        /// <summary>
        /// Creates a bitmap with the source's size and pixel format at 96 DPI from a zero-filled
        /// buffer. The stride is width times bits per pixel over 8, so 1920 pixels at 32 bits give
        /// 7680 bytes per row.
        /// </summary>
        public static BitmapSource GetBlackFrameWithSameFormatAndSize(BitmapSource bitmapSource)
        {
            int iHeight = bitmapSource.PixelHeight;
            int iWidth = bitmapSource.PixelWidth;
            //获取图像的色深
            int BitsPerPixel = bitmapSource.Format.BitsPerPixel;
            //获取每个像素的颜色格式
            PixelFormat PixelFormats = bitmapSource.Format;
            BitmapPalette palette = new BitmapPalette(new List<System.Windows.Media.Color>() { System.Windows.Media.Colors.Black });

            //计算图像的跨距
            int strife = iWidth * BitsPerPixel / 8;
            byte[] allPix = new byte[iHeight * strife];
            return BitmapSource.Create(iWidth, iHeight, 96, 96, PixelFormats, palette, allPix, strife);
        }

        /// <summary>
        /// Copies the frame's pixels, calls the native overload, then reads size*2 doubles from the
        /// returned pointer as consecutive X,Y pairs. Size 2 yields x0,y0,x1,y1 and two points, and
        /// size 0 gives an empty list.
        /// </summary>
        public static List<Point> GetAdjustPointList(BitmapSource frame)
        {
            byte[] buffer = ConvertBitmapSourceToByteArray(frame);

            int size = 0;
            IntPtr list = new IntPtr();
            GetAdjustPointList(buffer, frame.PixelWidth, frame.PixelHeight, ref list, ref size);

            double[] doubleAary = new double[size * 2];
            Marshal.Copy(list, doubleAary, 0, size * 2);
            List<Point> pointList = new List<Point>();
            for (int i = 0; i < doubleAary.Count() / 2; i++)
            {
                pointList.Add(new Point(doubleAary[i * 2], doubleAary[i * 2 + 1]));
            }
            return pointList;
        }

        /// <summary>
        /// Rows are packed with no padding, using a stride of PixelWidth*BitsPerPixel/8, and the
        /// whole image is copied.
        /// </summary>
        private static byte[] ConvertBitmapSourceToByteArray(BitmapSource bitmapSource)
        {
            int stride = bitmapSource.PixelWidth * bitmapSource.Format.BitsPerPixel / 8 ;
            byte[] buffer = new byte[bitmapSource.PixelHeight * stride];
            bitmapSource.CopyPixels(buffer, stride, 0);

            return buffer;
        }
  }
}
