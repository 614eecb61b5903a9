/*
 * Each frame scales the attached Light's intensity by the curve value, advanced by frame time.
 */
namespace PelleRex
{
    using UnityEngine;

    public class flicker : MonoBehaviour
    {
        public AnimationCurveProperty flickerCurve;
        public float lightIntensity = 1f;

        private void Update()
        {
            GetComponent<Light>().intensity = lightIntensity * flickerCurve.EvaluateStep(Time.deltaTime);
        }
    }
}
