// Stand-in for Battlehub Runtime Editor's editor windows and component-editor API (Battlehub.RTEditor); the editor UI is not in this repository.
using System;
using System.Reflection;
using UnityEngine;

namespace Battlehub.RTEditor
{
	public class RuntimeEditor : MonoBehaviour
	{
		public static RuntimeEditor Instance { get; private set; }

		// Whether the runtime editor is switched on.
		public bool IsOn { get; set; }

		private void Awake()
		{
			Instance = this;
		}

		private void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
		}
	}

	public class HierarchyWindow : MonoBehaviour
	{
	}

	public class InspectorWindow : MonoBehaviour
	{
	}

	// The inspector's editor of one component.
	public class ComponentEditor : MonoBehaviour
	{
		public Component Component { get; set; }

		// Rebuilds the rows of property editors; there is no editor UI here to rebuild.
		public void BuildEditor()
		{
		}
	}

	// Tells the inspector which properties of a component type to show.
	public interface IComponentDescriptor
	{
		string DisplayName { get; }
		Type ComponentType { get; }
		Type GizmoType { get; }
		object CreateConverter(ComponentEditor editor);
		PropertyDescriptor[] GetProperties(ComponentEditor editor, object converter);
	}

	public delegate void PropertyEditorCallback();

	// One inspector row: its label, the object it edits and the member it shows.
	public class PropertyDescriptor
	{
		public string Label;
		public object Target;
		public MemberInfo MemberInfo;
		public MemberInfo ComponentMemberInfo;
		public PropertyEditorCallback ValueChangedCallback;

		public PropertyDescriptor(string label, object target, MemberInfo memberInfo, MemberInfo componentMemberInfo, PropertyEditorCallback valueChangedCallback = null)
		{
			Label = label;
			Target = target;
			MemberInfo = memberInfo;
			ComponentMemberInfo = componentMemberInfo;
			ValueChangedCallback = valueChangedCallback;
		}
	}
}
