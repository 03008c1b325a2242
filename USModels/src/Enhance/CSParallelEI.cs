/*
 * Enhances a one-byte-per-pixel, row-major image of width*height at several scales, with most
 * per-pixel work run through Parallel.For. EnhanceImage copies the input into int buffers and
 * blurs three copies with Gaussians of growing sigma. It then measures local structure on a grid
 * shrunk 4x across and 2x down, smooths and upsamples that grid, and uses it to pick a 13x13
 * kernel per pixel from a PSF bank. The kernel output, taken relative to the coarsest base, is
 * sharpened and merged with the other layers. SetEnhanceMode fills the per-level parameters, and
 * level 0 turns the whole path off.
 */
using System.Linq;

using System;
using System.Threading.Tasks;


namespace USModels.Enhance
{
   /// <summary>
   /// Every intermediate buffer is an instance field, so concurrent EnhanceImage calls on one
   /// instance would share the same buffers.
   /// </summary>
   public class CSParallelEI : IEnhance
    {
        /// <summary>
        /// Flattened kernel bank fetched once at construction; vector_PSF_Image_gpu reads it as
        /// width groups, each holding 16x16 kernels of 13x13 ints.
        /// </summary>
        int[] srcPSFs;
        /// <summary>
        /// Fixed-point merge constants, rebuilt by merge_image only when bns1 or bns2 change, and
        /// read by vector_Merge_Image_gpu.
        /// </summary>
        TheMergeParams theMergeParams = new TheMergeParams();
        /// <summary>
        /// Output buffer returned by EnhanceImage; it is reallocated only when the image length
        /// changes, so an array kept by a caller is overwritten by the next call.
        /// </summary>
        private byte[] EnhancedImage;
        /// <summary>
        /// Created by the static initializer, so GetInstance creates a new one only if this field
        /// has been set to null; the public constructor still allows separate instances.
        /// </summary>
        static CSParallelEI Instance = new CSParallelEI();

        public static CSParallelEI GetInstance()
        {
            if (Instance == null)
            {
                return Instance = new CSParallelEI();
            }
            else
            {
                return Instance;
            }
        }

        /// <summary>
        /// Sigma for templetM; field initializers run before the constructor body, so the value is
        /// set when InitEnhancer reads it.
        /// </summary>
        private double sigma3d01 = 2.4;
        /// <summary>
        /// / // additional buffers for sigma =3 filtering - Intermediate,Lower,Lower0 - C implementation
        /// </summary>
        private int oldIM_IL_IL0_length = -1;
        /// <summary>
        /// Unfiltered int copy of the source, read by the energy window, the kernel convolution and
        /// the texture term of the merge.
        /// </summary>
        private int[] dstIH;
        /// <summary>
        /// Copy blurred in place with templetM (sigma 2.4); the merge subtracts it from dstIH to
        /// get fine texture.
        /// </summary>
        private int[] dstIM;
        /// <summary>
        /// The *out buffers are scratch targets of the horizontal Gaussian pass; each filter ends
        /// with its result back in the first buffer.
        /// </summary>
        private int[] dstIMout;
        /// <summary>
        /// Copy blurred with templetL (sigma 8.33); the merge adds the scaled detail on top of it.
        /// </summary>
        private int[] dstIL;
        private int[] dstILout;
        /// <summary>
        /// Copy blurred with templetL0 (sigma 10.33), the coarsest base; the kernel output is taken
        /// relative to it, and the merge stretches the gap from it.
        /// </summary>
        private int[] dstIL0;
        private int[] dstIL0out;
        private int mKernelSize;//template size
        /// <summary>
        /// Level 0 makes EnhanceImage return its input unchanged, and level n reads parameter entry
        /// n-1.
        /// </summary>
        private int mEnhanceLevel;
        /// <summary>
        /// Starts at -1, which SetEnhanceMode never produces, so the first SetEnhanceMode call
        /// always fills the parameter table.
        /// </summary>
        private int mEnhanceMode = -1;//<! 当前的增强模式
        /// <summary>
        /// Copied from the selected table entry by updateParams at the start of each enhancement.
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
        /// One parameter set for each level 1..4, written only through setEnhanceParam; until
        /// SetEnhanceMode runs, the entries hold default struct values.
        /// </summary>
        private ENHANCE_PARAMETERS[] theEnhanceParameters = new ENHANCE_PARAMETERS[4];

        /// <summary>
        /// Each old*_length field remembers the size last allocated for its buffer group, so those
        /// buffers are reallocated only on a size change and are otherwise reused without clearing.
        /// </summary>
        private int oldE0DIDQ_length = -1;
        private int[] DstMat;
        /// <summary>
        /// Structure measures on the shrunk grid, (height/2) rows of width/4 cells in row-major
        /// order: E0 is a scaled local energy, and DI and DQ are orientation contrasts.
        /// </summary>
        private int[] matE0;
        private int[] matDI;
        private int[] matDQ;

        private int oldDMag_MagIdx_DirIdx_length = -1;
        /// <summary>
        /// Per-pixel detail gain from m_Mag_LUT_256, in the range 0..256.
        /// </summary>
        private int[] matDMag;
        /// <summary>
        /// Per-pixel kernel magnitude index 0..15, taken from m_Mag_LUT_15.
        /// </summary>
        private int[] matMagIdx;
        /// <summary>
        /// Per-pixel orientation index 0..15, in steps of 180/16 degrees.
        /// </summary>
        private int[] matDirIdx;

        private int oldPsfed_length = -1;
        /// <summary>
        /// Kernel-filtered detail, which is the PSF output minus dstIL0.
        /// </summary>
        private int[] matPsfed;
        /// <summary>
        /// Second copy of that detail, blurred with templet2 before sharpening.
        /// </summary>
        private int[] matPsfedblur;
        /// <summary>
        /// Sharpened detail (2*matPsfed - matPsfedblur) that feeds the merge.
        /// </summary>
        private int[] matAC;

        private int oldIL_length = -1;
        private int[] matIL;


        /// <summary>
        /// Builds the Gaussian kernels and fetches the PSF bank; no level or mode is set here.
        /// </summary>
        public CSParallelEI()
        {
            InitEnhancer();
        }

        //Enhancer templates
       
        private int[] templet2;
        private int[] templetM;//中级基底层滤波核
        private int[] templetL;//高级基础层滤波核
        private int[] templetL0;//最高级基础层滤波核

        //核心函数初始化
        private bool InitEnhancer()
        {

            // GenerateGaussianTemplate ignores its first two arguments and sizes each kernel as
            // round(6*sigma) made odd: sigma 2 gives 13 taps, 2.4 gives 15, 8.33 gives 51 and
            // 10.33 gives 63.
            templet2 = GenerateGaussianTemplate(new int[7], 2, 2d);
            templetM = GenerateGaussianTemplate(new int[7], 2, sigma3d01);
            templetL = GenerateGaussianTemplate(new int[7], 2, 8.33);
            templetL0 = GenerateGaussianTemplate(new int[7], 2, 10.33);
            srcPSFs = PSFPool.getInstance().getPSFs();
            return true;
        }
        /// <summary>
        /// Array.Copy widens each byte to int, and every destination receives dst_a.Length
        /// elements, so all four buffers must be at least that long; SetmemIM_memIL_memIL0
        /// allocates them together with one length.
        /// </summary>
        void vector_copyarray_gpu(byte[] src, int[] dst_a, int[] dst_b, int[] dst_c, int[] dst_d)
        {
            Array.Copy(src, dst_a, dst_a.Length);
            Array.Copy(src, dst_b, dst_a.Length);
            Array.Copy(src, dst_c, dst_a.Length);
            Array.Copy(src, dst_d, dst_a.Length);

        }
        /// <summary>
        /// Reallocates all eight buffers together only when the length differs from the cached one,
        /// then reloads the four inputs from src. It must run before any filter, because the
        /// filters overwrite those inputs in place.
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
            }
            vector_copyarray_gpu(src, dstIM,dstIL, dstIL0, dstIH);
        }

        /// <summary>
        /// Indexes outside 0..3 are ignored without error; the fields are copied one by one into a
        /// fresh struct before it is stored.
        /// </summary>
        private void setEnhanceParam(int enhLevel, ENHANCE_PARAMETERS enhanceparameters)
        {
            if (enhLevel < 0 || enhLevel >= 4)
            {
                return;
            }
            ENHANCE_PARAMETERS param = new ENHANCE_PARAMETERS();
            param.magOffset = enhanceparameters.magOffset;
            param.breakPoint = enhanceparameters.breakPoint;
            param.slop = enhanceparameters.slop;
            param.psfWidth = enhanceparameters.psfWidth;
            param.sharpMag = enhanceparameters.sharpMag;
            param.blurSigma = enhanceparameters.blurSigma;
            param.bns1 = enhanceparameters.bns1;
            param.bns2 = enhanceparameters.bns2;
            theEnhanceParameters[enhLevel] = param;
        }

        /// <summary>
        /// Values below 0 become 0 and values above 4 become 4; 0 disables enhancement, and 1..4
        /// select theEnhanceParameters[0..3].
        /// </summary>
        public void SetEnhanceLevel(int level)
        {
            mEnhanceLevel = level;
            if (mEnhanceLevel < 0)
            {
                mEnhanceLevel = 0;
                return;
            }
            if (mEnhanceLevel > 4)
            {
                mEnhanceLevel = 4;
            }
        }
        public int GetEnhanceLevel()
        {
            return mEnhanceLevel;
        }
        /// <summary>
        /// Any mode outside 0..2 falls back to 0, and the table is rebuilt only when the resulting
        /// mode differs from the current one.
        /// </summary>
        public void SetEnhanceMode(int mode)
        {
            int validMode = 0;
            if (mode >= 0 && mode <= 2)
            {
                validMode = mode;
            }
            else
            {
                validMode = 0;
            }
            if (validMode != mEnhanceMode)
            {
                SelectEnhanceMode(validMode);
            }
            return;
        }
        public int GetEnhanceMode()
        {
            return mEnhanceMode;
        }
        //高斯滤波
        void vector_GaussianFilterHor_gpu(int[] res, int[] resout, int[] templet, int tlength, int maxlength, int width, int height,int templetesum)
        {
            // Each output pixel takes the centre weight plus symmetric pairs idx+i and idx-i
            // weighted by templet[Middle+i], then divides by templetesum, so the kernel weights
            // need no prior normalization.
            int size = width * height;
            int MiddleIndex = tlength / 2;
            Parallel.For(0, size, idx =>
            {
                // Index of the first pixel in this pixel's row; taps are kept inside this row.
                int rw = (idx / width) * width;
                int sum = res[idx] * templet[MiddleIndex];
                for (int i = 1; i <= MiddleIndex; ++i)
                {
                    int next = idx + i;
                    // Taps past the row end mirror to the left: with width 10, column 9 and i=2,
                    // the tap reads column 7.
                    if (next >= rw + width)
                    {
                        next = idx + -i;
                    }
                    int before = idx - i;
                    // Taps before the row start mirror to the right, so at column 0 both taps of a
                    // pair read column i.
                    if ((before < rw) || (before < 0))
                    {
                        before = idx + i;
                    }
                    int tmp = res[next] + res[before];
                    sum += tmp *  templet[i + MiddleIndex];
                }
                // A flat region of value v keeps exactly v, because the symmetric weights add up
                // to templetesum.
                resout[idx] = sum / templetesum;
            });

        }

        //垂直方向的高斯滤波
        void vector_GaussianFilterVel_gpu(int[] res, int[] resout, int[] templet, int tlength, int maxlength, int width, int height,int templetesum)
        {
            int size = width * height;
            int MiddleIndex = tlength / 2;
            Parallel.For(0, size, idx =>
            {
                int len;
                // Row index of this pixel.
                int c = (idx / width);
                int sum = res[idx] * templet[MiddleIndex];
                for (int i = 1; i <= MiddleIndex; ++i)
                {
                    len = i * width;
                    int next = idx + len;
                    // Taps below the last row mirror upward by the same distance.
                    if ((c + i) > (height - 1))
                    {
                        int y1 = i < 0 ? -i : i;
                        next = idx - y1 * width;
                    }
                    int before = idx - len;
                    // Taps above the first row reuse the lower tap, so both weights of the pair
                    // fall on that tap.
                    if (before < 0)
                    {
                        before = next;
                    }
                    int tmp = res[next] + res[before];
                    sum += tmp *  templet[i + MiddleIndex];
                }
                resout[idx] = sum / templetesum;
            });

        }

        //高斯滤波水平垂直方向一起滤波
        private void GaussianFilter(int[] n1, int[] n2, int[] templete, int length, int maxlength, int width, int height,int templetesum)
        {
            // The horizontal pass writes n2 and the vertical pass writes back into n1, so the
            // result ends in n1 and n2 is scratch. Parallel.For returns only after every iteration
            // finishes, so the vertical pass reads a complete n2.
            vector_GaussianFilterHor_gpu(n1, n2, templete, length, maxlength, width, height,templetesum);
            vector_GaussianFilterVel_gpu(n2, n1, templete, length, maxlength, width, height, templetesum);
        }

        /// <summary>
        /// First-order recursive smoothing of each row in place. The forward pass starts at the
        /// second element with y[j] = (coef*y[j-1] + comp_coef*x[j] + con2)/con, and the backward
        /// pass starts at the second-to-last element using y[j+1]. forlength is the row count, and
        /// each row is independent of the others.
        /// </summary>
        void vector_iirfilter_gpu(int[] src, int width, int con, int con2, int coef, int comp_coef, int forlength)
        {
            Parallel.For(0, forlength, idx =>
                {
                    for (int j = (width * idx + 1); j < (width * idx + width); ++j)
                    {
                        src[j] = (coef * src[j - 1] + comp_coef * src[j] + con2) / con;
                    }
                    for (int j = (width * idx + width - 1 - 1); j >= (width * idx); --j)
                    {
                        src[j] = (coef * src[j + 1] + comp_coef * src[j] + con2) / con;
                    }
                });
        }
        /// <summary>
        /// Ĉ垂直方向平滑
        /// </summary>
        /// <param name="src"></param>
        /// <param name="width"></param>
        /// <param name="con"></param>
        /// <param name="coef"></param>
        /// <param name="comp_coef"></param>
        /// <param name="forlength"></param>
        void vector_iirfilterVel_gpu(int[] src, int height, int width, int con, int con2, int coef, int comp_coef, int forlength)
        {
            Parallel.For(0, forlength, idx =>
            {
                {//vector tu zhong从上往下

                    // For column idx: top to bottom from row 1, then bottom to top from row
                    // height-2.
                    for (int j = (idx + width); j <= (idx + (height - 1) * width); j += width)
                    {
                        src[j] = (coef * src[j - width] + comp_coef * src[j] + con2) / con;
                    }

                    for (int j = (idx + (height - 1 - 1) * width); j >= idx; j -= width)
                    {
                        src[j] = (coef * src[j + width] + comp_coef * src[j] + con2) / con;
                    }
                }
            });
        }

        /// <summary>
        /// IIR滤波水平和垂直方向
        /// </summary>
        /// <param name="n1"></param>
        /// <param name="con"></param>
        /// <param name="coef"></param>
        /// <param name="comp_coef"></param>
        private void IIRHor(int[] n1, int width, int height, int con, int con2, int coef, int comp_coef)
        {
            // Rows first, then columns, both in place on n1. With con 512 and coef 51, a step from
            // 0 to 512 becomes 461 on its first sample of the forward pass.
            vector_iirfilter_gpu(n1, width, con, con2, coef, comp_coef, height);
            vector_iirfilterVel_gpu(n1, height, width, con, con2, coef, comp_coef, width);
        }

        /// <summary>
        /// Upsamples the shrunk grid 4x across and 2x down: source cell (r,c) fills the 2x4 block
        /// of dst whose top-left corner is (2r, 4c). It interpolates toward the right neighbour
        /// (pret21) and the cell below (pret12), and dstW is the output row stride.
        /// </summary>
        void vector_interpolate_gpu(int[] src, int[] dstMat,int srcW,int srcH,int dstW,int dstH)
        {
            int size = srcW * srcH;
            Parallel.For(0, size, idx =>
            {
                int c = idx % srcW;
                int r = idx / srcW;
                // The last source row is handled as the row above it, and the last column as
                // column srcW-3. Such cells recompute exactly the block of the cell they map to,
                // so the parallel writes agree.
                if (r > (srcH - 1 - 1))
                {
                    r = r - 1;
                }
                if (c > (srcW - 1 - 1))
                {
                    c = (srcW - 1 - 1) - 1;
                }
                int tx1 = c * 4;
                int ty1 = r * 2;
                int tz1 = r * srcW + c;
                int uz1 = ty1 * dstW + tx1;

                // A neighbour is used only below the second-to-last index; otherwise the cell's
                // own values are reused, which flattens the block in that direction.
                bool bRow = false, bLine = false;
                if (c < (srcW - 1 - 1))
                {
                    bLine = true;
                }
                if (r < (srcH - 1 - 1))
                {
                    bRow = true;
                }
        
                int pret11 = src[tz1];
                int pret12 = pret11;
                if (bRow)
                {
                    pret12 = src[tz1 + srcW];
                }
                int pret21;
                int pret22;
                if (bLine)
                {
                    pret21 = src[tz1 + 1];
                    pret22 = bRow ? src[tz1 + srcW + 1] : pret21;
                }
                else
                {
                    pret21 = pret11;
                    pret22 = pret12;
                }

                // Top row at quarter steps: with p11 = 0 and a right neighbour of 8, it gets 0, 2,
                // 4, 6.
                dstMat[uz1] = src[tz1];
                dstMat[uz1 + 2] = (pret11 + pret21) / 2;
                dstMat[uz1 + 1] = (pret11 + dstMat[uz1 + 2]) / 2;
                dstMat[uz1 + 3] = (pret21 + dstMat[uz1 + 2]) / 2;

                uz1 = uz1 + dstW;
                tz1 = tz1 + srcW;

                // Second row averages with the row below: with p11 0, right 8, below 4 and
                // below-right 12, it gets 2, 4, 6, 8.
                dstMat[uz1] = (pret11 + pret12) / 2;
                dstMat[uz1 + 2] = (pret11 + pret12 + pret21 + pret22) / 4;
                dstMat[uz1 + 1] = (dstMat[uz1] + dstMat[uz1 + 2]) / 2;
                dstMat[uz1 + 3] = ((pret21 + pret22) / 2 + dstMat[uz1 + 2]) / 2;
            });

        }

        private void Interpolate(int[] src, int[] dst, int srcW, int srcH, int dstW, int dstH)
        {
            vector_interpolate_gpu(src, dst, srcW, srcH, dstW,dstH);
        }

        /// <summary>
        /// Shrunk-grid buffers, reallocated only when their cell count changes.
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
        /// For each shrunk cell, takes a 9x9 window of the unfiltered image with clamped edges.
        /// From it, it derives the window variance and the energy of the deviation sums along
        /// columns, rows, anti-diagonals and diagonals. E0 is those four energies as a percentage
        /// of the variance. DI contrasts columns against rows, and DQ anti-diagonals against
        /// diagonals. As CalculateEnergy calls it, matSizeheight holds the image width and
        /// matSizewidth the height.
        /// </summary>
        private void vector_cal_energy_gpu(int[] srcMat,int[] matE0,int[] matDI,int[] matDQ,int matSizeheight,int matSizewidth,int matShrunkSizewidth,int matShrunkSizeheight)
        {
            int forlength = matShrunkSizewidth * matShrunkSizeheight;
            Parallel.For(0, forlength, srcidx =>
            {
                // ifw runs over the height/2 shrunk rows and ifh over the width/4 shrunk columns,
                // so the window is centred at image row 2*ifw, column 4*ifh.
                int ifw = srcidx % matShrunkSizewidth;
                int ifh = srcidx / matShrunkSizewidth;
                int orgrow = ifw * 2;
                int orgline = ifh * 4;
                int L = 9;
                int sz = L * L;
                // Fixed-point scale 2^15: hlambda_14_18 = round(32768/9) = 3641 and
                // hlambda_14_18_2d = round(32768/81) = 405.
                int hlambda_2_14_18 = 32768;
                int hlambda_2_14_18_div_2 = hlambda_2_14_18 / 2;
                int hlambda_14_18 = (int)(((float)(hlambda_2_14_18) / (float)(L)) + 0.5f);//3.64x
                int hlambda_14_18_2d = (int)(((float)(hlambda_2_14_18) / (float)(sz)) + 0.5f);//0.44x
                float meantile = 0;
                float stdrowtile = 0;
                // Sum and sum of squares over the 81 clamped samples; p steps rows with stride
                // matSizeheight (the image width), and q steps columns.
                for (int p = (orgrow - 4); p <= (orgrow + 4); p++)
                {
                    int r = System.Math.Min(matSizewidth - 1, System.Math.Max(p, 0)) * matSizeheight;
                    for (int q = (orgline - 4); q <= (orgline + 4); q++)
                    {
                        int c = System.Math.Min(matSizeheight - 1, System.Math.Max(q, 0));
                        int templat = srcMat[r + c];
                        meantile += templat;
                        stdrowtile += templat * templat;
                    }
                }
                float meantile2 = meantile * meantile;
                // 9*sum(x^2) - sum(x)^2/9 equals 729 times the population variance of the window,
                // so the later division by L3 = 729 leaves the variance itself.
                int ismemtilestd = (int)(L * stdrowtile - (meantile2 * hlambda_14_18 + hlambda_2_14_18_div_2) / hlambda_2_14_18 + 0.5f); //2*2^14

                // Rounded window mean, about sum/81: a sum of 8100 gives 100.
                int ismemtilemean = (int)(meantile * hlambda_14_18_2d + hlambda_2_14_18_div_2) / hlambda_2_14_18;
                int ismemrowstd = 0;
                // For each column, the 9 deviations from the mean are summed down the rows and the
                // square is added; columns that differ from one another raise this term.
                for (int q = (orgline - 4); q <= (orgline + 4); q++)
                {
                    int c = System.Math.Min(matSizeheight - 1, System.Math.Max(q, 0));
                    int rowtile = 0;
                    for (int p = (orgrow - 4); p <= (orgrow + 4); p++)
                    {

                        int r = System.Math.Min(matSizewidth - 1, System.Math.Max(p, 0));
                        int temp = srcMat[r * matSizeheight + c] - ismemtilemean;
                        rowtile += temp;

                    }
                    ismemrowstd += rowtile * rowtile;
                }

                // Same with row sums taken across the columns; rows that differ raise this term.
                int ismemcolstd = 0;
                for (int p = (orgrow - 4); p <= (orgrow + 4); p++)
                {
                    int rowtile = 0;
                    int r = System.Math.Min(matSizewidth - 1, System.Math.Max(p, 0)) * matSizeheight;
                    for (int q = (orgline - 4); q <= (orgline + 4); q++)
                    {
                        int c = System.Math.Min(matSizeheight - 1, System.Math.Max(q, 0));
                        int temp = srcMat[r + c] - ismemtilemean;
                        rowtile += temp;

                    }
                    ismemcolstd += rowtile * rowtile;
                }

                int ismemcurstd = 0;
                // p, the row offset plus the column offset, indexes the 17 anti-diagonals of the
                // window; each one sums its deviations and adds the square.
                for (int p = 0; p <= 16; p++)
                {
                    int rowtile = 0;
                    for (int q = 0; q <= System.Math.Min(p, 8); q++)
                    {
                        int m = p - q;
                        if (m >= 0 && m < L)
                        {
                            int r = System.Math.Min(matSizewidth - 1, System.Math.Max(orgrow + q - 4, 0));
                            int c = System.Math.Min(matSizeheight - 1, System.Math.Max(orgline + m - 4, 0));
                            int temp = srcMat[r * matSizeheight + c] - ismemtilemean;
                            rowtile += temp;
                        }
                    }
                    ismemcurstd = ismemcurstd + rowtile * rowtile;
                }

                int ismememreval = 0;
                // A column offset of 8-(p-q) keeps column minus row constant, so these are the 17
                // diagonals in the other direction.
                for (int p = 0; p <= 16; p++)
                {
                    int rowtile = 0;
                    for (int q = 0; q <= System.Math.Min(p, 8); q++)
                    {
                        int m = L - 1 - (p - q);
                        if (m >= 0 && m < L)
                        {
                            int r = System.Math.Min(matSizewidth - 1, System.Math.Max(orgrow + q - 4, 0));
                            int c = System.Math.Min(matSizeheight - 1, System.Math.Max(orgline + m - 4, 0));
                            int temp = srcMat[r * matSizeheight + c] - ismemtilemean;
                            rowtile += temp;
                        }
                    }
                    ismememreval = ismememreval + rowtile * rowtile;
                }

                int L3 = L * L * L;
                ismemtilestd = ismemtilestd / L3;
                // The floor of 700 keeps flat, low-variance windows from producing large energies.
                ismemtilestd = Math.Max(ismemtilestd, 700);
                ismemrowstd = ismemrowstd / L3;
                ismemcolstd = ismemcolstd / L3;
                ismemcurstd = ismemcurstd / L3;
                ismememreval = ismememreval / L3;

                // A window whose columns differ but whose columns are each constant makes the
                // column term equal to the variance and the row term zero.
                float rideenergy = (float)(((float)ismemrowstd + (float)ismemcurstd + (float)ismemcolstd + (float)ismememreval) * 100d / ismemtilestd);

                // Stored row-major on the shrunk grid with width/4 cells per row, the layout that
                // IIRHor and Interpolate read.
                int realenergyIdx = ifw * matShrunkSizeheight + ifh;
                matE0[realenergyIdx] = (int)(rideenergy + 0.5);
                // DI is positive when column differences dominate (vertical stripes) and negative
                // for horizontal stripes; DQ contrasts the two diagonal directions the same way.
                matDI[realenergyIdx] = (ismemrowstd - ismemcolstd);
                matDQ[realenergyIdx] = (ismemcurstd - ismememreval);
            });

        }

        /// <summary>
        /// EnhanceImage passes the shrunk height third and the shrunk width fourth, which is the
        /// order vector_cal_energy_gpu needs for its loop and indexing.
        /// </summary>
        private void CalculateEnergy(int matSizewidth, int matSizeheight, int matShrunkSizewidth, int matShrunkSizeheight)
        {
            vector_cal_energy_gpu(dstIH, matE0, matDI, matDQ, matSizewidth, matSizeheight, matShrunkSizewidth, matShrunkSizeheight);
        }

        /// <summary>
        /// Full-resolution per-pixel buffers, reallocated only when the length changes.
        /// </summary>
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
        /// For each pixel, maps the upsampled energy through the LUTs to a magnitude index and a
        /// gain, and maps the DI/DQ angle to one of 16 orientations. As SelectPSF calls it,
        /// matSizeheight is the image width and matSizewidth the height, so iw is the row and ih
        /// the column.
        /// </summary>
        private void vector_Select_PSF_gpu(int[] srcE0, int[] srcDI, int[] srcDQ, int[] magLUT15, int[] magLUT256, int matSizeheight, int matSizewidth, int mutableParammagOffset, int[] matDMag, int[] matMagIdx, int[] matDirIdx)
        {

            int forlength = matSizewidth * matSizeheight;
            Parallel.For(0, forlength, srcidx =>
            {
                int iw = (srcidx % (matSizewidth));

                int ih = (srcidx / matSizewidth);
                int x = iw;
                int y = ih;
                int _idx = x * matSizeheight + y;
                int power = srcE0[_idx];
                int power_8bit = power;

                //Guidance Of Parameters
                power_8bit -= mutableParammagOffset;
                // Subtracting magOffset and clamping to 0..135 keeps the index inside the
                // 136-entry LUTs: E0 150 with offset 15 gives 135, and E0 10 gives 0.
                power_8bit = Math.Min(Math.Max(power_8bit, 0), 135);

                matMagIdx[_idx] = magLUT15[power_8bit];
                matDMag[_idx] = magLUT256[power_8bit];


                // atan2 gives an angle in degrees between -180 and 180; halving maps it to
                // -90..90, and negative values are then shifted into 0..180.
                float curaf = (float)Math.Atan2((float)srcDQ[_idx], (float)srcDI[_idx]);
                curaf = (float)(curaf / 3.14159265359 * 180 / 2);
                if (curaf < 0)
                {
                    curaf += 180;
                }
                else if (curaf > 180)
                {
                    curaf -= 180;
                }
                // round(angle/180*16) mod 16: DI>0 with DQ=0 gives 0; DQ>0 with DI=0 gives 45
                // degrees and index 4; DI<0 with DQ=0 gives 90 and index 8; 179 degrees rounds to
                // 16 and wraps to 0.
                int mv = (int)((curaf / 180d) * 16 + 0.5);
                matDirIdx[_idx] = mv % 16;


            });



        }

        /// <summary>
        /// Reads the upsampled E0, DI and DQ and the current LUTs, so it must follow the three
        /// Interpolate calls and mag().
        /// </summary>
        private void SelectPSF(int matSizewidth, int matSizeheight, int mutableParammagOffset)
        {
            vector_Select_PSF_gpu(E0, DI, DQ, m_Mag_LUT_15, m_Mag_LUT_256, matSizewidth, matSizeheight, mutableParammagOffset, matDMag, matMagIdx, matDirIdx);
        }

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
        /// For each pixel, convolves the unfiltered image with the 13x13 kernel chosen by that
        /// pixel's magnitude and orientation indices, with clamped edges. It normalizes by the
        /// kernel sum and subtracts the coarse base srcIL0. As called, matSizeheight is the image
        /// width and matSizewidth the height.
        /// </summary>
        private void vector_PSF_Image_gpu(int[] srcIH, int[] srcMagIdx, int[] srcDirIdx, int[] srcPSFs, int[] srcIL, int matSizeheight, int matSizewidth, int mutableParampsfWidth, int[] matPsfed, int[] matPsfedblur)
        {
            int forlength = matSizeheight * matSizewidth;
            Parallel.For(0, forlength, srcidx =>
            {
                int ifw = srcidx % matSizewidth;
                int ifh = srcidx / matSizewidth;
                int origw = ifw;
                int origh = ifh;
                int w = origw * matSizeheight + origh;

                int midx = srcMagIdx[w];
                int didx = srcDirIdx[w];
                int L = 13;
                int N = L / 2;
                // Selects the width group: psfWidth 10 gives group 0, 8 gives group 1 and 6 gives
                // group 2.
                int off_small = (10 - mutableParampsfWidth) / 2;
                // Each group holds 16 magnitudes x 16 orientations of 169 values: psfWidth 8, midx
                // 3 and didx 4 start at 43264 + 169*52 = 52052.
                int startIdx = off_small * L * L * 16 * 16 + L * L * (midx * 16 + didx);

                int threadTemp1 = 0; int threadTemp2 = 0;
                for (int p = origw - N, ip = 0; p <= origw + N; ++p, ++ip)
                {
                    int c = (Math.Min(matSizewidth - 1, Math.Max(p, 0)))*matSizeheight;
                    int ips = ip * L;
                    for (int q = origh - N, iq = 0; q <= origh + N; ++q, ++iq)
                    {
                        int r = (Math.Min(matSizeheight - 1, Math.Max(q, 0)));
                        int is_data = srcIH[c + r];
                        int ps_data = srcPSFs[startIdx + ips + iq];
                        threadTemp1 = threadTemp1 + (is_data * ps_data);

                        threadTemp2 = threadTemp2 + ps_data;
                    }

                }
 
                // Weighted mean, rounded half up by adding half the weight sum before dividing.
                int tempPSFed = ((threadTemp1 + threadTemp2 / 2) / threadTemp2);
                // Subtracting the sigma-10.33 base leaves a signed detail value.
                tempPSFed = tempPSFed - srcIL[w];
                matPsfed[w] = tempPSFed;
                // Both buffers start equal; the next step blurs only matPsfedblur.
                matPsfedblur[w] = tempPSFed;
            });

        }

        private void PSF_Image(int matSizewidth, int matSizeheight, int mutableParampsfWidth)
        {
            vector_PSF_Image_gpu(dstIH, matMagIdx, matDirIdx, srcPSFs, dstIL0, matSizewidth, matSizeheight, mutableParampsfWidth, matPsfed, matPsfedblur);
        }
        /// <summary>
        /// Returns a new array, and the templet and ksize arguments are overwritten. Each weight is
        /// its Gaussian value divided by the edge value (the smallest) and rounded, so the edge
        /// weight is 1; for sigma 2 the centre weight is exp(4.5), rounded to 90.
        /// </summary>
        private int[] GenerateGaussianTemplate(int[] templet, int ksize, double sigma)
        {
            ksize = (int)(6 * sigma + 0.5);
            if (ksize % 2 == 0)
            {
                ksize++;
            }
            float[] tempFl = new float[ksize];
            templet = new int[ksize];//不去进行归一化*512
            int idx = 0;
            for (int i = -(ksize / 2); i <= (ksize / 2); ++i)
            {
                double result = Math.Exp(-((i) * (i) / (2 * sigma * sigma)));
                result = result / (sigma * Math.Sqrt(2 * Math.PI));
                tempFl[idx] = (float)result;
                ++idx;
            }
            float min = tempFl[0];
            for (int i = 0; i < tempFl.Length; ++i)
            {
                tempFl[i] = tempFl[i] / min;
                templet[i] = (int)(tempFl[i] + 0.5);
            }

            return templet;
        }
        int m_size = 136;
        double[] m_buffer = new double[136];

        /// <summary>
        /// Fills the shared m_buffer with start..stop and returns that same array; m_buffer has
        /// room for 136 values, which matches 0..135.
        /// </summary>
        double[] GenerateLUT(double start, double stop)
        {
            m_size = (int)(stop - start + 1);
            for (int i = 0; i < m_size; i++)
            {
                m_buffer[i] = start + i;
            }
            return m_buffer;
        }

        /// <summary>
        /// Logistic curve centred at breakpoint with steepness slop*4, applied in place to m_size
        /// entries. It is then rescaled so the first entry maps to start and the last entry to end.
        /// </summary>
        double[] s_trans(double[] m_buffer, double start, double end, double breakpoint, double slop)
        {
            for (int i = 0; i < m_size; i++)
            {
                m_buffer[i] = start + (end - start) / (1 + Math.Exp(-slop * 4 * (m_buffer[i] - breakpoint)));
            }
            //Force minimum and maximum value
            if (m_size > 0)
            {
                double min = m_buffer[0], max = m_buffer[m_size - 1];
                for (int i = 0; i < m_size; i++)
                {
                    m_buffer[i] = start + (end - start) * (m_buffer[i] - min) / (max - min);
                }

            }
            return m_buffer;
        }
        /// <summary>
        /// 136-entry LUTs indexed by the clamped energy 0..135: _15 gives a magnitude index 0..15,
        /// and _256 a gain 0..256.
        /// </summary>
        int[] m_Mag_LUT_15 = new int[136];
        int[] m_Mag_LUT_256 = new int[136];
        /// <summary>
        /// -1 differs from every preset breakpoint and slop, so the first mag() call builds the
        /// LUTs.
        /// </summary>
        float prevBreakPoint = -1;
        float prevSlop = -1;
        void updateParams()
        {
            // Levels 1..4 read entries 0..3; EnhanceImage calls this only after its level-0
            // return, which keeps the index at or above 0.
            ENHANCE_PARAMETERS currentlevelparams = theEnhanceParameters[mEnhanceLevel - 1];
            mMagOffset = (int)currentlevelparams.magOffset;
            mBreakPoint = currentlevelparams.breakPoint;
            mSlop = currentlevelparams.slop;
            mPSFWidth = (int)currentlevelparams.psfWidth;
            mSharpMag = currentlevelparams.sharpMag;
            mBlurRadius = currentlevelparams.blurSigma;//模糊滤波核sigma

            mBns1 = currentlevelparams.bns1;
            mBns2 = currentlevelparams.bns2;
        }

        /// <summary>
        /// Rebuilds both LUTs only when breakpoint or slop has changed. With breakpoint 0.1 and
        /// slop 1.5, entry 27 (x = 0.2) lands at about 0.454 after rescaling, which gives 7 and
        /// 116.
        /// </summary>
        void mag()
        {
            if ((mBreakPoint == prevBreakPoint) && (mSlop == prevSlop))
                return;

            prevBreakPoint = mBreakPoint;
            prevSlop = mSlop;
            double[] temp = GenerateLUT(0, 135);

            for (int i = 0; i < temp.Length; i++)
            {//0-1之间
                // Scales 0..135 to 0..1, so breakpoint and slop act on a unit range.
                temp[i] = temp[i] / 135;
            }
            temp = s_trans(temp, 0, 1, mBreakPoint, mSlop);

            for (int i = 0; i < 136; i++)
            {
                m_Mag_LUT_15[i] = (int)(temp[i] * 15 + 0.5);
                m_Mag_LUT_256[i] = (int)(temp[i] * 256 + 0.5);
            }
            SetmagLUT15_magLUT256(m_Mag_LUT_15, m_Mag_LUT_256);
        }

        /// <summary>
        /// Full-resolution E0, DI and DQ, filled by Interpolate.
        /// </summary>
        private int oldmemE0_memDI_memDQ_length = -1;
        int[] E0;
        int[] DI;
        int[] DQ;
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
        /// Unsharp step, 2*psfed - blurred: values 10 and 6 give 14; it runs sequentially over
        /// length entries.
        /// </summary>
        void vector_Sharp_ImageMPS_gpu(int[] srcPsfed, int[] srcPsfBlur, float mutableParams_sharpMag, int[] dstAC,int length)
        {
            for (int idx = 0; idx < length; idx++)
            {
                int src1 = srcPsfed[idx];
                int src2 = srcPsfBlur[idx];
                float res = src1 * 2f - src2;//float类型

                int idx1 = (int)(res + 0.5f);
                dstAC[idx] = idx1;
            }
      
        }

        private void Sharp_Image(float mutableParams_sharpMag,int srclength)
        {
            vector_Sharp_ImageMPS_gpu(matPsfed, matPsfedblur, mutableParams_sharpMag, matAC,srclength);
        }

        /// <summary>
        /// Last bns pair used; -1 makes the first merge_image call fill theMergeParams.
        /// </summary>
        double pre_bns1 = -1;
        double pre_bns2 = -1;
        /// <summary>
        /// Converts the constants to fixed point (x256 or x65536, rounded). The detail gain runs
        /// from 13107/65536, about 0.20, to (256*51+13107)/65536, about 0.40. The texture gain runs
        /// from 34079/65536, about 0.52, to (256*8+34079)/65536, about 0.55. bns1 1.8 becomes 461.
        /// </summary>
        void merge_image(double bns1, double bns2)
        {
            if ((pre_bns1 == bns1) && (pre_bns2 == bns2))
            {
                return;
            }
            pre_bns1 = bns1;
            pre_bns2 = bns2;
            int bns1_256 = (int)(bns1 * 256 + 0.5);
            int bns2_256 = (int)(bns2 * 256 + 0.5);
            // Caps on |AC| before it is scaled to 0..256: 32 for the texture gain and 26 for the
            // detail gain.
            int a_T = 32;
            int b_T = 26;

            double sL = 0.40;
            double L1 = 0.20;

            double c = 0.55;
            double c1 = 0.52;


            double delta_s = (sL - L1);
            double delta_c = (c - c1);

            int sL_256_256 = (int)(L1 * 256 * 256 + 0.5);
            int delta_slp_256 = (int)(delta_s * 256 + 0.5);

            double nACF = 1.72;


            // 1.72 is stored as 440/256, rounded from 440.32.
            int nACF_256 = (int)(nACF * 256 + 0.5);

            int delta_c_256 = (int)(delta_c * 256 + 0.5);
            int c2_256_256 = (int)(c1 * 256 * 256 + 0.5);

            theMergeParams.Bns1_256 = bns1_256;
            theMergeParams.Bns2_256 = bns2_256;
            theMergeParams.a_T = a_T;
            theMergeParams.b_T = b_T;
            theMergeParams.sL_256_256 = sL_256_256;
            theMergeParams.delta_slp_256 = delta_slp_256;
            theMergeParams.nACF_256 = nACF_256;
            theMergeParams.delta_c_256 = delta_c_256;
            theMergeParams.c2_256_256 = c2_256_256;
        }

        /// <summary>
        /// For each pixel, the detail AC is scaled by a gain of about 0.20 to 0.40 that grows with
        /// |AC| and with DMag, then added to the sigma-8.33 base. The gap between that sum and the
        /// sigma-10.33 base is stretched by 1.72. The texture IH - IM is scaled by about 0.52 to
        /// 0.55, growing with |AC|. The two parts are weighted by bns1 and bns2, summed, divided by
        /// 256 and clamped to 0..255.
        /// </summary>
        void vector_Merge_Image_gpu(int[] srcAC, TheMergeParams mergeParams, int[] srcIH, int[] srcIM, int[] srcIL, int[] srcIL0, int[] srcDMag, int matSize_width, int matSize_height, byte[] matOut)
        {
            int forlength = matSize_width * matSize_height;
            Parallel.For(0, forlength, srcidx =>
            {
                int dstidx = srcidx;
                int ACIndex = (int)srcAC[dstidx];
                int absACIndex = ACIndex;
                absACIndex = Math.Abs(absACIndex);
                absACIndex = Math.Min(mergeParams.a_T, absACIndex);
                absACIndex *= 256;
                absACIndex /= mergeParams.a_T;
                int absACIndexk = ACIndex;
                absACIndexk = Math.Abs(absACIndexk);
                absACIndexk = Math.Min(mergeParams.b_T, absACIndexk);
                absACIndexk *= 256;
                absACIndexk /= mergeParams.b_T;
                // With AC 20 and DMag 100: absACIndexk is 196, and (196*51+13107)*20/65536 = 7 is
                // added to IL.
                int SigmaL = (int)(((Math.Max(absACIndexk, srcDMag[dstidx]) * mergeParams.delta_slp_256 + mergeParams.sL_256_256) * (int)(ACIndex)) / 65536);
                SigmaL += srcIL[dstidx];
                SigmaL = Math.Max(SigmaL, 0);

                // SigmaC = IL0 + 1.72*(SigmaL - IL0); IL0 100 and SigmaL 110 give 117.
                int Temp1 = (SigmaL - srcIL0[dstidx]) * mergeParams.nACF_256;
                int Temp2 = (int)srcIL0[dstidx];
                Temp2 *= 256;
                int SigmaC = (Temp1 + Temp2) / 256;
                int textrue = (int)(srcIH[dstidx]);

                int GrowAC = absACIndex;
                textrue -= (int)(srcIM[dstidx]);



                // The division by 65536 happens before the bns1 multiply. With AC 20 (absACIndex
                // 160), texture 10 and bns1 1.8: 35359*10/65536 = 5, times 461 = 2305.
                int lini = (GrowAC * mergeParams.delta_c_256 + mergeParams.c2_256_256) * textrue / 65536 * mergeParams.Bns1_256;
                SigmaC = SigmaC * mergeParams.Bns2_256;
                int dstoriginal = lini;
                int total = dstoriginal + SigmaC;
                // Continuing with bns2 1 (256): (2305 + 117*256)/256 = 126.
                total = (int)(total / 256);
                total = Math.Max(0, Math.Min(total, 255));
                total = total > 255 ? 255 : total;
                total = total < 0 ? 0 : total;
                matOut[dstidx] = (byte)total;
            });


        }


        private void Merge_Image(int width, int height)
        {

            vector_Merge_Image_gpu(matAC, theMergeParams, dstIH, dstIM, dstIL, dstIL0, matDMag, width, height, EnhancedImage);
           
        }
        /// <summary>
        /// Fills all four levels from one of three presets: modes 1 and 2 use magOffset 5 and
        /// breakpoint 0.1, while the default uses 15 and 0.2. In each preset, bns1 falls from 1.8
        /// at level 1 to 1.15 at level 4, and bns2 stays 1. The local struct must have every field
        /// set before its first setEnhanceParam call; later calls pass it again with only the
        /// changed fields updated.
        /// </summary>
        void SelectEnhanceMode(int modeIndex)
        {
            mEnhanceMode = modeIndex;
            ENHANCE_PARAMETERS mode;
            if (modeIndex == 1)
            {
                mode.magOffset = 5;
                mode.breakPoint = 0.1f;
                mode.slop = 1.5f;
                // psfWidth 8 selects kernel group 1.
                mode.psfWidth = 8;
                mode.sharpMag = 1;
                mode.blurSigma = 2;

                mode.bns1 = 1.8f;
                mode.bns2 = 1;
                setEnhanceParam(0, mode);

                mode.bns1 = 1.6f;
                setEnhanceParam(1, mode);

                mode.bns1 = 1.3f;
                setEnhanceParam(2, mode);

                mode.bns1 = 1.15f;
                setEnhanceParam(3, mode);
            }
            else if (modeIndex == 2)
            {
                mode.magOffset = 5;
                mode.breakPoint = 0.1f;
                mode.slop = 1.5f;
                // psfWidth 6 selects kernel group 2.
                mode.psfWidth = 6;
                mode.sharpMag = 1.1f;
                mode.blurSigma = 2;

                mode.bns1 = 1.8f;
                mode.bns2 = 1f;
                setEnhanceParam(0, mode);

                mode.sharpMag = 1.2f;
                mode.bns1 = 1.6f;
                setEnhanceParam(1, mode);

                mode.sharpMag = 1.3f;
                mode.bns1 = 1.3f;
                setEnhanceParam(2, mode);

                mode.sharpMag = 1.4f;
                mode.bns1 = 1.15f;
                setEnhanceParam(3, mode);
            }
            else
            {
                mode.magOffset = 15;
                mode.breakPoint = 0.2f;
                mode.slop = 1.5f;
                // psfWidth 10 selects kernel group 0.
                mode.psfWidth = 10;
                mode.sharpMag = 1f;
                mode.blurSigma = 2;

                mode.bns1 = 1.8f;
                mode.bns2 = 1f;
                setEnhanceParam(0, mode);

                mode.sharpMag = 1.1f;
                mode.bns1 = 1.6f;
                setEnhanceParam(1, mode);

                mode.sharpMag = 1.2f;
                mode.bns1 = 1.3f;
                setEnhanceParam(2, mode);

                mode.sharpMag = 1.3f;
                mode.bns1 = 1.15f;
                setEnhanceParam(3, mode);
            }
        }

        /// <summary>
        /// The steps run in this order: parameters and LUTs; input copies; Gaussian bases; shrunk
        /// energies with their smoothing and upsampling; kernel choice; kernel filtering;
        /// sharpening; merge. Each step reads buffers that an earlier step filled.
        /// </summary>
        public byte[] EnhanceImage(byte[] srcImage, int width, int height)
        {
            // Level 0 returns the caller's array untouched and does no work.
            if (mEnhanceLevel == 0)
            {
                return srcImage;
            }

            updateParams();

            int length = srcImage.Length;
            // Integer division: width 640 and height 480 give a grid of 240 rows by 160 columns.
            int matShrunkSizeheight = height / 2;
            int matShrunkSizewidth = width / 4;
            mag();
            merge_image(mBns1, mBns2);

            // Must come before the filters, because it reloads dstIM, dstIL, dstIL0 and dstIH from
            // the new image.
            SetmemIM_memIL_memIL0(srcImage, srcImage.Length);
            
            // Three bases from the same input: coarsest (sigma 10.33), coarse (8.33) and middle
            // (2.4); each result stays in its first buffer.
            GaussianFilter(dstIL0, dstIL0out, templetL0, templetL0.Length, srcImage.Length, width, height,templetL0.Sum());
            
            GaussianFilter(dstIL, dstILout, templetL, templetL.Length, srcImage.Length, width, height,templetL.Sum());
            GaussianFilter(dstIM, dstIMout, templetM, templetM.Length, srcImage.Length, width, height, templetM.Sum());
            SetmatE0DIDQ(matShrunkSizeheight * matShrunkSizewidth);
            
            // The shrunk height is passed before the shrunk width, which is the order
            // vector_cal_energy_gpu indexes by.
            CalculateEnergy(width, height, matShrunkSizeheight, matShrunkSizewidth);
            
            SetmemE0_memDI_MemDQ(length);

            double coefex1 = 0.1;
            int cde1 = 9;
            // con is 512 with a rounding offset of 256; coef = round(0.1*512) = 51 and comp_coef =
            // 461 weight the previous and current samples.
            int con1 = 1 << cde1;
            
            int con1p = con1 / 2;
            int coef1 = (int)(coefex1 * con1 + 0.5);
            int comp_coef1 = (int)(con1 - coef1);
            IIRHor(matE0, matShrunkSizewidth, matShrunkSizeheight, con1, con1p, coef1, comp_coef1);
            
            double coefex2 = 0.15;
            int cde2 = 9;
            int con2 = 1 << cde2;
            int con2p = con2 / 2;
            int coef2 = (int)(coefex2 * con2 + 0.5);
            // 0.15 gives coef 77 and comp_coef 435, a slightly stronger smoothing for DI and DQ.
            int comp_coef2 = (int)(con2 - coef2);
            IIRHor(matDI, matShrunkSizewidth, matShrunkSizeheight, con2, con2p, coef2, comp_coef2);
            
            double coefex3 = 0.15;
            int cde3 = 9;
            int con3 = 1 << cde3;
            int con3p = con3 / 2;
            int coef3 = (int)(coefex3 * con3 + 0.5);
            int comp_coef3 = (int)(con3 - coef3);
            IIRHor(matDQ, matShrunkSizewidth, matShrunkSizeheight, con3, con3p, coef3, comp_coef3);
            
           
            // Upsamples the smoothed measures to full resolution for the per-pixel kernel choice.
            Interpolate(matE0, E0, matShrunkSizewidth, matShrunkSizeheight,width, height);
            Interpolate(matDI, DI, matShrunkSizewidth, matShrunkSizeheight, width, height);
            Interpolate(matDQ, DQ, matShrunkSizewidth, matShrunkSizeheight, width, height);
           
            SetmatDMag_MagIdx_DirIdx(length);
           
  
            SelectPSF(width, height, mMagOffset);
            
            SetmatPsfed(length);
           
            
            SetmatIL(length);
            
            PSF_Image(width, height, mPSFWidth);
        
            // Blurs the detail copy with sigma 2; dstIL0out is free to reuse as scratch because
            // the coarse base already sits in dstIL0.
            GaussianFilter(matPsfedblur, dstIL0out, templet2, templet2.Length, srcImage.Length, width, height,templet2.Sum());

            Sharp_Image(mSharpMag,length);
            
            Merge_Image(width, height);
            
            // Writes the result back into the caller's array, so the input is replaced.
            Array.Copy(EnhancedImage, srcImage, srcImage.Length);
            
            // The returned array is the instance buffer, which the next call of the same length
            // overwrites.
            return EnhancedImage;
        }

        public void Uninit()
        {

        }
    }
}
