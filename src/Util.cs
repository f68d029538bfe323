using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Project-wide helpers: string hashing, reading query rows, walking child objects and
/// converting between Unity, JSON and plugin vectors. It sits in the global namespace so that
/// every file reaches it, and its extension methods, without a using directive.
/// </summary>
public static class Util
{
	/// <summary>
	/// Plugin events, components and rotors are keyed by this hash, and the native core uses the
	/// same one: djb2 (start at 5381, multiply by 33 and add each char), the same as
	/// WeldetroStringUtil.Hash. A null string throws.
	/// </summary>
	public static int hashInt(string str)
	{
		return WeldetroStringUtil.Hash(str);
	}

	/// <summary>
	/// Extension form of hashInt, as in "MainRotor".Hash().
	/// </summary>
	public static int Hash(this string str)
	{
		return WeldetroStringUtil.Hash(str);
	}

	/// <summary>
	/// Value of the first field with this name in the row, or string.Empty when the row has no
	/// such field.
	/// </summary>
	public static string GetFieldValue(this weldetro.json.rows row, string name)
	{
		foreach (weldetro.json.field field in row.fieldPairs)
		{
			if (field.name == name)
				return field.value ?? string.Empty;
		}
		return string.Empty;
	}

	/// <summary>
	/// 0 when the field is missing or not an integer.
	/// </summary>
	public static int GetFieldValueAsInt(this weldetro.json.rows row, string name)
	{
		int value;
		int.TryParse(GetFieldValue(row, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
		return value;
	}

	/// <summary>
	/// 0 when the field is missing or not a number.
	/// </summary>
	public static float GetFieldValueAsFloat(this weldetro.json.rows row, string name)
	{
		float value;
		float.TryParse(GetFieldValue(row, name), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		return value;
	}

	/// <summary>
	/// "true" (any case) or a non-zero integer is true; anything else, a missing field too, is
	/// false.
	/// </summary>
	public static bool GetFieldValueAsBool(this weldetro.json.rows row, string name)
	{
		string text = GetFieldValue(row, name);
		bool value;
		if (bool.TryParse(text, out value))
			return value;
		int number;
		return int.TryParse(text, out number) && number != 0;
	}

	/// <summary>
	/// Direct children only, in transform order.
	/// </summary>
	public static List<GameObject> GetChildren(GameObject go)
	{
		List<GameObject> children = new List<GameObject>();
		foreach (Transform child in go.transform)
			children.Add(child.gameObject);
		return children;
	}

	/// <summary>
	/// Every descendant, depth first (a child comes before its own children), without go
	/// itself.
	/// </summary>
	public static List<GameObject> GetAllChildren(this GameObject go)
	{
		List<GameObject> children = new List<GameObject>();
		foreach (Transform child in go.transform)
		{
			children.Add(child.gameObject);
			children.AddRange(GetAllChildren(child.gameObject));
		}
		return children;
	}

	/// <summary>
	/// Direct child with this name, or null.
	/// </summary>
	public static GameObject GetChildByName(GameObject go, string name)
	{
		foreach (Transform child in go.transform)
		{
			if (child.name == name)
				return child.gameObject;
		}
		return null;
	}

	/// <summary>
	/// First descendant with this name, depth first, or null.
	/// </summary>
	public static GameObject FindChildByName(GameObject go, string name)
	{
		foreach (GameObject child in GetAllChildren(go))
		{
			if (child.name == name)
				return child;
		}
		return null;
	}

	/// <summary>
	/// Descendants whose name contains pattern.
	/// </summary>
	public static List<GameObject> FindGameObjectsByStringPattern(GameObject go, string pattern)
	{
		return GetAllChildren(go).FindAll(child => child.name.Contains(pattern));
	}

	/// <summary>
	/// Object.Destroy: the object goes at the end of the frame.
	/// </summary>
	public static void Destroy(UnityEngine.Object obj)
	{
		UnityEngine.Object.Destroy(obj);
	}

	/// <summary>
	/// Destroys the direct children (and so their subtrees) at the end of the frame.
	/// </summary>
	public static void DestroyAllChildren(GameObject go)
	{
		foreach (GameObject child in GetChildren(go))
			UnityEngine.Object.Destroy(child);
	}

	/// <summary>
	/// Turns off the renderers of every descendant; active states are left alone.
	/// </summary>
	public static void HideAllChildren(GameObject go)
	{
		foreach (GameObject child in GetAllChildren(go))
		{
			Renderer renderer = child.GetComponent<Renderer>();
			if (renderer)
				renderer.enabled = false;
		}
	}

	/// <summary>
	/// The object's own active flag (activeSelf).
	/// </summary>
	public static bool GetActive(this GameObject go)
	{
		return go.activeSelf;
	}

	public static void ActiveAllChildren(GameObject go)
	{
		foreach (GameObject child in GetAllChildren(go))
			child.SetActive(true);
	}

	public static void DeactiveAllChildren(GameObject go)
	{
		foreach (GameObject child in GetAllChildren(go))
			child.SetActive(false);
	}

	/// <summary>
	/// Sets the active state of the direct children of the scene object with this name; nothing
	/// happens when there is none.
	/// </summary>
	public static void SetGameObjectChildrenActive(string name, bool active)
	{
		GameObject go = GameObject.Find(name);
		if (go)
		{
			foreach (GameObject child in GetChildren(go))
				child.SetActive(active);
		}
	}

	/// <summary>
	/// Destroys every T on go and its descendants, inactive ones included.
	/// </summary>
	public static void RemoveComponentFromChildren<T>(GameObject go) where T : Component
	{
		foreach (T component in go.GetComponentsInChildren<T>(true))
			UnityEngine.Object.Destroy(component);
	}

	/// <summary>
	/// World bounds of all renderers on go and its descendants; a zero-size box at go's position
	/// when there are none.
	/// </summary>
	public static Bounds GetBounds(GameObject go)
	{
		Bounds bounds = new Bounds(go.transform.position, Vector3.zero);
		bool first = true;
		foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>())
		{
			if (first)
				bounds = renderer.bounds;
			else
				bounds.Encapsulate(renderer.bounds);
			first = false;
		}
		return bounds;
	}

	/// <summary>
	/// World box around the four corners of the rect.
	/// </summary>
	public static Bounds GetBounds(RectTransform rectTransform)
	{
		Rect rect = rectTransform.rect;
		Bounds bounds = new Bounds(rectTransform.TransformPoint(new Vector3(rect.xMin, rect.yMin, 0.0f)), Vector3.zero);
		bounds.Encapsulate(rectTransform.TransformPoint(new Vector3(rect.xMax, rect.yMin, 0.0f)));
		bounds.Encapsulate(rectTransform.TransformPoint(new Vector3(rect.xMin, rect.yMax, 0.0f)));
		bounds.Encapsulate(rectTransform.TransformPoint(new Vector3(rect.xMax, rect.yMax, 0.0f)));
		return bounds;
	}

	/// <summary>
	/// go's own mesh bounds carried through its transform into world space; a zero-size box at
	/// go's position when it has no mesh.
	/// </summary>
	public static Bounds GetBoundsWithTransforms(GameObject go)
	{
		Transform t = go.transform;
		MeshFilter meshFilter = go.GetComponent<MeshFilter>();
		if (!meshFilter || !meshFilter.sharedMesh)
			return new Bounds(t.position, Vector3.zero);

		Bounds local = meshFilter.sharedMesh.bounds;
		Bounds bounds = new Bounds(t.TransformPoint(local.min), Vector3.zero);
		for (int i = 0; i < 8; i++)
		{
			Vector3 corner = new Vector3(
				(i & 1) == 0 ? local.min.x : local.max.x,
				(i & 2) == 0 ? local.min.y : local.max.y,
				(i & 4) == 0 ? local.min.z : local.max.z);
			bounds.Encapsulate(t.TransformPoint(corner));
		}
		return bounds;
	}

	/// <summary>
	/// Scene graph of go: name, hash, visibility and transforms of each node, with its children.
	/// </summary>
	public static weldetro.json.scene_node_data GetSceneGraph(GameObject go)
	{
		return MakeNode(go, false);
	}

	/// <summary>
	/// Like GetSceneGraph, and each node with a MeshRenderer also lists its world bounds as a
	/// "MeshRenderer" object.
	/// </summary>
	public static weldetro.json.scene_node_data ToJsonStruct(GameObject go)
	{
		return MakeNode(go, true);
	}

	static weldetro.json.scene_node_data MakeNode(GameObject go, bool withObjects)
	{
		weldetro.json.scene_node_data node = new weldetro.json.scene_node_data();
		Transform t = go.transform;
		node.name = go.name;
		node.hashId = hashInt(go.name);
		node.isVisible = go.activeSelf;
		node.isInHierarchy = go.activeInHierarchy;
		Renderer renderer = go.GetComponent<Renderer>();
		node.isComponentVisible = renderer && renderer.enabled;

		node.localTransform.position = MakeJsonVec(t.localPosition);
		node.localTransform.orientation = MakeJsonVec(t.localRotation);
		node.localTransform.rotation = MakeJsonVec(t.localRotation.eulerAngles);
		node.localTransform.scale = MakeJsonVec(t.localScale);
		node.worldTransform.position = MakeJsonVec(t.position);
		node.worldTransform.orientation = MakeJsonVec(t.rotation);
		node.worldTransform.rotation = MakeJsonVec(t.rotation.eulerAngles);
		node.worldTransform.scale = MakeJsonVec(t.lossyScale);

		MeshRenderer meshRenderer = go.GetComponent<MeshRenderer>();
		if (withObjects && meshRenderer)
		{
			weldetro.json.movable_object_data movableObject = new weldetro.json.movable_object_data();
			movableObject.type = "MeshRenderer";
			Bounds bounds = meshRenderer.bounds;
			movableObject.minExtent = MakeJsonVec(bounds.min);
			movableObject.maxExtent = MakeJsonVec(bounds.max);
			movableObject.center = MakeJsonVec(bounds.center);
			movableObject.extent = MakeJsonVec(bounds.extents);
			node.objects.Add(movableObject);
		}

		foreach (GameObject child in GetChildren(go))
			node.children.Add(MakeNode(child, withObjects));
		return node;
	}

	/// <summary>
	/// w is 0, as for positions.
	/// </summary>
	public static weldetro.json.vec4 MakeJsonVec(Vector3 v)
	{
		return new weldetro.json.vec4(v.x, v.y, v.z, 0.0f);
	}

	public static weldetro.json.vec4 MakeJsonVec(Quaternion q)
	{
		return new weldetro.json.vec4(q.x, q.y, q.z, q.w);
	}

	/// <summary>
	/// Plain copy, w = 0; no axis is flipped.
	/// </summary>
	public static WeldetroVec MakeWeldetroVec(Vector3 v)
	{
		return new WeldetroVec(v.x, v.y, v.z, 0.0f);
	}

	public static WeldetroVec MakeWeldetroVec(Quaternion q)
	{
		return new WeldetroVec(q.x, q.y, q.z, q.w);
	}

	/// <summary>
	/// Parses "x{separator}y{separator}z" (invariant culture). Missing or unreadable parts are
	/// 0.
	/// </summary>
	public static Vector3 StringToVector3(string text, char separator)
	{
		string[] parts = text.Split(new char[] { separator }, StringSplitOptions.RemoveEmptyEntries);
		float[] values = new float[3];
		for (int i = 0; i < 3 && i < parts.Length; i++)
			float.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]);
		return new Vector3(values[0], values[1], values[2]);
	}

	/// <summary>
	/// True when a and b are no further apart than tolerance.
	/// </summary>
	public static bool IsEqualVector3(Vector3 a, Vector3 b, float tolerance = 0.0001f)
	{
		return Vector3.Distance(a, b) <= tolerance;
	}

	/// <summary>
	/// True when the angle between a and b is at most tolerance degrees.
	/// </summary>
	public static bool IsEqualRotation(Quaternion a, Quaternion b, float tolerance)
	{
		return Quaternion.Angle(a, b) <= tolerance;
	}

	/// <summary>
	/// Carries the rotation from rot0 (at time0) to rot1 (at time1) on to time, past time1 if
	/// time is later (spherical interpolation, not clamped).
	/// </summary>
	public static Quaternion extrapolate(double time0, Quaternion rot0, double time1, Quaternion rot1, float time)
	{
		return Quaternion.SlerpUnclamped(rot0, rot1, (float)((time - time0) / (time1 - time0)));
	}

	/// <summary>
	/// Wraps value into [min, max): one past the end comes back at min, one below min at
	/// max - 1.
	/// </summary>
	public static int Wrap(int value, int min, int max)
	{
		int range = max - min;
		int offset = (value - min) % range;
		return min + (offset < 0 ? offset + range : offset);
	}

	/// <summary>
	/// Wraps value into [min, max) with period max - min.
	/// </summary>
	public static float Wrap(float value, float min, float max)
	{
		float range = max - min;
		float offset = (value - min) % range;
		return min + (offset < 0.0f ? offset + range : offset);
	}

	/// <summary>
	/// True when text contains any of the candidates.
	/// </summary>
	public static bool Contains(string text, string[] candidates)
	{
		foreach (string candidate in candidates)
		{
			if (text.Contains(candidate))
				return true;
		}
		return false;
	}

	/// <summary>
	/// Extension forms of FBCollectionUtil.FindElement: true when list holds elem.
	/// </summary>
	public static bool FindElement<T>(this T[] list, T elem) where T : UnityEngine.Object
	{
		return PRIBETRO.FBCollectionUtil.FindElement(list, elem);
	}

	public static bool FindElement(this List<string> list, string elem)
	{
		return PRIBETRO.FBCollectionUtil.FindElement(list, elem);
	}

	/// <summary>
	/// Colour packed as 0xAARRGGBB.
	/// </summary>
	public static Color ToColor(int colour)
	{
		return new Color(((colour >> 16) & 0xFF) / 255.0f, ((colour >> 8) & 0xFF) / 255.0f, (colour & 0xFF) / 255.0f, ((colour >> 24) & 0xFF) / 255.0f);
	}

	/// <summary>
	/// Asset bundles are built per platform; the file extension names the platform.
	/// </summary>
	public static string GetBundleExtension()
	{
		if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
			return "osx";
		return "win";
	}

	/// <summary>
	/// The room player whose Photon ID, as a string, is id; null when there is none.
	/// </summary>
	public static PhotonPlayer GetPlayerById(string id)
	{
		foreach (PhotonPlayer player in PhotonNetwork.playerList)
		{
			if (player.ID.ToString() == id)
				return player;
		}
		return null;
	}
}
