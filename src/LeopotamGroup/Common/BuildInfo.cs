/*
 * One shared instance carrying a fixed app name and version string.
 */
namespace LeopotamGroup.Common
{
    public class BuildInfo
    {
        public static readonly BuildInfo Instance = new BuildInfo();

        public readonly string AppName = "Unity";
        public readonly string AppVersion = "1.0.0";
    }
}
