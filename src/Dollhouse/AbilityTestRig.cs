using Bolt;
using Dollhouse.PlayerController;
using System.Collections;
using UnityEngine;

namespace Dollhouse
{
    public class AbilityTestRig : MonoBehaviour
    {
        [Header("Ability Test ID")]
        [SerializeField]
        int abilityID;
        [SerializeField]
        int characterID;

        [SerializeField]
        bool testAbility;

        [Header("Animator")]
        [SerializeField]
        Animator targetAnimator;
        private DollhouseAPI _api;
        DollhousePlayerActions playerActions;

        BoltEntity standInEntity;
        IEnumerator Start()
        {
            _api = Singleton<DollhouseAPI>.Instance;
            _api.gameState = GameState.InGame;
            playerActions = DollhousePlayerActions.CreateWithDefaultBindings();
            while (!BoltNetwork.IsRunning)
            {
                yield return new WaitForEndOfFrame();
            }

            standInEntity = BoltNetwork.Instantiate(BoltPrefabs.PlayerEntityStandIn);
            standInEntity.TakeControl();

            // Ability code that searches the entity's children for an Animator can then find this
            // one.
            targetAnimator.transform.SetParent(standInEntity.transform);
        }

        private void Update()
        {
            if (testAbility && BoltNetwork.IsRunning && playerActions.SightSwap.WasReleased)
            {
                Debug.Log("Testing AbilityID: " + abilityID + " , with characterID: " + characterID);
                _api.abilities.ExecuteEffect(standInEntity, abilityID, characterID);
            }

            if (playerActions.LookBackRight.WasReleased)
            {
                // With abilityID 1 the right input first steps characterID up to 12, then moves on
                // to ability 2; past 7 it wraps to 1.
                if (abilityID == 1 && characterID < 12)
                    characterID += 1;
                else if (abilityID < 7)
                    abilityID += 1;
                else
                    abilityID = 1;
            }
            if (playerActions.LookBackLeft.WasReleased)
            {
                // Mirrors the right input: at abilityID 1 with characterID 0 it wraps to 7, and
                // characterID is left where it was when leaving ability 1.
                if (abilityID == 1 && characterID > 0)
                    characterID -= 1;
                else if (abilityID > 1)
                    abilityID -= 1;
                else
                    abilityID = 7;

            }
        }

        private void OnGUI()
        {
            if (!testAbility)
                return;
            GUI.Box(new Rect(40, Screen.height / 2f, 200, 20), "AbilityID=" + abilityID);
            GUI.Box(new Rect(40, Screen.height / 2f + 30, 200, 20), "characterID=" + characterID);
        }
    }
}
