namespace USModels.Drv
{
	/// <summary>
	/// Per-probe property items for transmit, colour and Doppler settings.
	/// </summary>
	public class ProbeInfo
	{
		/* 发射的电压,最常用 */
		public PropertyItem PE;
		/* 发射声波的百分比  */
		public PropertyItem TPOWER;

		/* 发射灰度，暂时废弃 */
		public PropertyItem TGC1;
		/* B模式的扇扫角度    */
		public PropertyItem OutlineVel;

		/* 多普勒的发射角度 */
		public PropertyItem sv_cor_cos;	        /* Correction factor	*/

		/* 彩色的灵敏度     */
		public PropertyItem cfQref;
		/* 彩色的取样数     */
		public PropertyItem cwSupport;

		/* 血流的取样数     */
		public PropertyItem dopSvSv;	/* Doppler Total sample	*/
		/* 血流的声功  */
		public PropertyItem dopGain;
		/* 自动JAS	*/
		public PropertyItem dynamicrange;
		/* 平均JAS	*/
		public PropertyItem subm;        /* CFM Subvolume init	*/

		/* 血流声窗的角度 */
		public PropertyItem dopAngle;	/* Doppler Angle		*/

	}
}
