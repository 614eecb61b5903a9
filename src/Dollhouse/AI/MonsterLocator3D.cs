/*
 * Serializable data pairs: an audio id with a killable character type, and a taunt type with its
 * list of taunt strings.
 */
using System;
using UnityEngine;

namespace Dollhouse.AI {
    [Serializable]
    public class KillableDialogueContainer {
        public String audioId;
        public KillableCharType type;
    }
    [Serializable]
    public class TauntContainer {
        public MonsterTauntType type;
        public System.Collections.Generic.List<String> taunts;
    }
}
