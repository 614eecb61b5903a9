// Stand-in for AssetBundles.AssetBundleLoadLevelOperation (Unity's AssetBundle Manager sample):
// replacement. No bundle is built here: the level is loaded by name through SceneManager, which makes
// an empty scene for a name that no file holds.
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AssetBundles
{
	/// <summary>
	/// Starts loading the scene when created; done when the scene load has completed.
	/// </summary>
	public class AssetBundleLoadLevelOperation : AssetBundleLoadOperation
	{
		private readonly AsyncOperation request;

		public AssetBundleLoadLevelOperation(string levelName, bool isAdditive)
		{
			request = SceneManager.LoadSceneAsync(levelName, isAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
		}

		public override bool IsDone()
		{
			return request == null || request.isDone;
		}
	}
}
