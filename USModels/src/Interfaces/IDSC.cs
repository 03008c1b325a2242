/*
 * Declares sector-geometry index building, mapping raw line and sample data into an image, buffer
 * registration and region averaging. The Width, Height, SampleCount and LineCount properties hold
 * dimensions that the array calls also take as arguments.
 */
namespace USModels.Interfaces
{
    public interface IDSC
    {
        int Width { get; set; }
        int Height { get; set; }
        int SampleCount { get; set; }
        int LineCount { get; set; }


        /// <summary>
        /// Builds a DSC_INDEX array from image size, scales, dead region, sector angle and center
        /// point.
        /// </summary>
        DSC_INDEX[] InitDSC_CL(
            DSC_INDEX[] m_pDscIndex,
            int m_nWidth,
            int m_nHeight,
            float m_dbScaleSample,
            float m_dbScalePixel,
            float m_dbDeadRgn,
            float m_dbSectorAngle,
            int m_nLineCnt,
            int m_nSampleCnt,
            float m_CenterDotdbX,
            float m_CenterDotdbY);

        /// <summary>
        /// Produces a byte image from raw data through mapTable and dsc_index.
        /// </summary>
        byte[] DSCImage_CL(
            uint[] mapTable,
            DSC_INDEX[] dsc_index,
            byte[] pRawData,
            byte[] Image_copy,
            int m_nWidth,
            int m_nHeight,
            int m_nPixelByteCnt,
            int m_nLineCnt,
            int m_nSampleCnt
            );

        void SetDSCindex(
            DSC_INDEX[] dsc_index,
            int length);

        void SetOffsetArray(
            float[] offsetx,
            float[] offsety
            );

        /// <summary>
        /// Returns nothing, so any result goes through the passed arrays or implementation state.
        /// </summary>
        void vector_meanImage(
               sbyte[] grayTable,
               sbyte[] tmpGrayTable,
               int min_X,
               int min_Y,
               int max_X,
               int max_Y,
               int m_nWidth,
               int m_nHeight,
               int d);

        /// <summary>
        /// Here pDscIndex is a uint array, not DSC_INDEX.
        /// </summary>
        void SetDSCMems(
            uint[] mapTable,
            uint[] pDscIndex,
            byte[] dscedImage);
    }
}
