/*
 * Holds serializable per-character data edited in the Unity inspector: display text IDs, Resources
 * paths, inventory caps, loadouts, upgrades and outfits. Each asset property loads its asset from
 * its path on first read and caches it, so the path field must be set before the property is read.
 * Cleanup drops the cached references so later reads load again, and passes the call on to each
 * default upgrade and outfit.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dollhouse
{
	[System.Serializable]
	public class PlayableCharacter
	{
		public string name;

		public string localNameID;
		public string localBioID;
		/// <summary>
		/// TextArea sizes the inspector box between 2 and 4 lines; it does not limit the text
		/// length.
		/// </summary>
		[TextArea(2, 4)]
		public string bioDesc;
		public string localTipsID;
		[TextArea(4, 4)]
		public string tipsDesc;

		/// <summary>
		/// Resources.Load returns null when nothing exists at the path, so a missing asset is
		/// retried on every read; Unity's null check also treats a destroyed cached asset as null
		/// and reloads it. The other asset properties follow the same pattern.
		/// </summary>
		public Sprite upgradeMenuPreviewImage
		{
			get
			{
				if(_upgradeMenuPreviewImage == null)
				{
					_upgradeMenuPreviewImage = Resources.Load<Sprite>(upgradeMenuPreviewImagePath);
				}
				return _upgradeMenuPreviewImage;
			}
		}
		private Sprite _upgradeMenuPreviewImage;
		public string upgradeMenuPreviewImagePath;

		public Sprite loadOutCharcterImage
		{
			get
			{
				if(_loadOutCharcterImage == null)
				{
					_loadOutCharcterImage = Resources.Load<Sprite>(loadOutCharcterImagePath);
				}
				return _loadOutCharcterImage;
			}
		}
		private Sprite _loadOutCharcterImage;
		public string loadOutCharcterImagePath;

		public Sprite hudRadarCharcterImage
		{
			get
			{
				if(_hudRadarCharcterImage == null)
				{
					_hudRadarCharcterImage = Resources.Load<Sprite>(hudRadarCharcterImagePath);
				}
				return _hudRadarCharcterImage;
			}
		}
		private Sprite _hudRadarCharcterImage;
		public string hudRadarCharcterImagePath;

		public Sprite mpPrepSectionImage
		{
			get
			{
				if(_mpPrepSectionImage == null)
				{
					_mpPrepSectionImage = Resources.Load<Sprite>(mpPrepSectionImagePath);
				}
				return _mpPrepSectionImage;
			}
		}
		private Sprite _mpPrepSectionImage;
		public string mpPrepSectionImagePath;

		public Sprite mpHUDCharacterImage
		{
			get
			{
				if(_mpHUDCharacterImage == null)
				{
					_mpHUDCharacterImage = Resources.Load<Sprite>(mpHUDCharacterImagePath);
				}
				return _mpHUDCharacterImage;
			}
		}
		private Sprite _mpHUDCharacterImage;
		public string mpHUDCharacterImagePath;

		public Sprite mpResultsBanner
		{
			get
			{
				if(_mpResultsBanner == null)
				{
					_mpResultsBanner = Resources.Load<Sprite>(mpResultsBannerPath);
				}
				return _mpResultsBanner;
			}
		}
		private Sprite _mpResultsBanner;
		public string mpResultsBannerPath;
		public string mpResultsCharacterModel;

		public List<PlayerUpgradeData> defaultUpgrades;
		public List<Outfit> outfits;
		/// <summary>
		/// Range only bounds the inspector slider from 1 to 63; values set from code are not
		/// clamped, and 5 is the initial value before serialized data applies.
		/// </summary>
		[Range(1, 63)]
		public int maxBottles = 5;
		[Range(1, 63)]
		public int maxCharges = 5;
		[Range(1, 63)]
		public int maxChalks = 5;
		[Range(1, 63)]
		public int maxKeys = 5;
		public MPLoadout[] preLoadout;

		public GameObject modelPrefab
		{
			get
			{
				if(_modelPrefab == null)
				{
					_modelPrefab = Resources.Load<GameObject>(modelPrefabPath);
				}
				return _modelPrefab;
			}
		}
		private GameObject _modelPrefab;
		public string modelPrefabPath;

		#region NPC PROPERTIES
		public Texture2D monsterTexture
		{
			get
			{
				if(_monsterTexture == null)
				{
					_monsterTexture = Resources.Load<Texture2D>(monsterTexturePath);
				}
				return _monsterTexture;
			}
		}
		private Texture2D _monsterTexture;
		public string monsterTexturePath;

		public Sprite deathSprite
		{
			get
			{
				if(_deathSprite == null)
				{
					_deathSprite = Resources.Load<Sprite>(deathSpritePath);
				}
				return _deathSprite;
			}
		}
		private Sprite _deathSprite;
		public string deathSpritePath;

		public bool ignoreUpgrades;
		#endregion


		/// <summary>
		/// Only the reference fields are cleared; nothing here unloads the assets, and the path
		/// fields stay, so a later read of any cleared property loads it again.
		/// </summary>
		public void Cleanup()
		{
			if(_upgradeMenuPreviewImage != null)
			{
				_upgradeMenuPreviewImage = null;
			}

			if(_loadOutCharcterImage != null)
			{
				_loadOutCharcterImage = null;
			}

			if(_mpPrepSectionImage != null)
			{
				_mpPrepSectionImage = null;
			}

			if(_mpHUDCharacterImage != null)
			{
				_mpHUDCharacterImage = null;
			}

			if(_monsterTexture != null)
			{
				_monsterTexture = null;
			}

			if(_deathSprite != null)
			{
				_deathSprite = null;
			}

			if(_modelPrefab != null)
			{
				_modelPrefab = null;
			}

			if(_mpResultsBanner != null)
			{
				_mpResultsBanner = null;
			}

			// Both lists are enumerated directly, so each must be assigned before Cleanup runs.
			foreach(PlayerUpgradeData upgrade in defaultUpgrades)
			{
				upgrade.Cleanup();
			}

			foreach(Outfit outfit in outfits)
			{
				outfit.Cleanup();
			}
		}
	}
}
