/*
 * Counts how many times each key was added, keeping only keys whose count is positive.
 */
using System.Collections.Generic;

namespace PeldeVia
{
	public class RefCounter<T>
	{
		private Dictionary<T, int> timelineRefCount = new Dictionary<T, int>();

		/// <summary>
		/// 増やす
		/// </summary>
		public void Add(T value)
		{
			if (timelineRefCount.ContainsKey(value))
			{
				timelineRefCount[value] += 1;
			}
			else
			{
				timelineRefCount.Add(value, 1);
			}
		}

		/// <summary>
		/// 減らす。0になり削除された場合はfalse
		/// </summary>
		public bool Remove(T value)
		{
			// A key never added throws KeyNotFoundException here. After two Adds, the first Remove
			// leaves 1 and returns true, and the second drops the key and returns false.
			timelineRefCount[value] -= 1;

			if (timelineRefCount[value] == 0)
			{
				timelineRefCount.Remove(value);
				return false;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// 取得
		/// </summary>
		public int this[T key]
		{
			get
			{
				// An absent key, including one dropped by Remove, reads as 0 instead of throwing.
				if (!timelineRefCount.ContainsKey(key))
				{
					return 0;
				}

				return timelineRefCount[key];
			}
		}
	}
}
