namespace ScanConversion.ScanConversionPackage
{
    /// <summary>
    /// The process-wide converter: setup keeps the scan mode and gray map, convert lays a frame out
    /// with them.
    /// </summary>
    public class SCStudio
    {
        private static readonly SCStudio instance = new SCStudio();

        private SCScanMode scanMode;
        private SCGrayMap grayMap;

        public static SCStudio sharedInstance()
        {
            return instance;
        }

        /// <summary>
        /// Returns the spirit of the geometry alone (no frame); SCSpirit.NULL for a null scan mode.
        /// </summary>
        public SCSpirit setup(SCScanMode scanMode, SCGrayMap grayMap)
        {
            this.scanMode = scanMode;
            this.grayMap = grayMap;
            return scanMode == null ? SCSpirit.NULL : new SCSpirit(scanMode, grayMap, null);
        }

        public SCSpirit convert(SCRawData rawData)
        {
            return scanMode == null ? SCSpirit.NULL : new SCSpirit(scanMode, grayMap, rawData);
        }
    }
}
