// Stand-in for InControl.InControlInputModule (InControl input plug-in): replacement UI input module that
// keeps the actions the game gives it for submit, cancel and move, and whether the mouse may drive the UI.
// No device or key ever presses those actions here, so it has nothing to send to the UI.
using UnityEngine.EventSystems;

namespace InControl
{
    public class InControlInputModule : BaseInputModule
    {
        public PlayerAction SubmitAction { get; set; }

        public PlayerAction CancelAction { get; set; }

        public PlayerTwoAxisAction MoveAction { get; set; }

        public bool allowMouseInput = true;

        public override void Process()
        {
        }
    }
}
