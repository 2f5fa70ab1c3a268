using UnityEngine;
using System.Collections.Generic;

public static class ListExtensions {
	// Shuffle the list in-place using the Fisher-Yates method
	public static void Shuffle<T>(this List<T> list) {
		for (int i = 0, n = list.Count; i < n; i++) {
			// Unity's int Range excludes max, so the index falls in [i, n-1]; allowing i keeps
			// permutations uniform.
			int nextIdx = Random.Range(i, n);
			T tmp = list[nextIdx];
			list[nextIdx] = list[i];
			list[i] = tmp;
		}
	}
}
