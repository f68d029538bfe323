// Stand-in for Odin Inspector's attributes (Sirenix.OdinInspector; inspector drawing is editor-only, not in this repository).
using System;

namespace Sirenix.OdinInspector
{
	/// <summary>
	/// Only Medium is defined here, while Odin's ButtonSizes also has Small, Large and Gigantic.
	/// </summary>
	public enum ButtonSizes
	{
		Medium = 22
	}

	public enum InlineEditorModes
	{
		GUIOnly,
		GUIAndPreview,
		SmallPreview,
		FullEditor
	}

	public enum InlineEditorObjectFieldModes
	{
		Boxed
	}

	[AttributeUsage(AttributeTargets.Method, Inherited = true)]
	public class ButtonAttribute : Attribute
	{
		public int ButtonHeight;

		public ButtonAttribute()
		{
		}

		public ButtonAttribute(ButtonSizes size)
		{
			ButtonHeight = (int)size;
		}
	}

	[AttributeUsage(AttributeTargets.All, Inherited = true)]
	public class ShowInInspectorAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.All, Inherited = true)]
	public class InlineEditorAttribute : Attribute
	{
		public InlineEditorModes InlineEditorMode;
		public InlineEditorObjectFieldModes ObjectFieldMode;

		public InlineEditorAttribute(InlineEditorModes inlineEditorMode = InlineEditorModes.GUIOnly, InlineEditorObjectFieldModes objectFieldMode = InlineEditorObjectFieldModes.Boxed)
		{
			InlineEditorMode = inlineEditorMode;
			ObjectFieldMode = objectFieldMode;
		}
	}

	[AttributeUsage(AttributeTargets.All, Inherited = true)]
	public class ColorPaletteAttribute : Attribute
	{
		public string PaletteName;

		public ColorPaletteAttribute(string paletteName)
		{
			PaletteName = paletteName;
		}
	}

	[AttributeUsage(AttributeTargets.All, Inherited = true)]
	public class GUIColorAttribute : Attribute
	{
		public float R;
		public float G;
		public float B;
		public float A;

		public GUIColorAttribute(float r, float g, float b, float a = 1f)
		{
			R = r;
			G = g;
			B = b;
			A = a;
		}
	}
}
