using System;
using System.Collections.Generic;
using System.IO;
using colorpicker;
using Elnonia.EmojiAssist;
using Elnonia.EmojiAssist.TTF;
using Jallator.UIWidgets;
using NorvoLor.LAM;
using UnityEngine;
using UnityEngine.UI;
using weldetro;
using Xunit;
using PickerScale = colorpicker.ScaleMode;

namespace Weldetro.Tests
{
	// Jobs 47, 50, 51, 53: colour picker, emoji font tables, lattice noise and terrain tools, tooltips.
	public class LibraryTests2
	{
		// ---- 47: colour picker

		[Fact]
		public void ColourPickerHandsBackTheTypedColourOnOk()
		{
			FrameLoop.Reset();
			var p = Picker();
			FrameLoop.Step();
			Assert.False(p.gameObject.activeSelf);
			Color picked = Color.clear;
			bool cancelled = false;
			p.PickColor(c => picked = c, () => cancelled = true);
			Assert.True(p.gameObject.activeSelf);
			Assert.Equal("255", p.InputBlue.GetComponent<InputField>().text);
			Edit(p.InputHex, "336699");
			Click(p.OkButton);
			AssertColour(new Color(0.2f, 0.4f, 0.6f, 1f), picked);
			Click(p.CancelButton);
			Assert.True(cancelled);
		}

		// Typed values are floored in 0-255 mode only; the alpha of the default colour and of a typed hex colour is
		// kept, and typing a channel (RGB or HSV) leaves it as it is.
		[Fact]
		public void ColourPickerFloorsOnly0To255InputAndKeepsTheColourAndAlpha()
		{
			FrameLoop.Reset();
			var p = Picker();
			FrameLoop.Step();
			Color picked = Color.clear;
			p.DefaultColor = new Color(0f, 0f, 1f, 0.5f);
			p.PickColor(c => picked = c);
			Edit(p.InputRed, "200.7");
			Assert.Equal("200", p.InputRed.GetComponent<InputField>().text);
			p.SetPrimaryAxis("H");
			Edit(p.InputBlue, "not a number");
			Edit(p.InputHex, "12345");
			Click(p.OkButton);
			AssertColour(new Color(200 / 255f, 0f, 0f, 0.5f), picked);
			p.SwitchMode();
			Assert.Equal("0 - 255", p.ModeText.GetComponent<Text>().text);
			Assert.Equal("0.7843", p.InputRed.GetComponent<InputField>().text);

			Edit(p.InputHex, "FF000080");
			Edit(p.InputBlue, "0.6");
			Edit(p.InputValue, "0.5");
			Click(p.OkButton);
			AssertColour(new Color(0.5f, 0f, 0.3f, 128 / 255f), picked);
		}

		static vc3ColorPicker Picker()
		{
			var p = new GameObject("picker").AddComponent<vc3ColorPicker>();
			p.DefaultColor = Color.blue;
			p.Mode = PickerScale.ZeroTo255;
			p.Axis1 = Ui<Image>("axis1");
			p.Axis2 = Ui<Image>("axis2");
			p.Axis3 = Ui<Image>("axis3");
			p.Axis1Knob = Ui<RectTransform>("knob1");
			p.Axis2Knob = Ui<RectTransform>("knob2");
			p.Axis3Knob = Ui<RectTransform>("knob3");
			p.CurrentColour = Ui<Image>("current");
			p.InputRed = Ui<InputField>("r");
			p.InputGreen = Ui<InputField>("g");
			p.InputBlue = Ui<InputField>("b");
			p.InputHue = Ui<InputField>("h");
			p.InputSaturation = Ui<InputField>("s");
			p.InputValue = Ui<InputField>("v");
			p.InputHex = Ui<InputField>("hex");
			p.InputAlpha = Ui<InputField>("alpha");
			p.ModeText = Ui<Text>("mode text");
			p.OkButton = Ui<Button>("ok");
			p.CancelButton = Ui<Button>("cancel");
			p.Axis3Container = Ui<RectTransform>("axis3 box");
			p.InputHexContainer = Ui<RectTransform>("hex box");
			p.InputAlphaContainer = Ui<RectTransform>("alpha box");
			p.ModeButton = Ui<RectTransform>("mode");
			p.ExtendedPanel = Ui<RectTransform>("extended");
			return p;
		}

		static GameObject Ui<T>(string name) where T : Component
		{
			var go = new GameObject(name);
			go.AddComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
			if (typeof(T) != typeof(RectTransform))
				go.AddComponent<T>();
			return go;
		}

		static void Edit(GameObject field, string text)
		{
			var input = field.GetComponent<InputField>();
			input.text = text;
			input.onEndEdit.Invoke(text);
		}

		static void Click(GameObject button)
		{
			button.GetComponent<Button>().onClick.Invoke();
		}

		static void AssertColour(Color expected, Color actual)
		{
			Assert.Equal(expected.r, actual.r, 3);
			Assert.Equal(expected.g, actual.g, 3);
			Assert.Equal(expected.b, actual.b, 3);
			Assert.Equal(expected.a, actual.a, 3);
		}

		// ---- 50: emoji font tables

		[Fact]
		public void EmojiGlyphComesFromTheLargestSbixStrike()
		{
			var small = new Texture2D(1, 1).EncodeToPNG();
			var large = new Texture2D(3, 2).EncodeToPNG();
			string path = FontFile(Glyph("png ", small), Glyph("png ", large));
			string emoji = char.ConvertFromUtf32(0x1F600);
			var texture = CustomEmojiPack.GetGlyphForChar(emoji, path);
			Assert.Equal(3, texture.width);
			Assert.Equal(2, texture.height);
			Assert.Same(texture, CustomEmojiPack.GetGlyphForChar(emoji, path));
			var font = CustomEmojiPack.font;
			Assert.Equal(small, font.sbix.GetBytes(font.reader, 1));
		}

		[Fact]
		public void SbixFallsBackPastAStrikeWithoutTheGlyphAndRefusesOtherImageTypes()
		{
			string path = FontFile(Glyph("png ", 1, 2, 3), null);
			var font = TTFFont.Read(path);
			Assert.Equal(1, font.charMap.Lookup(new CodePoint(0x1F600)));
			Assert.Equal(new byte[] { 1, 2, 3 }, font.sbix.GetBytes(font.reader, 1, true));
			font.reader.Close();
			File.Delete(path);

			path = FontFile(Glyph("jpg ", 9));
			font = TTFFont.Read(path);
			var e = Assert.Throws<Exception>(() => font.sbix.GetBytes(font.reader, 1));
			Assert.Contains("jpg", e.Message);
			font.reader.Close();
			File.Delete(path);
		}

		// One sbix glyph record: origin 0,0, the graphic type tag, the image bytes.
		static byte[] Glyph(string tag, params byte[] image)
		{
			var g = new List<byte> { 0, 0, 0, 0 };
			foreach (char c in tag)
				g.Add((byte)c);
			g.AddRange(image);
			return g.ToArray();
		}

		// A TrueType file (maxp, cmap, sbix) of two glyphs, U+1F600 on glyph 1; one sbix strike per record given for
		// glyph 1 (null: none in that strike). Returns the path of a temporary file.
		static string FontFile(params byte[][] glyph1)
		{
			var maxp = new List<byte>();
			U32(maxp, 0x5000);
			U16(maxp, 2);
			var cmap = new List<byte>();
			U16(cmap, 0, 1, 3, 10);
			U32(cmap, 12);
			U16(cmap, 12, 0);
			U32(cmap, 28, 0, 1, 0x1F600, 0x1F600, 1);
			var sbix = new List<byte>();
			U16(sbix, 1, 1);
			U32(sbix, glyph1.Length);
			var strikes = new List<byte>();
			foreach (var g in glyph1)
			{
				U32(sbix, 8 + 4 * glyph1.Length + strikes.Count);
				int length = g == null ? 0 : g.Length;
				U16(strikes, 40, 72);
				U32(strikes, 16, 16, 16 + length);
				if (g != null)
					strikes.AddRange(g);
			}
			sbix.AddRange(strikes);

			var file = new List<byte>();
			U32(file, 0x00010000);
			U16(file, 3, 0, 0, 0);
			int offset = 12 + 3 * 16;
			foreach (var (tag, table) in new[] { ("maxp", maxp), ("cmap", cmap), ("sbix", sbix) })
			{
				foreach (char c in tag)
					file.Add((byte)c);
				U32(file, 0, offset, table.Count);
				offset += table.Count;
			}
			file.AddRange(maxp);
			file.AddRange(cmap);
			file.AddRange(sbix);
			string path = Path.Combine(Path.GetTempPath(), "emoji-" + Guid.NewGuid().ToString("N") + ".ttf");
			File.WriteAllBytes(path, file.ToArray());
			return path;
		}

		static void U16(List<byte> b, params int[] values)
		{
			foreach (int v in values)
			{
				b.Add((byte)(v >> 8));
				b.Add((byte)v);
			}
		}

		static void U32(List<byte> b, params long[] values)
		{
			foreach (long v in values)
			{
				U16(b, (int)(v >> 16) & 0xFFFF, (int)v & 0xFFFF);
			}
		}

		// ---- 51: lattice noise and terrain tools

		[Fact]
		public void TerrainToolSetsLayersAndMaterialFromItsDefinitions()
		{
			FrameLoop.Reset();
			var terrain = new GameObject("terrain").AddComponent<Terrain>();
			terrain.terrainData = new TerrainData { size = new Vector3(100, 600, 100) };
			var tool = terrain.gameObject.AddComponent<LAMTerrainTool>();
			tool.Shader = LAMTerrainTool.ShaderType.DisplacementWith3Layers;
			tool.Layers = new[]
			{
				new LAMTerrainTool.LayerDefinition { UseTriplanarProjection = true },
				new LAMTerrainTool.LayerDefinition { UseAuto = false }
			};
			FrameLoop.Step();
			Assert.Single(terrain.terrainData.splatPrototypes);
			tool.ApplyMaterialProperties();
			var splats = terrain.terrainData.splatPrototypes;
			Assert.Equal(3, splats.Length);
			Assert.Same(LAMTerrainTool.GetGrayTexture(), splats[1].texture);
			var mat = terrain.materialTemplate;
			Assert.Equal(Terrain.MaterialType.Custom, terrain.materialType);
			Assert.Equal("LAM/Terrain/L3_Displacement", mat.shader.name);
			Assert.Equal(0.025f, mat.GetFloat("_L1Scale"), 5);
			Assert.Equal(0.01f, mat.GetFloat("_L1NoiseScale"), 5);
			Assert.Equal(-30f, mat.GetFloat("_L1AngleMin"));
			Assert.Equal(-1f, mat.GetFloat("_L2AngleMin"));
			Assert.Equal(0.1f, mat.GetFloat("_L2MixAmount"), 5);
		}

		[Fact]
		public void OnlyAdditiveTerrainShadersKeepHandPaintedSplatLayers()
		{
			FrameLoop.Reset();
			var terrain = new GameObject("terrain").AddComponent<Terrain>();
			terrain.terrainData = new TerrainData();
			var painted = new SplatPrototype[5];
			for (int i = 0; i < painted.Length; i++)
				painted[i] = new SplatPrototype();
			terrain.terrainData.splatPrototypes = painted;
			var tool = terrain.gameObject.AddComponent<LAMTerrainTool>();
			tool.Shader = LAMTerrainTool.ShaderType.AdditiveWith3AutoLayers;
			tool.Layers = new[] { new LAMTerrainTool.LayerDefinition() };
			FrameLoop.Step();
			var splats = terrain.terrainData.splatPrototypes;
			Assert.Equal(5, splats.Length);
			Assert.NotSame(painted[1], splats[1]);
			Assert.Same(painted[4], splats[4]);

			tool.Shader = LAMTerrainTool.ShaderType.DisplacementWith3Layers;
			tool.EnsureLayerCount();
			Assert.Equal(2, terrain.terrainData.splatPrototypes.Length);
		}

		[Fact]
		public void LatticeNoiseIsRepeatableAndStaysInRange()
		{
			bool seedsDiffer = false;
			foreach (int seed in new[] { 0, 12345, -7 })
			{
				var noise = new LatticeNoise(seed);
				for (int x = -40; x <= 40; x++)
				{
					for (int y = -40; y <= 40; y++)
					{
						float v = noise.GetValue(x, y);
						Assert.True(v > -1f && v <= 1f);
						Assert.Equal(v, new LatticeNoise(seed).GetValue(x, y));
						Assert.Equal((1f + v) * 0.5f, noise.GetValue01(x, y));
						seedsDiffer |= v != new LatticeNoise(seed + 1).GetValue(x, y);
					}
				}
			}
			Assert.True(seedsDiffer);
		}

		// ---- 53: tooltips

		[Fact]
		public void TooltipShowsAfterThreeSecondsAtRestAndIsReleasedOnDisable()
		{
			FrameLoop.Reset();
			Time.captureDeltaTime = 1f / 60f;
			var tip = Tooltips();
			var trigger = Trigger("throttle", Vector3.zero);
			Assert.True(Booted.RunUntil(() => tip.referenceCount == 1, 400));
			Assert.True(Time.time > 3f);
			Assert.True(tip.gameObject.activeSelf);
			FrameLoop.Step();
			Assert.Equal(1, tip.referenceCount);
			trigger.enabled = false;
			Assert.Equal(0, tip.referenceCount);
		}

		[Fact]
		public void TooltipTriggerStaysQuietWithoutATooltipOrAwayFromThePointer()
		{
			FrameLoop.Reset();
			Time.captureDeltaTime = 1f / 60f;
			var ui = new GameObject("ui").AddComponent<UIManager>();
			ui.enabled = false;
			var lone = Trigger("lone", Vector3.zero);
			FrameLoop.Step();
			Assert.False(lone.enabled);

			var tip = new GameObject("tip").AddComponent<Tooltip>();
			ui.tooltip = tip;
			Trigger("away", new Vector3(500, 0, 0));
			FrameLoop.Run(300);
			Assert.Equal(0, tip.referenceCount);
		}

		static Tooltip Tooltips()
		{
			var ui = new GameObject("ui").AddComponent<UIManager>();
			ui.enabled = false;
			ui.tooltip = new GameObject("tip").AddComponent<Tooltip>();
			return ui.tooltip;
		}

		// A 100 x 40 control at the given screen position; the pointer stand-in rests at 0,0.
		static TooltipTrigger Trigger(string text, Vector3 position)
		{
			var go = new GameObject(text);
			var rect = go.AddComponent<RectTransform>();
			rect.sizeDelta = new Vector2(100, 40);
			rect.position = position;
			var trigger = go.AddComponent<TooltipTrigger>();
			trigger.tooltip = text;
			return trigger;
		}
	}
}
