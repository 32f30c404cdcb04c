// Stand-in for Unity's UnityEngine.Debug: writes to the console.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        public static TextWriter Output = Console.Out;

        public static void Log(object message) { Output.WriteLine(message); }

        public static void LogWarning(object message) { Output.WriteLine("Warning: " + message); }

        public static void LogError(object message) { Output.WriteLine("Error: " + message); }

        public static void LogException(Exception exception) { Output.WriteLine("Exception: " + exception); }

        /// <summary>
        /// Draws nothing here; Unity draws it in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }
}
