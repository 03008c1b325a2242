using System;
using System.Linq;
using TorriLin.OldUSKit;
using TorriLin.EVRELIOProbeManuals;

namespace TorriLin.ImageStructs
{
    public class SUSIMAGING_COLOR_EX_PARAMETER
    {
        private EVRELIORawImage RawImage { get; set; }
        /// <summary>
        /// The first space-separated token of SSID picks the manual. The NK list is checked before
        /// the US list. A blank or unlisted SSID falls back to the manual held by EVRELIOManager.
        /// </summary>
        protected ISUSProbeManual ProbeManual
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(SSID))
                {
                    var key = SSID.Split(' ').First();
                    if (TorriLinConfig.NKSupportProbes.Contains(key))
                        return NKProbeManual.GetInstance();
                    if (TorriLinConfig.USSupportProbes.Contains(key))
                        return OldProbeManual.GetInstance();
                }
                return EVRELIOManager.GetInstance().EVRELIOProbeManual;
            }
        }

        public string SSID { get; set; } //超声仪器编号
        public int TransducerIndex { get; set; }
        public bool PaEnable { get; set; }

        public int version;

        public int bcFocusLevel;
        public int bcDeadRegion;

        public int bcMinLineCount = 16;
        public int bcMaxLineCount = 64;
        public int bcMinVolume;
        public int bcMaxVolume;
        public int bcPRFLevel; //  Pulse Repetition Frequency レベル
        /// <summary>
        /// Fixed at 16 entries; bcPRFLevel is expected to index into this table.
        /// </summary>
        public int[] bcPRF = new int[16];
        public float bcF0;
        public int bcWFLevel;
        public int bcSteerLevel;
        /// <summary>
        /// Nine steer angles, indexed by bcSteerLevel.
        /// </summary>
        public int[] bcSteerAngle = new int[9]; // 角度出力
        public bool bcHarmonicAvailable;

        public int bdFocusLevel;
        public int bdPRFLevel;
        public int bdWaveDiv;
        /// <summary>
        /// 16 focus positions, indexed by bdFocusLevel.
        /// </summary>
        public int[] bdFocusPos = new int[16];
        public int[] bdPRF = new int[16]; //  超音波のパルス繰り返し周波数（PRF ）
        public float bdF0;
        public int bdSteerLevel;
        public int[] bdSteerAngle = new int[9];
        public int bdVolumeLevel; // ボリューム値、PWドップラー計測量のレベルを示す
        /// <summary>
        /// 16 sample-volume sizes, indexed by bdVolumeLevel.
        /// </summary>
        public int[] bdVolume = new int[16]; //  ボリューム値、 PW ドップラー測定容積のレベルを示す
        public bool bdHarmonicAvailable;
    }
}
