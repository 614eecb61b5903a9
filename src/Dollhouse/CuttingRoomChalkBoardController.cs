/*
 * Shows exactly one chalkboard text object for a MonsterScareType. Setup first hides all eight
 * serialized text transforms, then enables the one matching the type. Because the hide step always
 * runs first, Setup can be called repeatedly without an earlier choice staying visible.
 */
using UnityEngine;
using Dollhouse.AI;

namespace Dollhouse
{
    public class CuttingRoomChalkBoardController : MonoBehaviour
    {

        [SerializeField]
        private Transform textTransformAlice;

        [SerializeField]
        private Transform textTransformDahlia;

        [SerializeField]
        private Transform textTransformEvelyn;

        [SerializeField]
        private Transform textTransformIvy;

        [SerializeField]
        private Transform textTransformKatherine;

		[SerializeField]
		private Transform textTransformPrison;

		[SerializeField]
		private Transform textTransformRose;

        [SerializeField]
        private Transform textTransformVesper;

        /// <summary>
        /// Every serialized transform must be assigned in the inspector. Dereferencing an
        /// unassigned one throws before the later ones are hidden.
        /// </summary>
        void DisableAllTransforms()
        {
            textTransformAlice.gameObject.SetActive(false);
            textTransformDahlia.gameObject.SetActive(false);
            textTransformEvelyn.gameObject.SetActive(false);
            textTransformIvy.gameObject.SetActive(false);
            textTransformKatherine.gameObject.SetActive(false);
            textTransformPrison.gameObject.SetActive(false);
            textTransformRose.gameObject.SetActive(false);
            textTransformVesper.gameObject.SetActive(false);
        }

        public void Setup(MonsterScareType type)
        {
            // Clearing first means a type with no case leaves the board blank rather than keeping
            // the previous text.
            DisableAllTransforms();

            switch(type)
            {
                case MonsterScareType.Alice:
                    textTransformAlice.gameObject.SetActive(true);
                    return;

                case MonsterScareType.Dahlia:
                    textTransformDahlia.gameObject.SetActive(true);
                    return;

                case MonsterScareType.Evelyn:
                    textTransformEvelyn.gameObject.SetActive(true);
                    return;

                case MonsterScareType.Ivy:
                    textTransformIvy.gameObject.SetActive(true);
                    return;

                case MonsterScareType.Katherine:
                    textTransformKatherine.gameObject.SetActive(true);
                    return;

                case MonsterScareType.Vesper:
                    textTransformVesper.gameObject.SetActive(true);
                    return;

				// The None type shows the Rose text. No case here enables the Prison text, so
				// Setup only ever hides it.
				case MonsterScareType.None:
					textTransformRose.gameObject.SetActive(true);
                    return;
            }
        }
    }
}
