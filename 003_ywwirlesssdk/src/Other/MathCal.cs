/*
 * Computes summary statistics over a List<double>: population standard deviation, mean, sum,
 * minimum and maximum. Every method returns −2000 for an empty list. Each also catches any
 * exception, shows it in a message box and returns −2000, so that value alone does not tell a
 * failure from a real result.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
namespace Other
{
    class MathCal
    { 
 
        /// <summary>
        /// 标准差
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double Stdv(List<double> value)
        {
            try
            {
                // A null list throws NullReferenceException here, which the catch turns into a
                // message box and −2000.
                if (value.Count == 0) return -2000;
                double sum = 0;
                for (int i = 0; i < value.Count; i++)
                    sum += value[i];
                double avg = 0;
                avg = sum / value.Count;
                double powsum = 0;
                for (int i = 0; i < value.Count; i++)
                    powsum += Math.Pow(value[i] - avg, 2);
                // Divides by Count, the population form, unlike EmgMath.STD, which uses N−1 on
                // rectified values. Example: [1,2,3] has mean 2 and squared deviations summing to
                // 2, giving √(2/3) ≈ 0.816.
                return Math.Pow(powsum / (value.Count), 0.5);
            }
            catch (Exception ex)
            {
                // The message box is modal and blocks the calling thread until it is dismissed.
                MessageBox.Show(ex.ToString(), "Error");
                return -2000;
            }
        } 
        /// <summary>
        /// 平均值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double Avg(List<double> value)
        {
            try
            {
                if (value.Count == 0) return -2000;
                double sum = 0;
                for (int i = 0; i < value.Count; i++)
                    sum += value[i];
                return sum / value.Count;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Error");
                return -2000;
            }
        }
        /// <summary>
        /// 求和
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double Sum(List<double> value)
        {
            try
            {
                // An empty list gives −2000 rather than 0.
                if (value.Count == 0) return -2000;
                double sum = 0;
                for (int i = 0; i < value.Count; i++)
                    sum += value[i];
                return sum;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Error");
                return -2000;
            }
        }
        /// <summary>
        /// 最小值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double Min(List<double> value, bool NotIsZero)
        {
            try{

                if (value.Count == 0) return -2000;
                // If NotIsZero skips every entry, this starting value of double.MaxValue is what
                // gets returned.
                double min = double.MaxValue;
                for (int i = 0; i < value.Count; i++)
                {
                    if (NotIsZero)
                    {
                        // Only exact zeros are skipped when NotIsZero is true; tiny nonzero values
                        // still count.
                        if (value[i] == 0)
                        {
                            continue;
                        }
                    }
                    if (value[i] < min)
                        min = value[i];
                }
                return min;
            }
            catch (Exception ex){
                MessageBox.Show(ex.ToString(), "Error");
                return -2000;
                 }
        }
        /// <summary>
        /// 最大值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double Max(List<double> value)
        {
            try 
	{	        
                if (value.Count == 0) return -2000;
                // Starting from the first element means any range of values is handled.
                double max = value[0];
                for (int i = 0; i < value.Count; i++)
                    if (value[i] > max) max = value[i];
                return max;
            }
            catch (Exception ex){
                MessageBox.Show(ex.ToString(), "Error");
                return -2000;
            }
        } 
    }
}
