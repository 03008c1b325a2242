namespace USModels
{
    /// <summary>
    /// Output indices shown beside the image: mechanical index and soft-tissue thermal index.
    /// </summary>
    public class USParam
    {
        public double MI;
        public double TIS;
        public int Version;
    }
}
