namespace Jaldefen.Fennonia.Compression
{
    /// <summary>
    /// How the first triangle of a component meets the border of the mesh (EdgebreakerCompressor.startCompression).
    /// The values are those the compressor writes into its list of holes, each followed by the hole's length.
    /// </summary>
    public enum HoleTypes
    {
        /// <summary>One border edge: a standard hole.</summary>
        DG_2Ef = -1,
        /// <summary>Border vertices at two corners, the next edge on the border.</summary>
        DG_2Ofb = -2,
        /// <summary>Two border edges of one hole (bone bubble).</summary>
        DG_2Ob = -3,
        /// <summary>Border vertices at two corners, the mesh goes on over the next edge.</summary>
        DG_3OE = -4,
        /// <summary>Two border edges, the mesh goes on over the third.</summary>
        DG_2W = -5,
        /// <summary>One border edge, the mesh goes on over the other two.</summary>
        DG_3W = -6,
        /// <summary>Two holes pinched at the first triangle.</summary>
        DG_4PE = -7,
        /// <summary>Two holes, one at the border edges of the first triangle.</summary>
        DG_4Ofb = -8,
        /// <summary>A triangle with all three edges on the border.</summary>
        HANDLE = -9
    }
}
