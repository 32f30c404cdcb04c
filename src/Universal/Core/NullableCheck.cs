/*
 * Lets an instance serve as a condition, true when it is not null.
 */
namespace Universal.Core
{
    public class NullableCheck
    {
        public static implicit operator bool(NullableCheck value)
        {
            return !ReferenceEquals(value, null);
        }
    }
}
