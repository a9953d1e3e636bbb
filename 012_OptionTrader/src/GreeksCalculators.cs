/*
 * Builds and shows one calculator window per call, for an option of the board. SetData looks the
 * option up, fills the inputs from it and from Common, and wires each input's change event so that
 * every path ends in Calc. It then runs Calc once and opens the window without blocking. Calc
 * reads the inputs back from the controls and writes the value and Greeks, or blanks all six
 * outputs when the inputs can't be priced. Sigma gives the volatility in percent for the chosen
 * type, read from the option at the time of the call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using OptionTrader;

namespace GreeksCalculators
{
    /// <summary>
    /// The option calculator the board's menu opens (SetData): a window with the calculator (OptionTrader's
    /// GreeksCalculator view) for an option of the board, its inputs taken from the board (the underlying's
    /// price, the expiry and days left, the option's IV or HV, the market rate) and its value and Greeks worked
    /// out by the Black-Scholes formulas (PLCommon, with its cost of carry) whenever an input changes.
    /// </summary>
    public static class MultiControl
    {
        public static void SetData(string symbol)
        {
            OptionData option;
            // An unknown symbol opens nothing.
            if (!Common.dict_symbol_optionDatas.TryGetValue(symbol, out option))
                return;
            GreeksCalculator calculator = new GreeksCalculator();
            calculator.combobox_sigma_type.Items.Add("IV");
            calculator.combobox_sigma_type.Items.Add("HV");
            calculator.combobox_sigma_type.SelectedIndex = 0;
            calculator.text_price.Text = Common.target_price_underlying.ToString();
            DateTime expiry;
            // The expiry is parsed as yy/MM/dd, and on failure the date picker stays empty. Its
            // handler isn't attached yet, so days left comes from Common, not from this date.
            if (DateTime.TryParseExact(option.EndDate, "yy/MM/dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out expiry))
                calculator.datePicker.SelectedDate = expiry;
            calculator.int_leftday.Value = Common.left_day_option;
            calculator.decimal_sigma.Value = Sigma(option, 0);
            // The rate is shown in percent and Calc divides it by 100 again: 0.015 shows as 1.5
            // and prices with 0.015.
            calculator.double_rate.Value = Common.market_rate * 100;

            Action calc = () => Calc(calculator, option);
            calculator.text_price.TextChanged += (s, e) => calc();
            calculator.buttonSpinner_price.Spin += (s, e) =>
            {
                decimal price;
                // Text that won't parse leaves price at 0 before the tick step is applied.
                decimal.TryParse(calculator.text_price.Text, out price);
                calculator.text_price.Text = QuasaVan.Util.GetPriceByTick(Common.target_symbol_underlying, price, e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase ? 1 : -1).ToString();
            };
            calculator.datePicker.SelectedDateChanged += (s, e) =>
            {
                if (calculator.datePicker.SelectedDate.HasValue)
                    calculator.int_leftday.Value = Math.Max(0, (int)(calculator.datePicker.SelectedDate.Value - DateTime.Today).TotalDays);
            };
            calculator.int_leftday.ValueChanged += (s, e) => calc();
            // Index 0 takes IV and 1 takes HV. The new sigma's ValueChanged runs Calc again.
            calculator.combobox_sigma_type.SelectionChanged += (s, e) => calculator.decimal_sigma.Value = Sigma(option, calculator.combobox_sigma_type.SelectedIndex);
            calculator.decimal_sigma.ValueChanged += (s, e) => calc();
            calculator.double_rate.ValueChanged += (s, e) => calc();
            // The values above were set before the handlers were attached, so this first run is
            // what fills the outputs.
            calc();

            Window window = new Window
            {
                Title = Func.GetResource("GreeksCalculator.Title.k00", "期權計算器").ToString() + " " + option.SecurityName,
                Content = calculator,
                SizeToContent = SizeToContent.WidthAndHeight,
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            window.Show();
        }

        /// <summary>The option's implied (0) or historical (1) volatility, percent.</summary>
        private static decimal Sigma(OptionData option, int type)
        {
            decimal sigma;
            // Type 1 reads HV20 and any other index reads IV. The percent sign is removed, so
            // "23.5%" gives 23.5. Text that won't parse gives 0, which Calc treats as no
            // volatility, so it blanks the outputs.
            decimal.TryParse((type == 1 ? option.HV20 : option.IV).Replace("%", ""), out sigma);
            return sigma;
        }

        private static void Calc(GreeksCalculator calculator, OptionData option)
        {
            double S, X = (double)option.StrikePrice;
            double.TryParse(calculator.text_price.Text, out S);
            double T = Common.CalcTime(calculator.int_leftday.Value ?? 0);
            double v = (double)(calculator.decimal_sigma.Value ?? 0) / 100, r = (calculator.double_rate.Value ?? 0) / 100, b = PLCommon.b;
            TextBlock[] outputs = { calculator.text_price2, calculator.text_delta, calculator.text_gamma, calculator.text_theta, calculator.text_vega, calculator.text_rho };
            // This also catches a strike of 0 and a price text that failed to parse.
            if (S <= 0 || X <= 0 || T <= 0 || v <= 0)
            {
                foreach (TextBlock text in outputs)
                    text.Text = "";
                return;
            }
            // Anything other than "c" in any case, including null or empty, is priced as a put.
            string cp = option.CallPut != null && option.CallPut.ToLower() == "c" ? "c" : "p";
            double d1 = PLCommon.D1(S, X, T, r, b, v), d2 = d1 - v * Math.Sqrt(T);
            double price = PLCommon.GBSOption(cp, S, X, T, r, b, v, d1);
            // Rho: with carry (b ≠ 0) the strike's discounting, futures options (b = 0) -T x value.
            double rho = b == 0 ? -T * price : cp == "c" ? T * X * Math.Exp(-r * T) * PLCommon.normal.CDF(d2) : -T * X * Math.Exp(-r * T) * PLCommon.normal.CDF(-d2);
            calculator.text_price2.Text = price.ToString("F4");
            calculator.text_delta.Text = PLCommon.GBSDelta(cp, S, X, T, r, b, v, d1).ToString("F4");
            calculator.text_gamma.Text = PLCommon.GBSGamma(cp, S, X, T, r, b, v, d1).ToString("F6");
            // Theta is divided by Common.YearDays to show it per day. Vega and rho are scaled by
            // 1/100 to match the percent inputs.
            calculator.text_theta.Text = (PLCommon.GBSTheta(cp, S, X, T, r, b, v, d1) / Common.YearDays).ToString("F4");
            calculator.text_vega.Text = (PLCommon.GBSVega(cp, S, X, T, r, b, v, d1) / 100).ToString("F4");
            calculator.text_rho.Text = (rho / 100).ToString("F4");
        }
    }
}
