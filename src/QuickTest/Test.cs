/*
 * Exposes a test object over IDispatch: it can be started, stopped and polled for whether it is
 * running, and it hands back its last results and parameter definitions as further COM interfaces.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace QuickTest
{
	[ComImport]
	[Guid("3840EA25-E221-44B0-B34F-5E92AD47354C")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[TypeIdentifier]
	public interface Test
	{
		[DispId(11)]
		LastRunResults LastRunResults
		{
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
			[DispId(11)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// ResultsOptions and Parameters are marshaled as IDispatch pointers. Since all three
		/// arguments are optional, Run() alone passes true for WaitOnReturn.
		/// </summary>
		[DispId(15)]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		void Run([In][Optional][MarshalAs(UnmanagedType.IDispatch)] object ResultsOptions, [Optional][DefaultParameterValue(true)][In] bool WaitOnReturn, [In][MarshalAs(UnmanagedType.IDispatch)][Optional] object Parameters);

		[DispId(17)]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		void Stop();

		[DispId(18)]
		bool IsRunning
		{
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
			[DispId(18)]
			get;
		}

		[DispId(26)]
		ParameterDefinitions ParameterDefinitions
		{
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
			[DispId(26)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
}
