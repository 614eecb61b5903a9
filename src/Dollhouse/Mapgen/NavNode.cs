/*
 * Stores a navigation node's path type and its links to other nodes, keeping an ordered list
 * beside a hash set for fast membership checks. Add and Remove update both collections, and
 * UpdateAvailableNavNodes rebuilds the set after connectedTo is changed some other way.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dollhouse.Mapgen
{
    public class NavNode : MonoBehaviour
    {

        public PathType type; 
        public List<NavNode> connectedTo = new List<NavNode>();
        public List<NavNode> ConnectedTo { get { return connectedTo; } }
        private HashSet<NavNode> availableNodes = new HashSet<NavNode>();

        void Start()
        {

        }

        public void UpdateAvailableNavNodes()
        {
            availableNodes.Clear();
            for (int i = 0; i < connectedTo.Count; i++)
            {
                availableNodes.Add(connectedTo[i]);
            }
        }

        public void Add(NavNode node)
        {
            connectedTo.Add(node);
            availableNodes.Add(node);
        }

        public void Remove(NavNode node)
        {
            connectedTo.Remove(node);
            availableNodes.Remove(node);
        }

        /// <summary>
        /// Answers from the set, so it reflects the list only as of the last sync.
        /// </summary>
        public bool Contains(NavNode node)
        {
            return availableNodes.Contains(node);
        }
    } 
}
