/*
 * Fades every child renderer in or out by animating its alpha-cutoff threshold and its color alpha
 * together, where 1 means hidden and 0.02 means shown. Hide and Show stop any running fade and
 * start a new one from the current value, eased by Mathfx.Hermite. curVal holds the level between
 * fades.
 */
using System.Collections;
using UnityEngine;

namespace Dollhouse
{
    public class SkinMeshFaderController : MonoBehaviour
    {
        private IEnumerator fadeIEnu;
        private float curVal;

        public void Hide(float duration = 0.25f)
        {
            // A zero or negative duration sets the value at once. The fade started afterwards then
            // skips its loop and finishes on the spot with the same value.
            if (duration <= 0)
            {
                SetImmediate(1);
            }
            if (fadeIEnu != null) StopCoroutine(fadeIEnu);
            fadeIEnu = fadeEffect(1, duration);
            StartCoroutine(fadeIEnu);
        }

        public void Show(float duration = 0.25f)
        {
            if (duration <= 0)
            {
                SetImmediate(0.02f);
            }
            if (fadeIEnu != null) StopCoroutine(fadeIEnu);
            fadeIEnu = fadeEffect(0.02f, duration);
            StartCoroutine(fadeIEnu);
        }

        private void SetImmediate(float val)
        {
            curVal = val;
            var rs = GetComponentsInChildren<Renderer>();
            foreach (var r in rs)
            {
                r.material.SetFloat("_Cutoff", curVal);
                var c = r.material.GetColor("_Color");
                // Alpha is the inverse of the cutoff: a cutoff of 1 gives alpha 0, and 0.02 gives
                // 0.98.
                c.a = 1 - curVal;
                r.material.SetColor("_Color", c);
            }

        }

        private IEnumerator fadeEffect(float target, float duration = 0.25f)
        {
            // Renderers are gathered once per fade, so children added during a fade are only
            // updated by the next one.
            var renderers = GetComponentsInChildren<Renderer>();
            var startTime = Time.time;
            var startVal = curVal;
            while (Time.time - startTime < duration)
            {
                // Progress runs from 0 toward 1 by elapsed game time. For example, 0.1 s into a
                // 0.25 s fade gives 0.4.
                var progress = (Time.time - startTime) / duration;
                curVal = Mathfx.Hermite(startVal, target, progress);
                foreach (var r in renderers)
                {
                    var c = r.material.GetColor("_Color");
                    c.a = 1 - curVal;
                    r.material.SetColor("_Color", c);
                    r.material.SetFloat("_Cutoff", curVal);
                }
                yield return new WaitForEndOfFrame();
            }
            // The target is written exactly after the loop, since the last step usually stops
            // short of 1.
            curVal = target;
            foreach (var r in renderers)
            {
                var c = r.material.GetColor("_Color");
                c.a = 1 - curVal;
                r.material.SetColor("_Color", c);
                r.material.SetFloat("_Cutoff", curVal);
            }
            fadeIEnu = null;
            yield break;
        }
    }
}
