/*
 * Exercises library helpers that the game calls: the calibration wizard, collection and geometry
 * utilities, an octree with pooled, typed queries, a state machine, a 2D hull and fixed-size hash
 * tables. The wizard is driven through the booted app frame by frame, and its test resets the
 * frame loop before and after. The other tests build their own objects. Octree results pass
 * through Sorted, so the assertions do not depend on the order the tree returns items in.
 */
using System;
using System.Collections.Generic;
using Exploder.Utils;
using PRIBETRO;
using UnityEngine;
using weldetro;
using Xunit;
using ZenleNix.SpatialDatabase;

namespace Weldetro.Tests
{
	// Library code that other parts call (more in LibraryUiFontAndTerrainTests).
	public class LibraryTests
	{
		// The wizard base's pages as the input configuration's calibration wizard shows them: one page at a time,
		// with the button set of its place (first, between, last); Finish hides the last page.
		[Fact]
		public void WizardShowsOnePageAtATimeAndFinishesAfterHidingIt()
		{
			// The loop is reset again in finally, so a failed assertion leaves no half-run frame
			// loop for the next test.
			try
			{
				FrameLoop.Reset();
				Assert.NotNull(Booted.app);
				Booted.StartMenu("Transmitter");
				FrameLoop.Step();
				InputConfiguration config = UIManager.instance.inputConfiguration;
				Booted.Click(config, "Calibration");
				TxCalibrateWizard wizard = config.GetComponentInChildren<TxCalibrateWizard>();
				GameObject[] pages = Booted.Get<GameObject[]>(wizard, "m_Pages");
				// Opening the wizard lands on the second page, index 1, which is why the walk
				// starts with Previous.
				Assert.Equal(new[] { pages[1] }, Array.FindAll(pages, p => p.activeSelf));
				// One frame later a middle page shows only the normal buttons; page 0 shows the
				// first set, and pages[3], the last page, shows the last set.
				FrameLoop.Step();
				Assert.Equal((false, true, false), (wizard.firstPageButtons.activeSelf, wizard.normalPageButtons.activeSelf, wizard.lastPageButtons.activeSelf));
				Booted.Click(wizard, "Buttons/Normal/Previous");
				FrameLoop.Step();
				Assert.Equal(new[] { pages[0] }, Array.FindAll(pages, p => p.activeSelf));
				Assert.Equal((true, false, false), (wizard.firstPageButtons.activeSelf, wizard.normalPageButtons.activeSelf, wizard.lastPageButtons.activeSelf));
				Booted.Click(wizard, "Buttons/First/Next");
				FrameLoop.Step();
				Booted.Click(wizard, "Buttons/Normal/Next");
				FrameLoop.Step();
				Booted.Click(wizard, "Buttons/Normal/Next");
				FrameLoop.Step();
				Assert.Equal(new[] { pages[3] }, Array.FindAll(pages, p => p.activeSelf));
				Assert.Equal((false, false, true), (wizard.firstPageButtons.activeSelf, wizard.normalPageButtons.activeSelf, wizard.lastPageButtons.activeSelf));
				Booted.Click(wizard, "Buttons/Last/Finish");
				// Finish hides the last page at once, with no frame step in between.
				Assert.DoesNotContain(pages, p => p.activeSelf);
			}
			finally
			{
				FrameLoop.Reset();
			}
		}

		[Fact]
		public void CollectionHelpersShuffleFillAndFind()
		{
			// Three items have 3! = 6 orders, and a fair shuffle misses one of them in 600 tries
			// only with a chance of about 6·(5/6)^600.
			var seen = new HashSet<string>();
			for (int i = 0; i < 600; i++)
			{
				var list = new List<int> { 0, 1, 2 };
				FBCollectionUtil.Shuffle(ref list);
				seen.Add(string.Join(",", list));
			}
			Assert.Equal(6, seen.Count);
			var filled = new List<int> { 1, 2 };
			FBCollectionUtil.MemSet(ref filled, 7);
			Assert.Equal(new[] { 7, 7 }, filled);
			var rotor = new GameObject("rotor");
			Assert.True(FBCollectionUtil.FindElement(new List<GameObject> { rotor }, rotor));
			Assert.False(FBCollectionUtil.FindElement(new List<string> { "a" }, "b"));
		}

		[Fact]
		public void GeometryHelpersFindClosestPointsSpheresAndBoxes()
		{
			Vector3 p1, p2;
			// Line one runs along x through the origin and line two along y through (1,5,1); the
			// closest pair, (1,0,0) and (1,0,1), lies one unit apart in z.
			Assert.True(FBMath.ClosestPointsOnTwoLines(out p1, out p2, Vector3.zero, new Vector3(2, 0, 0), new Vector3(1, 5, 1), Vector3.up));
			Assert.Equal(new Vector3(1, 0, 0), p1);
			Assert.Equal(new Vector3(1, 0, 1), p2);
			Assert.False(FBMath.ClosestPointsOnTwoLines(out p1, out p2, Vector3.zero, Vector3.right, Vector3.up, new Vector3(-3, 0, 0)));
			Assert.Equal(Vector3.zero, p1);

			// The eight corners of a cube: the first sphere (from the x extremes) misses most of them and must grow.
			var cube = new List<Vector3>();
			for (int i = 0; i < 8; i++)
				cube.Add(new Vector3((i & 4) > 0 ? 1 : -1, (i & 2) > 0 ? 1 : -1, (i & 1) > 0 ? 1 : -1));
			var sphere = PRIBETRO.BoundingSphere.Calculate(cube);
			foreach (var p in cube)
				Assert.True((p - sphere.center).magnitude <= sphere.radius + 1e-4f);
			Assert.Equal(2.342f, sphere.radius, 3); // each outer point grows it only to reach that point (the smallest is √3)

			// A box centred at (1,1,1) with size 2 spans 0 to 2: corner 0 is the minimum, corner 1
			// changes only z, and corner 7 is the maximum.
			var corners = new Bounds(Vector3.one, Vector3.one * 2).GetCorners();
			Assert.Equal(Vector3.zero, corners[0]);
			Assert.Equal(new Vector3(0, 0, 2), corners[1]);
			Assert.Equal(new Vector3(2, 2, 2), corners[7]);
			var t = new GameObject("turned").transform;
			t.position = new Vector3(10, 0, 0);
			t.rotation = Quaternion.Euler(0, 45, 0);
			// A unit cube turned 45 degrees about y spans its diagonal, √2, in x and z, while y
			// stays 1.
			var turned = t.TransformBounds(new Bounds(Vector3.zero, Vector3.one));
			Assert.Equal(10f, turned.center.x, 4);
			Assert.Equal(Mathf.Sqrt(2), turned.size.x, 4);
			Assert.Equal(1f, turned.size.y, 4);
			Assert.Equal(Mathf.Sqrt(2), turned.size.z, 4);
		}

		[Fact]
		public void OctreeFindsItemsByBoxSphereAndSegment()
		{
			var tree = new Octree(new Bounds(Vector3.zero, Vector3.one * 16));
			tree.AddItem("a", new Bounds(new Vector3(1.5f, 1.5f, 1.5f), Vector3.one * 0.5f));
			tree.AddItem("b", new Bounds(new Vector3(-5, -5, -5), Vector3.one * 0.5f));
			tree.AddItem("c", new Bounds(Vector3.zero, Vector3.one));
			tree.AddItem(new object(), new Bounds(new Vector3(3, 3, 3), Vector3.one));

			// The box spans 0 to 8. a lies inside it, c reaches in from -0.5, and b lies outside.
			// The object at (3,3,3) is inside but is dropped because it is not a string.
			using (var box = tree.ExecuteQuery<string>(new Bounds(Vector3.one * 4, Vector3.one * 8)))
				Assert.Equal(new[] { "a", "c" }, Sorted(box.Results));
			// b's box ends at z = -4.75, which is 0.75 from the centre and so inside the radius of
			// 1.2.
			using (var near = tree.ExecuteQuery<string>(new Vector3(-5, -5, -4), 1.2f))
				Assert.Equal(new[] { "b" }, Sorted(near.Results));
			using (var line = tree.ExecuteQuery<string>(new Vector3(-8, -5, -5), new Vector3(8, -5, -5)))
				Assert.Equal(new[] { "b" }, Sorted(line.Results));
		}

		[Fact]
		public void OctreeTokensMoveAndRemoveItems()
		{
			var tree = new Octree(new Bounds(Vector3.zero, Vector3.one * 16));
			var a = tree.AddItem("a", new Bounds(new Vector3(1.5f, 1.5f, 1.5f), Vector3.one * 0.5f));
			var b = tree.AddItem("b", new Bounds(new Vector3(5.5f, 5.5f, 5.5f), Vector3.one * 0.5f));
			var positive = new[] { new Plane(Vector3.right, Vector3.zero) };

			a.Update(new Bounds(new Vector3(-6, -6, -6), Vector3.one * 0.5f));
			b.Update(new Bounds(new Vector3(5.6f, 5.5f, 5.5f), Vector3.one * 0.5f));
			// The plane keeps the positive x side: a, moved to -6, is excluded, while b still
			// counts.
			var first = tree.ExecuteQuery<string>(positive);
			Assert.Equal(new[] { "b" }, Sorted(first.Results));
			first.Dispose();

			b.Remove();
			var second = tree.ExecuteQuery<string>(positive);
			// Dispose returns the query to a pool, so the next plane query gets the same instance
			// back.
			Assert.Same(first, second);
			Assert.Empty(second.Results);
			second.Dispose();
			using (var all = tree.ExecuteQuery<string>(tree.EnclosedArea))
				Assert.Equal(new[] { "a" }, Sorted(all.Results));
			Assert.Throws<Exception>(() => b.Update(new Bounds(Vector3.zero, Vector3.one)));
		}

		/// <summary>
		/// Sorts a copy by ordinal order, so results compare equal whatever order the query
		/// returned them in.
		/// </summary>
		static string[] Sorted(IList<string> items)
		{
			var list = new List<string>(items);
			list.Sort(StringComparer.Ordinal);
			return list.ToArray();
		}
		[Fact]
		public void FBMathRangesAndAverages()
		{
			Assert.Equal(5f, FBMath.Average(new List<float> { 2, 4, 9 }));
			Assert.True(float.IsNaN(FBMath.Average(new List<float>())));
			// 25% of the range 10 to 50 is 10 + 0.25 × 40 = 20, and the inverse maps 20 back to
			// 25.
			Assert.Equal(20f, FBMath.GetValueFromPecentage(25, 10, 50));
			Assert.Equal(25f, FBMath.GetValueAsPercentage(20, 10, 50));
			// (1,5,0) projects onto the segment at x = 1, while (9,1,0) lies past the end and is
			// clamped to (2,0,0).
			Assert.Equal(new Vector3(1, 0, 0), FBMath.NearestPointOnFiniteLine(Vector3.zero, new Vector3(2, 0, 0), new Vector3(1, 5, 0)));
			Assert.Equal(new Vector3(2, 0, 0), FBMath.NearestPointOnFiniteLine(Vector3.zero, new Vector3(2, 0, 0), new Vector3(9, 1, 0)));
		}

		[Fact]
		public void StateMachineLeavesThenEntersOnlyOnChange()
		{
			var fsm = new GameObject("fsm").AddComponent<FBFiniteStateMachine>();
			var log = new List<string>();
			fsm.leaveState += s => log.Add("leave " + s + " prev " + fsm.prevState);
			fsm.enterState += s => log.Add("enter " + s + " prev " + fsm.prevState);
			fsm.state = 3;
			fsm.state = 3;
			fsm.newState = 7;
			Assert.Equal(3, fsm.state);
			fsm.state = 5;
			// The start state is -1, and repeated values or newState alone log nothing. In leave 3
			// prevState is still -1, but by enter 5 it is 3, so it changes between the two events.
			Assert.Equal(new[] { "leave -1 prev -1", "enter 3 prev -1", "leave 3 prev -1", "enter 5 prev 3" }, log);
		}

		[Fact]
		public void ConvexHullDropsInnerAndCollinearPoints()
		{
			var points = new[] { new Vector2(0, 0), new Vector2(2, 2), new Vector2(1, 1), new Vector2(2, 0), new Vector2(1, 0), new Vector2(0, 2) };
			// (1,1) lies inside and (1,0) lies on an edge, so both are dropped; the hull runs
			// counter-clockwise and repeats (0,0) to close.
			var hull = Hull2D.ChainHull2D(points);
			Assert.Equal(new[] { new Vector2(0, 0), new Vector2(2, 0), new Vector2(2, 2), new Vector2(0, 2), new Vector2(0, 0) }, hull);
		}

		[Fact]
		public void FixedSizeTablesOverwriteOrChainOnCollision()
		{
			var plain = new FixedSizeHashTable<int, string>(5);
			// Keys 2, 7 and -7 all land in one of the five slots. The plain table keeps one value
			// per slot without comparing keys, so key 2 reads the latest write.
			plain[2] = "a";
			plain[7] = "b";
			Assert.Equal("b", plain[2]);
			plain[-7] = "c";
			Assert.Equal("c", plain[2]);

			// The chained table keeps colliding keys apart: removing 2 leaves 7 in place, and a
			// missing key gives null.
			var chained = new FixedSizeGenericHashTable<int, string>(5);
			chained.Add(2, "a");
			chained.Add(7, "b");
			Assert.Equal("a", chained.Find(2));
			Assert.Equal("b", chained.Find(7));
			chained.Remove(2);
			Assert.Null(chained.Find(2));
			Assert.Equal("b", chained.Find(7));
		}
	}
}
