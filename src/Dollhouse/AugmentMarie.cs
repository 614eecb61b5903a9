/*
 * Keeps a trigger object on its parent entity each physics step and reveals or hides footprints it
 * touches for that entity's player. Setup must run before any trigger, because both handlers read
 * the parent entity and the game manager. The object switches itself off in single player.
 * Overhead obstacles only produce log messages.
 */
using UnityEngine;

namespace Dollhouse
{
    public class AugmentMarie : MonoBehaviour
    {
        DollhouseAPI _api;
        BoltEntity parentEntity;

        void Awake()
        {
            if(_api == null)
            {
                _api = Singleton<DollhouseAPI>.Instance;
            }
        }

        void FixedUpdate()
        {
            if (parentEntity)
                transform.position = parentEntity.transform.position;
        }

        public void Setup(BoltEntity pEntity)
        {
            parentEntity = pEntity;
            // Deactivating the object here stops its trigger callbacks from running in single
            // player.
            if (_api.gameManager.IsSinglePlayer)
                this.gameObject.SetActive(false);
        }

        void OnTriggerEnter(Collider other)
        {
            if (other.tag == "OverheadObstacle")
                Debug.Log("An overhead obstacle is now close by.", other);

            // If the API reference is not cached yet, re-runs Awake to fetch the singleton.
            if (!_api)
                Awake();

            if (_api.gameManager.IsSinglePlayer) { return; }    

            // Entering needs the loaded augment and local control of the parent entity, so only
            // the controlling side shows prints.
            if (!Helpers.LoadedAugment(parentEntity, PlayerUpgradeType.CharactersUpgrade, (int)CharactersAugments.F_MARIE_SEE) || !parentEntity.hasControl)
                return;

            if (other.gameObject.layer == LayerMask.NameToLayer("Footprints"))
            {
                Footprint fp = other.GetComponent<Footprint>();
                if (fp)
                    fp.ShowPrint(parentEntity);
            }
        }

        void OnTriggerExit(Collider other)
        {
            if (other.tag == "OverheadObstacle")
                Debug.Log("An overhead obstacle is no longer close by.", other);

            if (_api.gameManager.IsSinglePlayer) { return; }

            // Exit checks the augment but not control.
            if (!Helpers.LoadedAugment(parentEntity, PlayerUpgradeType.CharactersUpgrade, (int)CharactersAugments.F_MARIE_SEE))
                return;

            // The layer is resolved by name on every trigger. Objects without a Footprint
            // component are ignored.
            if (other.gameObject.layer == LayerMask.NameToLayer("Footprints"))
            {
                Footprint fp = other.GetComponent<Footprint>();
                if (fp)
                    fp.HidePrint(parentEntity);
            }
        }
    }
}
