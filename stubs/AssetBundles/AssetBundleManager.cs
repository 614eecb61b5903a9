// Stand-in for AssetBundles.AssetBundleManager (Unity's AssetBundle Manager sample): replacement written
// from its callers. No bundles are built here: it keeps the source URL and the names of the bundles
// asked for; a level is loaded by name through SceneManager (an empty scene when no file holds it).
using System.Collections.Generic;

namespace AssetBundles
{
	public static class AssetBundleManager
	{
		private static readonly HashSet<string> loadedBundles = new HashSet<string>();

		// Where bundles would be downloaded from; kept as set.
		private static string baseDownloadingURL;

		public static void SetSourceAssetBundleURL(string absolutePath)
		{
			baseDownloadingURL = absolutePath;
		}

		/// <summary>
		/// Loading the manifest: there is none, so the operation is done at once.
		/// </summary>
		public static AssetBundleLoadAssetOperation Initialize()
		{
			return new AssetBundleLoadAssetOperation();
		}

		public static AssetBundleLoadOperation LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive)
		{
			loadedBundles.Add(assetBundleName);
			return new AssetBundleLoadLevelOperation(levelName, isAdditive);
		}

		/// <summary>
		/// Forgets the bundle; the scenes loaded from it stay loaded, as in the engine.
		/// </summary>
		public static void UnloadAssetBundle(string assetBundleName)
		{
			loadedBundles.Remove(assetBundleName);
		}
	}
}
