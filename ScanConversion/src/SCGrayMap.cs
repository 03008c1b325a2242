namespace ScanConversion.ScanConversionPackage
{
    /// <summary>
    /// Turns each raw echo value (0..255) into a gray level. A null table is the identity.
    /// </summary>
    public class SCGrayMap
    {
        internal readonly byte[] table = new byte[256];

        public SCGrayMap(int[] mapTable)
        {
            for (int i = 0; i < 256; i++)
            {
                int v = mapTable == null ? i : mapTable[i];
                table[i] = (byte)(v < 0 ? 0 : v > 255 ? 255 : v);
            }
        }
    }
}
