using System.Collections.Generic;
using Exploder.Utils;
using PRIBETRO;
using UnityEngine;
using Xunit;

namespace Weldetro.Tests
{
	// Jobs 46, 49, 52: library code that other parts call.
	public class LibraryTests
	{
		[Fact]
		public void FBMathRangesAndAverages()
		{
			Assert.Equal(5f, FBMath.Average(new List<float> { 2, 4, 9 }));
			Assert.True(float.IsNaN(FBMath.Average(new List<float>())));
			Assert.Equal(20f, FBMath.GetValueFromPecentage(25, 10, 50));
			Assert.Equal(25f, FBMath.GetValueAsPercentage(20, 10, 50));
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
			Assert.Equal(new[] { "leave -1 prev -1", "enter 3 prev -1", "leave 3 prev -1", "enter 5 prev 3" }, log);
		}

		[Fact]
		public void ConvexHullDropsInnerAndCollinearPoints()
		{
			var points = new[] { new Vector2(0, 0), new Vector2(2, 2), new Vector2(1, 1), new Vector2(2, 0), new Vector2(1, 0), new Vector2(0, 2) };
			var hull = Hull2D.ChainHull2D(points);
			Assert.Equal(new[] { new Vector2(0, 0), new Vector2(2, 0), new Vector2(2, 2), new Vector2(0, 2), new Vector2(0, 0) }, hull);
		}

		[Fact]
		public void FixedSizeTablesOverwriteOrChainOnCollision()
		{
			var plain = new FixedSizeHashTable<int, string>(5);
			plain[2] = "a";
			plain[7] = "b";
			Assert.Equal("b", plain[2]);
			plain[-7] = "c";
			Assert.Equal("c", plain[2]);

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
