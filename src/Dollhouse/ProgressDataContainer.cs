/*
 * Component that exposes one PlayerProgress value as a public field.
 */
using UnityEngine;

namespace Dollhouse {
    public class ProgressDataContainer : MonoBehaviour {
        public PlayerProgress data;
    }
}
