using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Dollhouse
{
    /// <summary>
    /// Door-number sign in the epilogue. One sign can be made to show 1313 and unlock an
    /// achievement when grabbed.
    /// </summary>
    public class RandomNumberHelper : MonoBehaviour 
    {
        TextMesh numberMesh;
        bool _isThirteen = false;
        public bool isThirteen { get { return _isThirteen; } }
        
        [SerializeField]
        [Range(0, 1300)]
        int min = 1300;

        [SerializeField]
        [Range(1350, 2100)]
        int max = 1399;

        IEnumerator Start()
        {
            numberMesh = GetComponentInChildren<TextMesh>();

            // Seeding with 1313 makes the loop run at least once and rerolls until the number is
            // anything but 1313. Range's int max is exclusive.
            int result = 1313;
            while ( result == 1313 )
            {
                result = UnityEngine.Random.Range(min, max);
                // Waiting between rolls delays the text by a frame, so the roll is only shown if
                // SetAsThirteen has not run in the meantime.
                yield return new WaitForEndOfFrame();
            }

            if ( !_isThirteen )
                numberMesh.text = result.ToString();
        }

        public void SetAsThirteen()
        {
            numberMesh.text = "1313";
            _isThirteen = true;

            // make it interactible so that the player can grab it
            if ( this.gameObject.layer != LayerMask.NameToLayer("Interactive") )
            {
                gameObject.AddComponent<BoxCollider>();
                gameObject.layer = LayerMask.NameToLayer("Interactive");

                Rigidbody rb = gameObject.AddComponent<Rigidbody>();
                // Kinematic keeps the sign from falling while still giving it a body the grab can
                // use.
                rb. isKinematic = true;
            }
        }

        public void Interact()
        {
            DollhouseAPI.Instance.statsManager.UnlockAchievement( AchievementType.ROOM_1313 );
        }   
    }
}
