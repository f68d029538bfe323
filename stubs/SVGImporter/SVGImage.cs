// Stand-in for SVG Importer's UI image (SVGImporter.SVGImage); vector drawing is not in this repository.
using UnityEngine.UI;

namespace SVGImporter
{
	public class SVGImage : MaskableGraphic
	{
	}
}
