namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
	using System;
	using System.Runtime.InteropServices;
	using System.Windows;
	using Braveren.AppFramework;
	using Braveren.NGStudio.Api;
	using Braveren.PinnacleServices;

	/// <summary>
	/// Managed Wrapper for _Interm3dBuffer
	/// </summary>
	public class InlaySample
	{
		// IInlayBuffer

		#region

		/// <summary>
		/// Type
		/// </summary>
		public enum BufferType
		{
			/// <summary>
			/// Invalid
			/// </summary>
			BufferTypeInvalid = 0x00,

			/// <summary>
			/// Mode 1
			/// </summary>
			BufferTypeMode1 = 0x01,

			/// <summary>
			/// Mode 2
			/// </summary>
			BufferTypeMode2 = 0x02,

			/// <summary>
			/// Mode 3
			/// </summary>
			BufferTypeMode3 = 0x03
		}

		#endregion

		// IInlayRequest

		#region

		/// <summary>
		/// JobType
		/// </summary>
		public enum JobType
		{
			/// <summary>
			/// Play job
			/// </summary>
			JobTypePlay = 0x01,

			/// <summary>
			/// Seek job
			/// </summary>
			JobTypeSeek = 0x02,

			/// <summary>
			/// Shuttle job
			/// </summary>
			JobTypeShuttle = 0x03
		}

		#endregion

		#region

		/// <summary>
		/// Returns the buffer type
		/// </summary>
		[DllImport("OAPI_strd.dll")]
		private static extern int InlayOAPI_IInlayBuffer_GetType(ulong pSample);

		/// <summary>
		/// Returns the job type
		/// </summary>
		[DllImport("OAPI_strd.dll")]
		private static extern int InlayOAPI_IInlayBuffer_GetJobType(ulong pSample);

		/// <summary>
		/// Returns the D3D display surface
		/// </summary>
		[DllImport("OAPI_strd.dll")]
		private static extern IntPtr InlayOAPI_IInlayBuffer_GetD3DDisplaySurface(ulong pSample);

		/// <summary>
		/// Reads a buffer
		/// </summary>
		[DllImport("OAPI_strd.dll")]
		private static extern bool InlayOAPI_IInlayBuffer_ReadBuffer(ulong pSample, ulong pBuf, int width, int height, int stride);

		/// <summary>
		/// Refresh the display window
		/// </summary>
		[DllImport("OAPI_strd.dll")]
		private static extern UInt32 InlayOAPI_IInlayBuffer_Refresh(ulong pSample, UInt32 updateHWND, UInt32 updateDX9);

		/// <summary>
		/// Returns the frame
		/// </summary>
		[DllImport("OAPI_strd.dll")]
		private static extern UInt32 InlayOAPI_IInlayBuffer_GetFrame(ulong pSample);

		/// <summary>
		/// Returns the buffer width
		/// </summary>
		[DllImport("OAPI_strd.dll")]
		private static extern UInt32 InlayOAPI_IInlayBuffer_GetWidth(ulong pSample);

		/// <summary>
		/// Returns the buffer height
		/// </summary>
		[DllImport("OAPI_strd.dll")]
		private static extern UInt32 InlayOAPI_IInlayBuffer_GetHeight(ulong pSample);

		/// <summary>
		/// Returns the aspect ratio
		/// </summary>
		[DllImport("OAPI_strd.dll")]
		private static extern double InlayOAPI_IInlayBuffer_GetDisplayAspect(ulong pSample);

		/// <summary>
		/// Returns the tick count for displaying the frame
		/// </summary>
		[DllImport("OAPI_strd.dll")]
		private static extern uint InlayOAPI_IInlayBuffer_GetDisplayTickCount(ulong pSample);

		/// <summary>
		/// Release the buffer
		/// </summary>
		[DllImport("OAPI_strd.dll")]
		private static extern uint InlayOAPI_IInlayBuffer_Release(ulong pSample);

		#endregion

		#region m_sampleid

		/// <summary>
		/// backend samplePointer
		/// </summary>
		private ulong _sampleID;

		#endregion

		#region InlaySample(ulong sampleID)

		/// <summary>
		/// INTERNAL; Constructor - Called by the controller class
		/// </summary>
		/// <param name="sampleID">The channelID.</param>
		public InlaySample(ulong sampleID)
		{
			// The handle is kept as a raw 64-bit value and passed unchanged to every native call;
			// this wrapper owns no lifetime beyond Release.
			this._sampleID = sampleID;
		}

		#endregion

		#region GetType

		/// <summary>
		/// Returns the buffer type
		/// </summary>
		public BufferType GetType()
		{
			// The native integer is cast without range checking, so a value outside the enum still
			// comes back as an unnamed BufferType.
			return (BufferType) InlayOAPI_IInlayBuffer_GetType(this._sampleID);
		}

		#endregion

		#region GetJobType

		/// <summary>
		/// Returns the job type
		/// </summary>
		public JobType GetJobType()
		{
			// Same unchecked cast as GetType; unknown native codes pass through as unnamed JobType
			// values.
			return (JobType) InlayOAPI_IInlayBuffer_GetJobType(this._sampleID);
		}

		#endregion

		#region GetD3DDisplaySurface

		/// <summary>
		/// Returns the D3D display surface
		/// </summary>
		public IntPtr GetD3DDisplaySurface()
		{
			// The surface pointer is returned as is; this wrapper neither adds nor releases a
			// reference on it.
			return InlayOAPI_IInlayBuffer_GetD3DDisplaySurface(this._sampleID);
		}

		#endregion

		#region ReadBuffer

		/// <summary>
		/// Reads a buffer
		/// </summary>
		/// <param name="pBuf">data ptr</param>
		/// <param name="width">width</param>
		/// <param name="height">height</param>
		/// <param name="stride">stride</param>
		/// <returns>True on success</returns>
		public bool ReadBuffer(IntPtr pBuf, int width, int height, int stride)
		{
			// The buffer address is widened to ulong to match the native signature; the caller
			// must size pBuf for at least height times stride bytes.
			return InlayOAPI_IInlayBuffer_ReadBuffer(this._sampleID, (ulong) pBuf, width, height, stride);
		}

		#endregion

		#region Refresh

		/// <summary>
		/// Refresh the display window
		/// </summary>
		/// <param name="displayWin32">Display via Win32?</param>
		/// <param name="copyToDX9">Display vi DX9?</param>
		/// <returns>True on success</returns>
		public bool Refresh(bool displayWin32, bool copyToDX9)
		{
			// Booleans are sent as 1 or 0, and any nonzero native result counts as success.
			return 0 != InlayOAPI_IInlayBuffer_Refresh(this._sampleID, (uint) (displayWin32 ? 1 : 0),
			                                           (uint) (copyToDX9 ? 1 : 0));
		}

		#endregion

		#region GetFrame

		/// <summary>
		/// Returns the frame
		/// </summary>
		public uint GetFrame()
		{
			// Frame, size, aspect and tick queries all read from the native sample, so they must
			// not be called after Release.
			return InlayOAPI_IInlayBuffer_GetFrame(this._sampleID);
		}

		#endregion

		#region GetWidth

		/// <summary>
		/// Returns the buffer width
		/// </summary>
		public uint GetWidth()
		{
			return InlayOAPI_IInlayBuffer_GetWidth(this._sampleID);
		}

		#endregion

		#region GetHeight

		/// <summary>
		/// Returns the buffer height
		/// </summary>
		public uint GetHeight()
		{
			return InlayOAPI_IInlayBuffer_GetHeight(this._sampleID);
		}

		#endregion

		#region GetAspect

		/// <summary>
		/// Returns the aspect ratio
		/// </summary>
		public double GetDisplayAspect()
		{
			return InlayOAPI_IInlayBuffer_GetDisplayAspect(this._sampleID);
		}

		#endregion

		#region GetDisplayTickCount

		/// <summary>
		/// Returns the tick count for displaying the frame
		/// </summary>
		public uint GetDisplayTickCount()
		{
			return InlayOAPI_IInlayBuffer_GetDisplayTickCount(this._sampleID);
		}

		#endregion

		#region Release

		/// <summary>
		/// Release everything
		/// </summary>
		/// <returns>The result code</returns>
		public uint Release()
		{
			// Release forwards the current handle to native code even when it is already zero, so
			// a second call still reaches the library.
			uint res = InlayOAPI_IInlayBuffer_Release(this._sampleID);
			// Zeroing the handle makes later calls on this instance pass zero instead of a freed
			// sample.
			this._sampleID = 0;
			return res;
		}

		#endregion
	}

	/// <summary>
	/// Managed Wrapper for _Interm3dBuffer
	/// </summary>
	public class InlayConnector
	{
		#region InlayOAPI_GetCurrentMediaSample

		/// <summary>
		/// Retrieves the current sample
		/// </summary>
		[DllImport("OAPI_strd.dll")]
		private static extern uint InlayOAPI_GetCurrentMediaSample(IntPtr hWnd, out ulong pBuf);

		#endregion

		#region InlayOAPI_GetCurrentBufferType

		/// <summary>
		/// Returns the type of the current buffer
		/// </summary>
		[DllImport("OAPI_strd.dll")]
		private static extern int InlayOAPI_GetCurrentBufferType(IntPtr hWnd);

		#endregion

		#region InlayOAPI_GetCurrentBufferAspect

		/// <summary>
		/// Returns the aspect ratio of the current buffer type
		/// </summary>
		[DllImport("OAPI_strd.dll")]
		private static extern double InlayOAPI_GetCurrentBufferAspect(IntPtr hWnd);

		#endregion

		#region InlayOAPI_UpdateHandles

		/// <summary>
		/// Set a new HWND
		/// </summary>
		[DllImport("OAPI_strd.dll")]
		private static extern UInt32 InlayOAPI_UpdateHandles(IntPtr oldHWnd, IntPtr newHWnd);

		#endregion

		#region InlayOAPI_ActivateDisplayHWnd

		/// <summary>
		/// Activates the Display Window of the player
		/// </summary>
		/// <param name="hWnd">The player's handle</param>
		/// <param name="bActivate">Defines if it should get activated</param>
		/// <returns>ResultCodes.rcSuccess is returned on success</returns>
		/// <remarks>
		/// The HWND that is given to the backend is used
		/// to set the graphDisplay
		/// </remarks>
		[DllImport("OAPI_strd.dll")]
		private static extern UInt32 InlayOAPI_ActivateDisplayHWnd(IntPtr hWnd, UInt32 bActivate);

		#endregion

		#region InlayOAPI_ActivateCopyToDX9

		/// <summary>
		/// Activates the ability to use D3D9 inside the player
		/// </summary>
		/// <param name="hWnd">The player's handle</param>
		/// <param name="bActivate">Defines if it should get activated</param>
		/// <returns>ResultCodes.rcSuccess is returned on success</returns>
		[DllImport("OAPI_strd.dll")]
		private static extern UInt32 InlayOAPI_ActivateCopyToDX9(IntPtr hWnd, UInt32 bActivate);

		#endregion

		#region InlayOAPI_SetDisplayPreviewMode

		/// <summary>
		/// Allows to set an object
		/// which controls the playbackMode
		/// (playback freeze on still frames)
		/// </summary>
		[DllImport("OAPI_strd.dll")]
		private static extern UInt32 InlayOAPI_SetDisplayPreviewMode(IntPtr hWnd, UInt32 mode);

		#endregion

		#region InlayOAPI_UpdateMasterObject

		/// <summary>
		/// Is this window injected as secondary
		/// window in a master obeject?
		/// </summary>
		[DllImport("OAPI_strd.dll")]
		private static extern UInt32 InlayOAPI_UpdateMasterObject(IntPtr hWnd, IntPtr masterHWnd);

		#endregion

		#region InlayOAPI_ClearQueues

		/// <summary>
		/// Clears the queues and sends some black frames
		/// </summary>
		[DllImport("OAPI_strd.dll")]
		private static extern UInt32 InlayOAPI_ClearQueues(IntPtr hWnd);

		#endregion

		#region GetCurrentMediaSample

		/// <summary>
		/// Try to get media sample
		/// </summary>
		/// <param name="hWnd">window handle</param>
		/// <returns>the media sample or null if it was not present</returns>
		public static InlaySample GetCurrentMediaSample(IntPtr hWnd)
		{
			// The out value is only used when the native call returns nonzero; on zero the result
			// is null and sampleId is ignored.
			ulong sampleId = 0;
			if (0 == InlayOAPI_GetCurrentMediaSample(hWnd, out sampleId))
			{
				return null;
			}
			else
			{
				// The caller owns the new sample and is expected to call Release on it.
				return new InlaySample(sampleId);
			}
		}

		#endregion

		#region GetCurrentBufferType

		/// <summary>
		/// Returns the type of the current buffer
		/// </summary>
		/// <param name="hWnd">window handle</param>
		/// <returns>The buffer type</returns>
		public static InlaySample.BufferType GetCurrentBufferType(IntPtr hWnd)
		{
			// Unchecked cast; a value the enum does not name is returned as is.
			return (InlaySample.BufferType) InlayOAPI_GetCurrentBufferType(hWnd);
		}

		#endregion

		#region GetCurrentBufferAspect

		/// <summary>
		/// Returns the aspect ratio of the current buffer type
		/// </summary>
		/// <param name="hWnd">window handle</param>
		/// <returns>The aspect ratio</returns>
		public static double GetCurrentBufferAspect(IntPtr hWnd)
		{
			return InlayOAPI_GetCurrentBufferAspect(hWnd);
		}

		#endregion

		#region SetDisplayHWND

		/// <summary>
		/// Sets the hWnd that is given to the backend
		/// is used to set the graphDisplay
		/// </summary>
		/// <param name="hWnd">the HWND or 0 to reset</param>
		/// <param name="active">Is the window active or not</param>
		/// <returns>True on success</returns>
		public static bool SetDisplayHWND(IntPtr hWnd, bool active)
		{
			// The native call takes 1 or 0 for the flag; a nonzero return is taken as success,
			// matching the other setters.
			return 0 != InlayOAPI_ActivateDisplayHWnd(hWnd, (uint) (active ? 1 : 0));
		}

		#endregion

		#region SetCopyToDX9

		/// <summary>
		/// Activates or deactivates the ability to use
		/// D3D9 inside the player
		/// </summary>
		/// <param name="hWnd">the HWND or 0 to reset</param>
		/// <param name="active">Active</param>
		/// <returns>True on success</returns>
		public static bool SetCopyToDX9(IntPtr hWnd, bool active)
		{
			return 0 != InlayOAPI_ActivateCopyToDX9(hWnd, (uint) (active ? 1 : 0));
		}

		#endregion

		#region SetDisplayMode

		/// <summary>
		/// Allows to set an object
		/// which controls the playbackMode
		/// (playback freeze on still frames)
		/// </summary>
		/// <param name="hWnd">the HWND or 0 to reset</param>
		/// <param name="mode">The mode</param>
		/// <returns>True on success</returns>
		public static bool SetDisplayMode(IntPtr hWnd, PlaybackDisplayMode mode)
		{
			// The enum's numeric value is passed straight through, so PlaybackDisplayMode values
			// must match what the native side expects.
			return 0 != InlayOAPI_SetDisplayPreviewMode(hWnd, (uint) mode);
		}

		#endregion

		#region UpdateHandles

		/// <summary>
		/// Updates the handles on the backend
		/// </summary>
		/// <param name="oldHWnd">The old display window</param>
		/// <param name="newHWnd">The new display window</param>
		/// <returns>True on success</returns>
		public static bool UpdateHandles(IntPtr oldHWnd, IntPtr newHWnd)
		{
			// Moves the backend from the old display window to the new one; both handles are
			// passed as given.
			return 0 != InlayOAPI_UpdateHandles(oldHWnd, newHWnd);
		}

		#endregion

		#region UpdateMasterObject

		/// <summary>
		/// Updates the handle on the backend
		/// </summary>
		/// <param name="hWnd">The display window</param>
		/// <param name="masterHWnd">The master object handle (secondary 
		/// window) or 0 to reset it</param>
		/// <returns>True on success</returns>
		public static bool UpdateMasterObject(IntPtr hWnd, IntPtr masterHWnd)
		{
			// Passing zero as masterHWnd clears the master association.
			return 0 != InlayOAPI_UpdateMasterObject(hWnd, masterHWnd);
		}

		#endregion

		#region ClearQueues

		/// <summary>
		/// Clears the queues and sends some black frames
		/// </summary>
		/// <param name="hWnd">The controller handle</param>
		/// <returns>True on success</returns>
		public static bool ClearQueues(IntPtr hWnd)
		{
			// Clears pending frames for this window; the native side also sends black frames.
			return 0 != InlayOAPI_ClearQueues(hWnd);
		}

		#endregion
	}
}
