using TorriLin.OldUSKit;
using USModels;

namespace FenvoDex.USCommon
{
    /// <summary>
    /// The probe's imaging state as the viewers ask for it (App.usService).
    /// </summary>
    public class USService
    {
        /// <summary>
        /// The probe is in B/M mode.
        /// </summary>
        public bool IsBmMode
        {
            get { return EVRELIOManager.GetInstance(null).CurrentDriverMode == ProbeMode.M; }
        }
    }
}
