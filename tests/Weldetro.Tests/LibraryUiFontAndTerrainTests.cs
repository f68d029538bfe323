/*
 * Tests the colour picker through the booted scene editor, emoji lookup from a TrueType file built
 * byte by byte, the lattice noise, the terrain tool's splat layers and material, and tooltip
 * timing. FontFile writes maxp, cmap and sbix tables to a temporary file, using Glyph for each
 * record and U16/U32 for big-endian numbers; each font test reads that file back and deletes it.
 * Tests that run frames reset the frame loop first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Elnonia.EmojiAssist;
using Elnonia.EmojiAssist.TTF;
using Jallator.UIWidgets;
using NorvoLor.LAM;
using UnityEngine;
using UnityEngine.UI;
using weldetro;
using Xunit;

namespace Weldetro.Tests
{
	// Colour picker, emoji font tables, lattice noise and terrain tools, tooltips.
	public class LibraryUiFontAndTerrainTests
	{
		// ---- colour picker

		// The scene editor's water panel opens the colour picker dialog at its default colour (white); values typed as
		// the picker shows them (0-1) make the colour, which OK hands to the panel's swatch. Opened again, Cancel hands
		// back none.
		[Fact]
		public void ColourPickerHandsBackTheTypedColourOnOk()
		{
			try
			{
				FrameLoop.Reset();
				Assert.NotNull(Booted.app);
				Booted.NewCustomScene();
				SceneEditorManagerGUI gui = UIManager.instance.sceneEditorManagerGUI;
				Assert.True(Booted.RunUntil(() => gui.dialog.visible, 60));
				Booted.Click(gui, "EditPanel/EditorButtons/Water");
				FrameLoop.Step();
				Image swatch = gui.transform.Find("PanelsGo/Water/Colour").GetComponent<Image>();
				UIDialog picker = UIManager.instance.colourPicker;
				// Hue 0.5 is cyan, saturation 1 zeroes the smallest channel and value 0.5 caps the
				// largest, so OK gives (0, 0.5, 0.5). The second pass types only a value and then
				// cancels, so the swatch must keep that colour.
				foreach (var (typed, button) in new[] { ("0.5 1 0.5", "Ok"), ("0.5", "Cancel") })
				{
					Booted.Click(gui, "PanelsGo/Water/Colour");
					Assert.True(Booted.RunUntil(() => picker.dialog.visible, 60));
					FrameLoop.Step(); // shown, before the user types
					// Both openings show white, 1.0000 in blue, rather than the swatch's colour.
					Assert.Equal("1.0000", Typed(picker, "Blue").text);
					string[] values = typed.Split(' ');
					for (int i = 0; i < values.Length; i++)
					{
						InputField input = Typed(picker, new[] { "Value", "Saturation", "Hue" }[i]);
						input.ActivateInputField();
						input.text = values[i];
						input.DeactivateInputField();
					}
					Booted.Click(picker, "Picker/" + button);
					Assert.False(picker.dialog.visible);
					AssertColour(new Color(0f, 0.5f, 0.5f, 1f), swatch.color);
				}
			}
			finally
			{
				FrameLoop.Reset();
			}
		}

		static InputField Typed(UIDialog picker, string field) => picker.transform.Find("Picker/" + field).GetComponent<InputField>();

		static void AssertColour(Color expected, Color actual)
		{
			Assert.Equal(expected.r, actual.r, 3);
			Assert.Equal(expected.g, actual.g, 3);
			Assert.Equal(expected.b, actual.b, 3);
			Assert.Equal(expected.a, actual.a, 3);
		}

		// ---- emoji font tables

		[Fact]
		public void EmojiGlyphComesFromTheLargestSbixStrike()
		{
			var small = new Texture2D(1, 1).EncodeToPNG();
			var large = new Texture2D(3, 2).EncodeToPNG();
			// Both strikes share the header values 40 and 72, so they differ only in order and
			// image size: 1 x 1 first, 3 x 2 second.
			string path = FontFile(Glyph("png ", small), Glyph("png ", large));
			string emoji = char.ConvertFromUtf32(0x1F600);
			var texture = CustomEmojiPack.GetGlyphForChar(emoji, path);
			// The glyph comes from the second strike, and a second call returns the same texture
			// object. GetBytes without the flag reads the first strike's bytes.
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
			// With the flag set, the empty glyph 1 record in the second strike does not end the
			// lookup; the first strike's bytes come back instead.
			Assert.Equal(new byte[] { 1, 2, 3 }, font.sbix.GetBytes(font.reader, 1, true));
			font.reader.Close();
			File.Delete(path);

			path = FontFile(Glyph("jpg ", 9));
			font = TTFFont.Read(path);
			// A glyph record tagged jpg is refused with an exception whose message names the type.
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
			// cmap has one encoding record (platform 3, encoding 10) that points 12 bytes in to a
			// format 12 subtable. Its length is 28, a 16-byte header plus 12 bytes per group, and
			// its single group maps U+1F600 to glyph 1.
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
				// Strike offsets count from the table start and skip the 8-byte header and the
				// 4n-byte offset array, so with two strikes the first strike sits at 16.
				U32(sbix, 8 + 4 * glyph1.Length + strikes.Count);
				int length = g == null ? 0 : g.Length;
				// Each strike holds ppem 40, ppi 72 and three data offsets, for glyph 0, glyph 1
				// and the end. The value 16 skips the strike's own header, glyph 0 is left empty,
				// and glyph 1 spans length bytes, zero for null.
				U16(strikes, 40, 72);
				U32(strikes, 16, 16, 16 + length);
				if (g != null)
					strikes.AddRange(g);
			}
			sbix.AddRange(strikes);

			var file = new List<byte>();
			// The directory holds sfnt version 1.0, three tables and zeroed search fields; table
			// data starts after the 12-byte header and three 16-byte records, at 60.
			U32(file, 0x00010000);
			U16(file, 3, 0, 0, 0);
			int offset = 12 + 3 * 16;
			foreach (var (tag, table) in new[] { ("maxp", maxp), ("cmap", cmap), ("sbix", sbix) })
			{
				foreach (char c in tag)
					file.Add((byte)c);
				// Each record holds the tag, a zero checksum, the offset and the length. The
				// tables are appended below in this same order, so the offsets stay correct.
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

		/// <summary>
		/// Writes the high 16-bit half first, so 0x1F600 becomes the bytes 00 01 F6 00.
		/// </summary>
		static void U32(List<byte> b, params long[] values)
		{
			foreach (long v in values)
			{
				U16(b, (int)(v >> 16) & 0xFFFF, (int)v & 0xFFFF);
			}
		}

		// ---- lattice noise and terrain tools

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
			// One frame leaves a single splat layer; the three layers and the material appear only
			// after ApplyMaterialProperties.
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
			// The additive shader keeps all five painted layers, replacing slot 1 and leaving slot
			// 4 as painted.
			Assert.Equal(5, splats.Length);
			Assert.NotSame(painted[1], splats[1]);
			Assert.Same(painted[4], splats[4]);

			tool.Shader = LAMTerrainTool.ShaderType.DisplacementWith3Layers;
			// For the displacement shader the count follows the definitions: two gave 3 in the
			// test above, one gives 2 here, and the painted extras are dropped.
			tool.EnsureLayerCount();
			Assert.Equal(2, terrain.terrainData.splatPrototypes.Length);
		}

		[Fact]
		public void LatticeNoiseIsRepeatableAndStaysInRange()
		{
			bool seedsDiffer = false;
			// For each seed, 81 × 81 points with negative coordinates are checked: every value
			// lies in (-1, 1], repeats for a fresh instance, and maps through GetValue01 as (1 +
			// v) / 2, so -0.5 gives 0.25.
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

		// ---- tooltips

		[Fact]
		public void TooltipShowsAfterThreeSecondsAtRestAndIsReleasedOnDisable()
		{
			FrameLoop.Reset();
			// Each frame then advances Time by exactly 1/60 s, so 3 s takes 180 frames, well
			// within the 400 allowed.
			Time.captureDeltaTime = 1f / 60f;
			var tip = Tooltips();
			var trigger = Trigger("throttle", Vector3.zero);
			Assert.True(Booted.RunUntil(() => tip.referenceCount == 1, 400));
			Assert.True(Time.time > 3f);
			Assert.True(tip.gameObject.activeSelf);
			// Another frame at rest leaves the count at 1, and disabling the trigger drops it to 0
			// at once.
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
			// 300 frames is 5 s, past the 3 s delay, yet the count stays 0 because the pointer
			// lies outside the control.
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
			// With the default centre pivot the control spans ±50 by ±20 around its position, so
			// placed at (500,0) it misses the pointer at 0,0.
			rect.sizeDelta = new Vector2(100, 40);
			rect.position = position;
			var trigger = go.AddComponent<TooltipTrigger>();
			trigger.tooltip = text;
			return trigger;
		}
	}
}
