using System;
using UnityEngine;
using UnityEngine.UI;

namespace Dollhouse
{
    /// <summary>
    /// The widgets of one character portrait in the character select screen: the portrait image
    /// (also the button to pick the character), the group that shows or hides the portrait, and
    /// the mark of the selected character.
    /// </summary>
    [Serializable]
    public class CharacterSelectUI
    {
        public Image body;
        public CanvasGroup icon;
        public Image selected;
    }
}
