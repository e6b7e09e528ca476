/*
 * Octant bits: 1 marks top, 2 north, 4 east; Quadrant runs one to four.
 */
namespace GARSALIA.Core
{
	public enum Octant : byte
	{
		BottomSouthwest = 0,
		TopSouthwest = 1,
		BottomNorthwest = 2,
		TopNorthwest = 3,
		BottomSoutheast = 4,
		TopSoutheast = 5,
		BottomNortheast = 6,
		TopNortheast = 7
	}

	public enum Quadrant : byte
	{
		I = 0x1,
		II = 0x2,
		III = 0x3,
		IV = 0x4
	}
}
