/*
 * Formats a list as bracketed, comma-separated items, e.g. [1, 2, 3].
 */
using System.Collections.Generic;

public static class DebugLogUtils
{
    public static string ListToItemizedString<T>(List<T> list)
    {
        return "[" + string.Join(", ", list) + "]";
    }
}
