/*
 * Holds a default and a creepy albedo texture set in the Inspector.
 */
using UnityEngine;

namespace Dollhouse
{

	public class MeshTextureException : MonoBehaviour
	{
		public Texture2D defaultAlbedo;
		public Texture2D creepyAlbedo;		
	}
}
