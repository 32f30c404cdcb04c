/*
 * Scales a background to fill the perspective camera's view while keeping its bottom edge in
 * place, then follows the camera's x each frame.
 */
using UnityEngine;
using Universal.Core;
using Universal.Common;
using GamePlay;
using Object = UnityEngine.Object;
using Misc;

namespace BattleScene
{
    public class Background : Universal.Core.BaseBehaviour
    {
        Camera _camera;

        void Start()
        {
            this._camera = Camera.main;
            float oldBottom = transform.position.y - transform.localScale.y * 0.5f;
            ScreenUtils.FitToScreen_PerspectiveCamera(transform);
            // The fit changes localScale.y, so the new half-height is added to the saved bottom.
            this.CachedTransform.SetY(oldBottom + transform.localScale.y * 0.5f, true);
            this.gameObject.isStatic = true;
        }

        void Update()
        {
            this.CachedTransform.SetX(this._camera.transform.position.x, true);
        }
    }
}
