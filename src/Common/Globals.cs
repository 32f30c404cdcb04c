using UnityEngine;

namespace Common
{
    /// <summary>
    /// Holds scene-wide state as a singleton: a UI lock flag, the UI and world cameras, and
    /// ready-made yield instructions. These instructions can be reused by coroutines such as
    /// MatchController.Start instead of creating a new one for each wait.
    /// </summary>
    public class Globals : Universal.Patterns.SingletonBehaviour<Globals>
    {
		public bool UILocked;

        public UICamera UiCamera;
                
        public Camera WorldCamera;
        
        // Common WaitForSeconds statements
        public YieldInstruction NextFrameWaiter = new WaitForEndOfFrame();
		public YieldInstruction OneSecWaiter = new WaitForSeconds(1f);
		public YieldInstruction TwoSecWaiter = new WaitForSeconds(2f);
		public YieldInstruction HalfSecWaiter = new WaitForSeconds(0.5f);
		public YieldInstruction QuarterSecWaiter = new WaitForSeconds(0.25f);
		public YieldInstruction FixedUpdateWaiter = new WaitForFixedUpdate();
        public YieldInstruction ThreeSecondsWaiter = new WaitForSeconds(3f);
		
		/// <summary>
		/// Sorts every active camera: a camera with a UICamera component goes into UiCamera and any
		/// other camera into WorldCamera. When several cameras fit one slot, the last one found
		/// wins.
		/// </summary>
		public void Refresh()
		{
			Camera[] rootCameras = GameObject.FindObjectsOfType<Camera> ();
			foreach (Camera c in rootCameras) {
				UICamera uiCam = c.GetComponent<UICamera>();
				if (uiCam == null) {										
					WorldCamera = c;
					if (WorldCamera == null)
						UnityEngine.Debug.Log ("World Camera missed in scene.");
				} 
				else {					
					UiCamera = uiCam;
					if (UiCamera == null)
						UnityEngine.Debug.Log ("UiCamera missed in scene.");
				}			
			}
			UnityEngine.Debug.Log ("Common Globals refreshed...");
		}
    }
}
