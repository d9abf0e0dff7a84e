/*
 * Maps each standard font kind to a glyph map, building it on first request and caching it in a
 * static field so later calls return the same instance. Specialty kinds are filled from a
 * three-column integer table by GetOrCreate, while unmatched kinds share one map that nothing here
 * fills.
 */
namespace Dalronia.Mapping
{
    internal static partial class PaletteRegistry
    {
        public static GlyphMap GetPalette(StandardFontKind fontKind)
        {
            switch (fontKind)
            {
                default:
                    if (defaultMap == null)
                    {
                        defaultMap = new GlyphMap();
                    }
                    return defaultMap;
                // Symbol and SymbolAlt share one cache field, so both receive the same map object,
                // as do the two dingbat kinds below.
                case StandardFontKind.Symbol:
                case StandardFontKind.SymbolAlt:
                    return GetOrCreate(ref symbolMap, symbolTable);
                case StandardFontKind.ZapfDingbats:
                case StandardFontKind.DingbatsAlt:
                    return GetOrCreate(ref dingbatsMap, dingbatsTable);
                case StandardFontKind.Wingdings:
                    return GetOrCreate(ref wingdingsMap, wingdingsTable);
                case StandardFontKind.Webdings:
                    return GetOrCreate(ref webdingsMap, webdingsTable);
                case StandardFontKind.Marlett:
                    return GetOrCreate(ref marlettMap, marlettTable);
                case StandardFontKind.ReferenceSpecialty:
                    return GetOrCreate(ref referenceSpecialtyMap, referenceSpecialtyTable);
            }
        }

        private static GlyphMap defaultMap;
        private static GlyphMap symbolMap;
        private static GlyphMap dingbatsMap;
        private static GlyphMap wingdingsMap;
        private static GlyphMap webdingsMap;
        private static GlyphMap marlettMap;
        private static GlyphMap referenceSpecialtyMap;

        private static int[,] symbolTable;
        private static int[,] dingbatsTable;
        private static int[,] wingdingsTable;
        private static int[,] webdingsTable;
        private static int[,] marlettTable;
        private static int[,] referenceSpecialtyTable;

        /// <summary>
        /// Passing map by ref lets this helper store the new map straight into the caller's static
        /// field. Each table row supplies Add's first three arguments in column order, with 1 as
        /// the fourth, and a table with zero rows yields an empty map.
        /// </summary>
        private static GlyphMap GetOrCreate(ref GlyphMap map, int[,] table)
        {
            if (map == null)
            {
                map = new GlyphMap();
                for (int row = 0; row < table.GetLength(0); ++row)
                {
                    map.Add(table[row, 0], table[row, 1], table[row, 2], 1);
                }
            }
            return map;
        }
    }
}
