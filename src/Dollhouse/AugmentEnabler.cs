/*
 * Serves as the access point to the augment tuning components. On Start it registers itself on the
 * DollhouseAPI singleton as augments, then looks up each augment component on this object or its
 * children. Other code can then read the tuning values through _api.augments.
 */
using UnityEngine;

namespace Dollhouse
{
    public class AugmentEnabler : MonoBehaviour
    {
        protected DollhouseAPI _api;

        [HideInInspector] public AugmentsKeys keys;
        [HideInInspector] public AugmentsChalks chalks;
        [HideInInspector] public AugmentsBottles bottles;
        [HideInInspector] public AugmentsWardrobe wardrobe;
        [HideInInspector] public AugmentsSpecial special;
        [HideInInspector] public AugmentsCharges charges;
        [HideInInspector] public AugmentsCharacters characters;

        private void Start()
        {
            // Registration comes before the lookups, but both happen in this Start, so anything
            // reading _api.augments earlier finds it unset.
            _api = Singleton<DollhouseAPI>.Instance;

            // register self incase other classes needs to acess
            _api.augments = this;
            
            // grab references
            keys = GetComponentInChildren<AugmentsKeys>();
            // GetComponentInChildren searches this object and then its children, returning the
            // first match or null, so a missing component leaves its field null.
            chalks = GetComponentInChildren<AugmentsChalks>();
            charges = GetComponentInChildren<AugmentsCharges>();
            bottles = GetComponentInChildren<AugmentsBottles>();
            wardrobe = GetComponentInChildren<AugmentsWardrobe>();
            special = GetComponentInChildren<AugmentsSpecial>();
            characters = GetComponentInChildren<AugmentsCharacters>();
        }
    }
}
