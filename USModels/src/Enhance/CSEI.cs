/*
 * Enhances an 8-bit grayscale image of width by height pixels through a fixed chain of integer
 * passes that share state in one CSEI object. EnhanceImage copies the bytes into four int planes
 * and blurs three of them in place with Gaussians of different widths. It then measures local
 * structure energy and orientation on a half-height, quarter-width grid from the unblurred plane,
 * smooths and upsamples those maps, and uses them to pick a directional kernel per pixel from a
 * PSF table. The filtered detail is sharpened and merged with the blurred planes into a byte
 * result. Presets, lookup tables and work buffers live in fields, are rebuilt only when their
 * inputs or sizes change, and the same output array is returned and overwritten on later calls.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace USModels.Enhance
{
    /// <summary>
    /// Per-call pipeline state is kept in instance fields, so one instance must not run two
    /// EnhanceImage calls at once.
    /// </summary>
    class CSEI
    {
        /// <summary>
        /// Flat PSF table from the pool, read as 13 by 13 kernels (169 taps) grouped by width
        /// preset, magnitude index and direction index; see vector_PSF_Image_gpu.
        /// </summary>
        private int[] srcPSFs;
        private TheMergeParams theMergeParams;
        /// <summary>
        /// Output handed back by EnhanceImage; it is reallocated only when the input length
        /// changes, so a caller holding an earlier result sees it overwritten.
        /// </summary>
        private byte[] EnhancedImage;
        
        /// <summary>
        /// Full-size int planes: dstIH stays unblurred, dstIM, dstIL and dstIL0 are blurred in
        /// place, and the *out arrays only serve as scratch targets of the horizontal Gaussian
        /// pass.
        /// </summary>
        private int[] dstIH;
        private int[] dstIM;
        private int[] dstIMout;
        private int[] dstIL;
        private int[] dstILout;
        private int[] dstIL0;
        private int[] dstIL0out;
        private int mKernelSize;
        /// <summary>
        /// 0 means pass-through; 1 to 4 select theEnhanceParameters[level - 1] in updateParams.
        /// </summary>
        private int mEnhanceLevel;

        /// <summary>
        /// Working copies of the active preset, refreshed by updateParams at the start of each
        /// enhancing call.
        /// </summary>
        private double mBns1;
        private double mBns2;

        private float mBlurRadius;
        private float mSharpMag;
        private int mPSFWidth;
        private int mMagOffset;
        private float mBreakPoint;
        private float mSlop;
        /// <summary>
        /// Preset family 0, 1 or 2 last installed by SelectEnhanceMode.
        /// </summary>
        private int mEnhanceMode;

        /// <summary>
        /// Created when the type initialises, which runs the constructor and so loads the PSF table
        /// and the mode 0 presets; GetInstance recreates it only if the field is null.
        /// </summary>
        private static CSEI Instance = new CSEI();
        public static CSEI GetInstance()
        {
            if (Instance == null)
            {
                return (Instance = new CSEI());
            }
            return Instance;
        }

        /// <summary>
        /// Sigma of the kernel used on IM; InitEnhancer can read it because field initialisers run
        /// before the constructor body.
        /// </summary>
        double sigma3d01 = 2.4;
        /// <summary>
        /// Each old*_length field holds the size last allocated for a buffer group, starting at -1
        /// so the first call always allocates.
        /// </summary>
        int oldIM_IL_IL0_length = -1;
        /// <summary>
        /// One preset per enhancement level 1 to 4, filled by SelectEnhanceMode.
        /// </summary>
        private ENHANCE_PARAMETERS[] theEnhanceParameters = new ENHANCE_PARAMETERS[4];
        int[] DstMat;
        int oldE0DIDQ_length = -1;

        /// <summary>
        /// Shrunk-grid maps (height / 2 rows of width / 4 cells) of energy and of the two
        /// orientation differences, written by vector_cal_energy_gpu and smoothed in place by
        /// IIRHor.
        /// </summary>
        int[] matE0;
        int[] matDI;
        int[] matDQ;
        int oldDMag_MagIdx_DirIdx_length = -1;
        /// <summary>
        /// Full-size per-pixel maps from vector_Select_PSF_gpu: gain 0 to 256, magnitude index 0 to
        /// 15 and direction index 0 to 15.
        /// </summary>
        int[] matDMag;
        int[] matMagIdx;
        int[] matDirIdx;

        int oldPsfed_length = -1;
        /// <summary>
        /// Full-size detail planes: PSF response minus IL0, its blurred copy, and the sharpened
        /// result that Merge_Image consumes.
        /// </summary>
        int[] matPsfed;
        int[] matPsfedblur;
        int[] matAC;

        int oldIL_length = -1;
        int[] matIL;

        /// <summary>
        /// Aliases of the dst* planes set by SetmemIM_memIL_memIL0; the pipeline reads and writes
        /// through these names.
        /// </summary>
        int[] IH;
        int[] IM;
        int[] IL;
        int[] IL0;
        
        /// <summary>
        /// Integer Gaussian kernels built once in InitEnhancer with sigma 2, 2.4, 8.33 and 10.33,
        /// giving 13, 15, 51 and 63 taps.
        /// </summary>
        int[] templet2;
        int[] templetM;
        int[] templetL;
        int[] templetL0;
        
        /// <summary>
        /// Full-size energy and orientation maps produced by upsampling the shrunk-grid maps.
        /// </summary>
        int[] E0;
        int[] DI;
        int[] DQ;
        
        /// <summary>
        /// Scratch for GenerateLUT and s_trans; 136 entries, the first m_size of which are in use.
        /// </summary>
        double[] m_buffer = new double[136];
        int m_size = 136;
        public CSEI()
        {
            InitEnhancer();
        }
        
        /// <summary>
        /// The int[7] and size 2 arguments are replaced inside GenerateGaussianTemplate, which
        /// derives the kernel size from sigma alone.
        /// </summary>
        private bool InitEnhancer()
        {
            templet2 = GenerateGaussianTemplate(new int[7], 2, 2.0);
            templetM = GenerateGaussianTemplate(new int[7], 2, sigma3d01);
            templetL = GenerateGaussianTemplate(new int[7], 2, 8.33);
            templetL0 = GenerateGaussianTemplate(new int[7], 2, 10.33);
            srcPSFs = PSFPool.getInstance().getPSFs();
            SelectEnhanceMode(0);
            return true;
        }
        /// <summary>
        /// Map an offset-adjusted energy of 0 to 135 to a magnitude index 0 to 15 and a gain 0 to
        /// 256; rebuilt by mag.
        /// </summary>
        int[] m_Mag_LUT_15 = new int[136];
        int[] m_Mag_LUT_256 = new int[136];

        private void SetmemIH(int[] src)
        {
        }
        
        /// <summary>
        /// Copies each source byte, widened to int, into all four planes; the chained assignments
        /// leave the same value in each, so the argument order does not matter.
        /// </summary>
        private void vector_copyarray_gpu(byte[] src, int[] dst_a, int[] dst_b, int[] dst_c, int[] dst_d)
        {
            for (int idx = 0; idx < src.Length; idx++)
            {
                dst_d[idx] = src[idx];
                dst_c[idx] = dst_d[idx];
                dst_b[idx] = dst_c[idx];
                dst_a[idx] = dst_b[idx];
            }
        }
        
        /// <summary>
        /// Reallocates the output and every full-size plane only when the length differs from the
        /// last call, then refills the working planes from src. Refilling is needed on every call
        /// because GaussianFilter overwrites IM, IL and IL0 in place.
        /// </summary>
        private void SetmemIM_memIL_memIL0(byte[] src, int length)
        {
            if (oldIM_IL_IL0_length != length)
            {
                oldIM_IL_IL0_length = length;
                EnhancedImage = new byte[length];
                dstIH = new int[length];
                dstIM = new int[length];
                dstIMout = new int[length];
                dstIL = new int[length];
                dstILout = new int[length];
                dstIL0 = new int[length];
                dstIL0out = new int[length];
                IH = dstIH;
                IM = dstIM;
                IL = dstIL;
                IL0 = dstIL0;
            }

            this.vector_copyarray_gpu(src, dstIM, dstIL, dstIL0, dstIH);
        }
        
        /// <summary>
        /// Stores a field-by-field copy of the preset at index enhLevel; indices outside 0 to 3 are
        /// ignored.
        /// </summary>
        private void setEnhanceParam(int enhLevel, ENHANCE_PARAMETERS enhanceparameters)
        {
            if (enhLevel < 0 || enhLevel >= 4)
            {
                return;
            }

            ENHANCE_PARAMETERS enhanceParameter = new ENHANCE_PARAMETERS();
            enhanceParameter.magOffset = enhanceparameters.magOffset;
            enhanceParameter.breakPoint = enhanceparameters.breakPoint;
            enhanceParameter.slop = enhanceparameters.slop;
            enhanceParameter.psfWidth = enhanceparameters.psfWidth;
            enhanceParameter.sharpMag = enhanceparameters.sharpMag;
            enhanceParameter.blurSigma = enhanceparameters.blurSigma;
            enhanceParameter.bns1 = enhanceparameters.bns1;
            enhanceParameter.bns2 = enhanceparameters.bns2;

            theEnhanceParameters[enhLevel] = enhanceParameter;
        }
        
        /// <summary>
        /// Clamps to 0 to 4, e.g. 7 becomes 4 and -2 becomes 0; level 0 makes EnhanceImage return
        /// its input untouched.
        /// </summary>
        public void setEnhanceLevel(int level)
        {
            mEnhanceLevel = level;
            if (mEnhanceLevel < 0)
            {
                mEnhanceLevel = 0;
            }
            else if (mEnhanceLevel > 4)
            {
                mEnhanceLevel = 4;
            }
        }
        
        public int getEnhanceLevel()
        {
            return mEnhanceLevel;
        }

        /// <summary>
        /// Any mode outside 0 to 2 falls back to 0, and presets are reinstalled only when the mode
        /// actually changes.
        /// </summary>
        public void setEnhanceMode(int mode)
        {
            int modevalue = 0;
            if (mode >= 0 && mode <= 2)
            {
                modevalue = mode;
            }
            else
            {
                modevalue = 0;
            }

            if (modevalue != mEnhanceMode)
            {
                SelectEnhanceMode(modevalue);
            }
        }
        
        public int getEnhanceMode()
        {
            return mEnhanceMode;
        }
        
        /// <summary>
        /// Horizontal pass of the separable blur: each output is the centre tap times the pixel
        /// plus, for each offset i, the pixels at plus and minus i weighted by the same tap, all
        /// divided by the tap sum so a flat row keeps its value. Taps are read from the right half
        /// of the symmetric template.
        /// </summary>
        void vector_GaussianFilterHor_gpu(int[] res, int[] resout, int[] templet, int tlength, int maxlength, int width, int height, int templetesum)
        {
            for (int idx = 0; idx < (width * height); idx++)
            {
                // Index of the first pixel of this row.
                int baseidx = idx / width * width;
                int temp = res[idx] * templet[(tlength / 2)];

                for (int i = 1; i <= tlength / 2; i++)
                {
                    int InIndx2 = idx + i;
                    // Past the row end the mirrored left neighbour is used instead, so for the
                    // last pixel of a row with i = 1 both samples are idx - 1; mirroring needs
                    // rows longer than half the template.
                    if (InIndx2 >= baseidx + width)
                    {
                        InIndx2 = idx - i;
                    }

                    int InIndx = idx - i;
                    if (InIndx < baseidx || InIndx < 0)
                    {
                        InIndx = idx + i;
                    }

                    int sum = res[InIndx2] + res[InIndx];
                    temp += sum * templet[i + (tlength / 2)];
                }

                resout[idx] = temp / templetesum;
            }
        }
        
        /// <summary>
        /// Vertical pass with the same weighting along columns, stepping by width. Below the last
        /// row the lower sample mirrors upward, and above the first row the upper sample reuses the
        /// lower one.
        /// </summary>
        void vector_GaussianFilterVel_gpu(int[] res, int[] resout, int[] templet, int tlength, int maxlength, int width, int height, int templetesum)
        {
            for (int idx = 0; idx < (width * height); idx++)
            {
                // Row number of idx, not a start index as in the horizontal pass.
                int baseidx = idx / width;
                int temp = res[idx] * templet[(tlength / 2)];

                for (int i = 1; i <= tlength / 2; i++)
                {
                    int InIndx2 = idx + i * width;
                    int InIndx;

                    if (baseidx + i > height - 1)
                    {
                        // i starts at 1, so att is 1 and the sample mirrors upward.
                        int att = (i < 0) ? -1 : 1;
                        InIndx2 = idx - att * i * width;
                    }
                    InIndx = idx - i * width;
                    if (InIndx < 0)
                    {
                        InIndx = InIndx2;
                    }
                    int sum = res[InIndx2] + res[InIndx];
                    temp += sum * templet[i + (tlength / 2)];
                }
                resout[idx] = temp / templetesum;
            }
        }
        
        /// <summary>
        /// Blurs n1 in place: horizontal into n2, then vertical back into n1, so n2 is scratch and
        /// is left holding the horizontal-only result.
        /// </summary>
        void GaussianFilter(int[] n1, int[] n2, int[] templete, int length, int maxlength, int width, int height, int templetesum)
        {
            vector_GaussianFilterHor_gpu(n1, n2, templete, length, maxlength, width, height, templetesum);
            this.vector_GaussianFilterVel_gpu(n2, n1, templete, length, maxlength, width, height, templetesum);
        }
        
        /// <summary>
        /// First-order recursive smoothing of forlength rows: a left-to-right pass, then a
        /// right-to-left pass, each new value being (coef * already filtered neighbour + comp_coef
        /// * current + con2) / con in fixed point. With con 512, con2 256 and coef 51, a step from
        /// 100 to 0 gives (5100 + 256) / 512 = 10 at the first zero pixel.
        /// </summary>
        void vector_iirfilter_gpu(int[] src, int width, int con, int con2, int coef, int comp_coef, int forlength)
        {
            for (int idw = 0; idw < forlength; idw++)
            {
                for (int idx = (width * idw) + 1; idx < ((width * idw) + width); idx++)
                {
                    src[idx] = (coef * src[idx - 1] + comp_coef * src[idx] + con2) / con;
                }

                // The backward pass starts one before the row end because the last pixel has no
                // right neighbour, and it works on the forward result.
                for (int idx = (width * idw) + width - 1 - 1; idx >= (width * idw); idx--)
                {
                    src[idx] = (coef * src[idx + 1] + comp_coef * src[idx] + con2) / con;
                }
            }
        }
        
        /// <summary>
        /// Column form of the same two-pass filter over forlength columns: down from the second
        /// row, then up from the second-to-last row.
        /// </summary>
        void vector_iirfilterVel_gpu(int[] src, int height, int width, int con, int con2, int coef, int comp_coef, int forlength)
        {
            for (int idw = 0; idw < forlength; idw++)
            {
                for (int idx = idw + width; idx <= (idw + (height - 1) * width); idx += width)
                {
                    src[idx] = (coef * src[idx - width] + comp_coef * src[idx] + con2) / con;
                }

                for (int idx = idw + (height - 1 - 1) * width; idx >= idw; idx -= width)
                {
                    src[idx] = (coef * src[idx + width] + comp_coef * src[idx] + con2) / con;
                }
            }
        }

        /// <summary>
        /// Smooths rows of n1 first, then its columns; width and height here describe the shrunk
        /// grid.
        /// </summary>
        void IIRHor(int[] n1, int width, int height, int con, int con2, int coef, int comp_coef)
        {
            vector_iirfilter_gpu(n1, width, con, con2, coef, comp_coef, height);
            this.vector_iirfilterVel_gpu(n1, height, width, con, con2, coef, comp_coef, width);
        }
        
        /// <summary>
        /// Upsamples a grid 4 times across and 2 times down: each source cell writes a 4-wide,
        /// 2-high block at (x * 4, y * 2). The top row holds val1, its quarter, half and
        /// three-quarter points toward the right neighbour val2, and the bottom row repeats this on
        /// averages with the cell below; for val1 = 0 and val2 = 8 the top row becomes 0, 2, 4, 6.
        /// </summary>
        void vector_interpolate_gpu(int[] src, int[] dstMat, int srcW, int srcH, int dstW, int dstH)
        {
            for (int idx = 0; idx < (srcW * srcH); idx++)
            {
                int x = (idx % srcW);
                int y = (idx / srcW);

               
                // Samples in the last row and last column are moved inward (last column x = srcW -
                // 1 becomes srcW - 3) so every neighbour read below stays inside src.
                if (y > srcH - 1 - 1)
                {
                    y--;
                }

                if (x > srcW - 1 - 1)
                {
                    x = srcW - 1 - 1;
                    x--;
                }

                int dstx = x * 4;
                int dsty = (y * 2);

                int srcidx = y * srcW + x;
                int dstidx = dsty * dstW + dstx;

                // bx and by tell whether a right and a lower neighbour are taken; where not, val2
                // and the lower samples repeat the current ones.
                bool bx = (x < srcW - 1 - 1);
                bool by = (y < srcH - 1 - 1);

                int val1 = src[srcidx];

                int val2 = val1;
                if (bx)
                    val2 = src[srcidx + 1];

                int val3, val4;
                if (by)
                {
                    val3 = src[srcidx + srcW];
                    val4 = src[srcidx + srcW + (bx ? 1 : 0)];
                }
                else
                {
                    val3 = val1;
                    val4 = val2;
                }

                dstMat[dstidx] = src[srcidx];
                dstMat[dstidx + 2] = (val1 + val2) / 2;
                dstMat[dstidx + 1] = (val1 + dstMat[dstidx + 2]) / 2;
                dstMat[dstidx + 3] = (val2 + dstMat[dstidx + 2]) / 2;


                // Second row of the block, one destination row down.
                dstidx += dstW;
                srcidx += srcW;
                dstMat[dstidx] = (val1 + val3) / 2;
                dstMat[dstidx + 2] = (val1 + val2 + val3 + val4) / 4;
                dstMat[dstidx + 1] = (dstMat[dstidx] + dstMat[dstidx + 2]) / 2;
                dstMat[dstidx + 3] = ((val2 + val4) / 2 + dstMat[dstidx + 2]) / 2;

            }
        }
        
        void Interpolate(int[] src, int[] dst, int srcW, int srcH, int dstW, int dstH)
        {
            this.vector_interpolate_gpu(src, dst, srcW, srcH, dstW, dstH);
        }
        int oldmemE0_memDI_memDQ_length = -1;
        
        /// <summary>
        /// Allocates the shrunk-grid maps only when the size changes; vector_cal_energy_gpu
        /// overwrites every cell on each call.
        /// </summary>
        private void SetmatE0DIDQ(int length)
        {
            if (oldE0DIDQ_length == length)
            {
                return;
            }

            oldE0DIDQ_length = length;

            matE0 = new int[length];
            matDI = new int[length];
            matDQ = new int[length];
        }

        /// <summary>
        /// For each shrunk cell, takes the 9 by 9 patch of srcMat centred on row tx * 2, column ty
        /// * 4, clamping coordinates at the borders. matSizewidth counts image rows and
        /// matSizeheight image columns here, so srcMat[row * matSizeheight + col] is ordinary
        /// row-major access. E0 = 100 * (h + vv + d1 + d2) / a, where a approximates the patch
        /// variance floored at 700; DI = h - vv and DQ = d1 - d2 keep the orientation contrast.
        /// </summary>
        void vector_cal_energy_gpu(int[] srcMat, int[] matE0, int[] matDI, int[] matDQ, int matSizeheight, int matSizewidth, int matShrunkSizewidth, int matShrunkSizeheight)
        {
            for (int idw = 0; idw < matShrunkSizewidth * matShrunkSizeheight; idw++)
            {
                int tx, ty;
                tx = idw % matShrunkSizewidth;
                ty = idw / matShrunkSizewidth;

                int px, py;
                px = tx * 2;
                py = ty * 4;

                int w = 9;
                int ss = w * w;

                int maxNorm = 32768;
                int thrs = maxNorm / 2;
                // Fixed-point 1/9 and 1/81 at scale 32768 (3641 and 405); thrs adds one half for
                // rounding.
                int sharpness = (int)((float)maxNorm / w + 0.5);
                int sharpnessA = (int)((float)maxNorm / ss + 0.5);

                float m = 0.0f, v = 0.0f;
                for (int idx = px - 4; idx <= px + 4; idx++)
                {
                    int off = Math.Min(matSizewidth - 1, Math.Max(idx, 0));
                    off *= matSizeheight;

                    for (int k = py - 4; k <= py + 4; k++)
                    {
                        int kk = Math.Min(matSizeheight - 1, Math.Max(k, 0));

                        int val = srcMat[off + kk];
                        m += val;
                        v += val * val;
                    }
                }

                Single t = m * m;

                // a approximates 9 * sum of squares - sum squared / 9, which is 729 times the
                // patch variance, and aM the patch mean; a flat patch of 50s has m = 4050, aM = 50
                // and a close to 0, later raised to the floor.
                int a = (int)(w * v - (t * sharpness + thrs) / maxNorm + 0.5f);
                int aM = (int)(m * sharpnessA + thrs) / maxNorm; // Mean of the patch

                // h adds, over the nine columns, the square of each column's mean-removed sum; vv
                // below does the same over rows.
                int h = 0;
                for (int j = py - 4; j <= py + 4; j++)
                {
                    int jj = Math.Min(matSizeheight - 1, Math.Max(j, 0));

                    int hsum = 0;
                    for (int i = px - 4; i <= px + 4; i++)
                    {
                        int ii = Math.Min(matSizewidth - 1, Math.Max(i, 0));

                        int res = srcMat[ii * matSizeheight + jj] - aM;
                        hsum += res;
                    }

                    h += hsum * hsum; // Horizontal part of GGED
                }

                int vv = 0;
                for (int i = px - 4; i <= px + 4; i++)
                {
                    int ii = Math.Min(matSizewidth - 1, Math.Max(i, 0));

                    int vsum = 0;
                    int off = ii * matSizeheight;
                    for (int j = py - 4; j <= py + 4; j++)
                    {
                        int jj = Math.Min(matSizeheight - 1, Math.Max(j, 0));

                        int res = srcMat[off + jj] - aM;
                        vsum += res;
                    }

                    vv += vsum * vsum; // Vertical part of GGED
                }

                // d1 squares line sums over the 17 lines where row offset i plus column offset j
                // equals k; d2 uses lines where i - j equals k - 8. Each line holds one to nine
                // cells.
                int d1 = 0;
                for (int k = 0; k <= 16; k++) // Diagonal
                {
                    int summ = 0;
                    for (int i = 0; i <= Math.Min(k, 8); ++i)
                    {
                        int j = k - i;
                        if (j >= 0 && j < 9)
                        {
                            int yy = Math.Min(matSizewidth - 1, Math.Max(px + i - 4, 0));
                            int xx = Math.Min(matSizeheight - 1, Math.Max(py + j - 4, 0));
                            summ += srcMat[yy * matSizeheight + xx] - aM;
                        }
                    }
                    d1 += summ * summ;
                }

                int d2 = 0;
                for (int k = 0; k <= 16; k++) // Anti-diagonal
                {
                    int summ = 0;
                    for (int i = 0; i <= Math.Min(k, 8); ++i)
                    {
                        int j = 8 - (k - i);
                        if (j >= 0 && j < 9)
                        {
                            int yy = Math.Min(matSizewidth - 1, Math.Max(px + i - 4, 0));
                            int xx = Math.Min(matSizeheight - 1, Math.Max(py + j - 4, 0));
                            summ += srcMat[yy * matSizeheight + xx] - aM;
                        }
                    }
                    d2 += summ * summ;
                }

                // All four sums and a are divided by 9 cubed = 729 before combining; the 700 floor
                // keeps the divisor of E_0 from being zero or small.
                int tempw = w * w * w;
                int denomS = tempw * 1;

                a /= denomS;
                a = Math.Max(a, 700);
                h /= denomS;
                d1 /= denomS;
                vv /= denomS;
                d2 /= denomS;

                float E_0;

                E_0 = (float)h + (float)d1 + vv + d2;
                E_0 = (float)(E_0 * 100.0 / a);

                // The shrunk grid is stored row-major with width / 4 cells per row, as IIRHor and
                // Interpolate expect.
                int outIdx = (tx) * matShrunkSizeheight + (ty);
                matE0[outIdx] = (int)(E_0 + 0.5);
                matDI[outIdx] = h - vv;
                matDQ[outIdx] = (d1 - d2);

            }
        }
        
        /// <summary>
        /// Reads IH, the unblurred plane; image width and height land in the swapped-name
        /// parameters of vector_cal_energy_gpu.
        /// </summary>
        private void CalculateEnergy(int matSizewidth, int matSizeheight, int matShrunkSizewidth, int matShrunkSizeheight)
        {
            this.vector_cal_energy_gpu(this.IH, matE0, matDI, matDQ, matSizewidth, matSizeheight, matShrunkSizewidth, matShrunkSizeheight);
        }

        private void SetmatDMag_MagIdx_DirIdx(int length)
        {
            if (oldDMag_MagIdx_DirIdx_length == length)
            {
                return;
            }

            oldDMag_MagIdx_DirIdx_length = length;

            matDMag = new int[length];
            matMagIdx = new int[length];
            matDirIdx = new int[length];
        }
        
        private void SetmagLUT15_magLUT256(int[] magLUT15, int[] magLUT256)
        {
        }

        /// <summary>
        /// Per pixel, idx2 is row * width + column. The upsampled energy is reduced by the preset
        /// offset, clamped to 0 to 135 and used to look up magnitude index and gain; e.g. E0 20
        /// with offset 15 reads entry 5. The angle atan2(DQ, DI) is halved into 0 to 180 degrees
        /// and rounded into 16 bins: DI = 0 with DQ &gt; 0 gives 90, halved to 45, bin 4, and half
        /// angles near 180 round to 16 and wrap to bin 0.
        /// </summary>
        void vector_Select_PSF_gpu(int[] srcE0, int[] srcDI, int[] srcDQ, int[] magLUT15, int[] magLUT256, int matSizeheight, int matSizewidth, int mutableParammagOffset, int[] matDMag, int[] matMagIdx, int[] matDirIdx)
        {
            for (int idx = 0; idx < matSizewidth * matSizeheight; idx++)
            {
                int gx = (idx % matSizewidth);
                int gy = (idx / matSizewidth);
                int ii = gx;
                int jj = gy;
                int idx2 = ii * matSizeheight + jj;
                int idrr = ii * matSizeheight + jj;

                int Eval = srcE0[idx2];

                Eval -= mutableParammagOffset;

                Eval = Math.Min(Math.Max(Eval, 0), 135);

                matMagIdx[idx2] = magLUT15[Eval];
                matDMag[idx2] = magLUT256[Eval];

                float Dir_ = (float)Math.Atan2(srcDQ[idx2], srcDI[idx2]);
                Dir_ = (float)(Dir_ / 3.14159265359 * 180.0 / 2);
                if (Dir_ < 0) Dir_ = Dir_ + 180;
                else if (Dir_ > 180) Dir_ = Dir_ - 180;

                double temp = Dir_ / 180.0 * (16);
                int iDir_ = (int)(temp + 0.5);
                matDirIdx[idrr] = iDir_ % 16;
            }
        }
        
        private void SelectPSF(int matSizewidth, int matSizeheight, int mutableParammagOffset)
        {
            this.vector_Select_PSF_gpu(E0, DI, DQ, m_Mag_LUT_15, m_Mag_LUT_256, matSizewidth, matSizeheight, mutableParammagOffset, matDMag, matMagIdx, matDirIdx);
        }
        
        /// <summary>
        /// Allocates the three detail planes together when the size changes.
        /// </summary>
        private void SetmatPsfed(int length)
        {
            if (oldPsfed_length == length)
            {
                return;
            }

            oldPsfed_length = length;

            matPsfed = new int[length];
            matPsfedblur = new int[length];
            matAC = new int[length];
        }
        
        private void SetmatIL(int length)
        {
            if (oldIL_length == length)
            {
                return;
            }

            oldIL_length = length;

            matIL = new int[length];
        }
        /// <summary>
        /// Per pixel, picks a 13 by 13 kernel by preset width, magnitude index and direction index,
        /// weights IH over a border-clamped window centred on the pixel, divides by the tap sum
        /// with rounding and subtracts the blurred IL0. Both output planes get the same value; the
        /// second is blurred later.
        /// </summary>
        void vector_PSF_Image_gpu(int[] srcIH, int[] srcMagIdx, int[] srcDirIdx, int[] srcPSFs, int[] srcIL, int matSizeheight, int matSizewidth, int mutableParampsfWidth, int[] matPsfed, int[] matPsfedblur)
        {
            for (int idx = 0; idx < matSizewidth * matSizeheight; idx++)
            {
                int gx = (idx % matSizewidth);
                int gy = (idx / matSizewidth);
                int ii = gx;
                int jj = gy;
                int idx2 = ii * matSizeheight + jj;

                int Eval = srcMagIdx[idx2];
                int Dval = srcDirIdx[idx2];

                int W = 13;
                int ww = 6;
                // Each width block holds 16 magnitudes times 16 directions of 169 taps, and (10 -
                // psfWidth) / 2 selects block 0, 1 or 2 for widths 10, 8 and 6; width 8, magnitude
                // 3, direction 5 starts at 43264 + 169 * 53 = 52221.
                int idLinebellowPsfsHead = (10 - mutableParampsfWidth) / 2 * 13 * 13 * 16 * 16 + 169 * (Eval * 16 + Dval);
                // The copy starts at the kernel, so kernel row r, column c is at r * 13 + c.
                int[] newSrcPSFs = new int[srcPSFs.Length - idLinebellowPsfsHead];
                System.Array.Copy(srcPSFs, idLinebellowPsfsHead, newSrcPSFs, 0, newSrcPSFs.Length);
                int sum = 0;
                int denom = 0;

                for (int i = ii - ww; i <= ii + ww; ++i)
                {
                    int x = Math.Min(matSizewidth - 1, Math.Max(i, 0)) * matSizeheight;
                    int pi = (i - (ii - ww)) * W;
                    for (int j = jj - ww; j <= jj + ww; ++j)
                    {
                        int jjj = Math.Min(matSizeheight - 1, Math.Max(j, 0));
                        int val = srcIH[x + jjj];
                        int psfd = newSrcPSFs[pi + (j - (jj - ww))];

                        sum += val * psfd;
                        denom += psfd;
                    }
                }

                {
                    // Rounded division by the kernel's tap sum, which must be non-zero.
                    int result = (sum + (denom / 2)) / denom;
                    result -= srcIL[idx2];
                    matPsfed[idx2] = result;
                    matPsfedblur[idx2] = result;
                }
            }
        }
        
        private void PSF_Image(int matSizewidth, int matSizeheight, int mutableParampsfWidth)
        {
            this.vector_PSF_Image_gpu(IH, matMagIdx, matDirIdx, srcPSFs, IL0, matSizewidth, matSizeheight, mutableParampsfWidth, matPsfed, matPsfedblur);
        }
        
        /// <summary>
        /// Builds an odd-length integer Gaussian of size round(6 * sigma), raised by one if even;
        /// the incoming templet and ksize are replaced. Values are scaled so the outer tap is 1,
        /// then rounded, so for sigma 2 the 13 taps rise from 1 to about exp(4.5), which rounds to
        /// 90 at the centre. Callers divide by templet.Sum() to restore unit gain.
        /// </summary>
        private int[] GenerateGaussianTemplate(int[] templet, int ksize, double sigma)
        {
            ksize = (int)(6 * sigma + 0.5);

            if (ksize % 2 == 0)
            {
                ksize++;
            }

            float[] temp_templet = new float[ksize];
            templet = new int[ksize];

            int m = 0;
            for (int gausIdx = -ksize / 2; gausIdx <= ksize / 2; gausIdx++)
            {
                double gaus = Math.Exp(-(gausIdx * gausIdx) / (2 * sigma * sigma));
                gaus /= (sigma * Math.Sqrt(2.0 * Math.PI));

                temp_templet[m] = (float)gaus;
                m++;
            }

            float base_value = temp_templet[0];
            float templetsum = 0;
            for (int i = 0; i < temp_templet.Length; i++)
            {
                temp_templet[i] /= base_value;
                templet[i] = (int)(temp_templet[i] + 0.5);
                templetsum += temp_templet[i];
            }

            return templet;
        }
        
        /// <summary>
        /// Fills m_buffer with start, start + 1, up to stop and sets m_size to that count; 0 to 135
        /// gives 136 entries, the buffer's full capacity.
        /// </summary>
        private double[] GenerateLUT(double start, double stop)
        {
            m_size = (int)(stop - start + 1);

            for (int i = 0; i < m_size; i++)
            {
                m_buffer[i] = start + i;
            }

            return m_buffer;
        }
        
        /// <summary>
        /// Applies a logistic curve centred at breakpoint with steepness 4 * slop, then linearly
        /// rescales so the first entry becomes start and the last becomes end.
        /// </summary>
        private double[] s_trans(double[] m_buffer, double start, double end, double breakpoint, double slop)
        {
            for (int idx = 0; idx < m_size; idx++)
            {
                m_buffer[idx] = start + (end - start) / (1.0 + Math.Exp(-slop * 4.0 * (m_buffer[idx] - breakpoint)));
            }

            if (m_size > 0)
            {
                double minofval = m_buffer[0];
                double maxofval = m_buffer[m_size - 1];
                for (int idx = 0; idx < m_size; idx++)
                {
                    m_buffer[idx] = start + (end - start) * (m_buffer[idx] - minofval) / (maxofval - minofval);
                }
            }

            return m_buffer;
        }

        float prevBreakPoint = -1.0f;
        float prevSlop = -1.0f;

        /// <summary>
        /// The level must be 1 to 4 here; EnhanceImage returns early at level 0 and setEnhanceLevel
        /// caps it at 4.
        /// </summary>
        private void updateParams()
        {
            ENHANCE_PARAMETERS enhanceparam = theEnhanceParameters[mEnhanceLevel - 1];
            mMagOffset = (int)(enhanceparam.magOffset);
            mBreakPoint = enhanceparam.breakPoint;
            mSlop = enhanceparam.slop;
            mPSFWidth = (int)(enhanceparam.psfWidth);
            mSharpMag = enhanceparam.sharpMag;
            mBlurRadius = enhanceparam.blurSigma;
            mBns1 = enhanceparam.bns1;
            mBns2 = enhanceparam.bns2;
        }
        
        /// <summary>
        /// Rebuilds both magnitude tables only when breakpoint or slope changed since the last
        /// build. Steps 0 to 135 are scaled to 0 to 1 and shaped by s_trans; with breakpoint 0.2
        /// and slope 1.5, step 27 (x = 0.2) gives 0.5, rescaled to about 0.353, so LUT15 holds 5
        /// and LUT256 holds 90.
        /// </summary>
        private void mag()
        {
            if (mBreakPoint == prevBreakPoint && mSlop == prevSlop)
            {
                return;
            }

            prevBreakPoint = mBreakPoint;
            prevSlop = mSlop;

            double[] gaussianTemplate = GenerateLUT(0.0, 135.0);

            for (int i = 0; i < gaussianTemplate.Length; i++)
                gaussianTemplate[i] /= 135.0;

            gaussianTemplate = s_trans(gaussianTemplate, 0.0, 1.0, mBreakPoint, mSlop);

            for (int i = 0; i < 136; i++)
            {
                m_Mag_LUT_15[i] = (int)(gaussianTemplate[i] * 15 + 0.5); // rounding
                m_Mag_LUT_256[i] = (int)(gaussianTemplate[i] * 256 + 0.5); // rounding
            }

            SetmagLUT15_magLUT256(m_Mag_LUT_15, m_Mag_LUT_256);
        }
        
        /// <summary>
        /// Allocates full-size E0, DI and DQ when the size changes; Interpolate writes into them.
        /// </summary>
        private void SetmemE0_memDI_MemDQ(int length)
        {
            if (oldmemE0_memDI_memDQ_length == length)
            {
                return;
            }

            oldmemE0_memDI_memDQ_length = length;

            E0 = new int[length];
            DI = new int[length];
            DQ = new int[length];
        }
        
        /// <summary>
        /// Unsharp step: twice the detail minus its blurred copy, rounded, e.g. detail 10 with
        /// blurred 6 gives 14.
        /// </summary>
        void vector_Sharp_ImageMPS_gpu(int[] srcPsfed, int[] srcPsfBlur, float mutableParams_sharpMag, int[] dstAC, int length)
        {
            for (int idx = 0; idx < length; idx++)
            {
                int val = (int)(srcPsfed[idx] * 2.0f - srcPsfBlur[idx] + 0.5f);
                dstAC[idx] = val;
            }
        }
        
        private void Sharp_Image(float mutableParams_sharpMag, int srclength)
        {
            this.vector_Sharp_ImageMPS_gpu(matPsfed, matPsfedblur, mutableParams_sharpMag, matAC, srclength);
        }

        double pre_bns1 = -1.0, pre_bns2 = -1.0;
        
        /// <summary>
        /// Converts the brightness factors and fixed merge constants to fixed point at scale 256 or
        /// 65536, once per change of bns1 or bns2. For bns1 1.8 and bns2 1.0, Bns1_256 is 461 and
        /// Bns2_256 256; the constants give sL 13107, delta_slp 51, nACF 440, delta_c 8 and c2
        /// 34079.
        /// </summary>
        private void merge_image(double bns1, double bns2)
        {
            if (pre_bns1 == bns1 && pre_bns2 == bns2)
            {
                return;
            }

            pre_bns1 = bns1;
            pre_bns2 = bns2;

            int Bns1_256 = (int)(bns1 * 256 + 0.5);
            int Bns2_256 = (int)(bns2 * 256 + 0.5);

            int a_T = 32;
            int b_T = 26;

            double threshSL = 0.4;
            double threshL = 0.2;
            double threshH = 0.55;
            double slopeDarkDelta = 0.52;
            double delta_sL = threshSL - threshL;
            double delta_sH = threshH - slopeDarkDelta;
            int sL_256_256 = (int)(threshL * 256 * 256 + 0.5);
            int delta_slp_256 = (int)(delta_sL * 256 + 0.5);

            
            int nACF_256;
            double NoiseAmpFactor = 1.72;
            nACF_256 = (int)(256 * NoiseAmpFactor + 0.5);

            int delta_c_256 = (int)(delta_sH * 256 + 0.5);
            int c2_256_256 = (int)(slopeDarkDelta * 256 * 256 + 0.5);

            theMergeParams.Bns1_256 = Bns1_256;
            theMergeParams.Bns2_256 = Bns2_256;
            theMergeParams.a_T = a_T;
            theMergeParams.b_T = b_T;
            theMergeParams.sL_256_256 = sL_256_256;
            theMergeParams.delta_slp_256 = delta_slp_256;
            theMergeParams.nACF_256 = nACF_256;
            theMergeParams.delta_c_256 = delta_c_256;
            theMergeParams.c2_256_256 = c2_256_256;
        }

        /// <summary>
        /// Per pixel, blends a detail term and a high band into a byte. The detail AC is scaled by
        /// a gain of 0.2 plus up to about 0.2 more, added to IL, clamped at 0 and amplified about
        /// 1.72 times around IL0, then weighted by bns2. The high band IH - IM is scaled by about
        /// 0.52 to 0.55, rising with |AC| up to 32, then by bns1. The sum is divided by 256 and
        /// clamped to 0 to 255.
        /// </summary>
        void vector_Merge_Image_gpu(int[] srcAC, TheMergeParams mergeParams, int[] srcIH, int[] srcIM, int[] srcIL, int[] srcIL0, int[] srcDMag, int matSize_width, int matSize_height, byte[] matOut)
        {
            for (int idx = 0; idx < (matSize_width * matSize_height); idx++)
            {
                int idx2 = idx;

                int val = srcAC[idx2];
                int val0 = val;
                val0 = Math.Abs(val0);
                val0 = Math.Min(mergeParams.a_T, val0);
                val0 = val0 * 256;
                val0 = val0 / mergeParams.a_T;

                int valB = val;
                valB = Math.Abs(valB);
                valB = Math.Min(mergeParams.b_T, valB);
                valB = valB * 256;
                valB = valB / mergeParams.b_T;

                // The extra gain follows the larger of |AC| mapped onto 0 to 256 over 0 to 26 and
                // the PSF gain from matDMag.
                int val2 = (Math.Max(valB, srcDMag[idx2]) * mergeParams.delta_slp_256 + mergeParams.sL_256_256) * val / 65536;
                val2 = val2 + srcIL[idx2];
                val2 = Math.Max(val2, 0);
                val2 = (val2 - srcIL0[idx2]) * mergeParams.nACF_256;
                int val3 = srcIL0[idx2];
                val3 = val3 * 256;
                val2 = (val2 + val3) / 256;

                int val4 = srcIH[idx2];

                int val10 = val0;
                val4 = val4 - srcIM[idx2];
                // With AC 0, IL = IL0 = 100 and IH - IM = 10 at bns1 1.8, bns2 1.0: this term is
                // 34079 * 10 / 65536 = 5, times 461 = 2305; the other is 100 * 256 = 25600; (2305
                // + 25600) / 256 = 109.
                int val5 = (val10 * mergeParams.delta_c_256 + mergeParams.c2_256_256) * val4 / 65536 * mergeParams.Bns1_256;
                val2 = val2 * mergeParams.Bns2_256;
                int val6 = val5;
                val6 = (val6 + val2) / 256;
                val6 = Math.Max(0, val6);
                val6 = Math.Min(val6, 255);

                if (val6 > 255) val6 = 255;
                else if (val6 < 0) val6 = 0;

                matOut[idx2] = (byte)(val6);
            }
        }
        
        private void Merge_Image(int width, int height)
        {
            this.vector_Merge_Image_gpu(matAC, theMergeParams, IH, IM, IL, IL0, matDMag, width, height, EnhancedImage);
        }

        /// <summary>
        /// Installs the four level presets for one mode. Mode 0, also the fallback, uses offset 15,
        /// breakpoint 0.2 and the 10-wide PSF set; modes 1 and 2 use offset 5, breakpoint 0.1 and
        /// widths 8 and 6. Across levels 1 to 4, bns1 falls from 1.8 to 1.15, and in modes 0 and 2
        /// sharpMag rises.
        /// </summary>
        void SelectEnhanceMode(int modeIndex)
        {
            mEnhanceMode = modeIndex;

            // setEnhanceParam copies this local struct field by field, so edits between calls
            // affect only the later levels.
            ENHANCE_PARAMETERS newParameter;

            if (modeIndex == 1)
            {
                newParameter.magOffset = 5;
                newParameter.breakPoint = 0.1f;
                newParameter.slop = 1.5f;
                newParameter.psfWidth = 8;
                newParameter.sharpMag = 1.0f;
                newParameter.blurSigma = 2.0f;
                newParameter.bns1 = 1.8f;
                newParameter.bns2 = 1.0f;
                setEnhanceParam(0, newParameter);

                newParameter.bns1 = 1.6f;
                setEnhanceParam(1, newParameter);

                newParameter.bns1 = 1.3f;
                setEnhanceParam(2, newParameter);

                newParameter.bns1 = 1.15f;
                setEnhanceParam(3, newParameter);
            }
            else if (modeIndex == 2)
            {
                newParameter.magOffset = 5;
                newParameter.breakPoint = 0.1f;
                newParameter.slop = 1.5f;
                newParameter.psfWidth = 6;
                newParameter.sharpMag = 1.1f;
                newParameter.blurSigma = 2.0f;
                newParameter.bns1 = 1.8f;
                newParameter.bns2 = 1.0f;
                setEnhanceParam(0, newParameter);

                newParameter.sharpMag = 1.2f;
                newParameter.bns1 = 1.6f;
                setEnhanceParam(1, newParameter);

                newParameter.sharpMag = 1.3f;
                newParameter.bns1 = 1.3f;
                setEnhanceParam(2, newParameter);

                newParameter.sharpMag = 1.4f;
                newParameter.bns1 = 1.15f;
                setEnhanceParam(3, newParameter);
            }
            else
            {
                newParameter.magOffset = 15;
                newParameter.breakPoint = 0.2f;
                newParameter.slop = 1.5f;
                newParameter.psfWidth = 10;
                newParameter.sharpMag = 1.0f;
                newParameter.blurSigma = 2.0f;
                newParameter.bns1 = 1.8f;
                newParameter.bns2 = 1.0f;
                setEnhanceParam(0, newParameter);

                newParameter.sharpMag = 1.1f;
                newParameter.bns1 = 1.6f;
                setEnhanceParam(1, newParameter);

                newParameter.sharpMag = 1.2f;
                newParameter.bns1 = 1.3f;
                setEnhanceParam(2, newParameter);

                newParameter.sharpMag = 1.3f;
                newParameter.bns1 = 1.15f;
                setEnhanceParam(3, newParameter);
            }
        }

        /// <summary>
        /// Returns srcImage itself at level 0, otherwise the shared EnhancedImage buffer. The
        /// passes treat srcImage as row-major with Length equal to width * height.
        /// </summary>
        public byte[] EnhanceImage(byte[] srcImage, int width, int height)
        {
            if (mEnhanceLevel == 0)
            {
                return srcImage;
            }

            this.updateParams();

            int srcLength = srcImage.Length;

            // matSizewidth counts shrunk rows (height / 2) and matSizeheight shrunk columns (width
            // / 4), rounded down; 640 by 480 gives 240 rows of 160 cells.
            int matSizewidth = height / 2, matSizeheight = width / 4;
            // Lookup tables and merge constants must be current before the per-pixel passes; both
            // skip the work when their inputs are unchanged.
            this.mag();
            this.merge_image(mBns1, mBns2);
            this.SetmemIM_memIL_memIL0(srcImage, (int)(srcImage.Length));

            // IL0, IL and IM are blurred in place from widest to narrowest kernel while IH stays
            // raw; IL0 must be blurred before PSF_Image subtracts it.
            this.GaussianFilter(IL0, dstIL0out, templetL0, templetL0.Length, (int)(srcImage.Length), width, height, templetL0.Sum());

            this.GaussianFilter(IL, dstILout, templetL, templetL.Length, (int)(srcImage.Length), width, height, templetL.Sum());

            this.GaussianFilter(IM, dstIMout, templetM, templetM.Length, (int)(srcImage.Length), width, height, templetM.Sum());

            {
                SetmatE0DIDQ(matSizewidth * matSizeheight);

                // Energy comes from raw IH; full-size E0, DI and DQ must exist before Interpolate
                // writes them.
                CalculateEnergy(width, height, matSizewidth, matSizeheight);

                SetmemE0_memDI_MemDQ(srcLength);

                // Recursion weights at scale 512: lambda 0.1 gives 51 and 461 for the energy map,
                // lambda 0.15 below gives 77 and 435 for the orientation maps.
                double lambda = 0.1;
                int twopower = 9;
                int normalizedmax = 1 << twopower;
                int thresh = normalizedmax / 2;
                int a = (int)(lambda * normalizedmax + 0.5);
                int oneminusa = normalizedmax - a;
                // Arguments describe the shrunk grid: rows width / 4 long, height / 2 rows.
                this.IIRHor(matE0, matSizeheight, matSizewidth, normalizedmax, thresh, a, oneminusa);

                lambda = 0.15;
                twopower = 9;
                normalizedmax = 1 << twopower;
                thresh = normalizedmax / 2;
                a = (int)(lambda * normalizedmax + 0.5);
                oneminusa = normalizedmax - a;
                this.IIRHor(matDI, matSizeheight, matSizewidth, normalizedmax, thresh, a, oneminusa);

                lambda = 0.15;
                twopower = 9;
                normalizedmax = 1 << twopower;
                thresh = normalizedmax / 2;
                a = (int)(lambda * normalizedmax + 0.5);
                oneminusa = normalizedmax - a;
                this.IIRHor(matDQ, matSizeheight, matSizewidth, normalizedmax, thresh, a, oneminusa);

                // Upsamples each smoothed map to full size.
                Interpolate(matE0, E0, matSizeheight, matSizewidth, width, height);
                Interpolate(matDI, DI, matSizeheight, matSizewidth, width, height);
                Interpolate(matDQ, DQ, matSizeheight, matSizewidth, width, height);

                SetmatDMag_MagIdx_DirIdx(srcLength);
                // Needs full-size E0, DI and DQ and the tables built by mag.
                SelectPSF(width, height, mMagOffset);

                SetmatPsfed(srcLength);
                SetmatIL(srcLength);
                this.PSF_Image(width, height, mPSFWidth);

                // Blurs only matPsfedblur, with the sigma 2 kernel; dstIL0out is free by now and
                // serves as scratch.
                this.GaussianFilter(matPsfedblur, dstIL0out, templet2, templet2.Length, (int)(srcImage.Length), width, height, templet2.Sum());

                Sharp_Image(mSharpMag, srcLength);

                // Writes into EnhancedImage from matAC, the four planes and the gain map matDMag.
                Merge_Image(width, height);

                // Callers that keep a result must copy it before the next call with the same
                // length.
                return EnhancedImage;
            }
            

        }
    }
}
