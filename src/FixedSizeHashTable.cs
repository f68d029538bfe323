/*
 * Stores one value per hashed slot and never compares keys, so keys that land in the same slot
 * share a single value and overwrite it; every accessor goes through GetArrayPosition.
 */
using UnityEngine;

public class FixedSizeHashTable<K, V>
{

	private readonly int size;
	private readonly V[] items;

	public FixedSizeHashTable(int size = 10000)
	{
		this.size = size;
		items = new V[size];
	}

	public V this[K key]
	{
		get {
			return GetValue(key);
		}
		set {
			SetValue(key, value);
		}
	}

	protected int GetArrayPosition(K key)
	{
		int position = key.GetHashCode() % size;
		return Mathf.Abs(position);
	}

	public V GetValue(K key)
	{
		int position = GetArrayPosition(key);
		return items[position];
	}

	/// <summary>
	/// Returns true in every case; an empty slot yields default(V).
	/// </summary>
	public bool TryGetValue(K key, out V value)
	{
		int position = GetArrayPosition(key);
		value = items[position];
		return true;
	}

	public void SetValue(K key, V value)
	{
		int position = GetArrayPosition(key);
		items[position] = value;
	}

	public void RemoveValue(K key)
	{
		int position = GetArrayPosition(key);
		items[position] = default(V);
	}

	/// <summary>
	/// Resets every slot to default(V); the array size stays fixed.
	/// </summary>
	public void Clear()
	{
		for (int i = 0; i < items.Length; i++)
		{
			items[i] = default(V);
		}
	}
}
