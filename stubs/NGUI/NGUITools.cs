// Stand-in for the NGUI plug-in's NGUITools: adding a prefab's copy under a parent, removing children, finding a component up the hierarchy.
using UnityEngine;

public static class NGUITools
{
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab);
        if (parent != null)
        {
            Transform t = go.transform;
            t.parent = parent.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }

    public static void DestroyChildren(Transform t)
    {
        while (t.childCount != 0)
        {
            Transform child = t.GetChild(0);
            child.parent = null;
            // NGUI uses DestroyImmediate outside play mode; this stub always calls Destroy.
            Object.Destroy(child.gameObject);
        }
    }

    public static T FindInParents<T>(GameObject go) where T : Component
    {
        for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
        {
            T component = t.GetComponent<T>();
            if (component != null)
                return component;
        }
        return null;
    }

    public static T FindInParents<T>(Transform t) where T : Component
    {
        return t != null ? FindInParents<T>(t.gameObject) : null;
    }
}
