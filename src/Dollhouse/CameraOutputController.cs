/*
 * Makes the camera render into the game renderer's output texture. Start assigns it after a
 * one-second wait, and Update re-assigns it whenever that texture changes while the camera is
 * enabled.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

namespace Dollhouse {
    public class CameraOutputController : MonoBehaviour{

        DollhouseAPI _api;
        Camera curCam;

		IEnumerator Start() {
			_api = Singleton<DollhouseAPI>.Instance;
			curCam = GetComponent<Camera>();
            yield return new WaitForSeconds(1f);
            curCam.targetTexture = _api.gameRenderer.renderOutputTexture;
        }

        void Update() {
            if (!curCam.enabled)
            {
                return;
            }

            if (curCam.targetTexture != _api.gameRenderer.renderOutputTexture)
            {
                curCam.targetTexture = _api.gameRenderer.renderOutputTexture;
            }
        }
    }
}
