/*
 * Colour-ex probe variant that passes its ssid to the base class. It reports a built-in PA
 * function and an empty transducer mark, and getIsPAEnabled returns true.
 */
using TorriLin.OldUSKit;
using Oraycn.MPlayer;
using ScanConversion;
using USModels;

namespace TorriLin.OldUSKit
{
    public class SUSPAColorExProbe : EVRELIOColorExProbe
    {
        public SUSPAColorExProbe(string ssid) : base(ssid)
        {
        }

        public override bool buildInPAFunction()
        {
            return true;
        }

        public override string TransducerMark()
        {
            return "";
        }
        public virtual void setIsPAEnabled(bool isPAEnabled)
        {
            
        }
        public virtual bool getIsPAEnabled()
        {
            return true;
        }
    }
}
