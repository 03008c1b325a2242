/*
 * Builds dual-view frames one image at a time. The two static fields keep the last image placed on
 * each side, and IsLeft picks which side the next image replaces. CreateUSBCDImage copies the new
 * image's general and enhance settings into a fresh SUSBBImage and stores the image on the chosen
 * side. It then pairs it with the other side's stored image, which is null until that side has
 * been filled or after Reset. For example, after Reset, a B frame A with IsLeft true gives L=A,
 * R=null. Setting IsLeft false and passing a PW frame P then gives L=A, R=P with RightIsNew true.
 */
using System;

namespace TorriLin.OldUSKit
{
    public class USBBImageFactory
    {
        /// <summary>
        /// Static, so every caller of the shared instance sees and changes the same pair of stored
        /// halves.
        /// </summary>
        static EVRELIORawImage LeftImage = null;
        static EVRELIORawImage RightImage = null;

        private static USBBImageFactory instance = new USBBImageFactory();
        public static USBBImageFactory GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Not changed by the factory itself, so it must be set before each CreateUSBCDImage call
        /// that should fill the right side.
        /// </summary>
        public bool IsLeft = true;

        
        private USBBImageFactory()
        {

        }
        /// <summary>
        /// Clears both stored halves, so the next frame pairs with null on the other side.
        /// </summary>
        public void Reset()
        {
            LeftImage = null;
            RightImage = null;
        }
        public byte[] rawPwBData;

        /// <summary>
        /// The B image for a half view: the image itself when it is one, otherwise a B image made
        /// of its data and settings.
        /// </summary>
        public System.Threading.Tasks.Task<EVRELIOEnhanceImage> CreateEnhanceHalfImage(EVRELIORawImage rawImage)
        {
            // Runs on the thread pool. The result is null when rawImage is null, or when it is not
            // an enhance image and its RawData is null.
            return System.Threading.Tasks.Task.Run(() =>
            {
                EVRELIOEnhanceImage enhanceImage = rawImage as EVRELIOEnhanceImage;
                if (enhanceImage == null && rawImage != null && rawImage.RawData != null)
                {
                    enhanceImage = new EVRELIOEnhanceImage();
                    rawImage.CopyGeneralParams(enhanceImage);
                    enhanceImage.dscValues = rawImage.dscValues;
                }
                return enhanceImage;
            });
        }

        /// <summary>
        /// newImage must not be null, because CopyGeneralParams is called on it first. The settings
        /// on ret come from newImage only, not from the stored image on the other side.
        /// </summary>
        public SUSBBImage CreateUSBCDImage(EVRELIORawImage newImage)
        {
            
            SUSBBImage ret = new SUSBBImage();
            // General parameters are copied first. The enhance fields below then overwrite ret for
            // any EVRELIOEnhanceImage input.
            newImage.CopyGeneralParams(ret);
            // The flags record the side taken from this call; the factory keeps no other record of
            // which half is fresh.
            if (IsLeft)
            {
                ret.LeftIsNew = true;
                ret.RightIsNew = false;
            }
            else
            {
                ret.LeftIsNew = false;
                ret.RightIsNew = true;
            }
            // Compared with ==, so the type checks below match exact types only, while the "as"
            // casts also accept subclasses.
            Type newImageType = newImage.GetType();

            EVRELIOEnhanceImage tempImage = newImage as EVRELIOEnhanceImage;
            if (tempImage != null)
            {
                ret.BiopsyEnhanceAngle = tempImage.BiopsyEnhanceAngle;
                ret.DynamicRange = tempImage.DynamicRange;
                ret.EnhanceLevel = tempImage.EnhanceLevel;
                ret.FocusPos = tempImage.FocusPos;
                ret.Gain = tempImage.Gain;
                ret.Harmonic = tempImage.Harmonic;
                ret.ProbeCap = tempImage.ProbeCap;
                ret.RawData = tempImage.RawData;
                ret.MapTable = tempImage.MapTable;
                ret.TimeCap = tempImage.TimeCap;
                ret.Zoom = tempImage.Zoom;
                ret.NominalDepth = tempImage.NominalDepth;
                ret.LineCount = tempImage.LineCount;
                ret.SampleCount = tempImage.SampleCount;
                ret.InvolvedSample = tempImage.InvolvedSample;
                ret.DeadRegion = tempImage.DeadRegion;
                ret.SectorAngle = tempImage.SectorAngle;
                ret.SampleRate = tempImage.SampleRate;
                ret.Frequency = tempImage.Frequency;

                ret.IsLinear = tempImage.IsLinear;
            }

            // For an exact SUSBMEnhanceImage, these fields are copied again from the same object,
            // so ret ends up with the same values as after the enhance block.
            if (newImageType == typeof(SUSBMEnhanceImage))
            {
                SUSBMEnhanceImage tempBMEImage = newImage as SUSBMEnhanceImage;
                if (tempBMEImage != null)
                {
                    ret.ProbeCap = tempBMEImage.ProbeCap;
                    ret.RawData = tempBMEImage.RawData;
                    ret.MapTable = tempBMEImage.MapTable;
                    ret.TimeCap = tempBMEImage.TimeCap;
                    ret.NominalDepth = tempBMEImage.NominalDepth;
                    ret.LineCount = tempBMEImage.LineCount;
                    ret.SampleCount = tempBMEImage.SampleCount;
                    ret.InvolvedSample = tempBMEImage.InvolvedSample;
                    ret.DeadRegion = tempBMEImage.DeadRegion;
                    ret.SectorAngle = tempBMEImage.SectorAngle;
                    ret.SampleRate = tempBMEImage.SampleRate;
                    ret.Frequency = tempBMEImage.Frequency;
                    ret.Zoom = tempBMEImage.Zoom;
                    ret.IsLinear = tempBMEImage.IsLinear;
                }
            }

            // On the left side, the final if/else decides what is stored. A SUSBMEnhanceImage or a
            // SUSBMImage is stored as is, and every other type is cast to EVRELIOEnhanceImage. Any
            // other type not derived from EVRELIOEnhanceImage therefore throws InvalidCastException here.
            if (IsLeft)
            {

                // The color and PW checks are separate ifs ahead of the if/else chain, so for
                // these types the final else still runs. That else assigns the same object again.
                if (newImageType == typeof(EVRELIOColorExImage))
                {
                    EVRELIOColorExImage tempImage1 = newImage as EVRELIOColorExImage;
                    if (tempImage1 != null)
                    {
                        LeftImage = tempImage1;
                    }
                }
                if (newImageType == typeof(SUSPWExImage))
                {
                    SUSPWExImage tempImage1 = newImage as SUSPWExImage;
                    if (tempImage1 != null)
                    {
                        LeftImage = tempImage1;
                    }
                }
                if (newImageType == typeof(SUSBMEnhanceImage))
                {
                    SUSBMEnhanceImage tempImage1 = newImage as SUSBMEnhanceImage;
                    if (tempImage1 != null)
                    {
                        LeftImage = tempImage1;
                    }
                    else
                    {
                        LeftImage = (EVRELIOEnhanceImage)newImage;
                    }
                }
                else if (newImageType == typeof(SUSBMImage))
                {
                    LeftImage = newImage;
                }
                else
                {
                    LeftImage = (EVRELIOEnhanceImage)newImage;
                }
                // RImage is whatever the right side last stored, possibly from many frames
                // earlier.
                ret.LImage = LeftImage;
                ret.RImage = RightImage;
            }
            else
            {
                
                // These three ifs follow the same pattern as on the left, without a throwing cast.
                if (newImageType == typeof(EVRELIOColorExImage))
                {
                    EVRELIOColorExImage tempImage1 = newImage as EVRELIOColorExImage;
                    if (tempImage1 != null)
                    {
                        RightImage = tempImage1;
                    }
                }
                if (newImageType == typeof(SUSPWExImage))
                {
                    SUSPWExImage tempImage1 = newImage as SUSPWExImage;
                    if (tempImage1 != null)
                    {
                        RightImage = tempImage1;
                    }
                }
                if (newImageType == typeof(SUSBMEnhanceImage))
                {
                    SUSBMEnhanceImage tempImage1 = newImage as SUSBMEnhanceImage;
                    if (tempImage1 != null)
                    {
                        RightImage = tempImage1;
                    }
                }
                // On the right side, a SUSBMImage is stored directly. Any other type not derived
                // from EVRELIOEnhanceImage leaves RightImage unchanged, so the frame repeats the
                // previous right image without an error.
                if (newImageType == typeof(SUSBMImage))
                {
                    SUSBMImage tempImage1 = newImage as SUSBMImage;
                    if (tempImage1 != null)
                    {
                        RightImage = tempImage1;
                    }
                    else if (newImage is EVRELIOEnhanceImage)
                    {
                        RightImage = newImage as EVRELIOEnhanceImage;
                    }
                }
                else
                {
                    if (newImage is EVRELIOEnhanceImage)
                    {
                        RightImage = newImage as EVRELIOEnhanceImage;
                    }
                }
                // LImage is whatever the left side last stored, possibly null.
                ret.LImage = LeftImage;
                ret.RImage = RightImage;

            }
            // Set last from the new image itself; IsColorProbe is not copied from the stored other
            // half.
            ret.IsColorProbe = newImage.IsColorProbe;
            return ret;
        }
    }
}
