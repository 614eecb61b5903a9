/*
 * Serializable record for one cut-scene line, holding its name, when to play it, and an
 * Inspector-hidden played flag.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0618
namespace Dollhouse
{
    #region CutSceneDialogueData
    [Serializable]
    public class CutSceneDialogueData
    {
        public string name;
        public float timeToPlay;
        [HideInInspector]
        public bool hasPlayed;
    }
    #endregion
}
#pragma warning restore 0618
