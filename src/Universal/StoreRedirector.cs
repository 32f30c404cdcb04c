/*
 * Singleton that opens its StoreUrl, which can be changed in the inspector, with
 * Application.OpenURL.
 */
using UnityEngine;
using Universal.Patterns;

namespace Universal
{
    public class StoreRedirector : SingletonBehaviour<StoreRedirector>
    {
        public string StoreUrl = "market://details?id=com.example.treasurehunt";

        public void RedirectToStore()
        {
            Application.OpenURL(StoreUrl);
        }
    }
}
