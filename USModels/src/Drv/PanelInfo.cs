namespace USModels.Drv
{
	/// <summary>
	/// Flat panel record sent to the driver. The comments give units; the reserved arrays keep the
	/// overall size fixed.
	/// </summary>
	public class PanelInfo
	{
		/* not used */
		public uint Id;
		public uint Mode;
		/* not used */
		public int StructSize;

		public int PE;		/* PE, u=0.05dB */
		public int PF;		/* Power Focus level */
		public int THIMode;	/* THI level */
		public int PEI;		/* PEI level */
		public int FRQLevel;	/* Frequency level, Hz */
		public int SYNTHLevel;	/* SYN Freq level, Hz */
		public int PRFLevel;	/* PRF level, Hz */
		public int G1;		/* LOW Receiver gain, index */
		public int G2;		/* High Receiver gain, index */
		public int G21;		/* High Receiver gain, index */
		public int G3;		/* Weighted Gain, index */
		public int G4;		/* Loop Gain, 0~15 */
		public int SCANLevel;	/* Scan speed level */
		public int Vel;		/* Scan speed fine tuning, u=0.1sec */
		public int DIP;		/* Scan depth, unit = 1mm */
		public int ScrProp;	/* Screen property, u=0.1 */
		public int IMG_PROP;	/* Image property, u=0.1 */
		public int IMG_YZOOM;	/* Y Zoom, u=0.1 */
		public int ScanPos;	/* Scan Position, 1~64 */
		public int WFPos;		/* Frame Scan Position, 1~64 */
		public int WFDir;		/* Frame Scan Direction, 1~64 */
		public int ZoomLevel;	/* Zoom level */
		public int CPOS;		/* Reference signal, 1~256 */
		public int SPR;		/* PRF Samples */
		public int LDGain;		/* Lowde, u=0.5dB */
		public int RelPos;		/* Relative Position, 1~64 */
		public int WFW;		/* Image window W, 1~1024 */
		public int WFH;		/* Image window H, 1~1024 */
		public int GMinRmoInX;
		public int GMaxRmoInX;
		public int AutoStart;	/* Scan start position */
		public int IMGPITCH;	/* IMAGE PITCH REGISTER, 1~4 */
		public int YZOOMFactor;	/* Weighting factor for Y Zoom */
		public int FOC;		/* Focal Length, u=1mm */
		public int DPR;		/* DPR Samples */
		public int GPosInh;
		public int SCANLen;	/* Scan length, u=1mm */
		public int BRIGHT;		/* Brightness, 0~64 */
		public int CONTRAST;	/* Contrast, 0~64 */
		public int XOFF;		/* X OFFSET, 0~8192 */
		public int DYN;		/* Time Gain control, u=0.5dB */
		public int DECMod;		/* DEC Lvel */
		public int MIDFOCP;	/* Middle Focus Point, u=1mm */
		public int MAXDIP;		/* Maximum Depth, u=1mm */
		public int PDepth;		/* P Depth, u=0.5dB */
		public int Persistence;	/* Persistence, u=1 */
		public int SGamma;		/* x2, u=0.0001 */
		public int WGamma;		/* x3, u=0.0001 */
		public int ScnLen;		/* Scan length, u=1mm */
		public int ScnProp;	/* Pannel property */
		public int ImgProp;	/* Image property */
		public int BbProp;		/* Black bar property */
		public int wLnLenIn;	/* Wide flag */
		public double densitymask;
		public double DRScale;
		public double fScanningLength;
		public double fStartingPoint;
		public int rx_apodization;	/* RX Apodization */
		public int EdgeEnhance;	/* Edge Enhancement, 0~3 */
		public int PE_length;	/* Pulse Length (3 ~ 9) */
		public int FOCPattern;	/* Focus Type, multi-zone status */
		public int PCON;		/* Coding */
		public int HWCF;		/* H/W options */
		public int BWCFStart;	/* BWCF start point for TINY(0-15), u=1% */
		public int BWCFStep;	/* BWCF step for TINY(4-15), u=1% */
		public int BWCFLen;	/* BWCF length for TINY(0-15), u=1% */
		public int CWCF;		/* CWCF frequency(8-15), u=1Hz */
		public int GMAPIndex;
		public int rx_TEbf_dp;
		public int IsShowBear;

		public int[] reserved = new int[868];

		public double[] Resereved = new double[4];

		public int[] reservedMartPixels = new int[11];
		public int[] reservedPixels = new int[12];
	}
}
