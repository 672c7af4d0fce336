/*
 * Adds Transform helpers: a recursive search by name, and an array holding the direct children in
 * sibling order.
 */
using UnityEngine;

public static class TransformExtensions {

	/// <summary>
	/// Depth-first search of every descendant, not only the direct children.
	/// </summary>
	public static Transform FindGrandChild(this Transform parent, string name) {
		foreach(Transform child in parent) {
			if(child.name == name)
				return child;
			// The search goes down into this child before trying the next sibling, so a deep match
			// under an earlier child wins over a shallow one later.
			Transform found = child.FindGrandChild(name);
			if(found != null)
				return found;
		}
		// Null when no descendant has the name, or when there are no children.
		return null;
	}

	public static Transform[] GetChildren(this Transform parent) {
		Transform[] children = new Transform[parent.childCount];
		for(int i = 0; i < children.Length; i++)
			children[i] = parent.GetChild(i);
		return children;
	}
}
