/*
 * Keeps the ordered list of indicator descriptors drawn on one chart and the helper objects that
 * build them, and redraws the chart whenever that list or its parameters change. Helpers are
 * created from the assembly loader's types and split into visible and hidden lists. Most plotting
 * calls take a fresh helper instance, generate descriptors from its defaults, append them, then
 * clear and regenerate the chart and raise an added event. Deleting removes a descriptor and,
 * recursively, each descriptor based on it, while parameter edits first snapshot all descriptors
 * so a cancelled dialog can restore them. GenerateIndicators computes and plots in repeated passes
 * so that dependent descriptors can succeed later, and Persist and Restore turn the list into a
 * "~"-separated string and back, upgrading older helper layouts on the way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

using Tellevex.Components;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.IndicatorHelpers;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Indicators;

namespace Tellevex.WealthLab.Chart.Models
{
	/// <summary>
	/// Owns the descriptor list; the Chart setter pushes a new chart into every helper and
	/// descriptor so they all draw on the same chart.
	/// </summary>
	public class IndicatorManager
	{
		#region Private Fields

		/// <summary>
		/// Cap on descriptors whose helper is a comparison helper; TrackComparisons refuses one
		/// more once ComparisonList already holds this many.
		/// </summary>
		internal const int MAX_COMPARES = 25;

		/// <summary>
		/// Plotted descriptors in insertion order, which is also the order of generation, plotting
		/// and persistence.
		/// </summary>
		private readonly List<IndicatorDescriptor> _descriptors = new List<IndicatorDescriptor>();
		private readonly List<IndicatorHelper> _helpers = new List<IndicatorHelper>();
		/// <summary>
		/// Helpers flagged hidden plus any passed to InjectHelper; they are not exposed through
		/// Helpers, but FindHelper still searches them.
		/// </summary>
		private readonly List<IndicatorHelper> _hiddenHelpers = new List<IndicatorHelper>();
		/// <summary>
		/// Its Types decide which helper classes LoadIndicatorHelpers instantiates, and
		/// GetUniqueInstance uses it to create fresh copies.
		/// </summary>
		private readonly AssemblyLoader _loaderHelpers;
		private Tellevex.WealthLab.Chart.UserControls.Chart _chart;
		private bool _suppressDrawingIndicators;

		#endregion

		public IndicatorManager()
			: this(null)
		{
		}

		public IndicatorManager(Tellevex.WealthLab.Chart.UserControls.Chart chart)
		{
			_loaderHelpers = new AssemblyLoader("IndicatorHelper", string.Empty);
			// Chart is assigned before loading so that each helper created below receives it; with
			// the parameterless constructor it stays null until set later.
			Chart = chart;
			LoadIndicatorHelpers();
		}

		private void LoadIndicatorHelpers()
		{
			foreach (Type type in _loaderHelpers.Types)
			{
				IndicatorHelper helper = (IndicatorHelper)_loaderHelpers.CreateInstance(type);
				helper.Chart = Chart;
				if (!helper.IsHidden)
					_helpers.Add(helper);
				else
					_hiddenHelpers.Add(helper);
				helper.InjectHelpers(this);
			}
			// Uses the default comparer, so IndicatorHelper must be comparable; hidden helpers
			// keep their load order.
			_helpers.Sort();
		}

		#region Public Members

		public List<IndicatorDescriptor> Descriptors
		{
			get { return _descriptors; }
		}

		public IEnumerable<IndicatorDescriptor> ComparisonList
		{
			get
			{
				// A deferred LINQ query over the live list, re-evaluated on each enumeration, so
				// Count() always reflects descriptors added since.
				IEnumerable<IndicatorDescriptor> result =
							from desc in Descriptors
							where desc.Helper is ComparisonIndicatorHelperBase
							select desc;

				return result;
			}
		}

		public List<IndicatorHelper> Helpers
		{
			get { return _helpers; }
		}

		public bool SuppressDrawingIndicators
		{
			get
			{
				return _suppressDrawingIndicators;
			}
			set
			{
				// Only a real change clears and regenerates the chart; GenerateIndicators reads
				// this flag to skip the drawing phase.
				if (_suppressDrawingIndicators != value)
				{
					_suppressDrawingIndicators = value;
					if (Chart != null)
					{
						Chart.Clear();
						Chart.Regenerate();
					}
				}
			}
		}

		#endregion

		#region Internal Props

		internal Tellevex.WealthLab.Chart.UserControls.Chart Chart
		{
			get { return _chart; }
			set
			{
				if (_chart != value)
				{
					_chart = value;
					_helpers.ForEach(helper => helper.Chart = _chart);
					_hiddenHelpers.ForEach(helper => helper.Chart = _chart);
					// Descriptors without a helper are skipped here.
					_descriptors.ForEach(desc => { if (desc.Helper != null) desc.Helper.Chart = _chart; });
				}

			}

		}

		/// <summary>
		/// When true, GenerateIndicators clears the bars cache and recomputes every descriptor
		/// before plotting; when false it only replots existing results.
		/// </summary>
		internal bool RecalculateIndicators { get; set; }

		#endregion Internal Props

		/// <summary>
		/// A helper added here can be reached only through the second loop of FindHelper.
		/// </summary>
		public void InjectHelper(IndicatorHelper helper)
		{
			helper.Chart = Chart;
			_hiddenHelpers.Add(helper);
		}

		/// <summary>
		/// Matches on the short type name. A visible external-symbol helper matches only when its
		/// Symbol is non-empty and parameters starts with it; otherwise the search continues. Any
		/// other visible match returns a fresh instance, a hidden match returns the shared instance
		/// itself, and null means nothing matched.
		/// </summary>
		public IndicatorHelper FindHelper(string typeName, string parameters)
		{
			foreach (IndicatorHelper helper in _helpers)
				if (helper.GetType().Name == typeName)
				{
					if (helper is ExternalSymbolIndicatorHelperBase)
					{
						ExternalSymbolIndicatorHelperBase hlp = helper as ExternalSymbolIndicatorHelperBase;
						if (parameters.StartsWith(hlp.Symbol) && !hlp.Symbol.Equals(string.Empty))
							return hlp;
					}
					else
						return GetUniqueInstance(helper);
				}
			foreach (IndicatorHelper helper in _hiddenHelpers)
				if (helper.GetType().Name == typeName)
					return helper;
			return null;
		}

		/// <summary>
		/// Non-comparison helpers always pass. For example, with 25 comparison descriptors already
		/// plotted, a 26th is refused and the chart is told instead.
		/// </summary>
		internal bool TrackComparisons(IndicatorHelper helper)
		{
			if (helper is ComparisonIndicatorHelperBase && ComparisonList.Count() >= MAX_COMPARES)
			{
				Chart.RaiseTooManyComparisons();
				return false;
			}
			return true;
		}

		/// <summary>
		/// Adds a ready-made descriptor, even when no chart is set, after rebinding its helper to
		/// this chart. Passing false skips the costly clear and regenerate when adding several, but
		/// the added event is still raised whenever Chart is set.
		/// </summary>
		public void PlotIndicator(IndicatorDescriptor indDesc, bool needRegenerateChart = true)
		{
			if (indDesc != null)
			{
				if (indDesc.Helper != null)
					indDesc.Helper.Chart = this.Chart;
				if (!TrackComparisons(indDesc.Helper))
					return;
				_descriptors.Add(indDesc);
				if (Chart != null)
				{
					if (needRegenerateChart)
					{
						Chart.Clear();
						Chart.Regenerate();
					}
					Chart.RaiseIndicatorAdded(indDesc);
				}
			}
		}

		/// <summary>
		/// Returns an empty list and changes nothing when there is no chart, no bars, or the
		/// comparison limit is reached. Otherwise a fresh helper instance generates descriptors
		/// from its ParamDefaults, which are appended, drawn and announced one by one.
		/// </summary>
		public List<IndicatorDescriptor> PlotIndicator(IndicatorHelper helper)
		{
			if (Chart == null)
				return new List<IndicatorDescriptor>();
			if (Chart.Bars == null)
				return new List<IndicatorDescriptor>();
			if (!TrackComparisons(helper))
				return new List<IndicatorDescriptor>();
			helper = GetUniqueInstance(helper);
			List<IndicatorDescriptor> descriptors = helper.GenerateDescriptors(helper.ParamDefaults);
			_descriptors.AddRange(descriptors);
			Chart.Clear();
			Chart.Regenerate();
			foreach (IndicatorDescriptor indesc in descriptors)
				Chart.RaiseIndicatorAdded(indesc);
			return descriptors;
		}

		/// <summary>
		/// Like the single-argument overload, but DataSeries parameters whose default is the string
		/// "Close" are retargeted to "Volume". The volume path uses the passed helper instance
		/// itself rather than a fresh copy.
		/// </summary>
		public List<IndicatorDescriptor> PlotIndicator(IndicatorHelper helper, bool isVolume)
		{
			if (Chart == null)
				return new List<IndicatorDescriptor>();
			if (!TrackComparisons(helper))
				return new List<IndicatorDescriptor>();
			if (isVolume == false)
				return PlotIndicator(helper);
			List<IndicatorDescriptor> descriptors = helper.GenerateDescriptors(helper.ParamDefaults);

			foreach (IndicatorDescriptor indesc in descriptors)
				for (int i = 0; i < helper.ParameterTypes.Length; i++)
					if (helper.ParameterTypes[i] == ParameterType.DataSeries && indesc.Parameters[i] is string && (string)indesc.Parameters[i] == "Close")
						indesc.Parameters[i] = "Volume";

			_descriptors.AddRange(descriptors);
			Chart.Clear();
			Chart.Regenerate();
			foreach (IndicatorDescriptor indesc in descriptors)
				Chart.RaiseIndicatorAdded(indesc);
			return descriptors;
		}

		/// <summary>
		/// Builds a descriptor set whose DataSeries parameters all point at reference, so the new
		/// indicator is computed on another indicator's output. Instead of raising added events, it
		/// refreshes the chart's PlottedIndicators.
		/// </summary>
		public void AddIndicator(IndicatorReference reference, IndicatorHelper helper)
		{
			if (Chart == null)
				return;
			helper = GetUniqueInstance(helper);
			// The array is sized by ParameterTypes. Defaults fill the front, and any extra slots
			// stay null unless they are DataSeries slots, which receive the reference.
			object[] defs = new object[helper.ParameterTypes.Length];
			for (int i = 0; i < helper.ParamDefaults.Length; i++)
				defs[i] = helper.ParamDefaults[i];
			for (int n = 0; n < helper.ParameterTypes.Length; n++)
				if (helper.ParameterTypes[n] == ParameterType.DataSeries)
					defs[n] = reference;
			List<IndicatorDescriptor> descriptors = helper.GenerateDescriptors(defs);
			_descriptors.AddRange(descriptors);
			Chart.Clear();
			Chart.Regenerate();
			Chart.PlottedIndicators = Chart.GetPlottedIndicators();
		}

		/// <summary>
		/// Removes the descriptor and everything based on it, then optionally redraws. The removed
		/// event is raised only for the descriptor passed in, not for its dependents.
		/// </summary>
		public void DeleteIndicator(IndicatorDescriptor indDesc, bool regenerate = true)
		{
			if (Chart == null)
				return;
			DeleteIndicatorAndChildren(indDesc);
			if (regenerate == true)
			{
				Chart.Clear();
				Chart.Regenerate();
			}
			Chart.RaiseIndicatorRemoved(indDesc);
			GC.Collect();
			Chart.PlottedIndicators = Chart.GetPlottedIndicators();
		}

		#region Private DeleteIndicator
		/// <summary>
		/// Recursive. After removing indDesc, it scans a snapshot of the remaining list from the
		/// end. On finding a descriptor still present that IsBasedOn indDesc, it deletes that one
		/// with its own dependents and restarts the scan, because the recursion has changed
		/// _descriptors. It stops when a full pass finds no dependent.
		/// </summary>
		private void DeleteIndicatorAndChildren(IndicatorDescriptor indDesc)
		{
			// A descriptor that is not in the list is left untouched, but its dependents are still
			// searched for and removed.
			if (_descriptors.Contains(indDesc))
			{
				indDesc.Helper.RemoveIndicator(indDesc);
				indDesc.Helper.RemovePlot(indDesc);
				_descriptors.Remove(indDesc);
			}
			// The copy keeps the backwards scan stable while recursive calls remove items; the
			// Contains check skips entries already removed.
			List<IndicatorDescriptor> descriptors = new List<IndicatorDescriptor>(_descriptors);
			bool removedDependent = true;

			while (removedDependent)
			{
				removedDependent = false;

				for (int i = descriptors.Count - 1; i >= 0; i--)
				{
					if (!_descriptors.Contains(descriptors[i]))
						continue;
					else if (descriptors[i].IsBasedOn(indDesc))
					{
						removedDependent = true;
						DeleteIndicatorAndChildren(descriptors[i]);
						break;
					}
				}
			}
		}
		#endregion Private DeleteIndicator

		/// <summary>
		/// Saves the parameters of every descriptor, not just this one, because live previews
		/// cascade into linked descriptors and RollbackParameterChange must be able to restore them
		/// all. The dialog is shown modeless, and settings_Closed handles its result.
		/// </summary>
		public void ModifyIndicator(IndicatorDescriptor indDesc)
		{
			foreach (IndicatorDescriptor d in _descriptors)
				d.SaveParameters();
			IndicatorHelper helper = indDesc.Helper;
			SettingsDialog settings = helper.GetSettingsDialog(indDesc.Helper, indDesc, this);
			settings.Closed += settings_Closed;
			settings.PopulateFields(helper, indDesc.Parameters);

			settings.UpdateLayout();
			settings.Show();
		}

		/// <summary>
		/// Live preview: copies the dialog's values into the descriptor, pushes linked values into
		/// dependent descriptors and redraws, without touching the saved snapshot.
		/// </summary>
		public void DisplayParameterChange(SettingsDialog settings)
		{
			object[] parameterValues = settings.GetParameterValues(settings.Helper);
			settings.IndicatorDescriptor.Parameters.Clear();
			foreach (object value in parameterValues)
				settings.IndicatorDescriptor.Parameters.Add(value);
			// A single list shared by the whole cascade, so each link is applied at most once even
			// when links form a cycle.
			List<ParameterLink> all = new List<ParameterLink>();
			CascadeParameterChangeToChildren(settings.IndicatorDescriptor, all);
			if (Chart != null)
			{
				Chart.Clear();
				Chart.Regenerate();
			}
		}

		#region Private ModIfy

		/// <summary>
		/// Depth-first. It first recurses into the first descriptor based on indDesc. Then, for
		/// each link not yet applied, it copies the parent value at IndexParent into the child's
		/// slot IndexChild, regenerates the child on the chart's bars, and recurses from the child.
		/// Example: a link with IndexParent 1 and IndexChild 0 copies a parent value of 20 into the
		/// child's first parameter.
		/// </summary>
		private void CascadeParameterChangeToChildren(IndicatorDescriptor indDesc, List<ParameterLink> paramLinksApplied)
		{
			foreach (IndicatorDescriptor child in _descriptors)
			{
				// for each descriptor that is a child of the modifying descriptor
				if (child != indDesc && child.IsBasedOn(indDesc))
				{
					CascadeParameterChangeToChildren(child, paramLinksApplied); // apply those changes now
					break;
				}
			}
			// now apply the parameter change
			foreach (ParameterLink link in indDesc.ParameterLinks)
				if (!paramLinksApplied.Contains(link))
				{
					paramLinksApplied.Add(link);
					IndicatorDescriptor targetDesc = link.Child;
					targetDesc.Parameters[link.IndexChild] = indDesc.Parameters[link.IndexParent];
					targetDesc.GenerateIndicatorsAndAssociateDescriptor(this.Chart.Bars);
					CascadeParameterChangeToChildren(targetDesc, paramLinksApplied);
				}
		}

		#region RollBackParameterChange
		/// <summary>
		/// Restores every descriptor from the snapshot taken in ModifyIndicator, then redraws.
		/// </summary>
		public void RollbackParameterChange()
		{
			foreach (IndicatorDescriptor desc in _descriptors)
				desc.RestoreParameters();
			if (Chart != null)
			{
				Chart.Clear();
				Chart.Regenerate();
			}
		}
		#endregion RollbackParameterChange

		/// <summary>
		/// Unsubscribes first so the handler runs once per dialog. OK copies the final values into
		/// the descriptor, without cascading to linked descriptors. Any other result restores only
		/// that descriptor's saved parameters. Both paths redraw.
		/// </summary>
		private void settings_Closed(object sender, EventArgs e)
		{
			SettingsDialog settings = sender as SettingsDialog;
			settings.Closed -= settings_Closed;
			if (settings.DialogResult == true)
			{
				object[] parameterValues = settings.GetParameterValues(settings.Helper);
				settings.IndicatorDescriptor.Parameters.Clear();
				foreach (object value in parameterValues)
					settings.IndicatorDescriptor.Parameters.Add(value);
				Chart.Clear();
				Chart.Regenerate();
			}
			else
			{
				settings.IndicatorDescriptor.RestoreParameters();
				Chart.Clear();
				Chart.Regenerate();
			}
		}
		#endregion ModIfy

		internal void GenerateIndicators()
		{
			// Generation repeats in passes while a pass built at least one descriptor. A
			// descriptor whose generation throws is emptied and retried on the next pass, so one
			// that depends on a later descriptor can succeed. Example: with B based on C in the
			// order B, C, pass 1 fails B and builds C, pass 2 builds B, and pass 3 builds nothing
			// and stops.
			if (RecalculateIndicators)
			{
				Chart.Bars.Cache.Clear();
				foreach (IndicatorDescriptor d in _descriptors)
				{
					d.Indicators.Clear();
					d.IndicatorsWereGenerated = false;
				}
				bool generatedAny;
				do
				{
					generatedAny = false;
					foreach (IndicatorDescriptor desc in _descriptors)
					{
						if (!desc.IndicatorsWereGenerated)
						{
							IndicatorHelper helper = desc.Helper;
							try
							{
								desc.GenerateIndicatorsAndAssociateDescriptor(Chart.Bars);
								desc.IndicatorsWereGenerated = true;
								generatedAny = true;
							}
							catch
							{
								desc.Indicators.Clear();
							}
						}
					}
				} while (generatedAny);
			}
			// reset in preparation for drawing
			foreach (IndicatorDescriptor desc in _descriptors)
			{
				// Plots are removed and flags reset even when drawing is suppressed, so nothing
				// from a previous draw remains.
				desc.Helper.RemovePlot(desc);
				desc.WasPlotted = false;
			}
			if (SuppressDrawingIndicators)
				return;
			// Plotting repeats only while a pass both failed somewhere and plotted something. Once
			// a pass makes no progress, the remaining descriptors stay unplotted and their
			// exceptions are swallowed.
			bool retry;
			bool progress;
			do
			{
				retry = false;
				progress = false;
				foreach (IndicatorDescriptor desc in _descriptors)
				{
					if (!desc.WasPlotted)
					{
						IndicatorHelper helper = desc.Helper;
						try
						{
							helper.PlotIndicator(desc);
							desc.WasPlotted = true;
							progress = true;
						}
						catch (Exception)
						{
							retry = true;
						}
					}
				}
			} while ((retry == true) && (progress == true));
		}

		/// <summary>
		/// Each helper serialises its descriptor's parameters with the UniqueID, and every entry is
		/// followed by "~", so two descriptors give "A~B~" with a trailing separator.
		/// </summary>
		public string Persist()
		{
			StringBuilder str = new StringBuilder();
			foreach (IndicatorDescriptor indDesc in _descriptors)
			{
				str.Append(indDesc.Helper.Persist(indDesc.Parameters, indDesc.UniqueID));
				str.Append("~");
			}
			return str.ToString();
		}

		/// <summary>
		/// Replaces the whole list. Parsing stops at the first blank piece, which the trailing
		/// separator produces at the end; descriptors that fail to restore are dropped.
		/// </summary>
		public void Restore(string s)
		{
			List<string> rDescs = new List<string>();
			_descriptors.Clear();
			string[] descStrs = s.Split('~');
			foreach (string ds in descStrs)
			{
				if (ds.Trim() == string.Empty)
					break;
				IndicatorDescriptor id = IndicatorDescriptor.Restore(ds, this);
				if (id != null)
				{
					// If ToString throws, the "*" marker remains and the descriptor is kept
					// without any duplicate test. Otherwise, a descriptor whose text matches an
					// earlier one is skipped.
					string dsString = "*";
					try
					{
						dsString = id.ToString();
					}
					catch
					{
					}
					if (!rDescs.Contains(dsString) || dsString == "*")
					{
						rDescs.Add(dsString);
						_descriptors.Add(id);
					}
				}
			}
			// Legacy layouts are merged before relinking, so RelinkReferences sees the combined
			// descriptors.
			CombineIndicatorDescriptors();
			foreach (IndicatorDescriptor id in _descriptors)
				id.RelinkReferences(this);
		}

		#region Private Restore

		/// <summary>
		/// Walks the list from the end and upgrades descriptors whose helper reports HelperVersion
		/// 1; version 2 is left alone. In the MACD version 1 case it looks for an EMA whose
		/// parameter 3 references output 0 of the MACD and whose parameter 4 equals the MACD's
		/// parameter 10. It copies that EMA's first two parameters into MACD slots 4 and 5,
		/// repoints references to the EMA at MACD output 2, and removes the EMA.
		/// </summary>
		private void CombineIndicatorDescriptors()
		{
			for (int i = _descriptors.Count - 1; i >= 0; i--)
			{
				if (_descriptors[i].Helper != null && _descriptors[i].Helper is StochDHelper)
				{
					int version = _descriptors[i].Helper.HelperVersion;
					switch (version)
					{
						case 2:
							continue;
						case 1:
							{
								foreach (IndicatorDescriptor d in _descriptors)
									if (d.Helper is StochDHelper)
										d.Parameters[4] = new IndicatorReference(_descriptors[i - 1], 0);
								break;
							}
					}
					continue;
				}
				// convert legacy SlowStochastics+SMA+%D to SlowStochasticsD
				if (_descriptors[i].Helper != null && _descriptors[i].Helper is SlowStochasticsHelper)
				{
					int version = _descriptors[i].Helper.HelperVersion;
					switch (version)
					{
						case 2:
							continue;
						case 1:
							{
								//monkey with the legacy indicators to create one instance of SlowStochD but delete the SlowStoch and SMA and insert it back
								// in the exact same place and update any attached data series references
								for (int j = 0; j < _descriptors.Count; j++)
									if (_descriptors[j].Helper is SlowStochasticsHelper && i + 1 < _descriptors.Count && _descriptors[i + 1].Helper is SMAHelper)
									{
										// found construct SlowStochasticsD
										SlowStochDHelper helper = new SlowStochDHelper();
										// Parameters 3 and 4 of the following descriptor are
										// swapped before its first five values become the new
										// descriptor's parameters.
										object s = _descriptors[i + 1].Parameters[3];
										_descriptors[i + 1].Parameters[3] = _descriptors[i + 1].Parameters[4];
										_descriptors[i + 1].Parameters[4] = s;
										object[] ps = new object[5];
										for (int psi = 0; psi < ps.Length; psi++)
											ps[psi] = _descriptors[i + 1].Parameters[psi];
										helper.Chart = _descriptors[i + 1].Helper.Chart;   // without this there seems to be a problem in "processrestore"
										IndicatorDescriptor newdesc = new IndicatorDescriptor(helper, ps);
										foreach (IndicatorDescriptor fd in _descriptors)
											foreach (object o in fd.Parameters)
												if (o is IndicatorReference)
												{
													IndicatorReference r = o as IndicatorReference;
													// The break means only the first matching reference
													// in each descriptor is rewritten.
													if (r.DescriptorString == _descriptors[i + 1].UniqueID)
													{
														r.Descriptor = newdesc;
														r.Descriptor.Helper = newdesc.Helper; // get this set
														r.DescriptorString = newdesc.UniqueID;
														r.Index = 0; // the SlowStochasticsD only has one output data series - index of 0
														break;
													}
												}
										// The new descriptor replaces the following one at the
										// same position, so list order, and with it persistence
										// order, is kept.
										_descriptors[i + 1] = newdesc;
									}
								break;
							}
					}
					continue;
				}
				if (_descriptors[i].Helper != null && _descriptors[i].Helper is MACDHelper)
				{
					int version = _descriptors[i].Helper.HelperVersion;
					switch (version)
					{
						case 2:
							break;
						case 1:
							{
								// if this helper has not been set to NEW or no references to it are found then
								// look for an instance of EMA "below" (next) with parameters matching this MACD instances
								// Fast Length and calculation type and "Close" source
								// if found then remap references and remove that EMA
								foreach (IndicatorDescriptor macdcandidate in _descriptors)
								{
									if (		//find "below" EMA
											(macdcandidate.Helper != null) && (macdcandidate.Helper is EMAHelper)
											//first param is integer that matches MACD fast param
											&& (int.Parse(macdcandidate.Parameters[4].ToString()) == int.Parse(_descriptors[i].Parameters[10].ToString()))
											//second param is enum on EMA Calc Type that = Below
											&& ((EmaCalculationType)Enum.Parse(typeof(EmaCalculationType), macdcandidate.Parameters[5].ToString(), true) == EmaCalculationType.Below)
											//first param is indicator reference
											&& (macdcandidate.Parameters[3] is IndicatorReference)
										)
									{

										IndicatorReference candidateRef = macdcandidate.Parameters[3] as IndicatorReference;
										//if the indicator reference is to the MACD and it is the first (0) data series in its output
										if ((candidateRef.DescriptorString == _descriptors[i].UniqueID) && (candidateRef.Index == 0))
										{

											//setting parameters in the MACD now that reference the FAST section values because we
											// are calculating them (the MACD helper does not yet do this)
											_descriptors[i].Parameters[4] = macdcandidate.Parameters[0];
											_descriptors[i].Parameters[5] = macdcandidate.Parameters[1];
											//loop through all descriptors and look for references to the "macdcandidate", which is an EMA from the list
											foreach (IndicatorDescriptor d in _descriptors)
												foreach (object o in d.Parameters)
													if (o is IndicatorReference)
													{
														IndicatorReference r = o as IndicatorReference;
														if (r.DescriptorString == macdcandidate.UniqueID)
														{
															r.Descriptor = _descriptors[i];
															r.Descriptor.Helper = _descriptors[i].Helper; // get this set
															r.DescriptorString = _descriptors[i].UniqueID;
															r.Index = 2; //this MACD has a fast EMA at index 2
															break;
														}
													}
											//delete this EMA from the collection
											_descriptors.Remove(macdcandidate);

											break;
										}
									}
								}
								break;
							}
					}
				}
			}
		}

		/// <summary>
		/// Comparison and external-symbol helpers are returned as they are. Any other helper is
		/// replaced by a new instance of the same type bound to this chart, so each plotted set
		/// gets its own helper object.
		/// </summary>
		private IndicatorHelper GetUniqueInstance(IndicatorHelper helper)
		{
			if (!(helper is ComparisonIndicatorHelperBase) && !(helper is ExternalSymbolIndicatorHelperBase))
			{
				helper = (IndicatorHelper)_loaderHelpers.CreateInstance(helper.GetType()); // create a new instance
				helper.Chart = Chart; // assignment is necessary because helper is closure referenced for Plot handler
			}
			return helper;
		}
		#endregion Private Restore
	}



	/// <summary>
	/// Serves as a way back to a DataSeries in an IndicatorDescriptor.
	/// </summary>
	public class IndicatorReference
	{
		#region Constructors

		public IndicatorReference()
		{
		}

		public IndicatorReference(IndicatorDescriptor descriptor, int index)
		{
			Descriptor = descriptor;
			Index = index;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the parent IndicatorDescriptor.
		/// </summary>
		public IndicatorDescriptor Descriptor { get; set; }

		#endregion

		#region Internal Properties

		/// <summary>
		/// Gets or sets the index of the DataSeries that this object refers to.
		/// </summary>
		internal int Index { get; set; }

		#endregion

		#region Restore/Persist

		/// <summary>
		/// Filled during restore; CombineIndicatorDescriptors matches DescriptorString against
		/// descriptor UniqueID values when it rewires references.
		/// </summary>
		internal int DescriptorIndex { get; set; }
		internal string DescriptorString { get; set; }
		internal int Version { get; set; }

		#endregion

		#region Operator Overloads


		public override string ToString()
		{
			// Reads the description of the referenced output, so Descriptor must be set and its
			// indicators generated with at least Index + 1 entries.
			return Descriptor.Indicators[Index].Description;
		}


		/// <summary>
		/// Two references are equal when they compare equal on Descriptor and have the same output
		/// index.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is IndicatorReference))
				return false;

			IndicatorReference iref = obj as IndicatorReference;
			return Descriptor == iref.Descriptor && Index == iref.Index;
		}

		public override int GetHashCode()
		{
			// Built from the same two values that Equals compares.
			return Descriptor.GetHashCode() + Index.GetHashCode();
		}

		public static bool operator ==(IndicatorReference ir1, IndicatorReference ir2)
		{
			try
			{
				return (ir1.Equals(ir2));
			}
			catch
			{
				return true;
			}
		}

		public static bool operator !=(IndicatorReference ir1, IndicatorReference ir2)
		{
			// A null left side is unequal only to a non-null right side.
			if (ReferenceEquals(ir1, null))
				return !ReferenceEquals(ir2, null);
			return !(ir1.Equals(ir2));
		}

		#endregion
	}
}
