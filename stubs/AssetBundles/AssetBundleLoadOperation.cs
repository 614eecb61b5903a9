// Stand-in for AssetBundles.AssetBundleLoadOperation (Unity's AssetBundle Manager sample): replacement
// written from its callers. An operation is an IEnumerator, so a coroutine can run it or wait on it.
using System.Collections;

namespace AssetBundles
{
	/// <summary>
	/// Enumerates (one step per frame when run as a coroutine) until IsDone() is true.
	/// </summary>
	public abstract class AssetBundleLoadOperation : IEnumerator
	{
		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return !IsDone();
		}

		public void Reset()
		{
		}

		public abstract bool IsDone();
	}
}
