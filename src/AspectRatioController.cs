/*
 * Letterboxes or pillarboxes the camera and its child cameras to a fixed aspect ratio, also in
 * edit mode. The shared viewport rect is recomputed only when the screen's height-to-width ratio
 * changes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class AspectRatioController : MonoBehaviour // Attached to players camera, used to maintain an aspect ratio
{
    Camera curCam;
    [SerializeField] Vector2 aspectRatio = new Vector2(21,9);
    float lastAspect = 1f;
    List<Camera> childCameras = new List<Camera>();

    void Start()
    {
        curCam = GetComponent<Camera>();
        // Child cameras are gathered once here, so cameras added later do not get the rect.
        childCameras = curCam.GetComponentsInChildren<Camera>().Where((cam) => cam != curCam).ToList();
    }
    void Update()
    {
        if (curCam)
        {
            DoAspectRatioKeeping();
        }
    }

    void DoAspectRatioKeeping()
    {
        float h = Screen.height;
        float w = Screen.width;
        float aspect = h / w;

        if (aspect == lastAspect)
            return;

        lastAspect = aspect;

        float aspectWanted = aspectRatio.y / aspectRatio.x;

        // Both ratios are height over width. With the default 21 by 9 on a 1920 by 1080 screen,
        // 0.5625 exceeds 0.4286, so scale is about 0.762 and bars of about 0.119 go at the top and
        // bottom.
        if (aspect > aspectWanted) {
            float scale = aspectWanted / aspect;
            float remainder = (1 - scale) / 2;

            Rect newRect = new Rect(0, remainder, 1, scale);
            curCam.rect = newRect;
            foreach(Camera cam in childCameras)
            {
                cam.rect = newRect;
            }
        }
        else {
            float scale = aspect / aspectWanted;
            float remainder = (1 - scale) / 2;

            Rect newRect = new Rect(remainder, 0, scale, 1);
            curCam.rect = newRect;
            foreach (Camera cam in childCameras)
            {
                cam.rect = newRect;
            }
        }
    }
}
