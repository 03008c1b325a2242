/*
 * Keeps one shared rolling buffer of single-line samples cut from raw images and replays it into a
 * new USRawBM on request. FlushRawImage adds the newest line and drops the oldest past
 * USRawBM.COLUMNS, SnapShot copies the buffer oldest first, and Reset empties it.
 */
using TorriLin.OldUSKit;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorriLin.OldUSKit
{
    public class BMGenerator
    {
        public static BMGenerator GetInstance()
        {
            return instance;
        }
        public void Reset()
        {
            bmList.Clear();
        }
        /// <summary>
        /// 将接口数据线性化并保存
        /// </summary>
        public void FlushRawImage(EVRELIORawImage rawImage, int sampleLine, int lineCount, int sampleCount)
        {
            // Clamps the line into 0..lineCount-1, e.g. lineCount 100 and sampleLine 150 gives 99.
            if (sampleLine < 0)
            {
                sampleLine = 0;
            }
            else if (sampleLine >= lineCount - 1)
            {
                sampleLine = lineCount - 1;
            }
            byte[] bmData = new byte[sampleCount];
            for (int i = 0; i < sampleCount; i++)
            {
                bmData[i] = rawImage.RawData[sampleLine * sampleCount + i];
            }
            DateTime timeCap = rawImage.TimeCap;
            USRawBMSample sample = new USRawBMSample(bmData, sampleLine, timeCap);
            bmList.Add(sample);
            // Each call adds exactly one sample, so removing one keeps the count at most COLUMNS.
            if (bmList.Count() > USRawBM.COLUMNS)
            {
                bmList.RemoveAt(0);
            }
        }
        public USRawBM SnapShot()
        {
            USRawBM rawBM = new USRawBM();
            for (int i = 0; i < bmList.Count(); i++)
            {
                USRawBMSample sample = bmList[i];
                // Samples go in insertion order, oldest first.
                rawBM.FlushBMSample(sample);
            }

            return rawBM;
        }
        protected List<USRawBMSample> bmList = new List<USRawBMSample>();
        protected static BMGenerator instance = new BMGenerator();

    }
}
