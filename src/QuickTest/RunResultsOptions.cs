/*
 * Declares the dispatch interface that tells a run where to write its results; CoClass lets new
 * RunResultsOptions() create a RunResultsOptionsClass.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace QuickTest
{
	/// <summary>
	/// Where a run writes its results; passed to Test.Run.
	/// </summary>
	[ComImport]
	[Guid("2C5E6A54-3F1B-4D8E-9A71-0B6C4E2D9F13")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[CoClass(typeof(RunResultsOptionsClass))]
	public interface RunResultsOptions
	{
		[DispId(1)]
		string ResultsLocation
		{
			// PreserveSig with InternalCall leaves both accessors to the runtime's COM interop,
			// and the string crosses as a BSTR.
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
	}
}
