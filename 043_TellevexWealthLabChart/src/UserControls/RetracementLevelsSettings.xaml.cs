/*
 * Keeps an ascending, duplicate-free list of retracement levels, which the user adds from a text
 * box and removes by selection, plus a display-values check box. It converts these to and from a
 * RetracementSettingDto. Button handlers are attached on load and detached on unload.
 * SettingsChanged is raised by each add or removal that changes the list and by each click on the
 * display box, and the remove button is re-evaluated against SelectedLevel whenever the selection
 * or the list changes through the buttons.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Tellevex.WealthLab.Chart.Models;

namespace Tellevex.WealthLab.Chart.UserControls {
   public partial class RetracementLevelsSettings : ICustomSettingsPart {
      private double _selectedLevel;
      public RetracementLevelsSettings() {
         InitializeComponent();

         LevelItems = new ObservableCollection<double>();
         // With DataContext set to itself, markup bindings resolve against this instance's
         // properties such as LevelItems and SelectedLevel.
         DataContext = this;

         Loaded += RetracementLevelsSettingsLoaded;
         Unloaded += RetracementLevelsSettingsUnLoaded;
         // The list is still empty at this point, so this leaves the remove button disabled.
         SetRemoveSelectStatus();
      }

      private void RetracementLevelsSettingsLoaded(object sender, RoutedEventArgs e) {         
         AddValues.Click += AddValues_Click;
         RemoveSelected.Click += RemoveSelected_Click;
         DisplayLevel.Click += DisplayLevel_Click;
      }

      private void RetracementLevelsSettingsUnLoaded(object sender, RoutedEventArgs e) {
         AddValues.Click -= AddValues_Click;
         RemoveSelected.Click -= RemoveSelected_Click;
         DisplayLevel.Click -= DisplayLevel_Click;  
      }

      private void DisplayLevel_Click(object sender, RoutedEventArgs e) {
         RaiseSettingChanged();
      }

      private void RemoveSelected_Click(object sender, RoutedEventArgs e) {
         if(LevelItems.Contains(SelectedLevel)) {
            LevelItems.Remove(SelectedLevel);
            // After a removal the first remaining level, if any, becomes the selection.
            if(LevelItems.Count > 0) {
               LevelList.SelectedItem = LevelItems[0];
            }
            SetRemoveSelectStatus();
            RaiseSettingChanged();
         }
      }

      private void AddValues_Click(object sender, RoutedEventArgs e) {
         double selectedValue = 0.0;
         // Text that fails to parse leaves selectedValue at 0.0, so 0 is what gets added.
         double.TryParse(ValueText.Text, out selectedValue);

         if(!LevelItems.Contains(selectedValue)) {

            // The collection is rebuilt from a sorted copy to keep it ascending: with 0.382 and
            // 0.618 listed, adding 0.5 gives 0.382, 0.5, 0.618. A value already present is
            // skipped, and only the text box is cleared.
            List<double> sortedList = LevelItems.ToList();
            sortedList.Add(selectedValue);
            sortedList.Sort();
            LevelItems.Clear();
            sortedList.ForEach(item => LevelItems.Add(item));

            RaiseSettingChanged();
            LevelList.SelectedItem = selectedValue;
            SetRemoveSelectStatus();
         }
         ValueText.Text = string.Empty;
      }

      /// <summary>
      /// Sets the remove select status.
      /// </summary>
      private void SetRemoveSelectStatus() {
         if(LevelItems.Contains(SelectedLevel)) {
            RemoveSelected.IsEnabled = true;
         }
         else {
            RemoveSelected.IsEnabled = false;
         }
      }

      public ObservableCollection<double> LevelItems { get; set; }

      public double SelectedLevel {
         get { return _selectedLevel; }
         // Re-evaluates the remove button each time the selection changes.
         set {
            _selectedLevel = value;
            SetRemoveSelectStatus();
         }
      }

      private void RaiseSettingChanged() {
         if(SettingsChanged != null) {
            SettingsChanged(this, new RoutedEventArgs());
         }
      }

      public object Settings {
         get {
            return new RetracementSettingDto {
               IsDisplayValues = DisplayLevel.IsChecked.Value,
               RetracementLevels = LevelItems.ToList()
            };
         }
         set {
            if(value is RetracementSettingDto) {
               RetracementSettingDto settingDto = value as RetracementSettingDto;
               // Sorting works on the DTO's own list, so the caller's list is reordered too; this
               // setter raises no SettingsChanged.
               List<double> sortedList = settingDto.RetracementLevels;
               sortedList.Sort();
               LevelItems.Clear();
               sortedList.ForEach(item => LevelItems.Add(item));
               DisplayLevel.IsChecked = settingDto.IsDisplayValues;
            }
         }
      }

      public event RoutedEventHandler SettingsChanged;
   }
}
