// Stands in for the DSPLib package (not served here): the window, scaling, array and FFT members
// that EmgMath (part 003) calls. The transform itself is MathNet.Numerics' Fourier.Forward.
using System;
using System.Numerics;
using MathNet.Numerics.IntegralTransforms;

namespace DSPLib
{
    public static class DSP
    {
        public static class Window
        {
            /// <summary>Window names as EmgMath's settings spell them (parsed with Enum.Parse).</summary>
            public enum Type { hanning }

            /// <summary>The window's points: Hann, 0.5 - 0.5 cos(2 pi i / (n - 1)).</summary>
            public static double[] Coefficients(Type type, uint points)
            {
                double[] window = new double[points];
                for (int i = 0; i < points; i++)
                    window[i] = points == 1 ? 1 : 0.5 - 0.5 * System.Math.Cos(2 * System.Math.PI * i / (points - 1));
                return window;
            }

            public static class ScaleFactor
            {
                /// <summary>Gain that brings a windowed sine back to its amplitude: points / sum of the window.</summary>
                public static double Signal(double[] window)
                {
                    double sum = 0;
                    foreach (double w in window) sum += w;
                    return window.Length / sum;
                }
            }
        }

        public static class Math
        {
            public static double[] Multiply(double[] a, double[] b)
            {
                double[] result = new double[a.Length];
                for (int i = 0; i < a.Length; i++) result[i] = a[i] * b[i];
                return result;
            }

            public static double[] Multiply(double[] a, double b)
            {
                double[] result = new double[a.Length];
                for (int i = 0; i < a.Length; i++) result[i] = a[i] * b;
                return result;
            }
        }
    }

    /// <summary>
    /// Single-sided spectrum of a real series: Initialize(length, zero padding), then Execute gives
    /// length/2 + 1 bins from 0 to fs/2, scaled so a sine of amplitude A shows A in its bin.
    /// </summary>
    public class FFT
    {
        private uint m_Length;
        private uint m_Padding;

        public void Initialize(uint inputDataLength, uint zeroPaddingLength)
        {
            m_Length = inputDataLength;
            m_Padding = zeroPaddingLength;
        }

        public Complex[] Execute(double[] timeSeries)
        {
            int n = (int)(m_Length + m_Padding);
            Complex[] samples = new Complex[n];
            for (int i = 0; i < m_Length && i < timeSeries.Length; i++) samples[i] = timeSeries[i];
            Fourier.Forward(samples, FourierOptions.NoScaling);
            Complex[] spectrum = new Complex[n / 2 + 1];
            for (int i = 0; i < spectrum.Length; i++)
                spectrum[i] = samples[i] * ((i == 0 || 2 * i == n) ? 1.0 : 2.0) / m_Length;
            return spectrum;
        }
    }
}
