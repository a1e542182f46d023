/*
 * Exposes an untyped Settings object and a routed SettingsChanged event.
 */
using System.Windows;

namespace Tellevex.WealthLab.Chart.UserControls
{
	public interface ICustomSettingsPart
	{
		object Settings
		{
			get ;
			set ;
		}

		event RoutedEventHandler SettingsChanged;
	}
}
