namespace USModels
{
    /// <summary>
    /// A display image: Width x Height pixels, 4 bytes each in B, G, R, A order, rows top down.
    /// </summary>
    public class NKImageMetaBGRA
    {
        public byte[] Pixels;
        public int Width;
        public int Height;

        public NKImageMetaBGRA()
        {
        }

        public NKImageMetaBGRA(byte[] pixels, int width, int height)
        {
            Pixels = pixels;
            Width = width;
            Height = height;
        }
    }
}
