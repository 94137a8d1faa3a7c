using System;
using Xunit;

public class FilterTests
{
    // 0.4 s at 1000 Hz, the window GettingDatas filters: a 5 Hz and a 300 Hz sine of amplitude 1.
    private static double[] Signal()
    {
        double[] x = new double[400];
        for (int k = 0; k < x.Length; k++)
            x[k] = Math.Sin(2 * Math.PI * 5 * k / 1000.0) + Math.Sin(2 * Math.PI * 300 * k / 1000.0);
        return x;
    }

    // Amplitude of frequency f over the last 200 samples (whole periods of both sines).
    private static double Amplitude(double[] y, double f)
    {
        double re = 0, im = 0;
        for (int k = 200; k < 400; k++)
        {
            re += y[k] * Math.Cos(2 * Math.PI * f * k / 1000.0);
            im += y[k] * Math.Sin(2 * Math.PI * f * k / 1000.0);
        }
        return 2 * Math.Sqrt(re * re + im * im) / 200;
    }

    [Fact]
    public void ButterworthLowPassKeepsTheSlowSineAndHighPassTheFastOne()
    {
        double[] low = Other.EmgMath.FilterButterLowPass(Signal(), 50, 3, 1000);
        double[] high = Other.EmgMath.FilterButterHighPass(Signal(), 100, 3, 1000);
        Assert.InRange(Amplitude(low, 5), 0.95, 1.05);
        Assert.InRange(Amplitude(low, 300), 0, 0.02);
        Assert.InRange(Amplitude(high, 300), 0.95, 1.05);
        Assert.InRange(Amplitude(high, 5), 0, 0.02);
    }
}
