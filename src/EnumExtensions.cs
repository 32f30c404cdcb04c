/// <summary>
/// Parses a string into the enum T, ignoring case by default; Enum.Parse throws for unknown names,
/// for null, or when T is not an enum.
/// </summary>
public static class EnumExtensions
{
	public static T ToEnum<T>(this string value, bool ignoreCase = true)
	{
		return (T)System.Enum.Parse(typeof(T), value, ignoreCase);
	}
}
