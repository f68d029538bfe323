// Stand-in for the LAM terrain library's TreePainter (NorvoLor.LAM): places terrain trees from a per-cell count map.
using System.Collections.Generic;
using UnityEngine;

namespace NorvoLor.LAM
{
	public class TreePainter
	{
		private readonly Terrain m_Terrain;

		// Tint picked at random along the gradient, and random width / relative height scales.
		public Gradient ColorVariation;
		public MinMax ScaleVariation = new MinMax { Min = 1, Max = 1 };
		public MinMax HeightVariation = new MinMax { Min = 1, Max = 1 };

		public TreePainter(Terrain terrain)
		{
			m_Terrain = terrain;
		}

		// Repaints the trees of one prototype over a block of detail cells starting at (xStart, yStart):
		// data[row, column] is the number of trees for the cell, -1 leaves the cell's trees as they are. Trees
		// land at random (from seed) inside their cell, on the terrain surface.
		public void SpawnTrees(int xStart, int yStart, int prototypeIndex, int[,] data, int seed)
		{
			TerrainData td = m_Terrain.terrainData;
			int width = td.detailWidth, height = td.detailHeight;
			int rows = data.GetLength(0), columns = data.GetLength(1);
			var trees = new List<TreeInstance>();

			foreach (TreeInstance tree in td.treeInstances)
			{
				int column = Mathf.FloorToInt(tree.position.x * width) - xStart;
				int row = Mathf.FloorToInt(tree.position.z * height) - yStart;
				bool repainted = tree.prototypeIndex == prototypeIndex && row >= 0 && row < rows && column >= 0 && column < columns && data[row, column] >= 0;
				if (!repainted)
				{
					trees.Add(tree);
				}
			}

			var random = new System.Random(seed);
			for (int row = 0; row < rows; row++)
			{
				for (int column = 0; column < columns; column++)
				{
					for (int n = 0; n < data[row, column]; n++)
					{
						float x = (xStart + column + (float)random.NextDouble()) / width;
						float z = (yStart + row + (float)random.NextDouble()) / height;
						float widthScale = Mathf.Lerp(ScaleVariation.Min, ScaleVariation.Max, (float)random.NextDouble());
						float heightScale = widthScale * Mathf.Lerp(HeightVariation.Min, HeightVariation.Max, (float)random.NextDouble());
						Color color = ColorVariation != null ? ColorVariation.Evaluate((float)random.NextDouble()) : Color.white;
						var tree = new TreeInstance();
						tree.position = new Vector3(x, td.GetInterpolatedHeight(x, z) / td.size.y, z);
						tree.widthScale = widthScale;
						tree.heightScale = heightScale;
						tree.rotation = (float)(random.NextDouble() * 2.0 * System.Math.PI);
						tree.color = color;
						tree.lightmapColor = Color.white;
						tree.prototypeIndex = prototypeIndex;
						trees.Add(tree);
					}
				}
			}

			td.treeInstances = trees.ToArray();
		}
	}
}
