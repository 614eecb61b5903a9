/*
 * Carries a monster's path state and, for Moving messages, the node reached. The state-only
 * constructor leaves curNode null, as ResetPath's Arrived message does.
 */
using UnityEngine;
using System;
using Dollhouse.Mapgen;

namespace Dollhouse.AI
{
	[Serializable]
	public class MonsterPathMessage 
	{
		public enum MonsterPathState 
		{
			Moving, 
			Arrived,
			Stuck
		}
		public MonsterPathState state;
		public MapNode curNode;
		public MonsterPathMessage(MonsterPathState state, MapNode curNode) 
		{
			this.state = state;
			this.curNode = curNode;
		}
		public MonsterPathMessage(MonsterPathState state) 
		{
			this.state = state;
		}
	}
}
