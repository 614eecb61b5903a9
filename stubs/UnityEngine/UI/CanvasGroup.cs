// Stand-in for UnityEngine.CanvasGroup (Unity UI): plain replacement, keeps alpha, interactable,
// blocksRaycasts and ignoreParentGroups (Selectable.IsInteractable reads them). Nothing is drawn.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        public CanvasGroup()
        {
        }

        public float alpha { get; set; } = 1f;

        public bool interactable { get; set; } = true;

        public bool blocksRaycasts { get; set; } = true;

        public bool ignoreParentGroups { get; set; }
    }
}
