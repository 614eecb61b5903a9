/*
 * Builds the visible character model for a networked AI figure once its character and skin ids
 * arrive through state callbacks. SetupDecoy instantiates the chosen model beside this object and
 * links its duplicated animator to the local one; the skin callback waits until that model exists
 * before applying the outfit's first texture.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dollhouse.AI
{
    public class SmartIK : Bolt.EntityBehaviour<IAIState>
    {
        private DollhouseAPI _api;
        private Animator _animator;
        private DuplicateAnimatorState dupper;
        /// <summary>
        /// Renderers moved from the ReflectionOnly layer to Player by SetupDecoy; cleared on each
        /// attach.
        /// </summary>
        List<Renderer> controllerReflectionOnly = new List<Renderer>();

        public override void Attached()
        {
            _api = Singleton<DollhouseAPI>.Instance;

            _animator = GetComponentInChildren<Animator>();

            controllerReflectionOnly.Clear();

            // Callbacks fire when the synced value changes, so the model is built when SetID's
            // delayed write lands rather than here.
            state.AddCallback("characterID", SetupDecoy);
            state.AddCallback("skinID", SetupSkin);
        }

        private void SetupDecoy()
        {
            // Skips the -1 placeholder written in SmartAIController.Attached.
            if (state.characterID < 0) return;

            PlayableCharacter character = _api.upgradeData.playableCharacters[state.characterID];
            GameObject model = character.modelPrefab;
            // Single player always uses the first character's model, whatever id arrives.
            if (_api.gameManager.IsSinglePlayer) model = _api.upgradeData.playableCharacters[0].modelPrefab;
            //Setup new instantiated object
            if (model != null)
            {
                // The model is parented to this object's parent at the parent's pose, so it
                // becomes a sibling, not a child.
                GameObject newCharacter = Instantiate(model, transform.parent.position, transform.parent.rotation);
                dupper = newCharacter.GetComponent<DuplicateAnimatorState>();
                newCharacter.transform.SetParent(transform.parent);
                if (dupper)
                {
                    // The duplicate follows the local animator, whose parameters SmartAIController
                    // drives.
                    dupper.targetAnimator = _animator;
                    dupper.dupplicatedAnimator.speed = 1;
                }

                //Setup player layers for industry semblance
                Renderer[] rends = dupper.GetComponentsInChildren<Renderer>();
                foreach (Renderer r in rends)
                {
                    // Only renderers on ReflectionOnly are moved to Player; others keep their
                    // layers.
                    if (r.gameObject.layer == LayerMask.NameToLayer("ReflectionOnly"))
                    {
                        r.gameObject.layer = LayerMask.NameToLayer("Player");
                        controllerReflectionOnly.Add(r);
                    }
                }
            }
            if (_api.gameManager.t_debug.isTesting)
            {
                Debug.Log("Decoy Setup Complete.", gameObject);
            }
        }

        private void SetupSkin()
        {
            StartCoroutine(DelayedSkinSetup());
        }

        private IEnumerator DelayedSkinSetup()
        {
            // Waits one frame at a time until SetupDecoy has set dupper, so the skin applies
            // whichever callback runs first.
            while(dupper == null)
            {
                yield return new WaitForEndOfFrame();
            }
            PlayableCharacter curCharacter = _api.upgradeData.playableCharacters[state.characterID];
            // Out-of-range skin ids, including negatives, leave the default texture in place.
            if (dupper && state.skinID >= 0 && state.skinID < curCharacter.outfits.Count)
            {
                Texture2D[] tex = curCharacter.outfits[state.skinID].outfit;
                if (tex.Length > 0) dupper.UseDefaultTexture(tex[0]);
            }
        }
    }
}
