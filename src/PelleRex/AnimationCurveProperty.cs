/*
 * Samples a looping curve by accumulated time. timeLength sets the loop's length in seconds, and
 * the phase offset is optional.
 */
namespace PelleRex
{
    using System;
    using UnityEngine;

    [Serializable]
    public class AnimationCurveProperty
    {
        public float timeLength = 1f;
        public AnimationCurve flickerCurve;
        public bool randomStartTime;
        private float _startTime;
        private float _currentTime;

        public float EvaluateStep(float delta)
        {
            // Zero means not yet picked. The range starts above zero, so the pick happens only
            // once.
            if (_startTime == 0f && randomStartTime)
            {
                _startTime = UnityEngine.Random.Range(0.01f, 1f);
            }

            _currentTime += delta;
            return flickerCurve.Evaluate((_currentTime/timeLength + _startTime) % 1f);
        }
    }
}
