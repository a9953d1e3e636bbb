using System;
using System.Collections.Generic;
using System.Linq;

namespace OptionTrader
{
    /// <summary>
    /// The P/L and probability charts' pricing library and model values. Prices follow the generalised
    /// Black-Scholes model with cost of carry b (b = r stock options, b = 0 futures options, Black-76): cp "c" a
    /// call, else a put; S the underlying, X the strike, T years, r the rate, v the volatility (0.2 = 20 %);
    /// theta is per year, vega per 1.00 of volatility. The American value is the Bjerksund-Stensland (2002)
    /// approximation. Fields: the cost-of-carry rate b, the underlying's historical volatilities over 26 and 52
    /// weeks and their maximum (percent), the volatility the charts price with (m_sigma, percent: the target's
    /// volatility index), the charts' price digits (digit_len), zoom (multi, 1 to 3), the strikes' and
    /// break-evens' average (strike_price_avg), the legs' total quantity and one minute in years (tof).
    /// </summary>
    public static class PLCommon
    {
        public static double b = 0;
        public static double hv_w26 = 0;
        public static double hv_w52 = 0;
        public static double hv_max = 0;
        public static double m_sigma = 0;
        public static int digit_len = 0;
        public static int multi = 1;
        public static decimal strike_price_avg = 0;
        public static int total_qty = 0;
        public static double tof = 1.0 / 525600;
        public static NormalDist normal = new NormalDist(0, 1);

        /// <summary>The number of underlying prices the charts' price list (Common.list_S) holds besides the break-evens.</summary>
        private const int PriceCount = 100;

        private static double CND(double x)
        {
            return normal.CDF(x);
        }

        private static double ND(double x)
        {
            return Math.Exp(-x * x / 2) / Math.Sqrt(2 * Math.PI);
        }

        public static double D1(double S, double X, double T, double r, double b, double v)
        {
            return (Math.Log(S / X) + (b + v * v / 2) * T) / (v * Math.Sqrt(T));
        }

        /// <summary>
        /// d2 of the target's lognormal move to price over the days left at sigma (percent), times sign: N(D2(K, σ,
        /// -1)) is the chance the underlying ends below K, N(D2(K, σ, 1)) above it.
        /// </summary>
        public static double D2(decimal price, double sigma, int sign)
        {
            double S = (double)TargetPrice(), v = sigma / 100, T = Common.CalcTime(Common.left_day);
            return sign * (Math.Log(S / (double)price) + (b - v * v / 2) * T) / (v * Math.Sqrt(T));
        }

        public static double GBSOption(string cp, double S, double X, double T, double r, double b, double v, double d1)
        {
            double d2 = d1 - v * Math.Sqrt(T);
            if (cp == "c")
                return S * Math.Exp((b - r) * T) * CND(d1) - X * Math.Exp(-r * T) * CND(d2);
            return X * Math.Exp(-r * T) * CND(-d2) - S * Math.Exp((b - r) * T) * CND(-d1);
        }

        public static double GBSDelta(string cp, double S, double X, double T, double r, double b, double v, double d1)
        {
            if (cp == "c")
                return Math.Exp((b - r) * T) * CND(d1);
            return Math.Exp((b - r) * T) * (CND(d1) - 1);
        }

        public static double GBSGamma(string cp, double S, double X, double T, double r, double b, double v, double d1)
        {
            return Math.Exp((b - r) * T) * ND(d1) / (S * v * Math.Sqrt(T));
        }

        public static double GBSTheta(string cp, double S, double X, double T, double r, double b, double v, double d1)
        {
            double d2 = d1 - v * Math.Sqrt(T);
            double decay = -S * Math.Exp((b - r) * T) * ND(d1) * v / (2 * Math.Sqrt(T));
            if (cp == "c")
                return decay - (b - r) * S * Math.Exp((b - r) * T) * CND(d1) - r * X * Math.Exp(-r * T) * CND(d2);
            return decay + (b - r) * S * Math.Exp((b - r) * T) * CND(-d1) + r * X * Math.Exp(-r * T) * CND(-d2);
        }

        public static double GBSVega(string cp, double S, double X, double T, double r, double b, double v, double d1)
        {
            return S * Math.Exp((b - r) * T) * ND(d1) * Math.Sqrt(T);
        }

        /// <summary>The American value: a put is priced as the call of the put-call transformation (S↔X, r → r - b, b → -b).</summary>
        public static double BSAmericanApproxOption2002(string cp, double S, double X, double T, double r, double b, double v)
        {
            if (cp == "c")
                return BSAmericanCallApprox2002(S, X, T, r, b, v);
            return BSAmericanCallApprox2002(X, S, T, r - b, -b, v);
        }

        /// <summary>Bjerksund-Stensland (2002): the American call with two exercise boundaries (I1 up to t1, I2 after).</summary>
        public static double BSAmericanCallApprox2002(double S, double X, double T, double r, double b, double v)
        {
            // Never optimal to exercise early: the European value.
            if (b >= r)
                return GBSOption("c", S, X, T, r, b, v, D1(S, X, T, r, b, v));
            double t1 = 0.5 * (Math.Sqrt(5) - 1) * T;
            double beta = (0.5 - b / (v * v)) + Math.Sqrt(Math.Pow(b / (v * v) - 0.5, 2) + 2 * r / (v * v));
            double bInfinity = beta / (beta - 1) * X;
            double b0 = Math.Max(X, r / (r - b) * X);
            double ht1 = -(b * t1 + 2 * v * Math.Sqrt(t1)) * X * X / ((bInfinity - b0) * b0);
            double ht2 = -(b * T + 2 * v * Math.Sqrt(T)) * X * X / ((bInfinity - b0) * b0);
            double i1 = b0 + (bInfinity - b0) * (1 - Math.Exp(ht1));
            double i2 = b0 + (bInfinity - b0) * (1 - Math.Exp(ht2));
            double alfa1 = (i1 - X) * Math.Pow(i1, -beta);
            double alfa2 = (i2 - X) * Math.Pow(i2, -beta);
            if (S >= i2)
                return S - X;
            return alfa2 * Math.Pow(S, beta) - alfa2 * Phi(S, t1, beta, i2, i2, r, b, v)
                + Phi(S, t1, 1, i2, i2, r, b, v) - Phi(S, t1, 1, i1, i2, r, b, v)
                - X * Phi(S, t1, 0, i2, i2, r, b, v) + X * Phi(S, t1, 0, i1, i2, r, b, v)
                + alfa1 * Phi(S, t1, beta, i1, i2, r, b, v) - alfa1 * Ksi(S, T, beta, i1, i2, i1, t1, r, b, v)
                + Ksi(S, T, 1, i1, i2, i1, t1, r, b, v) - Ksi(S, T, 1, X, i2, i1, t1, r, b, v)
                - X * Ksi(S, T, 0, i1, i2, i1, t1, r, b, v) + X * Ksi(S, T, 0, X, i2, i1, t1, r, b, v);
        }

        private static double Phi(double S, double T, double gamma, double h, double i, double r, double b, double v)
        {
            double lambda = -r + gamma * b + 0.5 * gamma * (gamma - 1) * v * v;
            double kappa = 2 * b / (v * v) + 2 * gamma - 1;
            double d = -(Math.Log(S / h) + (b + (gamma - 0.5) * v * v) * T) / (v * Math.Sqrt(T));
            return Math.Exp(lambda * T) * Math.Pow(S, gamma) * (CND(d) - Math.Pow(i / S, kappa) * CND(d - 2 * Math.Log(i / S) / (v * Math.Sqrt(T))));
        }

        private static double Ksi(double S, double T2, double gamma, double h, double i2, double i1, double t1, double r, double b, double v)
        {
            double m = (b + (gamma - 0.5) * v * v);
            double e1 = (Math.Log(S / i1) + m * t1) / (v * Math.Sqrt(t1));
            double e2 = (Math.Log(i2 * i2 / (S * i1)) + m * t1) / (v * Math.Sqrt(t1));
            double e3 = (Math.Log(S / i1) - m * t1) / (v * Math.Sqrt(t1));
            double e4 = (Math.Log(i2 * i2 / (S * i1)) - m * t1) / (v * Math.Sqrt(t1));
            double f1 = (Math.Log(S / h) + m * T2) / (v * Math.Sqrt(T2));
            double f2 = (Math.Log(i2 * i2 / (S * h)) + m * T2) / (v * Math.Sqrt(T2));
            double f3 = (Math.Log(i1 * i1 / (S * h)) + m * T2) / (v * Math.Sqrt(T2));
            double f4 = (Math.Log(S * i1 * i1 / (h * i2 * i2)) + m * T2) / (v * Math.Sqrt(T2));
            double rho = Math.Sqrt(t1 / T2);
            double lambda = -r + gamma * b + 0.5 * gamma * (gamma - 1) * v * v;
            double kappa = 2 * b / (v * v) + 2 * gamma - 1;
            return Math.Exp(lambda * T2) * Math.Pow(S, gamma) * (CBND(-e1, -f1, rho) - Math.Pow(i2 / S, kappa) * CBND(-e2, -f2, rho)
                - Math.Pow(i1 / S, kappa) * CBND(-e3, -f3, -rho) + Math.Pow(i1 / i2, kappa) * CBND(-e4, -f4, -rho));
        }

        private static readonly double[][] GaussX =
        {
            new[] { -0.932469514203152, -0.661209386466265, -0.238619186083197 },
            new[] { -0.981560634246719, -0.904117256370475, -0.769902674194305, -0.587317954286617, -0.36783149899818, -0.125233408511469 },
            new[] { -0.993128599185095, -0.963971927277914, -0.912234428251326, -0.839116971822219, -0.746331906460151,
                -0.636053680726515, -0.510867001950827, -0.37370608871542, -0.227785851141645, -0.0765265211334973 },
        };

        private static readonly double[][] GaussW =
        {
            new[] { 0.17132449237917, 0.360761573048138, 0.46791393457269 },
            new[] { 0.0471753363865118, 0.106939325995318, 0.160078328543346, 0.203167426723066, 0.233492536538355, 0.249147045813403 },
            new[] { 0.0176140071391521, 0.0406014298003869, 0.0626720483341091, 0.0832767415767048, 0.10193011981724,
                0.118194531961518, 0.131688638449177, 0.142096109318382, 0.149172986472604, 0.152753387130726 },
        };

        /// <summary>The bivariate normal P(X &lt; x, Y &lt; y) at correlation rho (Genz's Gauss-Legendre method).</summary>
        private static double CBND(double x, double y, double rho)
        {
            int ng = Math.Abs(rho) < 0.3 ? 0 : Math.Abs(rho) < 0.75 ? 1 : 2;
            double[] xx = GaussX[ng], w = GaussW[ng];
            double h = -x, k = -y, hk = h * k, bvn = 0;
            if (Math.Abs(rho) < 0.925)
            {
                if (Math.Abs(rho) > 0)
                {
                    double hs = (h * h + k * k) / 2, asr = Math.Asin(rho);
                    for (int i = 0; i < xx.Length; i++)
                        for (int iss = -1; iss <= 1; iss += 2)
                        {
                            double sn = Math.Sin(asr * (iss * xx[i] + 1) / 2);
                            bvn += w[i] * Math.Exp((sn * hk - hs) / (1 - sn * sn));
                        }
                    bvn = bvn * asr / (4 * Math.PI);
                }
                return bvn + CND(-h) * CND(-k);
            }
            if (rho < 0)
            {
                k = -k;
                hk = -hk;
            }
            if (Math.Abs(rho) < 1)
            {
                double ass = (1 - rho) * (1 + rho), a = Math.Sqrt(ass), bs = (h - k) * (h - k);
                double c = (4 - hk) / 8, d = (12 - hk) / 16, asr = -(bs / ass + hk) / 2;
                if (asr > -100)
                    bvn = a * Math.Exp(asr) * (1 - c * (bs - ass) * (1 - d * bs / 5) / 3 + c * d * ass * ass / 5);
                if (-hk < 100)
                {
                    double bb = Math.Sqrt(bs);
                    bvn -= Math.Exp(-hk / 2) * Math.Sqrt(2 * Math.PI) * CND(-bb / a) * bb * (1 - c * bs * (1 - d * bs / 5) / 3);
                }
                a /= 2;
                for (int i = 0; i < xx.Length; i++)
                    for (int iss = -1; iss <= 1; iss += 2)
                    {
                        double xs = Math.Pow(a * (iss * xx[i] + 1), 2), rs = Math.Sqrt(1 - xs);
                        asr = -(bs / xs + hk) / 2;
                        if (asr > -100)
                            bvn += a * w[i] * Math.Exp(asr) * (Math.Exp(-hk * (1 - rs) / (2 * (1 + rs))) / rs - (1 + c * xs * (1 + d * xs)));
                    }
                bvn = -bvn / (2 * Math.PI);
            }
            if (rho > 0)
                return bvn + CND(-Math.Max(h, k));
            bvn = -bvn;
            if (k > h)
                bvn += CND(k) - CND(h);
            return bvn;
        }

        /// <summary>The target's price now: the underlying's, else the target price, else the middle strike.</summary>
        private static decimal TargetPrice()
        {
            if (Common.target_price_underlying > 0)
                return Common.target_price_underlying;
            return Common.target_price > 0 ? Common.target_price : Common.price_S;
        }

        /// <summary>
        /// The chance of each area the break-evens (Common.list_bep_price, ascending) cut the underlying's final
        /// price into, lowest first: one more than there are break-evens. sign is D2's (-1: the chances are taken
        /// from below each break-even).
        /// </summary>
        public static List<double> CalcProb(int sign)
        {
            List<double> below = Common.list_bep_price.Select(bep => sign < 0 ? normal.CDF(D2(bep, m_sigma, sign)) : 1 - normal.CDF(D2(bep, m_sigma, sign))).ToList();
            List<double> list_prob = new List<double>();
            double previous = 0;
            foreach (double p in below)
            {
                list_prob.Add(p - previous);
                previous = p;
            }
            list_prob.Add(1 - previous);
            return list_prob;
        }

        /// <summary>
        /// The charts' prices: the P/L charts span the chain's strikes (Common.list_price) widened by one strike
        /// step on each side (without a chain the strikes' average ± 20 %), which the core's greeks list of the
        /// legs spans too (Common.min_TCore .. max_TCore); zoomed (multi 2, 3) the shown range (PLChartContainer.price_min .. price_max) narrows to a
        /// half, a third, around the strikes' average. Common.list_S holds that range's prices and the
        /// break-evens, Common.list_PDF the lognormal density of the target's final price at each (m_sigma over
        /// the days left).
        /// </summary>
        public static void CalcS()
        {
            decimal min, max;
            if (Common.list_price.Count > 0)
            {
                decimal low = Common.list_price.Min(), high = Common.list_price.Max();
                decimal strikeStep = Common.list_price.Count > 1 ? (high - low) / (Common.list_price.Count - 1) : low / 10;
                min = Math.Max(low - strikeStep, low / 2);
                max = high + strikeStep;
            }
            else
            {
                min = Math.Round(strike_price_avg * 0.8m, digit_len);
                max = Math.Round(strike_price_avg * 1.2m, digit_len);
            }
            Common.min_TCore = min;
            Common.max_TCore = max;
            decimal center = multi <= 1 ? (min + max) / 2 : Math.Min(max, Math.Max(min, strike_price_avg));
            decimal half = (max - min) / 2 / Math.Max(1, multi);
            PLChartContainer.price_min = Math.Max(0, center - half);
            PLChartContainer.price_max = center + half;

            List<decimal> list_S = new List<decimal>();
            decimal step = (PLChartContainer.price_max - PLChartContainer.price_min) / PriceCount;
            for (int i = 0; i <= PriceCount; i++)
                list_S.Add(Math.Round(PLChartContainer.price_min + step * i, digit_len + 1));
            list_S.AddRange(Common.list_bep_price);
            Common.list_S = list_S.Where(s => s > 0).Distinct().OrderBy(s => s).ToList();

            double S0 = (double)TargetPrice(), v = m_sigma / 100, T = Common.CalcTime(Common.left_day);
            Common.list_PDF = Common.list_S.Select(s =>
            {
                if (S0 <= 0 || v <= 0 || T <= 0)
                    return 0.0;
                double z = (Math.Log((double)s / S0) - (b - v * v / 2) * T) / (v * Math.Sqrt(T));
                return ND(z) / ((double)s * v * Math.Sqrt(T));
            }).ToList();
        }
    }
}
