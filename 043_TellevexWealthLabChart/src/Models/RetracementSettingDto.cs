/*
 * Converts retracement levels and a display flag to one string of the form "L1+L2+...:True" and
 * parses such strings back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tellevex.WealthLab.Chart.Models
{
	public class RetracementSettingDto
	{
		//we use :to split the level and value bool and Use + to split the L1+L2+...
		public const char Split = ':';
		public const char LevelSplit = '+';

		public List<double> RetracementLevels { get; set; }


		public bool IsDisplayValues { get; set; }

		public override string ToString()
		{
			string levels = string.Empty;
			// Each level is appended with a trailing '+', and the last one is then cut off; with
			// no levels the string starts directly with ':'. Numbers use the current culture's
			// format.
			RetracementLevels.ForEach(level => levels+=string.Format("{0}{1}", level, LevelSplit));
			if (levels.Length > 0)
			{
				levels = levels.Substring(0, levels.Length - 1);
			}
			levels = string.Format("{0}{1}{2}", levels, Split, IsDisplayValues.ToString());
			return levels;
		}

		public static RetracementSettingDto FromString(string s)
		{
			// The input must contain exactly one ':', otherwise the result is null. Level items
			// that do not parse are dropped silently, while a flag other than "True" or "False"
			// (any case) makes Convert.ToBoolean throw.
			var arrray = s.Split(Split);
			if (arrray.Length != 2)
				return null;
			List<double> levels = new List<double>();
			var levelsArray =  arrray[0].Split(LevelSplit);
			levelsArray.ToList().ForEach(item =>
			{
				double dblTemp =0.0;
				if (double.TryParse(item, out dblTemp))
				{
					levels.Add(dblTemp);
				}
				
			});
			return new RetracementSettingDto() { RetracementLevels=levels, IsDisplayValues =Convert.ToBoolean(arrray[1])};
		}
	}
}
