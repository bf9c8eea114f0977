/*
 * Declares a late-bound COM view of a run-options object. Each property is reached through
 * IDispatch by its DispId. Strings are marshaled as BSTRs, and the report-config object comes back
 * as a COM interface. TypeIdentifier and the Guid let the runtime treat this interface as
 * equivalent to any other declaration that carries the same GUID.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace QuickTest
{
	[ComImport]
	[Guid("82382D42-63BF-4175-B1E9-61C2B44A4E01")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[TypeIdentifier]
	public interface RunOptions
	{
		/// <summary>
		/// The getter and setter share DispId 1, so IDispatch tells them apart by the property-get
		/// or property-put invoke flag, not by the id.
		/// </summary>
		[DispId(1)]
		string RunMode
		{
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
			[DispId(1)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
			[DispId(1)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}
		[DispId(2)]
		bool ViewResults
		{
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
			[DispId(2)]
			get;
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
			[DispId(2)]
			set;
		}
		[DispId(5)]
		string ImageCaptureForTestResults
		{
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
			[DispId(5)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
			[DispId(5)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}
		/// <summary>
		/// The property is get-only here, so callers change export settings on the returned object
		/// instead of replacing it.
		/// </summary>
		[DispId(10)]
		AutoExportReportConfigOptions AutoExportReportConfig
		{
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
			[DispId(10)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
}
