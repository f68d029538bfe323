/*
 * Declares an empty component that is marked to also run in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TestScript : MonoBehaviour { }
