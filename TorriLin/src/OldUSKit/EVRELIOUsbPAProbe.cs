/*
 * USB probe variant that reports built-in PA support and tags its transducer mark with the PA
 * state.
 */
namespace TorriLin.OldUSKit
{
    public class EVRELIOUsbPAProbe : EVRELIOUsbProbe
    {
        protected bool enablePA;
        internal bool isPAEnabled = false;  //方便读取

        public EVRELIOUsbPAProbe(string ssid) : base(ssid)
        {
        }

        public override bool buildInPAFunction()
        {
            return true;
        }

        /// <summary>
        /// The suffix follows isPAEnabled as set by setIsPAEnabled: a base mark "M" reads "M_PAOFF"
        /// until setIsPAEnabled(true) makes it "M_PAON".
        /// </summary>
        public override string TransducerMark()
        {
            string mark = base.TransducerMark();
            string paPart = "_PAOFF";
            if (isPAEnabled)
            {
                paPart = "_PAON";
            }
            return mark + paPart;
        }

        public virtual void setIsPAEnabled(bool isPAEnabled)
        {
            this.isPAEnabled = isPAEnabled;
        }

        public virtual bool getIsPAEnabled()
        {
            return isPAEnabled;
        }
    }
}
