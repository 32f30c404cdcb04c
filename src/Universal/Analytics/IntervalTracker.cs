/*
 * Singleton component whose object, once awake, is kept across scene loads.
 */
using Universal.Patterns;

namespace Universal.Analytics
{
    public class IntervalTracker : SingletonBehaviour<IntervalTracker>
    {
        protected override void OnAwake()
        {
            MarkGlobal();
        }
    }
}
