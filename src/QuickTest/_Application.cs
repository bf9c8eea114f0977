/*
 * Declares the application-level automation interface over IDispatch, with methods and properties
 * that dispatch by DispId to the COM server. Open takes a path as a BSTR, and the Test and Options
 * getters return further COM interfaces from that server.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace QuickTest
{
	[ComImport]
	[Guid("200BA881-FA8A-4499-91E1-96226B2E7883")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[TypeIdentifier]
	public interface _Application
	{
		/// <summary>
		/// OpenInReadOnlyMode and SaveCurrent default to false, so Open(path) alone passes false
		/// for both.
		/// </summary>
		[DispId(2)]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		void Open([MarshalAs(UnmanagedType.BStr)][In] string TestPath, [In] bool OpenInReadOnlyMode = false, [In] bool SaveCurrent = false);

		[DispId(3)]
		Test Test
		{
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
			[DispId(3)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(4)]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		void Launch();

		[DispId(6)]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		void Quit();

		/// <summary>
		/// The get and set share DispId 10, and the invoke flag selects which one runs.
		/// </summary>
		[DispId(10)]
		bool Visible
		{
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
			[DispId(10)]
			get;
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
			[DispId(10)]
			set;
		}

		[DispId(13)]
		Options Options
		{
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
			[DispId(13)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
}
