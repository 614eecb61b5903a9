/*
 * On start, turns a placeholder into either a pickup spot or a copy of its target group. When
 * allowed and the world height is strictly between 5 and 18, it asks the enclosing map node for a
 * seeded roll. On success it adds a PickupPlacementTargetController and removes only this
 * component; otherwise it clones the target at its own pose under the same parent.
 */
using UnityEngine;

namespace Dollhouse.Mapgen
{
    public class NestedGroupTargetController : MonoBehaviour
    {
        [SerializeField]
        private bool canReplaceWithPickup = false;

        public GroupModelController target;

        // Start is called before the first frame update
        void Start()
        {
            var mapNodeModel = GetComponentInParent<MapNodeModelController>();

            if (canReplaceWithPickup && this.transform.position.y > 5f && this.transform.position.y < 18f)
            {
                if (mapNodeModel.canReplaceWithPickup)
                {
                    gameObject.AddComponent<PickupPlacementTargetController>();
                    Destroy(this);
                    return;
                }
            }
            
           if(target != null){
               
                GameObject targetObject = null;
                targetObject = Instantiate(target.gameObject, transform.position, transform.rotation);
                targetObject.transform.SetParent(transform.parent);

                // The placeholder object is destroyed after a 0.1 second delay rather than
                // immediately.
                Destroy(gameObject, 0.1f);
                
            }
            else{
                Debug.LogError("Missing Reference to Nested Prefab. " , gameObject);
            }
            

            
        }
    }
}
