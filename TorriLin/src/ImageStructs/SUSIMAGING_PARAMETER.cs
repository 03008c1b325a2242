/*
 * Describes the geometry and sampling of one raw image. Dead region, line count and sample count
 * are read from a probe manual chosen by SSID and cached on first read. Sample rates for each zoom
 * level are derived from originSampleRate and the abstractRate table.
 */
using System;
using System.Linq;
using TorriLin.OldUSKit;
using TorriLin.EVRELIOProbeManuals;

namespace TorriLin.ImageStructs
{
    public class SUSIMAGING_PARAMETER
    {
        public EVRELIORawImage RawImage { get; set; }
        private double _deadRegion = -1;
        /// <summary>
        /// -1 marks a value not yet read. The first get asks the manual using RawImage and keeps
        /// the result, so SSID and RawImage must be set before that read, and later changes to them
        /// are not picked up. A negative result is not kept and is asked for again on the next
        /// read.
        /// </summary>
        public double deadRegion
        {
            get
            {
                if (_deadRegion < 0)
                {
                    _deadRegion = ProbeManual.GetDeadRegion(RawImage);
                }
                return _deadRegion;
            }
        }
        public double sectorAngle;
        public bool isLinear;
        private double _linearWidth;
        public double linearWidth => _linearWidth;
        private int _lineCount = -1;
        public int lineCount
        {
            get
            {
                if (_lineCount < 0)
                {
                    _lineCount = ProbeManual.GetLineCount(RawImage);
                }
                return _lineCount;
            }
        }
        private int _sampleCount = -1;
        public int sampleCount 
        {
            get
            {
                if (_sampleCount < 0)
                {
                    _sampleCount = ProbeManual.GetSampleCount(RawImage);
                }
                return _sampleCount;
            }
        }
        public int[] usingSample { get; set; } = new int[4];
        public int currentUsingSample { get; set; }
        public int[] namicDepth  { get; set; } = new int[4];
        public uint[] mapTable { get; set; } = new uint[256];
        public int[] abstractRate { get; set; } = new int[4];
        public double originSampleRate { get; set; }
        /// <summary>
        /// zoom indexes abstractRate, which has four entries by default, so 0 to 3. Example:
        /// originSampleRate 40000000 with abstractRate[1] = 2 gives 20000000, and scaleSample(1) =
        /// 780000 / 20000000 = 0.039. A rate of zero gives Infinity under double division, which
        /// makes scaleSample 0.
        /// </summary>
        public double sampleRate(int zoom) => originSampleRate / abstractRate[zoom];
        public double currentSampleRate { get; set; }
        public double scaleSample(int zoom) => 780000 / sampleRate(zoom);

        /// <summary>
        /// Evaluated on every access, but the cached properties above keep whatever value the
        /// manual chosen at their first read returned.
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
    }
}
