/*
 * Keeps a per-node visit score and a bounded list of recently walked nodes, so a route search can
 * get a cost for each node. AddSegment records a node that was actually walked: it adds 2 to the
 * node's score and appends it to the recent list. AddPlan records a node that was only planned and
 * adds 1. The Heuristic overloads read that shared state and add the node's score to its position
 * in the recent list. The two- and three-argument forms also add large door penalties and room
 * biases based on the source node m.
 */
using System;
using System.Collections.Generic;
using Dollhouse.Mapgen;


namespace Dollhouse.AI {
    [Serializable]
    public class ActionHistory {
        private List<MapNode> cameFrom;
        private Dictionary<MapNode, int> visitHistory;
        private int size;

        public ActionHistory(int histSize) {
            cameFrom = new List<MapNode>();
            visitHistory = new Dictionary<MapNode, int>();

            size = histSize;
        }

        public void AddSegment(MapNode n) {
            if (visitHistory.ContainsKey(n)) {
                // The clear only runs once a score passes 900, and it wipes every node's score.
                // The node is then seeded with 2 and the following line adds 2, so it ends at 4.
                if (visitHistory[n] > 900) {
                    visitHistory.Clear();
                    visitHistory[n] = 2;
                }
                visitHistory[n] += 2;
            } else {
                visitHistory[n] = 2;
            }

            // Acts as a ring of length size: once full, the oldest entry at index 0 is dropped
            // before the new one is appended.
            if (cameFrom.Count == size) {
                cameFrom.RemoveAt(0);
            }

            cameFrom.Add(n);
        }

        public void AddPlan(MapNode n) {
            if (visitHistory.ContainsKey(n)) {
                visitHistory[n] += 1;
            } else {
                visitHistory[n] = 1;
            }
        }

        public int Heuristic(MapNode n) {
            int heur = 0;
            if (visitHistory.ContainsKey(n)) {
                heur += visitHistory[n];
            }
            // IndexOf returns the first match, and newer entries sit at higher indexes. With size
            // 3 and a list of [A, B, C], C adds 2 and A adds 0.
            int h = cameFrom.IndexOf(n);
            if (h > -1) {
                heur += h;
            }
            return heur;
        }

        public int Heuristic(MapNode m, MapNode n) {
            int heur = 0;
            if (visitHistory.ContainsKey(n)) {
                heur += visitHistory[n];
            }
            int h = cameFrom.IndexOf(n);
            if (h > -1) {
                heur += h;
            }

            // Each of the two door checks adds 100000 on its own. A source door that is locked,
            // leads into a Room and is not a NormalRoom type therefore costs 200000 on top of the
            // history score.
            if (m.model != null && m.model.HasDoor() && m.model.door.isLocked && n.type == NodeType.Room) {
                heur += 100000;
            }

            if (m.model != null && m.model.HasDoor() && m.model.door.type != MapRoomType.NormalRoom) {
                heur += 100000;
            }
            return heur;
        }

        public int Heuristic(MapNode m, MapNode n, Boolean exploreRooms) {
            int val = Heuristic(m, n);
            // Unless rooms are being explored, stepping from a door node into a room costs 100
            // more. Stepping from a room onto a door node costs 100 less, which biases the route
            // back out toward corridors.
            if (!exploreRooms) {
                if (m.model != null && m.model.HasDoor() && n.type == NodeType.Room) {
                    val += 100;
                }

                if (n.model != null && n.model.HasDoor() && m.type == NodeType.Room) {
                    val += -100;
                }
            }
            return val;
        }
    }
}
