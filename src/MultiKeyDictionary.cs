using System.Collections.Generic;

public class MultiKeyDictionary<T1, T2, T3> : Dictionary<T1, Dictionary<T2, T3>>
{
    /// <summary>
    /// Reading a missing outer key adds and returns a new empty inner dictionary, so reads can grow
    /// the outer dictionary.
    /// </summary>
    public new Dictionary<T2, T3> this[T1 key]
    {
        get
        {
            if (!ContainsKey(key))
                Add(key, new Dictionary<T2, T3>());
            Dictionary<T2, T3> value;
            TryGetValue(key, out value);
            return value;
        }
    }

	/// <summary>
	/// Checks both levels without creating an inner dictionary when key1 is missing.
	/// </summary>
	public bool ContainsKey(T1 key1, T2 key2)
	{
		Dictionary<T2, T3> value;
		TryGetValue (key1, out value);
		if (value == null)
			return false;

		return value.ContainsKey (key2);
    }
}
