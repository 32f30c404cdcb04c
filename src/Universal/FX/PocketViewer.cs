using UnityEngine;

namespace Universal.FX
{
    // The pocket of the shop: the coins earned since the last visit pop up on its label and fade out.
    public class PocketViewer : MonoBehaviour
    {
        public UILabel EarnedCoins;
        public float FadeTime = 2f;

        public void PlayNotificationEffect(int coins)
        {
            EarnedCoins.text = "+" + coins;
            EarnedCoins.alpha = 1f;
            EarnedCoins.gameObject.SetActive(true);
            TweenAlpha.Begin(EarnedCoins.gameObject, FadeTime, 0f);
        }
    }
}
