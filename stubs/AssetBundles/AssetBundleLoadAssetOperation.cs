// Stand-in for AssetBundles.AssetBundleLoadAssetOperation (Unity's AssetBundle Manager sample):
// replacement. No bundle is built here, so the operation is done at once and its asset is null.
namespace AssetBundles
{
	public class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
	{
		public T GetAsset<T>() where T : UnityEngine.Object
		{
			return null;
		}

		public override bool IsDone()
		{
			return true;
		}
	}
}
