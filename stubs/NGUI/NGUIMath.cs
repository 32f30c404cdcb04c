// Stand-in for the NGUI plug-in's NGUIMath: placing a UI object over a point of the world.
using UnityEngine;

public static class NGUIMath
{
    public static void OverlayPosition(Transform trans, Vector3 worldPos, Camera worldCam, Camera myCam)
    {
        trans.position = myCam.ScreenToWorldPoint(worldCam.WorldToScreenPoint(worldPos));
    }

    // The UI camera is the one with a UICamera, the world camera the main one.
    public static void OverlayPosition(Transform trans, Transform target)
    {
        UICamera ui = Object.FindObjectOfType<UICamera>();
        Camera myCam = ui != null ? ui.GetComponent<Camera>() : null;
        Camera worldCam = Camera.main;
        if (myCam != null && worldCam != null)
            OverlayPosition(trans, target.position, worldCam, myCam);
    }
}
