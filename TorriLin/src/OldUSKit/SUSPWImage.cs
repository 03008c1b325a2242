/*
 * PW frame that pairs its image data with an EVRELIORawPw and derives a velocity from that
 * capture's PRF, f0 and angle.
 */
using System;
using USModels;

namespace TorriLin.OldUSKit
{
    public class SUSPWImage : EVRELIOEnhanceImage
    {
        public EVRELIORawPw rawPW;
        public int BaseLineIndex = 2;

        public override bool IsPWImage()
        {
            return true;
        }

        public double GetVelocity()
        {
            double velocity = 0;
            try
            {
                double PRF = (double)this.rawPW.PRF;
                double F0 = this.rawPW.f0 * 1000000;
                double C = 154000;
                double cos = Math.Cos(this.rawPW.angle / 180f * Math.PI);
                // With PRF 4000, f0 2 and angle 0, this gives 154000*4000/(4*2e6*1) = 77.
                velocity = (C * PRF) / (4 * F0 * cos);
            }
            catch (Exception ex)
            {
                // An f0 of 0 gives Infinity rather than an exception; a null rawPW lands here, is
                // logged, and 0 is returned.
                USLog.LogInfo("GetVelocity():" + ex.ToString());
            }
            return velocity;
        }
    }
}
