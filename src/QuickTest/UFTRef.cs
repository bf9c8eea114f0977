/*
 * Declares COM interop interfaces for the test application's automation objects, which
 * UFTExecutionWorker uses to configure a run, start it and read its results. Each interface is an
 * IDispatch interface with ComImport and TypeIdentifier, so it is matched to the COM type by its
 * Guid, and each member call is bound by its DispId. Options.Run leads to the run options,
 * AutoExportReportConfigOptions turns report export on, ParameterDefinitions supplies the
 * Parameters handed to Test.Run, and LastRunResults is read after the run.
 */
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace QuickTest
{
  /// <summary>
  /// The worker sets all four switches to true before starting the test, so every report kind is
  /// exported with the results.
  /// </summary>
  [TypeIdentifier]
  [Guid("A5AA6DDA-E6E2-4682-B938-83AE49D27546")]
  [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  [ComImport]
  public interface AutoExportReportConfigOptions
  {
    /// <summary>
    /// Getter and setter share DispId 1; calls go through IDispatch by this id, so the numbers must
    /// match the COM server's.
    /// </summary>
    [DispId(1)]
    bool AutoExportResults { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(1)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(1)] set; }

    [DispId(2)]
    bool StepDetailsReport { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(2)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(2)] set; }

    [DispId(3)]
    bool DataTableReport { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(3)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(3)] set; }

    [DispId(4)]
    bool LogTrackingReport { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(4)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(4)] set; }
  }

  /// <summary>
  /// The worker polls Status while the run is active, then reads LastError on failure and Path to
  /// zip the results.
  /// </summary>
  [TypeIdentifier]
  [Guid("832490A7-BF60-468D-AAA8-46579E141FFA")]
  [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  [ComImport]
  public interface LastRunResults
  {
    [DispId(2)]
    string Path { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(2)] [return: MarshalAs(UnmanagedType.BStr)] get; }

    /// <summary>
    /// Compared case-insensitively against the prefix "pass"; any other value is reported as a
    /// failure.
    /// </summary>
    [DispId(3)]
    string Status { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(3)] [return: MarshalAs(UnmanagedType.BStr)] get; }

    [DispId(4)]
    string LastError { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(4)] [return: MarshalAs(UnmanagedType.BStr)] get; }
  }

  /// <summary>
  /// Only the Run property is declared here; the worker reaches it as uft.Options.Run.
  /// </summary>
  [Guid("272C23AA-4E5F-4762-84E8-D116C727B89C")]
  [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  [TypeIdentifier]
  [ComImport]
  public interface Options
  {
    [DispId(7)]
    RunOptions Run { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(7)] [return: MarshalAs(UnmanagedType.Interface)] get; }
  }

  [Guid("429D0D71-8353-4162-9C61-C30B8588459C")]
  [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  [DefaultMember("Item")]
  [TypeIdentifier]
  [ComImport]
  public interface ParameterDefinitions : IEnumerable
  {
    /// <summary>
    /// The returned object is passed unchanged as the last argument of Test.Run.
    /// </summary>
    [return: MarshalAs(UnmanagedType.Interface)]
    [DispId(2)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
    Parameters GetParameters();
  }

  /// <summary>
  /// A test's parameter set; only handed from GetParameters to Test.Run.
  /// </summary>
  [Guid("5D8B3E27-6A4C-4F19-8E02-7C1A9B4D3E65")]
  [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  [TypeIdentifier]
  [ComImport]
  public interface Parameters
  {
  }
}
