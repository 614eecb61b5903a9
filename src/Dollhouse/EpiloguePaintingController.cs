/*
 * Sets the epilogue canvas texture for a character. A burned state looks in newPaintings, any
 * other state looks in oldPaintings. Only the first entry for the character is applied; if no
 * entry matches, the canvas keeps its current texture.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dollhouse {
    [Serializable]
    public class EpiloguePaintingMeta {
        public KillableCharType character;
        public Texture2D paintingTexture;
    }

    public class EpiloguePaintingController : MonoBehaviour {
        [SerializeField]
        private MeshRenderer canvas = null;
        [SerializeField]
        private List<EpiloguePaintingMeta> oldPaintings = new List<EpiloguePaintingMeta>();
        [SerializeField]
        private List<EpiloguePaintingMeta> newPaintings = new List<EpiloguePaintingMeta>();

        /// <summary>
        /// Writing through canvas.material gives this renderer its own material instance, so other
        /// renderers that share the original material keep their texture.
        /// </summary>
        public void Setup(bool burned, KillableCharType targetType) {
            if (burned) {
                foreach (var data in newPaintings) {
                    if (data.character == targetType) {
                        canvas.material.mainTexture = data.paintingTexture;
                        break;
                    }
                }
            } else {
                foreach (var data in oldPaintings) {
                    if (data.character == targetType) {
                        canvas.material.mainTexture = data.paintingTexture;
                        break;
                    }
                }
            }
        }
    }
}
