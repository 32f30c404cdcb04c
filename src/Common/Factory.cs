/*
 * Loads assets from Resources and instantiates them. A missing asset makes these methods return
 * null. Each instance takes the asset's name, which drops the "(Clone)" suffix Unity adds.
 */
using System;
using UnityEngine;

namespace Common
{
	public static class Factory
	{
		public static T LoadAssetAtPath<T>(string path) where T : UnityEngine.Object
		{
			return Resources.Load<T>(path);
		}

        public static T CreateAssetAtPath<T>(string path) where T : UnityEngine.Object
        {
            T asset = LoadAssetAtPath<T>(path);
            if (asset != null)
            {
                T instance = UnityEngine.Object.Instantiate(asset);
                instance.name = asset.name;
                return instance;
            }
            return null;
        }

		public static GameObject CreateAssetAtPath(string path, Transform parent)
		{
			// Loading as a Transform means the path must name a prefab.
			Transform asset = Factory.CreateAssetAtPath<Transform>(path);
			if (asset != null)
			{
				// Setting the parent this way keeps the world position the instance spawned with.
				asset.transform.parent = parent;
				return asset.gameObject;
			}

			return null;
		}
	}
}
