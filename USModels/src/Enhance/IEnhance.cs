/*
 * Declares an image-enhancement contract and two parameter structures. Callers set and read an
 * integer level and mode, pass a source byte buffer with its width and height to EnhanceImage to
 * get a byte array back, and call Uninit to end use.
 */
using System.Runtime.InteropServices;

namespace USModels.Enhance
{
    public interface IEnhance
    {
        void SetEnhanceLevel(int level);
        void SetEnhanceMode(int mode);
        /// <summary>
        /// Width and height describe srcImage, and the result comes back as the return value.
        /// </summary>
        byte[] EnhanceImage(byte[] srcImage, int width, int height);
        int GetEnhanceLevel();
        int GetEnhanceMode();

        void Uninit();
    }

    // 执行参数表
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct ENHANCE_PARAMETERS
    {
        /// <summary>
        /// Sequential layout keeps these eight floats in declaration order when marshalled, so
        /// reordering them changes the native layout.
        /// </summary>
        public float magOffset;
        public float breakPoint;
        public float slop;
        public float psfWidth;
        public float sharpMag;
        public float blurSigma;
        public float bns1;
        public float bns2;
    }

    /// <summary>
    /// Plain integer fields with no layout attribute, unlike ENHANCE_PARAMETERS.
    /// </summary>
    public struct TheMergeParams
    {
        public int Bns1_256;
        public int Bns2_256;
        public int a_T;
        public int b_T;
        public int sL_256_256;
        public int delta_slp_256;
        public int nACF_256;
        public int delta_c_256;
        public int c2_256_256;
    }
}
