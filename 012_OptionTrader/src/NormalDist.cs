using System;

namespace OptionTrader
{
    /// <summary>A normal distribution of the given mean and standard deviation.</summary>
    public class NormalDist
    {
        private readonly double mean;
        private readonly double sd;

        public NormalDist(double mean, double sd)
        {
            this.mean = mean;
            this.sd = sd;
        }

        /// <summary>P(X &lt;= x) = erfc(-(x - mean) / (sd √2)) / 2, erfc by its Chebyshev fit (relative error under 1.2e-7).</summary>
        public double CDF(double x)
        {
            double z = -(x - mean) / (sd * Math.Sqrt(2));
            double t = 1 / (1 + 0.5 * Math.Abs(z));
            double erfc = t * Math.Exp(-z * z - 1.26551223 + t * (1.00002368 + t * (0.37409196 + t * (0.09678418 + t * (-0.18628806
                + t * (0.27886807 + t * (-1.13520398 + t * (1.48851587 + t * (-0.82215223 + t * 0.17087277)))))))));
            return (z >= 0 ? erfc : 2 - erfc) / 2;
        }
    }
}
