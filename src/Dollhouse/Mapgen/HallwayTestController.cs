/*
 * Test harness: waits half a second after the scene starts, then runs Setup on the assigned
 * hallway with the assigned settings.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dollhouse.Mapgen
{
    public class HallwayTestController : MonoBehaviour
    {

        [SerializeField] HallwayModelController model;
        [SerializeField] MapNodeModelSettings settings;

        IEnumerator  Start()
        {
            yield return new WaitForSeconds(0.5f);
            model.Setup(settings);
        }

        void Update()
        {

        }
    }
}
