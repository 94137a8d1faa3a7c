/*
 * Turns a sampled signal channel into features: Butterworth low- and high-pass filtering,
 * time-domain measures (RMS, rectified integral and mean, spread, block extremes, zero-crossing
 * rate) and spectral measures (median and mean power frequency) built on a windowed DSPLib FFT,
 * plus curve versions that apply a measure block by block. Block widths, the FFT length and the
 * window type are static fields shared by all callers and filled by ReloadN from an INI file.
 * Their initial values of 0 and -1 are not usable sizes, so ReloadN has to run before the windowed
 * methods. Filtering chains butterSbValue, butterLowOrHigh and filter, each handing its arrays to
 * the next. ComputeAll gathers thirteen measures in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Numerics;

using DSPLib;
using System.Windows.Forms;

namespace Other
{
    class EmgMath
    {
        /// <summary>
        /// FFT length, and also the block size into which MDF, MPF, MDFCurve and MPFCurve cut
        /// longer data; ReloadN sets it, with 1024 when the key is absent.
        /// </summary>
        public static uint m_FFTN = 0;                              //fft点数
        /// <summary>
        /// The float widths are durations in seconds: each use multiplies one by the sample rate to
        /// get a sample count, e.g. 0.1 at 1000 Hz gives 100 samples. This one is the block width
        /// for the RmsCurve overload that takes no width argument.
        /// </summary>
        public static float m_RMSCurveN = -1f;                      //RMS曲线窗口宽度
        public static int m_NenvelopeN = -1;                      //Envelope曲线宽度
        /// <summary>
        /// Block width for the AvgCurve overload that takes no width argument.
        /// </summary>
        public static float m_AvgCurveN = -1f;                      //平均值曲线窗口宽度
        /// <summary>
        /// Block width for IntegralCurve; each output point integrates over this many seconds.
        /// </summary>
        public static float m_IntegralCurveN = -1f;                 //时时积分值宽度
        /// <summary>
        /// Block width for RMSMaxValue.
        /// </summary>
        public static float m_RMSMaxValueN = -1f;                   //最大RMS窗口宽度
        /// <summary>
        /// Block width for MaxValueAbs and MaxValueNormal; m_MinValueN plays the same role for the
        /// two minimum methods.
        /// </summary>
        public static float m_MaxValueN = -1f;                      //最大值窗口宽度
        public static float m_MinValueN = -1f;                      //最小值窗口宽度
        /// <summary>
        /// Parsed with Enum.Parse into DSPLib.DSP.Window.Type on every FFT call; the text must
        /// match a member name exactly, case included, or FFT throws.
        /// </summary>
        private static string m_WindowType = "hanning";               //窗函数类型

        /// <summary>
        /// Row N-1 holds the denominator coefficients of the order-N prototype, highest power
        /// first; butterSbValue reads only the first N entries of that row, so orders 1 to 10 are
        /// the only ones the table covers.
        /// </summary>
        private static double[,] g_butterPb = new double[10, 10] //巴特沃斯低通模拟原型滤波器系数表
        {
            {1, 0, 0, 0, 0, 0, 0, 0, 0, 0}, //1阶巴特沃斯低通滤波器归一化截止频率为1rad/s模拟原型的分子分母系数（由高到低）,归一化分子取1
            {1, 1.4142136d, 0, 0, 0, 0, 0, 0, 0, 0}, //2阶巴特沃斯低通滤波器归一化截止频率为1rad/s模拟原型的分子分母系数（由高到低）
            {1, 2, 2, 0, 0, 0, 0, 0, 0, 0}, //3阶巴特沃斯低通滤波器归一化截止频率为1rad/s模拟原型的分子分母系数（由高到低）
            {1, 2.6131259d, 3.4142136d, 2.6131259d, 0, 0, 0, 0, 0, 0}, //4阶巴特沃斯低通滤波器归一化截止频率为1rad/s模拟原型的分子分母系数（由高到低）
            {1, 3.2360680d, 5.2360680d, 5.2360680d, 3.2360680d, 0, 0, 0, 0, 0}, //5阶巴特沃斯低通滤波器归一化截止频率为1rad/s模拟原型的分子分母系数（由高到低）
            {1, 3.8637033d, 7.4641016d, 9.1416202d, 7.4641016d, 3.8637033d, 0, 0, 0, 0}, //6阶巴特沃斯低通滤波器归一化截止频率为1rad/s模拟原型的分子分母系数（由高到低）
            {1, 4.4939592d, 10.0978347d, 14.5917939d, 14.5917939d, 10.0978347d, 4.4939592d, 0, 0, 0}, //7阶巴特沃斯低通滤波器归一化截止频率为1rad/s模拟原型的分子分母系数（由高到低）
            {1, 5.1258309d, 13.1370712d, 21.846151d, 25.6883559d, 21.846151d, 13.1370712d, 5.1258309d, 0, 0}, //8阶巴特沃斯低通滤波器归一化截止频率为1rad/s模拟原型的分子分母系数（由高到低）
            {1, 5.7587705d, 16.5817187d, 31.1634375d, 41.9863857d, 41.9863857d, 31.1634375d, 16.5817187d, 5.7587705d, 0}, //9阶巴特沃斯低通滤波器归一化截止频率为1rad/s模拟原型的分子分母系数（由高到低）
            {1, 6.3924532d, 20.4317291d, 42.8020611d, 64.8823963d, 74.2334292d, 64.8823963d, 42.8020611d, 20.4317291d, 6.3924532d} //10阶巴特沃斯低通滤波器归一化截止频率为1rad/s模拟原型的分子分母系数（由高到低）
        };
        //从Ini文件里面读取RMS窗宽度与FFT点数
        public static void ReloadN()
        {
            // Each parameter is its own section holding a key named value; the third argument is
            // what Read returns when the key or the file is missing.
            IniFile ini = new IniFile(Application.StartupPath + "\\INIFIle\\NormalParamenters.ini");
            // Convert throws FormatException on a non-numeric entry, and the float conversions use
            // the current culture, so the decimal separator in the file has to match the machine's
            // locale.
            m_FFTN = Convert.ToUInt32(ini.Read("FFTN", "value", "1024"));
            m_RMSMaxValueN = Convert.ToSingle(ini.Read("RMSMaxValueN", "value", "0.1"));
            m_MaxValueN = Convert.ToSingle(ini.Read("MaxValueN", "value", "0.1"));
            m_MinValueN = Convert.ToSingle(ini.Read("MinValueN", "value", "0.1"));
            m_WindowType = ini.Read("WindowType", "value", "hanning");
            m_RMSCurveN = Convert.ToSingle(ini.Read("RMSCurveN", "value", "0.1"));
            m_NenvelopeN = Convert.ToInt32(ini.Read("NenvelopeCurveN", "value", "1"));
            m_AvgCurveN = Convert.ToSingle(ini.Read("AvgCurveN", "value", "1"));
            m_IntegralCurveN = Convert.ToSingle(ini.Read("IntegralCurveN", "value", "1"));
        }

        /// <summary>
        /// 对数据进行低通滤波
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="fc"></param>
        /// <param name="N"></param>
        /// <param name="dataSampleRate">数据采样率</param>
        /// <returns></returns>
        public static double[] FilterButterLowPass(double[] datas, double fc, int N, double dataSampleRate)
        {
            // Bundles the settings the three filter stages share; length is the coefficient count
            // N+1 of each polynomial, and filterType 1 picks the low-pass branch in butterSbValue
            // and butterLowOrHigh.
            ButterFilterStruct butterParameter = new ButterFilterStruct();
            butterParameter.fc = fc;
            butterParameter.dataSampleRate = dataSampleRate;
            // N must lie between 1 and 10, the orders g_butterPb has rows for.
            butterParameter.N = N;
            butterParameter.length = N + 1;
            butterParameter.filterType = 1;
            butterParameter.isFOK = true;
            double[] sb;
            // sb is the prototype scaled by the prewarped cutoff; butterLowOrHigh maps it to
            // z-domain coefficients, and filter runs those over the whole input, returning an
            // array of the same length.
            butterSbValue(butterParameter, out sb);
            double[] numerator, denominator;
            butterLowOrHigh(butterParameter, sb, out numerator, out denominator);
            double[] yVector;
            filter(butterParameter, numerator, denominator, datas, datas.Length, out yVector);
            return yVector;
        }

        /// <summary>
        /// 对数据进行高通滤波
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="fc"></param>
        /// <param name="N"></param>
        /// <param name="dataSample"></param>
        /// <returns></returns>
        public static double[] FilterButterHighPass(double[] datas, double fc, int N, double dataSample)
        {
            ButterFilterStruct butterParameter = new ButterFilterStruct();
            butterParameter.fc = fc;
            butterParameter.dataSampleRate = dataSample;
            butterParameter.N = N;
            butterParameter.length = N + 1;
            // Differs from the low-pass path only in filterType 2, which selects the cotangent
            // prewarp and swaps the (z+1) and (z−1) factors in butterLowOrHigh.
            butterParameter.filterType = 2;
            butterParameter.isFOK = true;
            double[] sb;
            butterSbValue(butterParameter, out sb);
            double[] numerator, denominator;
            butterLowOrHigh(butterParameter, sb, out numerator, out denominator);
            double[] yVector;
            filter(butterParameter, numerator, denominator, datas, datas.Length, out yVector);
            return yVector;
        }

        /// <summary>
        /// 滤波函数
        /// </summary>
        /// <param name="butterValue"></param>
        /// <param name="returnSb"></param>
        private static void butterSbValue(ButterFilterStruct butterValue, out double[] returnSb)
        {
            // Computes sb[i] = a_i · p^(N−i) from row N−1 of g_butterPb, with sb[N] = 1. Example:
            // fc 100 Hz, fs 1000 Hz, N 2: p = tan(0.1π) ≈ 0.3249, so sb ≈ [0.1056, 0.4595, 1].
            int N = butterValue.N;
            returnSb = new double[N + 1];
            double p = 0;
            switch (butterValue.filterType)
            {
                case 1:    //参数为低通滤波参数
                    // tan(π·fc/fs) is the bilinear-transform prewarp of the cutoff; it grows
                    // without bound as fc nears fs/2, so fc has to stay below half the sample
                    // rate.
                    p = Math.Abs(Math.Tan(butterValue.fc * Math.PI / butterValue.dataSampleRate));
                    break;
                case 2:    //参数为高通滤波参数
                    // High-pass uses the reciprocal, cot(π·fc/fs); fc = 0 makes p infinite.
                    p = Math.Abs(1 / Math.Tan(butterValue.fc * Math.PI / butterValue.dataSampleRate));
                    break;
                case 3: //参数为带通滤波参数
                    // Band-pass and band-stop types take the unwarped angular frequency 2π·fc/fs;
                    // any other type leaves p at 0, which zeroes every sb entry except the last.
                    p = 2 * Math.PI * butterValue.fc / butterValue.dataSampleRate;
                    break;
                case 4: //参数为带阻滤波参数
                    p = 2 * Math.PI * butterValue.fc / butterValue.dataSampleRate;
                    break;
            }
            for (int i = 0; i < N; i++)
                returnSb[i] = g_butterPb[N - 1, i] * Math.Pow(p, N - i);
            returnSb[N] = 1;
        }

        /// <summary>
        /// 滤波函数
        /// </summary>
        /// <param name="butterValue"></param>
        /// <param name="sb"></param>
        /// <param name="numerator"></param>
        /// <param name="denominator"></param>
        private static void butterLowOrHigh(ButterFilterStruct butterValue, double[] sb, out double[] numerator, out double[] denominator)
        {
            // Builds the digital transfer function by expanding each prototype term: term i adds
            // sb[i]·(z−1)^i·(z+1)^(N−i) into the denominator for low-pass, or
            // sb[i]·(z+1)^i·(z−1)^(N−i) for high-pass. The numerator is sb[0] times (z+1)^N or
            // (z−1)^N. Example, N 1 low-pass: the denominator is [p+1, p−1] and the numerator [p,
            // p], normalized to b = [p/(p+1), p/(p+1)] and a = [1, (p−1)/(p+1)]. With p ≈ 0.3249
            // that gives b ≈ 0.2452 and a1 ≈ −0.5095.
            int N = butterValue.N;
            numerator = new double[N + 1];
            denominator = new double[N + 1];
            int[] firCoef = new int[N + 1];
            int[] firCoef1 = new int[N + 1];
            int nextN, p;
            // m stays 1, so the Math.Pow(m, i) factor below is 1 for every term.
            double m = 1;

            for (int i = 0; i <= N; i++)
            {
                numerator[i] = 0;
                denominator[i] = 0;
            }
            for (int i = 0; i <= N; i++) // sb 为实向量，其长度为N+1
            {
                // Cleared on every term because pascalTriangle writes only the first n+1 entries,
                // while coefficientEquationInt reads the whole prefix of firCoef as coefficients;
                // leftovers from the previous term would corrupt the product.
                for (int j = 0; j <= N; j++) // firCoef和firCoef1 为整数向量，其长度为N+1
                {
                    firCoef[j] = 0;
                    firCoef1[j] = 0;
                }

                nextN = N - i;
                if (butterValue.filterType == 1)
                {
                    // Low-pass pairs the alternating-sign row (z−1)^i (symbol 1) with the plain
                    // binomial row (z+1)^(N−i) (symbol 0); high-pass swaps the symbols.
                    pascalTriangle(i, 1, ref firCoef);
                    pascalTriangle(nextN, 0, ref firCoef1);
                }
                else
                {
                    pascalTriangle(i, 0, ref firCoef);
                    pascalTriangle(nextN, 1, ref firCoef1);
                }

                // The product has length (i+1)+(N−i+1)−1 = N+1, which exactly fills firCoef.
                coefficientEquationInt(ref firCoef, i + 1, ref firCoef1, nextN + 1);

                // The arrays hold ascending powers of z, so reading firCoef[N−p] puts the
                // coefficient of z^(N−p) into denominator[p]. After dividing by z^N that is the
                // coefficient of z^−p, the order filter expects.
                for (p = 0; p <= N; p++)
                    denominator[p] += Math.Pow(m, i) * firCoef[N - p] * sb[i];

                // Only the i = 0 term has a second factor that is a full N-th power, so the
                // numerator is taken from that term alone.
                if (i == 0)
                {
                    for (p = 0; p <= N; p++)
                        numerator[p] = sb[0] * firCoef1[N - p];
                }
            }
            // Runs from N down to 0 so denominator[0] is divided by itself last; going upward
            // would turn it into 1 first and leave the other coefficients unscaled.
            for (p = N; p >= 0; p--)
            {
                numerator[p] = numerator[p] / denominator[0];
                denominator[p] = denominator[p] / denominator[0];
            }
        }

        /// <summary>
        /// With symbol 1, each entry k also gets the sign (−1)^(N−k), which gives (A−1)^N instead.
        /// Example N 3: [1,3,3,1], or [−1,3,−3,1] with symbol 1. Entries past index N are left as
        /// they were.
        /// </summary>
        private static void pascalTriangle(int N, int symbol, ref int[] outvector)
        {
            // 生成 (A + 1)^N 的帕斯卡行，放在outvector中
            int j;
            outvector[0] = 1;
            if (N == 0)
                return;
            if (N == 1)
            {
                if (symbol == 0)
                    outvector[1] = 1;
                else
                {
                    outvector[0] = -1;
                    outvector[1] = 1;
                }
                return;
            }

            // parallel1 keeps the previous row; row i is built from neighbouring sums of row i−1
            // and copied back, e.g. [1,2,1] becomes [1,3,3,1].
            int paralength = N + 1;
            int[] parallel1 = new int[paralength];
            parallel1[0] = 1;
            parallel1[1] = 1;
            for (int i = 2; i <= N; i++)
            {
                outvector[i] = 1;
                for (j = 1; j < i; j++)
                    outvector[j] = parallel1[j - 1] + parallel1[j];
                if (i == N)
                {
                    if (symbol == 1)
                    {
                        // The sign flip is applied only once, after the final row is built.
                        for (int p = 0; p < paralength; p++)
                            outvector[p] = outvector[p] * (int)Math.Pow(-1, paralength - 1 - p);
                    }
                    return;
                }
                for (j = 1; j <= i; j++)
                    parallel1[j] = outvector[j];
            }
        }

        /// <summary>
        /// Multiplies two polynomials, given as coefficient arrays of lengths N and nextN, and
        /// writes the product of length N+nextN−1 back into originalCoef, which must be at least
        /// that long. Example: [1,1]×[1,1] gives [1,2,1].
        /// </summary>
        private static void coefficientEquationInt(ref int[] originalCoef, int N, ref int[] nextCoef, int nextN)
        {
            // Copies first because originalCoef is both an input and the output. Entries from
            // index N up to the product length are copied too and read as coefficients, so the
            // caller must have them zeroed.
            double[] temp = new double[N + nextN - 1];
            for (int k = 0; k < N + nextN - 1; k++)
            {
                temp[k] = originalCoef[k];
                originalCoef[k] = 0;
            }

            for (int k = 0; k < nextN; k++)
            {
                // Each nextCoef[k] adds the copy shifted k places; the cast back to int is exact
                // because temp holds only the int values copied in.
                for (int j = k; j < N + nextN - 1; j++)
                    originalCoef[j] += (int)temp[j - k] * nextCoef[k];
            }
        }

        private static void filter(ButterFilterStruct butterValue, double[] numerator, double[] denominator, double[] xVector, int length, out double[] yVector)
        {
            // Runs y[k] = (Σ b[l]·x[k−l] − Σ_{l≥1} a[l]·y[k−l]) / a[0] in one forward pass,
            // treating samples before the start as zero.
            yVector = new double[length];
            // Both shown callers set isFOK to true.
            if (!butterValue.isFOK)
            {
                throw new Exception("系统方法错误！");
            }
            else if (butterValue.N > 10)
            {
                throw new Exception("失败！滤波器的阶数不能大于10。");
            }
            else
            {
                // The coefficient count N+1 bounds the sums.
                int nNum = butterValue.length;

                for (int i = 0; i < length; i++)
                    yVector[i] = 0;

                for (int k = 0; k < length; k++)
                {
                    if (k == 0)
                    {
                        yVector[k] = numerator[k] * xVector[k];         //未归一化
                    }
                    else if (k < nNum)
                    {
                        // For the first N samples l stops at k, so terms that would lie before
                        // x[0] and y[0] are skipped rather than read out of range.
                        yVector[k] = numerator[0] * xVector[k];     //未归一化
                        for (int l = 1; l <= k && l < nNum; l++)
                            yVector[k] += numerator[l] * xVector[k - l] - denominator[l] * yVector[k - l];
                    }
                    else
                    {
                        yVector[k] = numerator[0] * xVector[k];     //未归一化
                        for (int l = 1; l < nNum; l++)
                            yVector[k] += numerator[l] * xVector[k - l] - denominator[l] * yVector[k - l];
                    }
                    // After butterLowOrHigh's normalization a[0] is 1, so this division leaves
                    // values unchanged.
                    yVector[k] /= denominator[0];
                }
            }
        }

        /// <summary>
        /// 数据的最大RMS
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="dataSampleRate">数据采样率</param>
        /// <returns></returns>
        public static double RMSMaxValue(double[] datas, double dataSampleRate)
        {
            // Cuts the data into consecutive blocks of N samples, pads a short last block by
            // repeating the final sample, and returns the largest block RMS. Example: 250 samples
            // at 1000 Hz with width 0.1 give N 100 and k 3; the third block holds samples 200–249,
            // then 50 copies of sample 249.
            int k = 0;
            // Convert.ToInt32 rounds to nearest, with halves going to even; a width that rounds to
            // 0 makes the modulo below throw DivideByZeroException.
            int N = Convert.ToInt32(dataSampleRate * m_RMSMaxValueN);
            if (datas.Length % N == 0)
                k = datas.Length / N;
            else
                k = datas.Length / N + 1;
            double RMS0 = 0;
            double[] subDatas = new double[N];
            // RMS is never negative, so any block replaces this value; it comes back only for
            // empty data, where k is 0.
            double rms_Max = -9999;
            for (int i = 0; i < k; i++)
            {
                for (int j = 0; j < N; j++)
                    if (N * i + j > datas.Length - 1)
                        subDatas[j] = datas[datas.Length - 1];
                    else
                        subDatas[j] = datas[N * i + j];
                RMS0 = EmgMath.RMS(subDatas);
                if (RMS0 > rms_Max)
                    rms_Max = RMS0;
            }
            return rms_Max;
        }

        /// <summary>
        /// 数据的RMS
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        public static double RMS(double[] datas)
        {
            // Empty data gives 0/0, i.e. NaN.
            int N = datas.Length;
            double value = 0;
            for (int i = 0; i < N; i++)
                value += datas[i] * datas[i];
            return Math.Sqrt(value / N);
        }

        /// <summary>
        /// 数据的标准差
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        public static double STD(double[] datas)
        {
            // Measures the spread of the rectified values |x| around AVGValue's rectified mean,
            // with the N−1 divisor; a single sample gives 0/0 = NaN.
            int N = datas.Length;
            double avg = AVGValue(datas);
            double sum = 0;
            for (int i = 0; i < N; i++)
                sum += Math.Pow(Math.Abs(datas[i]) - avg, 2);
            return Math.Sqrt(sum / (N - 1));
        }

        /// <summary>
        /// 数据的积分肌电值
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="dataSampleRate">数据采样率</param>
        /// <returns></returns>
        public static double IEMG(double[] datas, double dataSampleRate)
        {
            // Rectangle-rule integral of |x|, where each sample counts for one sample period 1/fs.
            // Example: 1000 samples all of magnitude 0.5 at 1000 Hz give 500 × 0.001 = 0.5.
            int n = datas.Length;
            double sum = 0;
            for (int i = 0; i < n; i++)
                sum += Math.Abs(datas[i]);
            return sum * (1 / dataSampleRate);
        }

        /// <summary>
        /// 数据的平均积分肌电值
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="dataSampleRate">数据采样率</param>
        /// <returns></returns>
        public static double AEMG(double[] datas, double dataSampleRate)
        {
            int n = datas.Length;
            // Dividing by the duration n/fs turns the integral back into the mean of |x|, so this
            // matches AVGValue up to rounding. The same example gives 0.5 / 1 s = 0.5; empty data
            // gives NaN.
            return IEMG(datas, dataSampleRate) / (n / dataSampleRate);
        }

        /// <summary>
        /// 数据的平均值
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        public static double AVGValue(double[] datas)
        {
            // Averages absolute values, so this is the rectified mean, not the signed mean; empty
            // data gives NaN.
            int N = datas.Length;
            double value = 0;
            for (int i = 0; i < N; i++)
                value += Math.Abs(datas[i]);
            return value / N;
        }

        /// <summary>
        /// 数据的绝对最大值
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="dataSampleRate">数据采样率</param>
        /// <returns></returns>
        public static double MaxValueAbs(double[] datas, double dataSampleRate)
        {
            // Returns the largest mean |x| over consecutive blocks of n samples; empty data
            // returns this starting value.
            double maxAbs = -99999999;
            double sum = 0;
            // The cast truncates, unlike RMSMaxValue's rounding; a width shorter than one sample
            // becomes 0 and is raised to 1, which makes the result the largest single |x|.
            int n = (int)(m_MaxValueN * dataSampleRate);
            if (n == 0)
                n = 1;
            for (int i = 0; i < datas.Length;)
            {
                sum = 0;
                for (int j = 0; j < n; j++)
                {
                    if (i + j > datas.Length - 1)
                        break;
                    sum += Math.Abs(datas[i + j]);
                }
                // The sum is divided by the full n even for a short last block: with 250 samples
                // and n 100, the 50-sample tail is averaged over 100.
                if (sum / n > maxAbs)
                    maxAbs = sum / n;
                i += n;
            }
            return maxAbs;
        }

        /// <summary>
        /// 数据的绝对最小值
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="dataSampleRate">数据采样率</param>
        /// <returns></returns>
        public static double MinValueAbs(double[] datas, double dataSampleRate)
        {
            // Uses the same blocks as MaxValueAbs but keeps the smallest mean |x|. A short last
            // block, still divided by the full n, has its mean lowered accordingly. Empty data
            // returns this starting value.
            double minAbs = 99999999;
            double sum = 0;
            int n = (int)(m_MinValueN * dataSampleRate);
            if (n == 0)
                n = 1;
            for (int i = 0; i < datas.Length; )
            {
                sum = 0;
                for (int j = 0; j < n; j++)
                {
                    if (i + j > datas.Length - 1)
                        break;
                    sum += Math.Abs(datas[i + j]);
                }
                if (sum / n < minAbs)
                    minAbs = sum / n;
                i += n;
            }
            return minAbs;
        }

        /// <summary>
        /// 数据的最大值
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="dataSampleRate">数据采样率</param>
        /// <returns></returns>
        public static double MaxValueNormal(double[] datas, double dataSampleRate)
        {
            // Same block scheme applied to signed values, so positive and negative samples in one
            // block cancel.
            double maxAbs = -99999999;
            double sum = 0;
            int n = (int)(m_MaxValueN * dataSampleRate);
            if (n == 0)
                n = 1;
            for (int i = 0; i < datas.Length; )
            {
                sum = 0;
                for (int j = 0; j < n; j++)
                {
                    if (i + j > datas.Length - 1)
                        break;
                    sum += datas[i + j];
                }
                if (sum / n > maxAbs)
                    maxAbs = sum / n;
                i += n;
            }
            return maxAbs;
        }

        /// <summary>
        /// 数据的最小值
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="dataSampleRate">数据采样率</param>
        /// <returns></returns>
        public static double MinValueNormal(double[] datas, double dataSampleRate)
        {
            // Signed counterpart of MinValueAbs, with the same division of the tail by the full n.
            double minAbs = 99999999;
            double sum = 0;
            int n = (int)(m_MinValueN * dataSampleRate);
            if (n == 0)
                n = 1;
            for (int i = 0; i < datas.Length; )
            {
                sum = 0;
                for (int j = 0; j < n; j++)
                {
                    if (i + j > datas.Length - 1)
                        break;
                    sum += datas[i + j];
                }
                if (sum / n < minAbs)
                    minAbs = sum / n;
                i += n;
            }
            return minAbs;
        }

        /// <summary>
        /// 数据的最大值
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        public static double MaxValue(double[] datas)
        {
            // Plain maximum over all samples; empty data returns this starting value.
            double max = -99999999;
            for (int i = 0; i < datas.Length; i++)
            {
                if (datas[i] > max)
                    max = datas[i];
            }
            return max;
        }

        /// <summary>
        /// 数据的最小值
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        public static double MinValue(double[] datas)
        {
            // Plain minimum over all samples; empty data returns this starting value.
            double min = 99999999;
            for (int i = 0; i < datas.Length; i++)
            {
                if (datas[i] < min)
                    min = datas[i];
            }
            return min;
        }

        /// <summary>
        /// 数据的过零率
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="dataSampleRate">数据采样率</param>
        /// <returns></returns>
        public static double ZCR(double[] datas, double dataSampleRate)
        {
            // Counts sign changes between neighbours and scales the count to crossings per second,
            // since count / n × fs is the count divided by the duration n/fs. Example: 40
            // crossings in 1000 samples at 1000 Hz give 40.
            int n = datas.Length;
            double sum = 0;
            for (int i = 0; i < n - 1; i++)
            {
                // A product of exactly 0 is not counted, so a crossing that lands on a sample
                // equal to zero adds nothing.
                if (datas[i] * datas[i + 1] < 0)  //曲线穿过X轴
                {
                    sum += 1;
                }
            }
            // Empty data gives 0/0 = NaN.
            return sum / n * dataSampleRate;
        }

        /// <summary>
        /// 数据的和
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        public static double SUM(double[] datas)
        {
            int n = datas.Length;
            double sum = 0;
            for (int i = 0; i < n; i++)
            {
                sum += datas[i];
            }
            return sum;
        }

        /// <summary>
        /// 对数据进行快速傅里叶变换
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="fftType">fft类型</param>
        /// <returns></returns>
        private static double[] FFT(double[] datas, string fftType)
        {
            // Builds an m_FFTN-point window on each call, multiplies it into the data and
            // transforms the result. Each bin is then reduced to its magnitude or squared
            // magnitude, and the spectrum is scaled by the window's signal scale factor.
            double[] window = DSPLib.DSP.Window.Coefficients((DSPLib.DSP.Window.Type)Enum.Parse(typeof(DSPLib.DSP.Window.Type), m_WindowType), m_FFTN);
            double scaleFactor = DSPLib.DSP.Window.ScaleFactor.Signal(window);
            double[] winDatas = DSPLib.DSP.Math.Multiply(datas, window);
            DSPLib.FFT fft = new DSPLib.FFT();
            fft.Initialize(m_FFTN, 0);
            Complex[] cSpectrum = fft.Execute(winDatas);
            double[] spectrum = new double[cSpectrum.Length];
            // Only "Amplitude" and "Power" fill the bins; any other fftType leaves every bin at 0.
            if (fftType == "Amplitude")
            {
                for (int i = 0; i < cSpectrum.Length; i++)
                {
                    spectrum[i] = Math.Sqrt(cSpectrum[i].Real * cSpectrum[i].Real + cSpectrum[i].Imaginary * cSpectrum[i].Imaginary);
                }
            }
            else if (fftType == "Power")
            {
                for (int i = 0; i < cSpectrum.Length; i++)
                {
                    spectrum[i] = cSpectrum[i].Real * cSpectrum[i].Real + cSpectrum[i].Imaginary * cSpectrum[i].Imaginary;
                }
            }
            // In the Power case the scaling is applied after squaring.
            spectrum = DSPLib.DSP.Math.Multiply(spectrum, scaleFactor);
            return spectrum;
        }

        /// <summary>
        /// 数据的MDF(中位频率)
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="dataSampleRate">数据采样率</param>
        /// <returns></returns>
        public static double MDF(double[] datas, double dataSampleRate)
        {
            // The median frequency is the first bin where the running power sum passes half the
            // total. Bin i maps to i × (fs/2)/bins, so the bins are taken as spanning 0 to fs/2.
            // Example: fs 1000 Hz, 512 bins, crossing at i 64 → 64 × 500 / 512 = 62.5 Hz. All-zero
            // power never passes half and gives 0.
            if (datas.Length == m_FFTN)
            {
                double[] data1 = FFT(datas, "Power");
                double sum1 = 0;
                for (int i = 0; i < data1.Length; i++)
                    sum1 += Math.Abs(data1[i]);
                double power1 = sum1 / 2;
                double f1 = 0;
                double sum = 0;
                for (int i = 0; i < data1.Length; i++)
                {
                    sum += Math.Abs(data1[i]);
                    if (sum > power1)
                    {
                        f1 = i * (dataSampleRate / 2) / data1.Length;
                        break;
                    }
                }
                return f1;
            }
            else
            {
                // For other lengths, integer division counts the whole m_FFTN blocks, trailing
                // samples are dropped, and the per-block medians are averaged. Data shorter than
                // m_FFTN gives no blocks and 0/0 = NaN.
                int listCount = (int)(datas.Length / m_FFTN);
                List<double> listF = new List<double>();
                double[] subDatas = new double[m_FFTN];
                double[] data1;
                double power1, f1, sum;
                for (int p = 0; p < listCount; p++)
                {
                    for (int i = 0; i < m_FFTN; i++)
                    {
                        //一个数据窗口的值
                        if (p == 0)
                            subDatas[i] = datas[p * m_FFTN + i];
                        else
                            subDatas[i] = datas[(p) * m_FFTN + i];
                    }
                    data1 = FFT(subDatas, "Power");
                    double sum1 = 0;
                    for (int i = 0; i < data1.Length; i++)
                        sum1 += Math.Abs(data1[i]);
                    power1 = sum1 / 2;
                    f1 = 0;
                    sum = 0;
                    for (int i = 0; i < data1.Length; i++)
                    {
                        sum += Math.Abs(data1[i]);
                        if (sum > power1)
                        {
                            f1 = i * (dataSampleRate / 2) / data1.Length;
                            break;
                        }
                    }
                    listF.Add(f1);
                }
                double MdfAvg = 0;
                for (int i = 0; i < listF.Count; i++)
                    MdfAvg += listF[i];
                return MdfAvg / listF.Count;
            }
        }

        /// <summary>
        /// 数据的MPF(平均功率频率)
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="dataSampleRate">数据采样率</param>
        /// <returns></returns>
        public static double MPF(double[] datas, double dataSampleRate)
        {
            // Mean power frequency is Σ P_i·f_i / Σ P_i, with f_i = i × (fs/2)/bins, the same bin
            // mapping as MDF; all-zero power gives NaN.
            if (datas.Length == m_FFTN)
            {
                double[] data1 = FFT(datas, "Power");
                double[] listMulData = new double[data1.Length];
                double[] listPower = new double[data1.Length];
                for (int i = 0; i < data1.Length; i++)
                {
                    listPower[i] = data1[i];
                    listMulData[i] = listPower[i] * ((dataSampleRate / 2 / data1.Length) * i);
                }
                return SUM(listMulData) / SUM(listPower);
            }
            else
            {
                // Uses the same whole-block averaging as MDF for other lengths: leftover samples
                // are ignored, and data shorter than m_FFTN gives NaN.
                int listCount = (int)(datas.Length / m_FFTN);
                List<double> listF = new List<double>();
                double[] subDatas = new double[m_FFTN];
                double[] data1;
                for (int p = 0; p < listCount; p++)
                {
                    for (int i = 0; i < m_FFTN; i++)
                    {
                        //一个数据窗口的值
                        subDatas[i] = datas[p * m_FFTN + i];
                    }
                    data1 = FFT(subDatas, "Power");
                    double[] listMulData = new double[data1.Length];
                    double[] listPower = new double[data1.Length];
                    for (int i = 0; i < data1.Length; i++)
                    {
                        listPower[i] = data1[i];
                        listMulData[i] = listPower[i] * ((dataSampleRate / 2 / data1.Length) * i);
                    }
                    double f = SUM(listMulData) / SUM(listPower);
                    listF.Add(f);
                }
                double MdfAvg = 0;
                for (int i = 0; i < listF.Count; i++)
                    MdfAvg += listF[i];
                return MdfAvg / listF.Count;
            }
        }

        /// <summary>
        /// RMS曲线
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="result"></param>
        /// <param name="dataSampleRate"></param>
        public static void RmsCurve(double[] datas, out double[] result, float dataSampleRate, float N)
        {
            // Produces one RMS per block of m = round(fs × N) samples, giving ceil(len/m) points,
            // with a short last block padded by the final sample. Example: 1050 samples at 1000 Hz
            // with N 0.1 → m 100 and 11 points; point 11 covers 50 real samples and 50 repeats.
            // Empty data gives an empty result, and m of 0 throws at the modulo.
            int n = 0;
            int m = Convert.ToInt32(dataSampleRate * N);

            if (datas.Length % m == 0)
                n = datas.Length / m;
            else
                n = datas.Length / m + 1;
            result = new double[n];
            double[] subData = new double[m];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < m; j++)
                    if (m * i + j > datas.Length - 1)
                        subData[j] = datas[datas.Length - 1];
                    else
                        subData[j] = datas[m * i + j];
                result[i] = EmgMath.RMS(subData);
            }
        }

        /// <summary>
        /// RMS曲线
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="result"></param>
        /// <param name="dataSampleRate"></param>
        public static void RmsCurve(double[] datas, out double[] result, float dataSampleRate)
        {
            // Same as the overload above, with the width taken from m_RMSCurveN.
            int n = 0;
            int N = Convert.ToInt32(dataSampleRate * m_RMSCurveN);

            if (datas.Length % N == 0)
                n = datas.Length / N;
            else
                n = datas.Length / N + 1;
            result = new double[n];
            double[] subData = new double[N];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < N; j++)
                    if (N * i + j > datas.Length - 1)
                        subData[j] = datas[datas.Length - 1];
                    else
                        subData[j] = datas[N * i + j];
                result[i] = EmgMath.RMS(subData);
            }
        }

        /// <summary>
        /// 平均值曲线
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="result"></param>
        /// <param name="dataSampleRate"></param>
        public static void AvgCurve(double[] datas, out double[] result, float dataSampleRate,float N)
        {
            int n = 0;
            // Same block layout as RmsCurve, with each point being AVGValue's rectified mean.
            int m = Convert.ToInt32(dataSampleRate * N);

            if (datas.Length % m == 0)
                n = datas.Length / m;
            else
                n = datas.Length / m + 1;
            result = new double[n];
            double[] subData = new double[m];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < m; j++)
                    if (m * i + j > datas.Length - 1)
                        subData[j] = datas[datas.Length - 1];
                    else
                        subData[j] = datas[m * i + j];
                result[i] = EmgMath.AVGValue(subData);
            }
        }

        /// <summary>
        /// 平均值曲线
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="result"></param>
        /// <param name="dataSampleRate"></param>
        public static void AvgCurve(double[] datas, out double[] result, float dataSampleRate)
        {
            int n = 0;
            // Same as the overload above, with the width taken from m_AvgCurveN.
            int N = Convert.ToInt32(dataSampleRate * m_AvgCurveN);

            if (datas.Length % N == 0)
                n = datas.Length / N;
            else
                n = datas.Length / N + 1;
            result = new double[n];
            double[] subData = new double[N];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < N; j++)
                    if (N * i + j > datas.Length - 1)
                        subData[j] = datas[datas.Length - 1];
                    else
                        subData[j] = datas[N * i + j];
                result[i] = EmgMath.AVGValue(subData);
            }
        }

        /// <summary>
        /// 积分肌电值曲线
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="dataSampleRate"></param>
        /// <param name="result"></param>
        public static void IntegralCurve(double[] datas, double dataSampleRate, out double[] result)
        {
            // Same block layout with IEMG per block; after padding every block holds exactly m
            // samples, so each point integrates m/fs seconds, padded samples included.
            int n = 0;
            int m = Convert.ToInt32(m_IntegralCurveN * dataSampleRate);
            if (datas.Length % m == 0)
                n = datas.Length / m;
            else
                n = datas.Length / m + 1;
            result = new double[n];
            double[] subData = new double[m];
            for (int j = 0; j < n; j++)
            {
                for (int i = 0; i < m; i++)
                {
                    if (m * j + i > datas.Length - 1)
                        subData[i] = datas[datas.Length - 1];
                    else
                        subData[i] = datas[m * j + i];
                }
                result[j] = EmgMath.IEMG(subData, dataSampleRate);
            }
        }

        /// <summary>
        /// Cuts blocks of m_FFTN samples, padding the last with the final sample, so MDF always
        /// takes its single-block branch and each point is one block's median frequency; m_FFTN of
        /// 0 throws at the modulo.
        /// </summary>
        public static void MDFCurve(double[] datas, double dataSampleRate, out double[] result)
        {
            int n = 0;
            if (datas.Length % m_FFTN == 0)
                n = Convert.ToInt32(datas.Length / m_FFTN);
            else
                n = Convert.ToInt32(datas.Length / m_FFTN) + 1;
            result = new double[n];
            double[] temp = new double[m_FFTN];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < m_FFTN; j++)
                {
                    if (m_FFTN * i + j > datas.Length - 1)
                        temp[j] = datas[datas.Length - 1];
                    else
                        temp[j] = datas[m_FFTN * i + j];
                }
                result[i] = EmgMath.MDF(temp, dataSampleRate);
            }
        }

        /// <summary>
        /// Same as MDFCurve, with MPF per block.
        /// </summary>
        public static void MPFCurve(double[] datas, double dataSampleRate, out double[] result)
        {
            int n = 0;
            if (datas.Length % m_FFTN == 0)
                n = Convert.ToInt32(datas.Length / m_FFTN);
            else
                n = Convert.ToInt32(datas.Length / m_FFTN) + 1;
            result = new double[n];
            double[] temp = new double[m_FFTN];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < m_FFTN; j++)
                {
                    if (m_FFTN * i + j > datas.Length - 1)
                        temp[j] = datas[datas.Length - 1];
                    else
                        temp[j] = datas[m_FFTN * i + j];
                }
                result[i] = EmgMath.MPF(temp, dataSampleRate);
            }
        }

        /// <summary>
        /// 一个通道的数据，计算全部参数
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="dataSampleRate"></param>
        /// <returns></returns>
        public static double[] ComputeAll(double[] datas, double dataSampleRate)
        {
            // Callers have to index the result by these fixed positions: 0 RMS, 1 IEMG, 2 AEMG, 3
            // STD, 4 AVGValue, 5 MaxValueAbs, 6 MinValueAbs, 7 MaxValueNormal, 8 MinValueNormal, 9
            // ZCR, 10 MDF, 11 MPF, 12 RMSMaxValue.
            double[] resultValue = new double[13];
            resultValue[0] = RMS(datas);
            resultValue[1] = IEMG(datas, dataSampleRate);
            resultValue[2] = AEMG(datas, dataSampleRate);
            resultValue[3] = STD(datas);
            resultValue[4] = AVGValue(datas);
            resultValue[5] = MaxValueAbs(datas, dataSampleRate);
            resultValue[6] = MinValueAbs(datas, dataSampleRate);
            resultValue[7] = MaxValueNormal(datas, dataSampleRate);
            resultValue[8] = MinValueNormal(datas, dataSampleRate);
            resultValue[9] = ZCR(datas, dataSampleRate);
            // Unless datas.Length equals m_FFTN, MDF and MPF average over whole FFT blocks and
            // ignore the remainder.
            resultValue[10] = MDF(datas, dataSampleRate);
            resultValue[11] = MPF(datas, dataSampleRate);
            resultValue[12] = RMSMaxValue(datas, dataSampleRate);
            return resultValue;
        }
    }
}
