/*
 * Serializable message entry with localisation IDs whose icon sprite is loaded from Resources on
 * first read and released by Cleanup.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class MainMenuIconMessage {
	public string id;
	public string titleLocalID;
	public string bodyLocalID;
	public string iconPath;

	private Sprite _icon;
	public Sprite icon {
		get {
			// Loads only while nothing is cached, so repeated reads reuse one sprite; a failed
			// load leaves null and is retried on the next read.
			if (_icon == null && iconPath != null) {
				_icon = Resources.Load<Sprite> (iconPath);
			}
			return _icon;
		}
	}

	public void Cleanup() {
		if (_icon != null) {
			Resources.UnloadAsset (_icon);
			_icon = null;
		}
	}
}
