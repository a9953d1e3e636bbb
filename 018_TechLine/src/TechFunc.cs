/*
 * Computes per-bar price series and moving averages from a BaseControl's bars, read through
 * GetBarData for indexes below TotalBarCount. Every method returns a new List<double> and keeps
 * nothing between calls, so they can run in any order. WeightedClose and TypicalPrice begin their
 * output at bar istart. SMA and both EMA overloads return one value per input. Where line_type is
 * taken, 0 reads Close and any other value reads Volume, scaled down by iVolDiv.
 */
using System.Collections.Generic;

namespace TechLine
{
    class TechFunc
    {
        /// <summary>
        /// Returns (High+Low+2*Close)/4 per bar; for example H=12, L=8, C=10 gives 10. Element 0
        /// belongs to bar istart, and an istart at or beyond TotalBarCount yields an empty list.
        /// </summary>
        public static List<double> WeightedClose(Components.Base.BaseControl control, int istart = 0)
        {
            List<double> liData = new List<double>();

            if (control == null) { return liData; }

            double dbResult = 0;

            for (int i = istart; i < control.TotalBarCount; i++)
            {
                Controller.KData pkdata = control.GetBarData(i);

                dbResult = (pkdata.High + pkdata.Low + pkdata.Close * 2) / 4;   //收盘价加权

                liData.Add(dbResult);
            }
            return liData;
        }

        /// <summary>
        /// Same walk as WeightedClose but with (High+Low+Close)/3, so H=12, L=8, C=13 gives 11.
        /// </summary>
        public static List<double> TypicalPrice(Components.Base.BaseControl control, int istart = 0)
        {
            List<double> liData = new List<double>();

            if (control == null) { return liData; }

            double dbResult = 0;

            for (int i = istart; i < control.TotalBarCount; i++)
            {
                Controller.KData pkdata = control.GetBarData(i);

                dbResult = (pkdata.High + pkdata.Low + pkdata.Close) / 3;

                liData.Add(dbResult);
            }
            return liData;
        }

        /// <summary>
        /// Returns one entry per bar: NaN for the first avg_day-1 bars, then a rolling mean kept by
        /// adding each new bar and subtracting the one avg_day back. Closes 1,2,3,4 with avg_day 3
        /// give NaN, NaN, 2, 3.
        /// </summary>
        public static List<double> SMA(int avg_day, Components.Base.BaseControl control, int line_type, int iVolDiv = 1)
        {
            //初始 sma結果
            List<double> maday = new List<double>();
            if (control == null || control.TotalBarCount == 0)
            { return maday; }

            double dbsum = 0;        //总和
            double dbPrice = 0;      //价钱
            //以公式來计算
            for (int i = 0; i < control.TotalBarCount; i++)
            {
                //取得目前的資料
                Controller.KData pkData = control.GetBarData(i);
                if (line_type == 0)
                {
                    dbPrice = pkData.Close;
                }
                else
                {
                    dbPrice = pkData.Volume;
                }

                if (i < avg_day - 1)
                {
                    maday.Add(double.NaN);
                    dbsum = dbsum + dbPrice;
                    continue;
                }
                // At exactly avg_day-1 the sum already covers the first full window, so nothing is
                // subtracted. From then on, each step keeps the window at bars i-avg_day+1 through
                // i.
                if (i != avg_day - 1)
                {
                    //把這一天的加進去
                    dbsum = dbsum + dbPrice;
                    //把前日的減掉
                    Controller.KData pkDataBefor = control.GetBarData(i - avg_day);

                    if (line_type == 0)
                    {
                        dbPrice = pkDataBefor.Close;
                    }
                    else
                    {
                        dbPrice = pkDataBefor.Volume;
                    }

                    dbsum = dbsum - dbPrice;

                    //算出平均
                    if (line_type == 0)
                    {
                        maday.Add(dbsum / avg_day);
                    }
                    else
                    {
                        // Only the emitted value is scaled, and dbsum stays in raw volume. iVolDiv
                        // is divided as a double here, so 0 gives infinity or NaN rather than an
                        // exception.
                        maday.Add((dbsum / avg_day) / iVolDiv);
                    }
                }
                else
                {
                    //把這一天的加進去
                    dbsum = dbsum + dbPrice;

                    if (line_type == 0)
                    {
                        maday.Add(dbsum / avg_day);
                    }
                    else
                    {
                        maday.Add((dbsum / avg_day) / iVolDiv);
                    }
                }
            }

            return maday;
        }

        /// <summary>
        /// Bars 0 through avg_day-1 get the running mean of the bars so far. Bar avg_day seeds the
        /// smoothing from the plain mean of the first avg_day bars, and later bars use
        /// dbMA*(1-dK)+price*dK. Closes 3,6,9,12 with avg_day 2 (dK 2/3) give 3, 4.5, 7.5, 10.5.
        /// </summary>
        public static List<double> EMA(int avg_day, Components.Base.BaseControl control, int line_type, int iVolDiv = 1)
        {
            //初始 ema結果
            List<double> maday = new List<double>();
            if (control == null || avg_day == 0)
            { return maday; }

            double dbSum = 0.0;//加總
            double dbPreMA = 0.0;//上一日 SMA
            double dK = 2.0 / (avg_day + 1.0);//移動標線比例
            double dbMA = 0.0;
            double dbPrice = 0;
            //以公式來计算
            for (int i = 0; i < control.TotalBarCount; i++)
            {
                //取得目前的資料
                Controller.KData pkData = control.GetBarData(i);
                if (line_type == 0)
                {
                    dbPrice = pkData.Close;
                }
                else
                {
                    dbPrice = pkData.Volume;
                }

                if (i < avg_day + 1)
                {
                    dbSum = dbSum + dbPrice;
                    if (i == avg_day)
                    {//碰到了N日

                        // dbSum already includes bar avg_day, so removing the current price leaves
                        // the sum of the first avg_day bars, the same value emitted one bar
                        // earlier.
                        dbPreMA = (dbSum - dbPrice) / avg_day;
                        dbMA = dbPrice * dK + dbPreMA * (1 - dK);//算出平均
                        if (line_type == 0)
                        {
                            maday.Add(dbMA);
                        }
                        else
                        {
                            maday.Add(dbMA / iVolDiv);
                        }
                    }
                    else
                    {
                        dbMA = dbSum / (i + 1);

                        if (line_type == 0)
                        {
                            maday.Add(dbMA);
                        }
                        else
                        {
                            maday.Add(dbMA / iVolDiv);
                        }
                    }
                }
                else
                {
                    // maday gains one entry for every earlier bar. The step starts from dbMA, the
                    // previous value undivided; for volume maday[i - 1] is already divided by
                    // iVolDiv.
                    if (maday.Count > i - 1)
                    {
                        dbMA = dbMA * (1 - dK) + dbPrice * dK;

                        if (line_type == 0)
                        {
                            maday.Add(dbMA);
                        }
                        else
                        {
                            maday.Add(dbMA / iVolDiv);
                        }
                    }
                }
            }
            return maday;
        }

         /// <summary>
         /// Same smoothing as the bar overload but over a given series and without scaling, so each
         /// step can read the previous result back from maday. A null dataList throws
         /// NullReferenceException at the Count check.
         /// </summary>
         public static List<double> EMA(int avg_day, List<double> dataList)
        {
            //初始 ema結果
            List<double> maday = new List<double>();
            if (dataList.Count == 0 || avg_day == 0)
            { return maday; }

            double dbSum = 0.0;//加總
            double dbPreMA = 0.0;//上一日 SMA
            double dK = 2.0 / (avg_day + 1.0);//移動標線比例
            double dbMA = 0.0;
            //以公式來计算
            for (int i = 0; i < dataList.Count; i++)
            {
                if (i < avg_day + 1)
                {
                    dbSum = dbSum + dataList[i];
                    if (i == avg_day)
                    {//碰到了N日

                        dbPreMA = (dbSum - dataList[i]) / avg_day;
                        dbMA = dataList[i] * dK + dbPreMA * (1 - dK);//算出平均

                        maday.Add(dbMA);
                    }
                    else
                    {
                        dbMA = dbSum / (i + 1);

                        maday.Add(dbMA);
                    }
                }
                else
                {
                    if (maday.Count > i - 1)
                    {
                        dbMA = maday[i - 1] * (1 - dK) + dataList[i] * dK;

                        maday.Add(dbMA);
                    }
                }
            }
            return maday;
        }
    }
}
