/*
 * Renders the main camera at a chosen resolution and saves it as a PNG, numbering files per scene.
 * Pressing Return calls Snap with ActiveWidth and ActiveHeight when both are nonzero, while the
 * folder-name overload is a coroutine that targets a subfolder of Path. Snapshot resizes the
 * screen, waits for frames, renders into a RenderTexture, reads it back and writes the file. With
 * Global set, the object survives scene loads, so its counters carry over.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using UnityEngine.SceneManagement;

namespace Universal.Imaging
{
    public class SnapShotTaker : MonoBehaviour
    {
        [HideInInspector]
        public string Path;
        public bool Global = false;
        public int ActiveWidth;
        public int ActiveHeight;

        /// <summary>
        /// Shot count per scene build index; it becomes the file-name suffix and grows after each
        /// save, so repeated shots of one scene at one size get new names.
        /// </summary>
        private Dictionary<int, int> _history = new Dictionary<int, int>();

        void Start()
        {
            if (Global) 
                DontDestroyOnLoad(gameObject);
        }

        public IEnumerator Snap(int w, int h, string folderName)
        {
            yield return Snapshot(w, h, this.Path + "/" + folderName);
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Return) && ActiveWidth != 0 && ActiveHeight != 0)
                Snap(ActiveWidth, ActiveHeight);
        }

        IEnumerator Snapshot(int resWidth, int resHeight, string targetPath)
        {
            yield return SetNewRes(resWidth, resHeight);
            //take snapshot of the scene
            Screen.SetResolution(resWidth, resHeight, false);

            yield return new WaitForEndOfFrame();

            Camera.main.ResetAspect();

            yield return new WaitForSeconds(0.5f);

            var renderTexture = new RenderTexture(resWidth, resHeight, 24);
            Camera.main.targetTexture = renderTexture;
            Camera.main.Render();
            RenderTexture.active = renderTexture;

            var snapshot = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);

            // Now record PNG
            snapshot.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
            snapshot.Apply();

            Camera.main.targetTexture = null;
            RenderTexture.active = null;

            Destroy(renderTexture);

            var bytes = snapshot.EncodeToPNG();
            Destroy(snapshot);
            if( !_history.ContainsKey(SceneManager.GetActiveScene().buildIndex))
                _history[SceneManager.GetActiveScene().buildIndex] = 0;
            // For scene "Menu" at 1080x1920 on the third shot, the file is
            // targetPath/Menu_1080_1920_2.png.
            var fileName = targetPath + "/" + SceneManager.GetActiveScene().name +"_"+ resWidth + "_" + resHeight + "_" + _history[SceneManager.GetActiveScene().buildIndex] + ".png";
            if (!Directory.Exists(targetPath))
            {
                Debug.Log("Trying to create : " + targetPath);
                Directory.CreateDirectory(targetPath);
            }

            _history[SceneManager.GetActiveScene().buildIndex]++;
            File.WriteAllBytes(fileName, bytes);
            Debug.Log("Saved to " + fileName);
            StartCoroutine(Unlock());
        }

        IEnumerator SetNewRes(int w, int h)
        {
            Screen.SetResolution(w, h, false);
            yield return new WaitForEndOfFrame();
            Camera.main.ResetAspect();
            yield return new WaitForEndOfFrame();
        }

        public void Snap(int w, int h)
        {
            var isPortrait = Screen.autorotateToPortrait || Screen.autorotateToPortraitUpsideDown
                || Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown;
            
            // Outside portrait the sizes are swapped, so Snap(1080, 1920) renders 1920 wide and
            // 1080 high.
            StartCoroutine(Snapshot(isPortrait? w: h, isPortrait? h : w, this.Path));
        }

        IEnumerator Unlock()
        {
            yield return new WaitForSeconds(1.0f);
        }
    }

}
