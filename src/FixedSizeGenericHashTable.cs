/*
 * Maps keys to values by separate chaining over a fixed slot count. Find, Add and Remove hash the
 * key to a slot, fetch that slot's lazily created list and scan or change it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public struct KeyValue<K, V>
{
	public K Key { get; set; }
	public V Value { get; set; }
}

public class FixedSizeGenericHashTable<K, V>
{

	private readonly int size;
	private readonly LinkedList<KeyValue<K, V>>[] items;

	public FixedSizeGenericHashTable(int size)
	{
		this.size = size;
		items = new LinkedList<KeyValue<K, V>>[size];
	}

	/// <summary>
	/// C# % keeps the dividend's sign, so Abs folds negative results into range: hash -13 with size
	/// 10 gives -3, then 3.
	/// </summary>
	protected int GetArrayPosition(K key)
	{
		int position = key.GetHashCode() % size;
		return Mathf.Abs(position);
	}

	public V Find(K key)
	{
		int position = GetArrayPosition(key);
		LinkedList<KeyValue<K, V>> linkedList = GetLinkedList(position);
		foreach (KeyValue<K, V> item in linkedList)
		{
			K itemKey = item.Key;
			if (itemKey.Equals(key))
			{
				return item.Value;
			}
		}
		return default(V);
	}

	/// <summary>
	/// Duplicate keys are appended, not replaced, so Find returns the value added earliest.
	/// </summary>
	public void Add(K key, V value)
	{
		int position = GetArrayPosition(key);
		LinkedList<KeyValue<K, V>> linkedList = GetLinkedList(position);
		KeyValue<K, V> item = new KeyValue<K, V>();
		item.Key = key;
		item.Value = value;
		linkedList.AddLast(item);
	}


	/// <summary>
	/// Keeps the last matching entry, then removes the first node equal to that whole key/value
	/// pair.
	/// </summary>
	public void Remove(K key)
	{
		int position = GetArrayPosition(key);
		LinkedList<KeyValue<K, V>> linkedList = GetLinkedList(position);
		bool found = false;
		KeyValue<K, V> kvp = default(KeyValue<K, V>);
		foreach (KeyValue<K, V> item in linkedList)
		{
			if (item.Key.Equals(key))
			{
				found = true;
				kvp = item;
			}
		}
		if (found) linkedList.Remove(kvp);
	}

	protected LinkedList<KeyValue<K, V>> GetLinkedList(int position)
	{
		LinkedList<KeyValue<K, V>> linkedList = items[position];
		if (linkedList == null)
		{
			linkedList = new LinkedList<KeyValue<K, V>>();
			items[position] = linkedList;
		}
		return linkedList;
	}
}
