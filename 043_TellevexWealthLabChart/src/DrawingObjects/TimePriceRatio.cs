/*
 * TimePriceRatio pairs an integer time with an integer price and prints as "time x price", for
 * example "1x2". TimePriceRatios saves the list as one '%'-separated string: the count first, then
 * time and price for each entry, with every field followed by '%'. For example, the pairs (1,2)
 * and (3,4) become "2%1%2%3%4%". Parse reads the count and then exactly that many pairs, so the
 * empty piece after the final '%' is never read.
 */
using System.Collections.Generic;
using System.Text;

namespace Tellevex.WealthLab.Chart.DrawingObjects
{
	/// <summary>
	/// A simple struct representing the time-price ratio for Gann
	/// </summary>
	public struct TimePriceRatio
	{
		private int _price;
		private int _time;

		public TimePriceRatio(int time, int price)
		{
			_time = time;
			_price = price;
		}

		public int Time
		{
			get { return _time; }
			set { _time = value; }
		}

		public int Price
		{
			get { return _price; }
			set { _price = value; }
		}

		public override string ToString()
		{
			return Time + "x" + Price;
		}
	}

	/// <summary>
	/// A simple subclass of List&lt;TimePriceRatio> with added ability to persist it
	/// </summary>
	public class TimePriceRatios : List<TimePriceRatio>
	{
		public string Persist()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(Count.ToString());
			sb.Append("%");
			foreach (TimePriceRatio ratio in this)
			{
				sb.Append(ratio.Time.ToString());
				sb.Append("%");
				sb.Append(ratio.Price.ToString());
				sb.Append("%");
			}
			return sb.ToString();
		}

		public void Parse(string s)
		{
			// Existing entries are dropped first. If int.Parse throws on a bad piece, the list
			// keeps only the pairs added before it.
			Clear();
			string[] segments = s.Split('%');
			int index = 0;
			int count = int.Parse(segments[index++]);
			while (count-- > 0)
			{
				TimePriceRatio ratio;

				ratio = new TimePriceRatio();
				ratio.Time = int.Parse(segments[index++]);
				ratio.Price = int.Parse(segments[index++]);
				this.Add(ratio);
			}
		}
	}
}
