/*
 * Lets an item report, toggle and reset its abbreviation setting.
 */
namespace Tellevex.WealthLab.Chart.UserControls
{
	public interface IAbbreviable
	{
		bool HasAbbreviation { get; }
		bool AbbreviationEnabled { get; set; }
		void RestoreDefault();
	}
}
