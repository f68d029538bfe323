/*
 * Static collection helpers: fill a list or array with one value, shuffle a list in place, and
 * test whether a list or array contains an element.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace PRIBETRO {
public class FBCollectionUtil : MonoBehaviour {
	static System.Random rng = new System.Random();
	
	public FBCollectionUtil() {		
		}

	public static void MemSet<T>(ref List<T> array, T val) {
		for (int i = 0; i < array.Count; i++) {
			array[i] = val;
		}
	}

	public static void MemSet<T>(ref T[] array, T val) {
		for (int i = 0; i < array.Length; i++) {
			array[i] = val;
		}
	}

	/// <summary>
	/// Fisher–Yates shuffle: n counts down from Count-1, and each slot swaps with a random index in
	/// 0..n taken from the one shared Random.
	/// </summary>
	public static void Shuffle<T>(ref List<T> list) {  
		int n = list.Count;  
		while (n > 1) {  
			n--;  
			int k = rng.Next(n + 1);  
			T value = list[k];  
			list[k] = list[n];  
			list[n] = value;  
		}
	}

	/// <summary>
	/// Uses string ==, so equal text matches even when the string instances differ.
	/// </summary>
	public static bool FindElement(List<string> list, string elem) {
		foreach(string e in list) {
			if (elem == e)
				return true;
		}

		return false;
	}


	public static bool FindElement<T>(List<T> list, T elem) where T : UnityEngine.Object {
		foreach(T e in list) {
			if (elem == e)
				return true;
		}

		return false;
	}

	public static bool FindElement<T>(T[] list, T elem) where T : UnityEngine.Object {
		foreach(T e in list) {
			if (elem == e)
				return true;
		}

		return false;
	}
} // end class

} // end namespace
