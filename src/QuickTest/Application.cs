using System.Runtime.InteropServices;

namespace QuickTest
{
	/// <summary>
	/// The creatable application object: <c>new Application()</c> compiles to <c>new ApplicationClass()</c>.
	/// </summary>
	[ComImport]
	[Guid("200BA881-FA8A-4499-91E1-96226B2E7883")]
	[CoClass(typeof(ApplicationClass))]
	public interface Application : _Application
	{
	}
}
