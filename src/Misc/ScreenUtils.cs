/*
 * Scales a transform so its x and y span the main camera's view at the transform's distance along
 * the camera's forward axis.
 */
using UnityEngine;

namespace Misc
{
    public static class ScreenUtils
    {
        public static void FitToScreen_PerspectiveCamera(Transform transform)
        {
            Camera camera = Camera.main;
            float distance = Vector3.Dot(transform.position - camera.transform.position, camera.transform.forward);
            // The visible height is 2·d·tan(fov/2). For example, d = 10 with a 60° field of view
            // gives about 11.55, and the width is that height times the aspect.
            float height = 2f * distance * Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            transform.localScale = new Vector3(height * camera.aspect, height, transform.localScale.z);
        }
    }
}
