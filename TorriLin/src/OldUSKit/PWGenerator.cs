using System;

namespace TorriLin.OldUSKit
{
    /// <summary>
    /// Rolling window of Doppler lines, each LINE_LENGTH (128) bytes, oldest line first. The window
    /// holds currentLineCount lines and the newest line is always written last.
    /// </summary>
    class PWGenerator
    {
        public const int DEFAULT_PRF = 4000;
        public const int LINE_LENGTH = 128;
        int waveDivIndex;
        int waveTimeSpan;
        bool holdWaveList;
        int bufferLength;
        static byte[] theBuffer;
        int currentLineCount;
        int currentPRF;

        static PWGenerator instance;


        private PWGenerator() 
        {

        }


        static int defaultWaveDiv = 8;
        static int defaultTimeSpan = 4;
        static object initlock = new object();
        public static PWGenerator GetInstance() 
        {
            if (instance == null)
            {
                lock (initlock)
                {
                    if (instance == null)
                    {
                        instance = new PWGenerator();
                        // 512000 bytes, shared by the single instance. ResetBuffer enlarges it when
                        // the window (currentLineCount * 128 bytes) does not fit. With the defaults,
                        // 4000 / 8 * 4 = 2000 lines * 128 = 256000 bytes, half the buffer.
                        theBuffer = new byte[256000 * 2];
                        // This must run before SetPRF. SetPRF divides by waveDivIndex, which is
                        // still 0 here and would throw DivideByZeroException. With currentPRF
                        // still 0 this call gives 0 lines, so nothing is cleared until SetPRF sets
                        // 2000 lines.
                        instance.SetWaveDivIndex(defaultWaveDiv, defaultTimeSpan);
                        instance.SetPRF(DEFAULT_PRF);
                    }
                }
            }
            return instance;
        }


        public void SetWaveDivIndex(int waveDivIndex, int waveTimeSpan)
        {
            this.waveDivIndex = waveDivIndex;
            this.waveTimeSpan = waveTimeSpan;

            int preLineCount = currentLineCount;
            // Divides before it multiplies, so the PRF is truncated first. PRF 4100, div 8, span 4
            // gives 512 * 4 = 2048 lines. A waveDivIndex of 0 throws DivideByZeroException.
            currentLineCount = currentPRF / waveDivIndex * waveTimeSpan;
            if (currentLineCount != preLineCount)
            {
                // The history is cleared only when the line count changes. The same count keeps
                // the current lines.
                ResetBuffer();
            }
        }

        /// <summary>
        /// A PRF of zero or less is ignored. A PRF that gives the current line count also keeps the
        /// buffer and leaves holdWaveList untouched.
        /// </summary>
        void SetPRF(int PRF)
        {
            if (PRF <= 0)
            {
                return;
            }
            currentPRF = PRF;
            int iLineCountVal = currentPRF / waveDivIndex * waveTimeSpan;
            if (iLineCountVal == currentLineCount)
                return;

            // Set only when the line count changes. HoldAudio clears it again.
            this.holdWaveList = true;
            currentLineCount = iLineCountVal;
            ResetBuffer();

        }

        void HoldAudio()
        {
            this.holdWaveList = false;
        }

        /// <summary>
        /// Clears only the active window, not the rest of theBuffer, enlarging theBuffer first
        /// when the window does not fit in it.
        /// </summary>
        public void ResetBuffer()
        {
            if (currentLineCount * LINE_LENGTH > theBuffer.Length)
            {
                theBuffer = new byte[currentLineCount * LINE_LENGTH];
            }
            for (int i = 0; i < currentLineCount * LINE_LENGTH; i++)
            {
                theBuffer[i] = 0;
            }
        }

        int GetWidth()
        {
            return currentLineCount;
        }


        /// <summary>
        /// Reads exactly 96 lines from suffix, so suffix needs at least 96 * 128 = 12288 bytes or
        /// the read throws IndexOutOfRangeException. A line with 120 or more of its 128 bytes equal
        /// to 0xFF is skipped. Every other line shifts the window left by one and is appended at
        /// the end.
        /// </summary>
        public byte[] FlushSuffix(byte[] suffix)
        {
            for (int i = 0; i < 96; i++)
            {
                bool needFlush = true;
                int blackCount = 0;
                //判断是否是SN数据,如果无用文字信息字节中,有大多数被填满为0xff了的话,则表示这是一条SN数据,需要抛弃掉
                for (int j = 0; j < LINE_LENGTH; j++)
                {
                    if (suffix[j + i * LINE_LENGTH] == 0xff)
                    {
                        blackCount++;
                    }
                }
                if (blackCount >= 120)
                {
                    needFlush = false;
                }
                if (needFlush)
                {
                    // Copies in ascending order, from a higher index to a lower one, so each byte
                    // is read before it is overwritten.
                    for (int n = 0; n < (currentLineCount - 1) * LINE_LENGTH; n++)
                    {
                        theBuffer[n] = theBuffer[n + LINE_LENGTH];
                    }	//后移一条线
                    for (int n = 0; n < LINE_LENGTH; n++)
                    {
                        theBuffer[n + (currentLineCount - 1) * LINE_LENGTH] = suffix[n + i * LINE_LENGTH];
                    }		//加入新的线
                }
            }
            // Returns a copy, so later shifts of theBuffer do not change arrays already handed
            // out.
            byte[] result = new byte[LINE_LENGTH * currentLineCount];
            Array.Copy(theBuffer, 0, result, 0, LINE_LENGTH * currentLineCount);
            return result;
        }

        /// <summary>
        /// Treats every 512 bytes of suffix as four 128-byte lines and ignores a trailing partial
        /// block; 1536 bytes give 12 lines. The first accepted line of each call is appended five
        /// times in total, so it fills five columns of the window.
        /// </summary>
        public byte[] FlushSuffixWithDefectData(byte[] suffix)
        {
            bool hasDefectData = false;
            int suffixLinecount = suffix.Length / 512;
            int IgnoreCount = 0;
            for (int i = 0; i < suffixLinecount * 4; i++)
            {
                int Index = i * LINE_LENGTH;
                bool needFlush = true;
                int blackCount = 0;
                //判断是否是SN数据,如果无用文字信息字节中,有大多数被填满为0xff了的话,则表示这是一条SN数据,需要抛弃掉
                for (int j = 0; j < LINE_LENGTH; j++)
                {
                    if (suffix[j + Index] == 0xff)
                    {
                        blackCount++;
                    }
                }
                if (blackCount >= 120)
                {
                    needFlush = false;
                    IgnoreCount++;
                }
                if (needFlush)
                {
                    // Array.Copy handles an overlapping source and destination in the same array
                    // as if through a temporary copy, so this shift within theBuffer keeps the
                    // order.
                    Array.Copy(theBuffer, LINE_LENGTH, theBuffer, 0, (currentLineCount - 1) * LINE_LENGTH);
                    Array.Copy(suffix, Index, theBuffer, (currentLineCount - 1) * LINE_LENGTH, LINE_LENGTH);
                    if (!hasDefectData)
                    {
                        hasDefectData = true;
                        for (int j = 0; j < 4; j++)
                        {
                            Array.Copy(theBuffer, LINE_LENGTH, theBuffer, 0, (currentLineCount - 1) * LINE_LENGTH);
                            Array.Copy(suffix, Index, theBuffer, (currentLineCount - 1) * LINE_LENGTH, LINE_LENGTH);
                        }
                    }

                }
            }
            byte[] result = new byte[LINE_LENGTH * currentLineCount];
            Array.Copy(theBuffer, 0, result, 0, LINE_LENGTH * currentLineCount);
            return result;
        }



        /// <summary>
        /// Public form of SetPRF with the same rules: non-positive PRF is ignored, and the buffer
        /// is cleared only when the line count changes.
        /// </summary>
        public void ResetBuffer(int PRF)
        {
            if (PRF <= 0)
            {
                return;
            }
            currentPRF = PRF;
            int iLineCountVal = currentPRF / waveDivIndex * waveTimeSpan;
            if (iLineCountVal == currentLineCount)
                return;

            this.holdWaveList = true;
            currentLineCount = iLineCountVal;
            ResetBuffer();

        }

        /// <summary>
        /// Same behaviour as FlushSuffixWithDefectData, but shifts and appends byte by byte instead
        /// of with Array.Copy.
        /// </summary>
        public byte[] FlushSuffixWithDefectData_Obsolete(byte[] suffix)
        {
            bool hasDefectData = false;
            int suffixLinecount = suffix.Length / 512;
            for (int i = 0; i < suffixLinecount * 4; i++)
            {
                bool needFlush = true;
                int blackCount = 0;
                //判断是否是SN数据,如果无用文字信息字节中,有大多数被填满为0xff了的话,则表示这是一条SN数据,需要抛弃掉
                for (int j = 0; j < LINE_LENGTH; j++)
                {
                    if (suffix[j + i * LINE_LENGTH] == 0xff)
                    {
                        blackCount++;
                    }
                }
                if (blackCount >= 120)
                {
                    needFlush = false;
                }
                if (needFlush)
                {
                    for (int n = 0; n < (currentLineCount - 1) * LINE_LENGTH; n++)
                    {
                        theBuffer[n] = theBuffer[n + LINE_LENGTH];
                    }	//后移一条线
                    for (int n = 0; n < LINE_LENGTH; n++)
                    {
                        theBuffer[n + (currentLineCount - 1) * LINE_LENGTH] = suffix[n + i * LINE_LENGTH];
                    }		//加入新的线
                    if (!hasDefectData)
                    {
                        hasDefectData = true;
                        for (int j = 0; j < 4; j++)
                        {
                            for (int n = 0; n < (currentLineCount - 1) * LINE_LENGTH; n++)
                            {
                                theBuffer[n] = theBuffer[n + LINE_LENGTH];
                            }	//后移一条线
                            for (int n = 0; n < LINE_LENGTH; n++)
                            {
                                theBuffer[n + (currentLineCount - 1) * LINE_LENGTH] = suffix[n + i * LINE_LENGTH];
                            }		//加入新的线
                        }
                    }
                }
            }
            byte[] result = new byte[LINE_LENGTH * currentLineCount];
            Array.Copy(theBuffer, 0, result, 0, LINE_LENGTH * currentLineCount);
            return result;
        }
    }
}
