/*
 * A pickup spot that, on Start, registers with the nearest MapNodeModelController above it and
 * reparents onto that controller's transform. If the API and mapgen exist and mapgen is not
 * overridden, it also takes the type of the map node at its world position. Otherwise type keeps
 * its default value.
 */
using UnityEngine;

namespace Dollhouse.Mapgen {
    public class PickupPlacementTargetController : MonoBehaviour {
        private NodeType _type;

        public NodeType type {
            get {
                return _type;
            }
        }

        private void Start() {
            MapNodeModelController mapNodeModelController = this.GetComponentInParent<MapNodeModelController>();
            if (mapNodeModelController) {
                mapNodeModelController.RegisterPickupSpot(this);

                transform.SetParent(mapNodeModelController.transform);
                // SetParent keeps the world position, and scale is then reset to one relative to
                // the new parent.
                transform.localScale = Vector3.one;
            }

            DollhouseAPI _api = Singleton<DollhouseAPI>.Instance;
            if (_api && _api.mapgen && !_api.mapgen.Settings.isOverridingMapgen) {
                MapNode mapNode = _api.mapgen.GetMapNode(this.transform.position);
                if (mapNode != null) {
                    _type = mapNode.type;
                }
            }
        }
    }
}
