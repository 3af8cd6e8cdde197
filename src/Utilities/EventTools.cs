/*
 * Extension methods that call a delegate only when it is not null. Because the delegate arrives as
 * a parameter, the check and the call see the same value, even if the event field is cleared in
 * between; a null delegate is skipped without error.
 */
using System;

namespace MELROREN.Utilities
{
    /// <summary>
    /// Raises events and callbacks that may have no subscriber.
    /// </summary>
    public static class EventTools
    {
        public static void Fire(this Action action)
        {
            if (action != null)
                action();
        }

        public static void Fire<T>(this Action<T> action, T arg)
        {
            if (action != null)
                action(arg);
        }

        public static void Fire<T1, T2>(this Action<T1, T2> action, T1 arg1, T2 arg2)
        {
            if (action != null)
                action(arg1, arg2);
        }
    }
}
