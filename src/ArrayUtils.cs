/*
 * Formats int arrays and lists as bracketed, comma-separated text, giving "null" for null and "[]"
 * when empty.
 */
using System.Collections.Generic;
using System.Text;

public static class ArrayUtils
{
    // "[1, 2, 3]", or "null"
    public static string ToString(int[] array)
    {
        return array == null ? "null" : Join(array);
    }

    public static string ToString(List<int> list)
    {
        return list == null ? "null" : Join(list);
    }

    private static string Join(IEnumerable<int> items)
    {
        StringBuilder result = new StringBuilder("[");
        bool first = true;
        foreach (int item in items)
        {
            // The separator goes before every item but the first, so one item yields "[5]".
            if (!first) result.Append(", ");
            result.Append(item);
            first = false;
        }
        return result.Append("]").ToString();
    }
}
