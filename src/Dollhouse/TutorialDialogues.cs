/*
 * Serializable dialogue entry; id defaults to -1 and name to empty.
 */
using System;

namespace Dollhouse
{
    [Serializable]
    public class TutorialDialogues
    {
        public string name = string.Empty;
        public int id = -1;
        public string rightPanelID;
    }

}//end of namespace
