namespace USModels
{
    /// <summary>
    /// Keys under which the viewers keep the destination size of their scan converters
    /// (USDSCor.DSCors_Size).
    /// </summary>
    public static class NKDscKeys
    {
        public const string BM_DSCOR = "BM_DSCOR";
        public const string GENERAL_VIEWER_DSCOR = "GENERAL_VIEWER_DSCOR";
    }
}
