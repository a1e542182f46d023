/*
 * Two accumulators over (x, y) pairs. LinearRegression fits a least-squares line and its
 * correlation; PearsonCorrCoef computes only the correlation. Add updates running sums, and
 * Complete derives the results from those sums. Until Complete is called, the results hold the
 * previous computation or zero. Init clears the sums so an instance can be reused.
 */
using System;

namespace Tellevex.WealthLab.Chart.Models
{
    public class LinearRegression
    {
        private double _Exy;
        private double _Ex;
        private double _Ey;
        private double _Ex2;
        private double _Ey2;
        private double _a;
        private double _b; 
        private double _r;
        private int _no;
        
        public double Corr
        {
            get { return _r; }
        }

        public void Add(double x, double y)
        {
            _Exy += x * y;
            _Ex += x;
            _Ey += y;
            _Ex2 += x * x;
            _Ey2 += y * y;
            _no += 1;
        }

        public void Complete()
        {
            try
            {
                // Slope b = (nΣxy − ΣxΣy)/(nΣx² − (Σx)²). For points (1,2),(2,4),(3,6): b =
                // (84−72)/(42−36) = 2, and a = (12 − 2·6)/3 = 0. Dividing doubles by zero gives
                // infinity or NaN here, not an exception.
                _b = (_no * _Exy - _Ex * _Ey) / (_no * _Ex2 - _Ex * _Ex);
                _a = (_Ey - (_b * _Ex)) / _no;
                double numerator = _no * _Exy - _Ex * _Ey;
                double denominator;
                double varianceProduct = (_no * _Ex2 - _Ex * _Ex) * (_no * _Ey2 - _Ey * _Ey);
                // A non-positive product, for example when x or y is constant, makes r come out as
                // 0.
                if (varianceProduct > 0)
                {
                    denominator = Math.Sqrt(varianceProduct);
                }
                else denominator = 0;
                if (denominator != 0)
                {
                    _r = numerator / denominator;
                }
                else _r = 0; //no correlation possible
            }
            catch (Exception)
            {
            }
        }

        public void Init()
        {
            _Exy = 0.0;
            _Ex = 0.0;
            _Ey = 0.0;
            _Ex2 = 0.0;
            _Ey2 = 0.0;
            _a = 0.0;
            _b = 0.0;
            _r = 0.0;
            _no = 0;
        }

        /// <summary>
        /// Uses a and b from the last Complete call. Both are zero after Init.
        /// </summary>
        public double PredictY(double x)
        {
           return _a + _b * x;
        }
    }

    class PearsonCorrCoef
    {
        private double _FCorr;

        private double _sumXY;
        private double _sumX;
        private double _sumY;
        private double _sumX2;
        private double _sumY2;
        private int _nCount;
        
        public double Correlation { get { return _FCorr; } }

        public void Add(double x, double y)
        {
            _sumX += x;
            _sumY += y;
            _sumXY += x * y;
            _sumX2 += x * x;
            _sumY2 += y * y;
            _nCount += 1;
        }
        public void Complete()
        {
            // With no points every sum is zero, so the method returns early instead of dividing by
            // a zero count.
            if (_nCount == 0)
            {
                _FCorr = 0.0;
                return;
            }

            // r1, r2 and r3 are n times the covariance and the two variances, written in
            // mean-subtracted form. The result is r = r1/√(r2·r3).
            double r1 = _sumXY - (_sumX * _sumY) / _nCount;
            double r2 = _sumX2 - (_sumX * _sumX) / _nCount;
            double r3 = _sumY2 - (_sumY * _sumY) / _nCount;
            double den = r2 * r3;
            den = den > 0 ? Math.Sqrt(den) : 0.0;

            if (den != 0) 
                _FCorr = r1 / den;
            else
                _FCorr = 0.0;
        }

        /// <summary>
        /// _FCorr is not reset, so Correlation keeps its last value until the next Complete.
        /// </summary>
        public void Init()
        {
            _sumX = 0.0;
            _sumY = 0.0;
            _sumXY = 0.0;
            _nCount = 0;
            _sumX2 = 0;
            _sumY2 = 0;
        }
    }
}
