using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Extensions;

namespace Tellevex.WealthLab.Chart.Models
{
	/// <summary>
	/// DrawingObjectManager class
	/// </summary>
	public class DrawingObjectManager
	{
		private Tellevex.WealthLab.Chart.UserControls.Chart _chart;
		private DrawingObjectHelper _helper;
		private readonly List<DrawingObjectHelper> _helpers = new List<DrawingObjectHelper>();

		/// <summary>
		/// DrawingObjectManager constructor
		/// </summary>
		public DrawingObjectManager() : this(null) {}

		/// <summary>
		/// DrawingObjectManager constructor
		/// </summary>
		public DrawingObjectManager(Tellevex.WealthLab.Chart.UserControls.Chart chart)
		{
			_chart = chart;
			var helpers = new AssemblyLoader("DrawingObjectHelper", string.Empty);
			LoadDrawingObjectHelpers(chart, helpers);
		}

		/// <summary>
		/// Reflects all of the DrawingObjectHelpers plugins form the main WL application
		/// </summary>
		private void LoadDrawingObjectHelpers(Tellevex.WealthLab.Chart.UserControls.Chart chart, AssemblyLoader loadHelpers)
		{
			// Every type the loader finds is cast to DrawingObjectHelper, so a type of any other
			// kind ends construction with an InvalidCastException.
			foreach (var type in loadHelpers.Types)
			{
				var helper = (DrawingObjectHelper) loadHelpers.CreateInstance(type);
				helper.Chart = chart;
				_helpers.Add(helper);
			}
			// The sort gives the order that both FindHelper overloads search in, so when two
			// helpers match the same name or drawing type, the earlier one in sorted order wins.
			_helpers.Sort();
		}

		/// <summary>
		/// The chart this object is associated with.
		/// </summary>
		public Tellevex.WealthLab.Chart.UserControls.Chart Chart
		{
			get { return _chart; }
			internal set
			{
				if (_chart != value)
				{
					_chart = value;
					// Helpers keep their own chart reference, so they are only brought in line
					// here when the chart actually changes.
					_helpers.ForEach(helper => helper.Chart = _chart);
				}
			}
		}

		/// <summary>
		/// Collection of DrawingObjectHelpers
		/// </summary>
		public List<DrawingObjectHelper> Helpers
		{
			get { return _helpers; }
		}
		/// <summary>
		/// This object provides information sufficient to bind the state of a ChartDrawingObject to a specific symbol
		/// </summary>
		private class DrawingObjectInfo
		{
			public ChartDrawingObject DrawingObject { get; set; }
			public DrawingObjectKey ObjectKey { get; set; }
			public string PaneName { get; set; }
		}

		/// <summary>
		/// Collection of drawing objects for all symbols
		/// </summary>
		private List<DrawingObjectInfo> _drawingObjectList = new List<DrawingObjectInfo>();

		/// <summary>
		/// List of drawing objects that could not be restored due to a delay in the creation of the UI
		/// </summary>
		private List<KeyValuePair<DrawingObjectKey, string>> _remainingDrawingObjects = new List<KeyValuePair<DrawingObjectKey, string>>();

		/// <summary>
		/// DrawingObjectKey associated with the current Chart
		/// </summary>
		internal DrawingObjectKey Key
		{
			// A new key is built from the chart's current bars on every read, so it follows symbol
			// and scale changes and needs Chart and BaseBars to be non-null.
			get { return new DrawingObjectKey(Chart.BaseBars.Symbol, Chart.BaseBars.Scale, Chart.BaseBars.BarInterval); }
		}


		/// <summary>
		/// DrawingObjectsChanged event
		/// </summary>
		public event EventHandler<EventArgs> DrawingObjectsChanged;

		public void DrawObject(DrawingObjectHelper helper)
		{
			_helper = helper;
			Chart.Mode = ChartMode.Draw;
		}

		public DrawingObjectHelper FindHelper(string className)
		{
			foreach (DrawingObjectHelper helper in Helpers)
			{
				if (helper.GetType().Name == className)
					return helper;
			}
			return null;
		}

		public DrawingObjectHelper FindHelper(ChartDrawingObject cdo)
		{
			foreach (DrawingObjectHelper helper in Helpers)
			{
				if (helper.DrawingObjectType == cdo.GetType())
					return helper;
			}
			return null;
		}

		/// <summary>
		/// Persist - constructs the preference string that will be serialized in the preferences file.
		/// 
		/// The string consists of symbol groups delimited with '^'.  Each symbol group is the composition of the drawing object list
		/// for a single symbol.  The drawing object list is delimited by '~'
		/// </summary>
		/// <returns>The serialization string</returns>
		public string Persist()
		{
			var masterList = RebuildMasterList();
			StringBuilder sb = new StringBuilder();
			foreach(var valuePair in masterList)
			{
				var key = valuePair.Key;
				var list = valuePair.Value;
				sb.Append(key.Symbol);
				sb.Append("~");
				sb.Append(key.Scale.ToString());
				sb.Append("~");
				sb.Append(list.Count.ToString());
				sb.Append("~");
				foreach(var cdo in list)
				{
					sb.Append(cdo);
					sb.Append("~");
				}
				sb.Append("^");
			}
			return sb.ToString();
		}

		/// <summary>
		/// Clear internal state
		/// </summary>
		public void Clear()
		{
			_drawingObjectList.Clear();
			_remainingDrawingObjects.Clear();
		}

		/// <summary>
		/// Restore re-creates all of the drawing objects found in the serialized format with the string returned from Persist()
		/// </summary>
		/// <param name="s">The string that was originally produced by Persist()</param>
		public void Restore(string s)
		{
			// Any pending objects from an earlier restore are dropped first, because the string
			// being restored replaces the whole state.
			_remainingDrawingObjects.Clear();
			try
			{
				var masterList = new Dictionary<DrawingObjectKey, List<string>>();
				var symbolGroupSeperator = new char[] { '^' };
				var keySeperator = new char[] { '~' };
				var symbolGroups = s.Split(symbolGroupSeperator);
				foreach(var cdoGroup in symbolGroups)
				{
					// Splitting on '^' leaves an empty piece after the final group, and that piece
					// is skipped here.
					if (cdoGroup.Trim() == string.Empty)
						continue;
					try
					{
						var tokens = cdoGroup.Split(keySeperator);
						// The count token decides how many item tokens are read. If the count is
						// larger than the tokens present, the whole group is dropped by the catch
						// below rather than kept in part.
						int count = 0;
						var symbol = tokens[count++];
						var scale = BarDataScale.Parse(tokens[count++]);
						var list = new List<string>();
						var itemCount = int.Parse(tokens[count++]);
						for (var i = itemCount; i > 0; --i)
						{
							var item = tokens[count++];
							if (item.Trim() != string.Empty)
							{
								list.Add(item);
							}
						}
						var key = new DrawingObjectKey(symbol, scale.Scale, scale.BarInterval);
						// When a key is repeated, the later group overwrites the earlier one.
						masterList[key] = list;
					}
					catch(Exception)
					{}
				}
				// A malformed group loses only that group. The list is replaced only after all
				// groups have been parsed.
				_drawingObjectList = GenerateDrawingObjectInfo(masterList);
			}
			catch(Exception)
			{}
		}

		/// <summary>
		/// GenerateDrawingObjectInfo
		/// </summary>
		private List<DrawingObjectInfo> GenerateDrawingObjectInfo(Dictionary<DrawingObjectKey, List<string>> masterList)
		{
			var info = new List<DrawingObjectInfo>();
			foreach(var valuePair in masterList)
			{
				foreach(var cdoString in valuePair.Value)
				{
					var cdoInfo = ReconstituteDrawingObjInfo(valuePair.Key, cdoString);
					if (cdoInfo != null)
					{
						info.Add(cdoInfo);
					}
				}
			}
			return info;
		}

		/// <summary>
		/// Remove
		/// </summary>
		public void Remove(ChartDrawingObject cdo)
		{
			if (cdo == null)
				return;
			if (cdo.Pane != null)
			{
				cdo.Pane.DrawingObjects.Remove(cdo);
				var cdoInfo = FindDrawingObjectInfo(cdo);
				if (cdoInfo != null)
				{
					_drawingObjectList.Remove(cdoInfo);
					RaiseDrawingObjectsChanged();
				}
			}
		}

		/// <summary>
		/// RaiseDrawingObjectsChanged
		/// </summary>
		public void RaiseDrawingObjectsChanged()
		{
			var handler = DrawingObjectsChanged;
			if (handler != null)
			{
				// The delegate is read into handler but raised through the field.
				DrawingObjectsChanged(this,EventArgs.Empty);
			}
		}

		/// <summary>
		/// FindDrawingObjectInfo
		/// </summary>
		private DrawingObjectInfo FindDrawingObjectInfo(ChartDrawingObject cdo)
		{
			foreach(var info in _drawingObjectList)
			{
				if (info.DrawingObject == cdo)
				{
					return info;
				}
			}
			return null;
		}

		internal void CreateCDO(ChartPane pane, double mouseX, double mouseY)
		{
			// The drawing the helper adds is assumed to land at the index that equalled the old
			// count, which is the first new entry.
			var oldOverLayCount = pane.DrawingObjects.Count;
			var handle = _helper.CreateCDO(pane, mouseX, mouseY);
			// The chart is regenerated before the handle drag starts, so the new drawing is
			// already on screen when the drag begins.
			Chart.Regenerate();
			if (handle != null)
			{
				Chart.InitiateHandleDrag(handle);
			}
			else
				Chart.Mode = ChartMode.Normal;


			if (pane.DrawingObjects.Count > oldOverLayCount)
			{
				lock(_drawingObjectList)
				{
					var cdo = pane.DrawingObjects[oldOverLayCount];
					var info = FindDrawingObjectInfo(cdo);
					if (info == null)
					{
						info = new DrawingObjectInfo();
						info.DrawingObject = cdo;
						_drawingObjectList.Add(info);
					}
					info.PaneName = pane.Monikor;
					// The drawing is tied to the symbol and scale shown when it was drawn.
					info.ObjectKey = Key;
				}
			}
		}

		/// <summary>
		/// RemoveCDO
		/// </summary>
		internal void RemoveCDO(ChartDrawingObject cdo)
		{
			var pane = cdo.Pane;
			pane.DrawingObjects.Remove(cdo);
			var info = FindDrawingObjectInfo(cdo);
			if (info != null)
			{
				_drawingObjectList.Remove(info);
				RaiseDrawingObjectsChanged();
			}
		}

		/// <summary>
		/// LoadSymbolDrawingObjects
		/// </summary>
		internal void LoadSymbolDrawingObjects()
		{
			TryRestoreRemaingDrawingObjects();
			if (_drawingObjectList.Count > 0)
			{
				var plottedInfo = new List<ChartDrawingObject>();
				foreach(var info in _drawingObjectList)
				{
					var key = info.ObjectKey;
					// A drawing is matched on symbol and on intraday versus daily only, so one
					// saved on 5-minute bars also appears on 1-minute bars.
					if (key.Symbol == Key.Symbol)
					{
						var scale = key.Scale;
						if (scale.IsIntraday == Key.Scale.IsIntraday)
						{
							var cdo   = info.DrawingObject;
							var pane  = FindPane(info.PaneName);
							if (pane != null)
							{
								pane.Plot(cdo);
								plottedInfo.Add(cdo);
							}
						}
					}
				}
				// Re-keying happens in a second pass, after the matching loop, so the key is
				// rebuilt at most once per plotted object. Once re-keyed, the object is saved
				// under the current interval.
				foreach(var cdo in plottedInfo)
				{
					var info = FindDrawingObjectInfo(cdo);
					info.ObjectKey = Key;
				}
			}
		}

		private ChartPane FindPane(string paneName)
		{
			foreach(ChartPane pane in Chart.Panes)
			{
				if (pane.Monikor == paneName)
				{
					return pane;
				}
			}
			return null;
		}

		/// <summary>
		/// RebuildMasterList 
		/// 
		/// The masterList is essentially a mapping of DrawingObjectKeys to DrawingObject lists.  The list of DrawingObject is a list of strings
		/// These strings are what is returned from a Persist() call on the drawing's helper object
		/// 
		/// </summary>
		private Dictionary<DrawingObjectKey, List<string>> RebuildMasterList()
		{
			var result = new Dictionary<DrawingObjectKey, List<string>>();
			for(int i=0; i<_drawingObjectList.Count; ++i)
			{
				var info = _drawingObjectList[i];
				var cdo  = info.DrawingObject;
				var helper = FindHelper(cdo);
				// This gives the "HelperTypeName;PaneName;data" form that
				// ReconstituteDrawingObjInfo splits on ';'. FindHelper must find a helper for
				// every stored object, or the call on helper fails.
				var cdoPreferenceString = helper.GetType().Name + ";" +
										  info.PaneName + ";" +
										  cdo.Persist();
				AddToList(result, info.ObjectKey, cdoPreferenceString);
			}

			// Restore all of the symbols most not have been loaded into the chart
			_remainingDrawingObjects.ForEach(valuePair => AddToList(result, valuePair.Key, valuePair.Value));
			return result;
		}

		private static void AddToList(Dictionary<DrawingObjectKey, List<string>> result, DrawingObjectKey key, string cdoPreferenceString)
		{
			if (result.ContainsKey(key))
			{
				result[key].Add(cdoPreferenceString);
			}
			else
			{
				var list = new List<string>();
				list.Add(cdoPreferenceString);
				result[key] = list;
			}
		}

		/// <summary>
		/// ReconstituteDrawingObjInfo
		/// </summary>
		private DrawingObjectInfo ReconstituteDrawingObjInfo(DrawingObjectKey key, string s)
		{
			var tokens = s.Split(';');
			// Only the first three ';' fields are used, so anything after a third ';' in the data
			// is dropped.
			if (tokens.Length < 3)
			{
				return null;
			}

			// An unknown helper name returns null without being queued, so that item is lost on
			// the next Persist.
			var helper = FindHelper(tokens[0]);
			if (helper != null)
			{
				var paneName = tokens[1];
				var pane     = FindPane(paneName);
				if (pane != null)
				{
					try
					{
						var cdo = helper.ReconstituteCDO(pane, tokens[2]);
						if (cdo != null)
						{
							return new DrawingObjectInfo
							       	{
							       		DrawingObject = cdo,
							       		ObjectKey     = key,
										PaneName = paneName
							       	};
						}
						// An exception would occur if it was addressed, so this must be a case where the pane/y-axis doesn't 
						// exist anymore (or is still being initialized
						_remainingDrawingObjects.Add(new KeyValuePair<DrawingObjectKey, string>(key, s));
					}
					catch(Exception)
					{}
				}
				else
				{
					// The pane may not exist yet, so the item waits to be retried on the next
					// LoadSymbolDrawingObjects.
					_remainingDrawingObjects.Add(new KeyValuePair<DrawingObjectKey, string>(key, s));
				}
			}
			return null;
		}

		/// <summary>
		/// TryRestoreRemaingDrawingObjects
		/// </summary>
		private void TryRestoreRemaingDrawingObjects()
		{
			if (_remainingDrawingObjects.Count > 0)
			{
				// The list is copied and cleared first, because ReconstituteDrawingObjInfo adds
				// failures back into _remainingDrawingObjects while this loop runs.
				var temp = new List<KeyValuePair<DrawingObjectKey, string>>(_remainingDrawingObjects);
				_remainingDrawingObjects.Clear();

				temp.ForEach(valuePair =>
				             	{
				             		var info = ReconstituteDrawingObjInfo(valuePair.Key, valuePair.Value);
				             		if (info != null)
				             		{
				             			_drawingObjectList.Add(info);
				             		}
				             	});
			}
		}
	}
}
