using System.Collections.Generic;
using UnityEngine;
using System;

namespace Dollhouse.Mapgen {

    #region Map Node System
    /// <summary>
    /// One grid cell of the generated map; connections are not serialized and must be rebuilt after
    /// deserializing.
    /// </summary>
    [System.Serializable]
    public class MapNode
    {
        public int seed;
        public Vector2 coordinates;
        public NodeType type;
        [NonSerialized]
        public List<NodeConnector> connected;
        public bool isBigHall = false;
        public int bigHallID = -1;
        public bool hasFourCorners = false;
        public bool isCorner = false;

        public bool hasFakeDoor = false;
        public bool hasLockedDoor = false;
        public int direction;
        public HallwayModelController model;
        public MapRoom containedInRoom = null;
        public HashSet<MapNodeModelController> visibleNodes = new HashSet<MapNodeModelController>();
        public HashSet<OccludedEffect> hearableNodes = new HashSet<OccludedEffect>();

        public MapNode()
        {
            this.coordinates = Vector2.zero;
            this.type = NodeType.Impassable;
            this.connected = new List<NodeConnector>();
        }

        /// <summary>
        /// A node with exactly one connection counts as half a hall.
        /// </summary>
        public bool isHalfHall
        {
            get { return this.connected.Count == 1; }
        }

        // THIS FUNCTION IS NOT BIDIRECTIONAL. ONLY CHECKS THIS NODE, NOT THE TARGET
        public bool HasDoorBetween(MapNode targetNode) {

            // A node never has a door to itself.
            if (this == targetNode) {
                return false;
            }

            for (int i = 0; i < this.connected.Count; i++) {
                if (targetNode == this.connected[i].to && this.connected[i].type == PathType.Door) {
                    return true;
                }
            }

            return false;
        }

        // GivenNode.getConnectedNode(targetNode) OR targetNode.getConnectedNode(givenNode)
        public bool CanReach(MapNode targetNode)
        {
            //Check if its obvious that we are the same node
            if (this == targetNode) {
                return true;
            }

            // Coordinates are grid cells, so neighbours differ by at most one on each axis.
            var coordinateDiff = targetNode.coordinates - coordinates;
            // LOGIC
            // If its diagonal, then one of them cannot be a hallway 
            // as hallways cannot turn diagonal unless its a big hall.
            // We assume all hallways have been converted to a BigHall
            // so they are accounted.

            // Obviously, if they are not diagonal
            // we can just directly check of the other exists in our
            // traversal list

            // This is a cheap O(9) (3x3 block around the node)
            
            // Make sure the target node is within the 3x3 block:
            // - difference is more than one on an axis, they are too far appart
            // - magnitude above one, they are diagonal
            var diag        = coordinateDiff.magnitude > 1f;
            
            // Only neighbours in the surrounding 3x3 block
            if(Mathf.Abs(coordinateDiff.x) > 1f || Mathf.Abs(coordinateDiff.y) > 1f)
                return false;

            // For diagonals such as (1,1) with magnitude about 1.41, reach is allowed through a
            // shared neighbour: any node linked to this one that is also linked to the target.
            if(diag) {
                // Dont allow the structure to create diagonal
                // answers for room -> hall relationships, all diagonals
                // must be directly between rooms and half halls
                    if(targetNode.type == NodeType.Room && this.type == NodeType.Hall)
                        return false;
                    if(targetNode.type == NodeType.Hall && this.type == NodeType.Room)
                        return false;
                    // This two-step search uses only the target's incoming links from our
                    // neighbours, so reachability can differ depending on which node asks.
                    foreach(NodeConnector child in this.connected) {
                        foreach(NodeConnector childChild in child.to.connected) {
                            if(childChild.to == targetNode)
                                return true;
                        }
                    }
            } else {                
                // non-diagonal so only need to check if in the direct connections
                foreach(NodeConnector child in this.connected) {
                    if(child.to == targetNode)
                        return true;
                }
            }

            return false;
        }
    }

    [System.Serializable]
    public class NodeConnector
    {
        /// <summary>
        /// Back links would make serialization recurse without end, so 'to' is lost on serialize
        /// and must be restored.
        /// </summary>
        [NonSerialized] //because serializing circularly refferenced objects fails
        public MapNode to;
        public PathType type;

        public NodeConnector(MapNode pathTo, PathType pathType)
        {
            this.to = pathTo;
            this.type = pathType;
        }
    }
    #endregion
    #region Map Room
    [System.Serializable]
    public class MapRoom
    {
        public int seed;
        public MapRoomType type;
        public Vector2 dimension;
        public Vector2 startPos;

        public Vector2 hallSpace;

        public RoomModelController model;
        
        public HashSet<MapNode> metaMapNodes = new HashSet<MapNode>();

        /// <summary>
        /// Defaults to a 1x1 room at the origin.
        /// </summary>
        public MapRoom()
        {
            this.dimension = Vector2.one;
            this.startPos = Vector2.zero;
        }
    }
    #endregion
}
