/*
 * Helpers based on object names: tests that classify props by name, and scene lookups by name
 * through GameObject.Find.
 */
using UnityEngine;

public static class Names
{
    public static class Props
    {
        public static bool IsVase(string name)
        {
            return name.StartsWith("BigVase") || name.StartsWith("SmallVase");
        }

        public static bool IsSlime(string name)
        {
            return name.Contains("_Glue");
        }
    }

    public static GameObject FindGoOfName(string name)
    {
        return GameObject.Find(name);
    }

    public static T FindComponentOfName<T>(string name, bool required = false)
    {
        GameObject go = GameObject.Find(name);
        // A missing object gives the default value. The error is logged only when required is set,
        // and the empty result is returned either way.
        T component = go != null ? go.GetComponent<T>() : default(T);
        if (component == null && required)
        {
            Debug.LogError("Missing " + typeof(T).Name + " on an object named " + name);
        }
        return component;
    }
}
