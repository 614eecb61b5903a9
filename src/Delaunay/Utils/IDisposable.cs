/*
 * Declares only Dispose(); it is a separate type from System.IDisposable.
 */
namespace Delaunay.Utils
{
	public interface IDisposable
	{
		void Dispose();
	}
}
