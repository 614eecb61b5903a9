/*
 * Manages the generated props of one map node by answering queries about the lights, furniture
 * spots, nav nodes and pickup spots under its transform, and by resolving each prop group through
 * SetupGroup. SetupGroup reads flags from a MapNodeModelSettings object to decide, per group type,
 * whether to pick an option, which argument to pass, or whether to destroy the group. It then
 * records the picked prop's bounds and hides overlapping mannequins. Most queries rebuild their
 * result from the hierarchy on each read, so answers change as groups are set up, destroyed or
 * deactivated.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

namespace Dollhouse.Mapgen
{
    /// <summary>
    /// SetupGroup reads canPlaceDecals, hasFakeDoor, canPlaceLight and canPlaceFurniture from these
    /// settings to choose how each group is resolved.
    /// </summary>
    [System.Serializable]
    public class MapNodeModelSettings
    {
        public NodeType type = NodeType.Room;
        public bool canPlaceFurniture, canPlaceWallFixtures, canPlaceLight, canPlaceDecals;
        public bool canPlaceMannequins;
        public bool hasFakeDoor, isBigHall, hasDebris, hasFourCorners;

        public GroupModelController wideFurnitures, smallFurnitures, wallFixtures, cornerFurniture, centerFixtures, longFixtures;
        
    }

    public class MapNodeModelController : MonoBehaviour
    {
        int _nestedGroupSetupCount = 0;
        bool _placedFurniture = false;

        public bool hasLight { get { return lightControllers.Count > 0; } }

        public List<GroupModelController> furnitures
        {
            get
            {
                // Builds a new list on each read, skipping inactive objects; a
                // GroupModelController on this object itself is included too.
                return GetComponentsInChildren<GroupModelController>().ToList<GroupModelController>();
            }
        }

        public int nestedGroupSetupCount
        {
            get {
                // Each read increments the counter and returns the new value, so the first read
                // gives 1 and every read gives a different number.
                _nestedGroupSetupCount++;
                return _nestedGroupSetupCount;
            }
        }

        public bool placedFurniture { get { return _placedFurniture; } }

        public List<BoxCollider> furnitureSpots
        {
            get {
                var furnSpot = transform.Find("Furnitures/");
                var furnitureSpots = new List<BoxCollider>();

                // Only direct children of the Furnitures child that carry a BoxCollider are
                // collected; a missing Furnitures child gives an empty list.
                if (furnSpot == null) { return furnitureSpots; }

                for (int i = 0; i < furnSpot.childCount; i++)
                {
                    
                    var colliderObj = furnSpot.GetChild(i).GetComponent<BoxCollider>();
                    if (colliderObj != null)
                    {
                        furnitureSpots.Add(colliderObj);
                    }
                }

                return furnitureSpots;
            }
            
        }

        public void AddFurnitureSpot(Transform spot)
        {
            var furnSpot = transform.Find("Furnitures/");
            spot.SetParent(furnSpot);
        }

        /// <summary>
        /// Stays null until the first RegisterPickupSpot call, so pickupSpots can yield null; check
        /// hasPickupSpots first.
        /// </summary>
        List<PickupPlacementTargetController> _pickupSpots;
        public IEnumerable<PickupPlacementTargetController> pickupSpots
        {
            get
            {
                return _pickupSpots;
            }
        }

        public bool hasPickupSpots
        {
            get { return _pickupSpots != null && _pickupSpots.Count > 0;  }
        }

        int pickupCanSpawnCount = 0;
        Random.State pickupCanSpawnState;

        public bool canReplaceWithPickup
        {
            get
            {
                // The first read seeds Unity's global Random from this node's map seed, and later
                // reads restore the state saved after the previous roll, so a node's answers
                // repeat across runs when reads come in the same order.
                if (pickupCanSpawnCount == 0)
                {
                    Random.InitState(_api.mapgen.GetMapNode(transform.position).seed);
                } else
                {
                    Random.state = pickupCanSpawnState;
                }

                // For example, with a chance of 0.25, a roll of 0.18 returns true and a roll of
                // 0.6 returns false.
                var check = Random.Range(0, 1f) < _api.mapgen.Settings.nestedTargetToPickupSpotChance;
                // The global Random is left on this stream, so other code's draws continue from
                // it.
                pickupCanSpawnState = Random.state;
                pickupCanSpawnCount++;
                return check;
            }
        }

        public void RegisterPickupSpot(PickupPlacementTargetController target)
        {
            if (_pickupSpots == null)
            {
                _pickupSpots = new List<PickupPlacementTargetController>();
            }
            _pickupSpots.Add(target);
        }

        public List<NavNode> navNodes
        {
            get {
                return GetComponentsInChildren<NavNode>(true).ToList<NavNode>();
            }
        }

        /// <summary>
        /// A node counts when its collider bounds intersect the target's, so partial overlap is
        /// enough; a target without a collider gives an empty list.
        /// </summary>
        public List<NavNode> GetNavNodesContainedBy(Transform target)
        {
            var nodes = new List<NavNode>();

            var coll = target.GetComponentInChildren<Collider>();
            if (coll == null) { return nodes; }

            var bounds = coll.bounds;
            List<NavNode> allNodes = this.navNodes;
            foreach (NavNode node in allNodes)
            {
                var nodebounds = node.transform.GetComponentInChildren<Collider>().bounds;
                if (bounds.Intersects(nodebounds))
                {
                    nodes.Add(node);
                }
            }

            return nodes;
        }

        public void RemoveNavNodesContainedBy(Transform target)
        {
            var coll = target.GetComponentInChildren<Collider>();
            if (coll == null) { return; }

            var bounds = coll.bounds;
            List<NavNode> allNodes = this.navNodes;
            foreach (NavNode node in allNodes)
            {
                // Every node's renderer is hidden, whether or not the node is removed.
                node.GetComponent<Renderer>().enabled = false;

                var nodebounds = node.transform.GetComponentInChildren<Collider>().bounds;
                if (bounds.Intersects(nodebounds))
                {
                    // Destroy is deferred to the end of the frame, so removed nodes still show up
                    // in hierarchy queries made earlier in that frame.
                    GameObject.Destroy(node.gameObject);
                }
            }
        }

        public List<LightController> lightControllers
        {
            get
            {
                // Lights on inactive objects are not found and disabled components are filtered
                // out, so DisableExistingLight drops lights from later counts.
                var allLights = GetComponentsInChildren<LightController>();
                var newLights = new List<LightController>();

                foreach (LightController light in allLights)
                {
                    if (light.enabled)
                        newLights.Add(light);
                }
                return newLights;
            }
        }

        public bool HasPosterStandin { get { return _posterStandin != null; } }

        protected PosterController _posterStandin;

        public PosterController PosterStandin { get { return _posterStandin; } }

        public bool HasDoodleStandin { get { return _doodleStandin != null; } }

        protected DoodlePhraseController _doodleStandin;

        public DoodlePhraseController DoodleStandin { get { return _doodleStandin; } }

        protected List<GroupModelController> completedGroups = new List<GroupModelController>();
        protected Dictionary<Transform, Bounds> pickedBounds = new Dictionary<Transform, Bounds>();

        protected DollhouseAPI _api;
        protected int startNavNodeCount = 0;

        protected MapNodeModelSettings settings = null;

        public MapNodeModelSettings Settings { get { return settings; } }

        protected void DisableExistingLight()
        {
            var allLights = lightControllers;
            foreach (LightController light in allLights)
            {
                light.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returning false means a picked prop's bounds are recorded by default; an override
        /// returning true makes SetupGroup clear the group instead.
        /// </summary>
        protected virtual bool CheckCanPlaceFurniture()
        {
            return false;
        }

        protected void SetupGroup(GroupModelController group, MapNodeModelSettings settings)
        {
            SetupGroup(group, null, settings);
        }

        protected void SetupGroup(GroupModelController furnitureGroup, GroupModelController parent, MapNodeModelSettings settings)
        {

            switch (furnitureGroup.type)
            {
                case GroupModelType.Decal:

                    if (settings.canPlaceDecals)
                    {
                        furnitureGroup.PickRandomOption();
                    }
                    break;

                case GroupModelType.DoorPlanks:
                    if (settings.hasFakeDoor)
                    {
                        furnitureGroup.PickRandomOption();
                    }

                    break;

                case GroupModelType.NestedProps:
                    // Passes 1 only when lights are allowed and at most three enabled lights
                    // exist, so a node with four lights gets -1.
                    if (settings.canPlaceLight && lightControllers.Count <= 3)
                    {
                        furnitureGroup.PickRandomOption(1);
                    } else
                    {
                        furnitureGroup.PickRandomOption(-1);
                    }
                    break;

                case GroupModelType.WallFixtures:
                case GroupModelType.SmallFurnitures:
                case GroupModelType.LargeFurnitures:
                case GroupModelType.CornerFurnitures:
                case GroupModelType.CenterFurnitures:

                    if (settings.canPlaceLight && settings.canPlaceFurniture)
                    {

                        // Passes 1 only while the node has no enabled light, and -1 once one
                        // exists; WallFixtures picks leave _placedFurniture unchanged.
                        if (lightControllers.Count >= 1)
                        {
                            furnitureGroup.PickRandomOption(-1);
                        } else
                        {
                            furnitureGroup.PickRandomOption(1);
                        }

                        if (furnitureGroup.type != GroupModelType.WallFixtures)
                            _placedFurniture = true;
                    } 
                    else if(settings.canPlaceFurniture)
                    {
                        furnitureGroup.PickRandomOption(-1);
                        _placedFurniture = true;
                    }
                    else
                    {
                        // When furniture is not allowed, the group object is destroyed and
                        // _placedFurniture is reset, even if an earlier group had set it.
                        GameObject.Destroy(furnitureGroup.gameObject);
                        _placedFurniture = false;
                    }
                    break;

                case GroupModelType.Debris:
                    furnitureGroup.PickRandomOption();
                    break;

                case GroupModelType.Mannequins:
                    furnitureGroup.PickRandomOption();
                    break;
            }

            if (furnitureGroup.pickedProp != null)
            {
                bool replacePlaceWithMannequin = true;
                Bounds bounds = Helpers.GetCompoundBounds(furnitureGroup.pickedProp);

                if (CheckCanPlaceFurniture())
                {
                    replacePlaceWithMannequin = false;
                }

                if (replacePlaceWithMannequin)
                {
                    pickedBounds[furnitureGroup.pickedProp] = bounds;

                    if (furnitureGroup.type == GroupModelType.SmallFurnitures || furnitureGroup.type == GroupModelType.LargeFurnitures || furnitureGroup.type == GroupModelType.CornerFurnitures)
                    {
                        // OverlapBox takes half extents, so passing extents / 2 tests a centred
                        // box half the prop's size per axis: bounds of size 2 by 2 by 2 give a 1
                        // by 1 by 1 box.
                        Collider[] hits = Physics.OverlapBox(bounds.center, bounds.extents / 2);
                        foreach (Collider hit in hits)
                        {
                            if (hit.gameObject.CompareTag("Mannequin"))
                            {
                                // The parent of the tagged collider is deactivated, which hides
                                // the whole mannequin object.
                                hit.transform.parent.gameObject.SetActive(false);
                            }
                        }
                    }

                } else
                {
                    furnitureGroup.Clear();
                }
            }

            // Every group is recorded, including ones destroyed or cleared above.
            completedGroups.Add(furnitureGroup);
        }

        
    }
}
