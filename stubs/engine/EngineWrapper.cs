// Stand-in for the native mesh and OpenGL engine, which is not rebuilt here. It builds no geometry
// and draws every plane item as the same box: it keeps the sources, parameters, planes, plane items
// and paths, the copied plane items and paths, the workplane items with their flags and the items
// selected in each view that the program hands it, and raises the events the program waits for. Events are raised in order on a worker thread, as the engine
// raises them off the UI thread. Every other call does nothing.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace hosted_controls
{
	public class EngineWrapper
	{
		class Source
		{
			public ConcurrentDictionary<string, string> Parameters = new ConcurrentDictionary<string, string>();
			public Dictionary<string, PlaneState> Planes = new Dictionary<string, PlaneState>();
			public List<string> PlaneOrder = new List<string>();
			// Workplane item key to { command, json } as the item was last added or edited.
			public Dictionary<string, string[]> WorkplaneItems = new Dictionary<string, string[]>();
		}

		// Method name to { event type, event value } raised when the method has run.
		static readonly Dictionary<string, string[]> CompletionEvents = new Dictionary<string, string[]>
		{
			{ "load_model", new[] { "SOURCE_MODEL_LOADED", "success" } },
			{ "stop_load_model", new[] { "SOURCE_MODEL_LOAD_STOPPED", "stopped" } },
			{ "load_series", new[] { "SOURCE_SERIES_LOADED", "success" } },
			{ "run_series", new[] { "SOURCE_SERIES_RUN_COMPLETED", "success" } },
			{ "stop_series", new[] { "SOURCE_SERIES_RUN_STOPPED", "stopped" } },
			{ "run_script", new[] { "SOURCE_SCRIPT_RUN_COMPLETED", "success" } },
			{ "stop_script", new[] { "SOURCE_SCRIPT_RUN_STOPPED", "stopped" } },
			{ "load_workplane", new[] { "WORKPLANE_LOADED", "" } },
		};

		ConcurrentDictionary<string, Source> _Sources = new ConcurrentDictionary<string, Source>();
		ConcurrentDictionary<string, string> _Parameters = new ConcurrentDictionary<string, string>();
		AppPathsState _Paths = new AppPathsState();
		bool _IsRunning;
		int _LastKey;
		Task _Events = Task.CompletedTask;
		object _EventsLock = new object();
		// View id to the source shown in it, and to the workplane items selected in it.
		ConcurrentDictionary<int, string> _ViewSources = new ConcurrentDictionary<int, string>();
		ConcurrentDictionary<int, List<string>> _ViewSelections = new ConcurrentDictionary<int, List<string>>();

		public event EventHandler<EngineEventArgs> EngineStateUpdated;

		internal void Raise(string senderType, string senderKey, string eventType, string eventValue)
		{
			EngineEventArgs e = new EngineEventArgs { SenderType = senderType, SenderKey = senderKey, EventType = eventType, EventValue = eventValue };
			lock (this._EventsLock)
			{
				this._Events = this._Events.ContinueWith(t => this.Deliver(e), TaskScheduler.Default);
			}
		}

		// A listener that throws (one subscribed before its source is loaded) does not keep the
		// event from the others.
		void Deliver(EngineEventArgs e)
		{
			EventHandler<EngineEventArgs> listeners = this.EngineStateUpdated;
			if (listeners != null)
			{
				foreach (EventHandler<EngineEventArgs> listener in listeners.GetInvocationList())
				{
					try
					{
						listener(this, e);
					}
					catch (Exception)
					{
					}
				}
			}
		}

		Source GetSource(string s)
		{
			return this._Sources.GetOrAdd(s, key => new Source());
		}

		string NextKey(string prefix)
		{
			this._LastKey++;
			return prefix + this._LastKey;
		}

		// An unknown plane key gives a new plane that is kept nowhere.
		PlaneState GetPlane(string s, string p)
		{
			PlaneState plane;
			return this.GetSource(s).Planes.TryGetValue(p, out plane) ? plane : new PlaneState();
		}

		static PlaneItemState CopyItem(PlaneItemState item)
		{
			return new PlaneItemState { Key = item.Key, Name = item.Name, SvgText = item.SvgText, ShapeType = item.ShapeType, JsonText = item.JsonText, X = item.X, Y = item.Y, Width = item.Width, Height = item.Height, Rotation = item.Rotation };
		}

		static PlanePathState CopyPath(PlanePathState path)
		{
			PlanePathState copy = new PlanePathState { Rotation = path.Rotation, JsonText = path.JsonText, Key = path.Key, Name = path.Name, PathType = path.PathType, SourceKey = path.SourceKey };
			foreach (PointState point in path.Points)
			{
				copy.Points.Add(new PointState { X = point.X, Y = point.Y });
			}
			return copy;
		}

		// Callers get copies, as from the native engine, and see changes only through events.
		static PlaneState CopyPlane(PlaneState plane)
		{
			PlaneState copy = new PlaneState { Key = plane.Key, OrderIndex = plane.OrderIndex, Length = plane.Length, SvgText = plane.SvgText };
			foreach (PlaneItemState item in plane.Items.Values)
			{
				copy.Items.Add(item.Key, CopyItem(item));
			}
			foreach (PlanePathState path in plane.Paths.Values)
			{
				copy.Paths.Add(path.Key, CopyPath(path));
			}
			return copy;
		}

		static string ReadText(JsonObject json, string name, string value)
		{
			return json[name] is JsonValue node ? node.ToString() : value;
		}

		static float ReadFloat(JsonObject json, string name, float value)
		{
			float number;
			return json[name] is JsonValue node && node.TryGetValue(out number) ? number : value;
		}

		// Values missing from the JSON keep what the item had.
		static void ReadItem(PlaneItemState item, string json)
		{
			JsonObject values = JsonNode.Parse(json).AsObject();
			item.JsonText = json;
			item.Name = ReadText(values, "name", item.Name);
			item.ShapeType = ReadText(values, "shape_type", item.ShapeType);
			item.X = ReadFloat(values, "x", item.X);
			item.Y = ReadFloat(values, "y", item.Y);
			item.Width = ReadFloat(values, "width", item.Width);
			item.Height = ReadFloat(values, "height", item.Height);
			item.Rotation = ReadFloat(values, "rotation", item.Rotation);
		}

		// The item's JSON, which its edit dialog opens on, follows a move, resize, turn or rename.
		static void WriteItem(PlaneItemState item)
		{
			JsonObject values = JsonNode.Parse(item.JsonText).AsObject();
			values["x"] = item.X;
			values["y"] = item.Y;
			values["width"] = item.Width;
			values["height"] = item.Height;
			values["rotation"] = item.Rotation;
			values["name"] = item.Name;
			item.JsonText = values.ToJsonString();
		}

		// Points come as x1/y1, x2/y2 and so on; when the JSON holds any, they replace the old ones.
		static void ReadPath(PlanePathState path, string json)
		{
			JsonObject values = JsonNode.Parse(json).AsObject();
			path.JsonText = json;
			path.Name = ReadText(values, "name", path.Name);
			path.PathType = ReadText(values, "path_type", path.PathType);
			path.Rotation = ReadFloat(values, "rotation", path.Rotation);
			List<PointState> points = new List<PointState>();
			for (int number = 1; values.ContainsKey("x" + number); number++)
			{
				points.Add(new PointState { X = ReadFloat(values, "x" + number, 0), Y = ReadFloat(values, "y" + number, 0) });
			}
			if (points.Count > 0)
			{
				path.Points = points;
			}
		}

		// The path's JSON, which its edit dialog opens on, follows a change of its points or name.
		static void WritePath(PlanePathState path)
		{
			JsonObject values = JsonNode.Parse(path.JsonText).AsObject();
			for (int index = 0; index < path.Points.Count; index++)
			{
				values["x" + (index + 1)] = path.Points[index].X;
				values["y" + (index + 1)] = path.Points[index].Y;
			}
			values["name"] = path.Name;
			path.JsonText = values.ToJsonString();
		}

		// The plane's source also hears that the plane changed: a series keeps a copy of each plane
		// in its list, which its 2D editor opens on.
		void RaisePlane(string p, string eventType, string key)
		{
			this.Raise("PLANE", p, eventType, key);
			foreach (string s in this._Sources.Keys.Where(s => this._Sources[s].Planes.ContainsKey(p)))
			{
				this.Raise("SOURCE", s, "SOURCE_PLANE_UPDATED", p);
			}
		}

		public void SetAppPaths(AppPathsState paths)
		{
			this._Paths = paths;
		}

		public void LoadSvgLibraryFolder(string folder)
		{
		}

		public void AddFontFolder(string folder)
		{
		}

		public void SetIsRegistered(bool value)
		{
		}

		public void SetParameter(string name, string value)
		{
			this._Parameters[name] = value;
		}

		public void Setup()
		{
			this.AddSourcePlane("GLOBAL_SERIES", 1);
		}

		public void Start()
		{
			this._IsRunning = true;
		}

		public void Stop()
		{
			this._IsRunning = false;
		}

		public void Shutdown()
		{
		}

		public string GetErrorMessage()
		{
			return "";
		}

		public bool GetIsRunning()
		{
			return this._IsRunning;
		}

		/// <summary>
		/// Keeps the key it is given. A workplane also gets its backend series source "BSE-" + key
		/// with one plane, which the workplane's 2D surface editor opens on.
		/// </summary>
		public string CreateSource(Enum type, string key)
		{
			this.GetSource(key);
			if (type.ToString() == "Workplane" && this.GetSource("BSE-" + key).Planes.Count == 0)
			{
				this.AddSourcePlane("BSE-" + key, 1);
			}
			return key;
		}

		public string GetSourceWorkingPath(string s)
		{
			return Path.Combine(this._Paths.WorkingPath, s);
		}

		public void AddSourceToView(string s, int viewId)
		{
			this._ViewSources[viewId] = s;
		}

		/// <summary>
		/// "workplane_tree_json" lists the workplane items as {"items":[...]}. Other names give the
		/// value last set on the source, else the value last set by SetParameter, else "".
		/// </summary>
		public string GetSourceParameter(string s, string name)
		{
			Source source = this.GetSource(s);
			if (name == "workplane_tree_json")
			{
				JsonArray items = new JsonArray();
				foreach (string key in source.WorkplaneItems.Keys)
				{
					items.Add(JsonNode.Parse(this.GetSourceWorkplaneItemJson(s, key)));
				}
				return new JsonObject { ["items"] = items }.ToJsonString();
			}
			string value;
			if (source.Parameters.TryGetValue(name, out value) || this._Parameters.TryGetValue(name, out value))
			{
				return value;
			}
			return "";
		}

		public void SetSourceParameter(string s, string name, string value)
		{
			this.GetSource(s).Parameters[name] = value;
		}

		public void SetSourceParameter(string s, string name, bool value)
		{
			this.GetSource(s).Parameters[name] = value ? "true" : "false";
		}

		public void SetSourceBinding(string s, string binding, string value)
		{
			this.GetSource(s).Parameters[binding] = value;
		}

		/// <summary>
		/// Load and run methods raise their completion event at once; they load and run nothing.
		/// </summary>
		public void RunSourceMethod(string s, string method)
		{
			string[] completion;
			if (CompletionEvents.TryGetValue(method, out completion))
			{
				this.Raise("SOURCE", s, completion[0], completion[1]);
			}
		}

		public void RunSourceMethod(string s, string method, string value)
		{
			if (method == "delete_workplane_item" && this.GetSource(s).WorkplaneItems.Remove(value))
			{
				foreach (List<string> selected in this._ViewSelections.Values)
				{
					selected.Remove(value);
				}
				this.Raise("SOURCE", s, "WORKPLANE_ITEM_REMOVED", value);
			}
			this.RunSourceMethod(s, method);
		}

		public void SetViewAvailable(int viewId, int width, int height)
		{
			this.Raise("VIEW", viewId.ToString(), "VIEW_SETUP", "");
		}

		public void ResizeView(int viewId, int width, int height)
		{
		}

		/// <summary>
		/// "edit" asks the view's source to edit the item selected alone in the view; the toggle
		/// methods flip the visible or hole flag of each item selected in the view.
		/// </summary>
		public void RunViewMethod(int viewId, string method)
		{
			string s;
			List<string> selected;
			string itemKey = this.GetViewParameter(viewId, "single_selected_item_key");
			if (this._ViewSources.TryGetValue(viewId, out s) && this._ViewSelections.TryGetValue(viewId, out selected))
			{
				if (method == "edit" && itemKey != "")
				{
					this.Raise("SOURCE", s, "MODIFY_WORKPLANE_ITEM_REQUESTED", itemKey);
				}
				string flag = method == "toggle_visible_workplane_items" ? "is_visible" : method == "toggle_hole_workplane_items" ? "is_hole" : "";
				if (flag != "")
				{
					foreach (string key in selected)
					{
						bool value = JsonNode.Parse(this.GetSourceWorkplaneItemJson(s, key))[flag].GetValue<bool>();
						this.UpdateWorkplaneItem(s, key, new JsonObject { [flag] = !value }.ToJsonString());
					}
				}
			}
		}

		public void RunViewMethod(int viewId, string method, string value)
		{
		}

		/// <summary>
		/// "single_selected_item_key" is the item selected in the view when it is the only one, else
		/// ""; other names give "".
		/// </summary>
		public string GetViewParameter(int viewId, string name)
		{
			List<string> selected;
			return name == "single_selected_item_key" && this._ViewSelections.TryGetValue(viewId, out selected) && selected.Count == 1 ? selected[0] : "";
		}

		public void UpdateViewSettings(int viewId, string name, string json)
		{
		}

		/// <summary>
		/// The edited properties (name, flags, …) go to the item selected alone in the view.
		/// </summary>
		public void UpdateViewEditedProperties(int viewId, string json)
		{
			string s;
			string itemKey = this.GetViewParameter(viewId, "single_selected_item_key");
			if (itemKey != "" && this._ViewSources.TryGetValue(viewId, out s))
			{
				this.UpdateWorkplaneItem(s, itemKey, json);
			}
		}

		public Vec3State GetViewScreenspaceTranslation(int viewId, float x, float y)
		{
			return new Vec3State();
		}

		public void SetViewBackgroundColor(int viewId, string hex)
		{
		}

		public void SetViewRootModelColor(int viewId, string hex)
		{
		}

		public void SetViewPickerColor(int viewId, string hex)
		{
		}

		public void SetViewCameraOrientation(int viewId, float x, float y, float z)
		{
		}

		public void SetViewDisplayMode(int viewId, int mode)
		{
		}

		public void SetViewShaderBrightness(int viewId, float value)
		{
		}

		public void SetViewWireframeScale(int viewId, float value)
		{
		}

		public void SetViewToolsMode(int viewId, int mode)
		{
		}

		public void ReactivateInputFocus(int viewId)
		{
		}

		public void ExportViewModel(int viewId, string path)
		{
		}

		public void ExportViewImage(int viewId, string path, ImageExportOptionsState options)
		{
		}

		public void AddSourceWorkplaneItem(string s, string command, string json)
		{
			string key = this.NextKey("ITEM-");
			this.GetSource(s).WorkplaneItems[key] = new[] { command, json };
			this.Raise("SOURCE", s, "WORKPLANE_ITEM_ADDED", key);
		}

		public void EditSourceWorkplaneItem(string s, string itemKey, string command, string json)
		{
			string[] item;
			if (this.GetSource(s).WorkplaneItems.TryGetValue(itemKey, out item))
			{
				item[0] = command;
			}
			this.UpdateWorkplaneItem(s, itemKey, json);
		}

		// The values of json replace or join those of the item's JSON, and the item is reported
		// updated.
		void UpdateWorkplaneItem(string s, string itemKey, string json)
		{
			string[] item;
			if (this.GetSource(s).WorkplaneItems.TryGetValue(itemKey, out item))
			{
				JsonObject values = JsonNode.Parse(item[1]).AsObject();
				foreach (KeyValuePair<string, JsonNode> value in JsonNode.Parse(json).AsObject())
				{
					values[value.Key] = value.Value == null ? null : value.Value.DeepClone();
				}
				item[1] = values.ToJsonString();
				this.Raise("SOURCE", s, "WORKPLANE_ITEM_UPDATED", itemKey);
			}
		}

		/// <summary>
		/// The item's JSON as it was handed over or last changed, with its key and the visible and
		/// hole flags (visible and solid unless changed); "" for an unknown key.
		/// </summary>
		public string GetSourceWorkplaneItemJson(string s, string itemKey)
		{
			string[] item;
			if (!this.GetSource(s).WorkplaneItems.TryGetValue(itemKey, out item))
			{
				return "";
			}
			JsonObject json = JsonNode.Parse(item[1]).AsObject();
			json["key"] = itemKey;
			json["is_visible"] ??= true;
			json["is_hole"] ??= false;
			return json.ToJsonString();
		}

		public string GetSourceWorkplaneItemParameter(string s, string itemKey, string name)
		{
			string[] item;
			if (!this.GetSource(s).WorkplaneItems.TryGetValue(itemKey, out item))
			{
				return "";
			}
			return name == "initial_type" ? item[0] : name == "initial_json" ? item[1] : "";
		}

		/// <summary>
		/// The view hears of the new selection; an item selected alone has its properties shown.
		/// </summary>
		public void SelectWorkplaneItem(int viewId, string itemKey, bool singleSelect)
		{
			string s;
			List<string> selected = this._ViewSelections.GetOrAdd(viewId, id => new List<string>());
			if (singleSelect)
			{
				selected.Clear();
				this.Raise("VIEW", viewId.ToString(), "WORKPLANE_CLEAR_SELECTIONS", "");
			}
			if (!selected.Contains(itemKey))
			{
				selected.Add(itemKey);
			}
			this.Raise("VIEW", viewId.ToString(), "WORKPLANE_ITEM_SELECTED", EventValues.Pack(new Dictionary<string, string> { { "key", itemKey }, { "single_select", singleSelect ? "true" : "false" } }));
			if (selected.Count == 1 && this._ViewSources.TryGetValue(viewId, out s))
			{
				this.Raise("VIEW", viewId.ToString(), "PROPERTIES_UPDATED", this.GetSourceWorkplaneItemJson(s, itemKey));
			}
		}

		public void DeselectWorkplaneItem(int viewId, string itemKey)
		{
			List<string> selected;
			if (this._ViewSelections.TryGetValue(viewId, out selected))
			{
				selected.Remove(itemKey);
			}
			this.Raise("VIEW", viewId.ToString(), "WORKPLANE_ITEM_DESELECTED", itemKey);
		}

		/// <summary>
		/// "setisvisible" and "setishole" set the item's flag from json.
		/// </summary>
		public void OperateWorkplaneItem(int viewId, string op, string itemKey, string json)
		{
			string s;
			if ((op == "setisvisible" || op == "setishole") && this._ViewSources.TryGetValue(viewId, out s))
			{
				this.UpdateWorkplaneItem(s, itemKey, json);
			}
		}

		public void OperateSelectedWorkplaneItems(int viewId, string op, string json)
		{
		}

		public void AlignSelectedWorkplaneItems(int viewId, string axis, int align)
		{
		}

		public void WorkplaneExtrudeClipboardPlaneItems(string fromS, string fromP, string workplaneS, Vec3State position, string json)
		{
		}

		public void WorkplaneRevolveClipboardPlaneItems(string fromS, string fromP, string workplaneS, Vec3State position, string json)
		{
		}

		public List<PlaneState> GetSourcePlaneState(string s)
		{
			Source source = this.GetSource(s);
			List<PlaneState> planes = new List<PlaneState>();
			foreach (string p in source.PlaneOrder)
			{
				planes.Add(CopyPlane(source.Planes[p]));
			}
			return planes;
		}

		public PlaneState GetSourcePlaneState(string s, string p)
		{
			return CopyPlane(this.GetPlane(s, p));
		}

		public List<string> GetSourcePlaneOrder(string s)
		{
			return new List<string>(this.GetSource(s).PlaneOrder);
		}

		public void AddSourcePlane(string s, float length)
		{
			Source source = this.GetSource(s);
			PlaneState plane = new PlaneState { Key = this.NextKey("PLANE-"), Length = length, OrderIndex = source.PlaneOrder.Count };
			source.Planes.Add(plane.Key, plane);
			source.PlaneOrder.Add(plane.Key);
			this.Raise("SOURCE", s, "SOURCE_PLANE_ADDED", plane.Key);
		}

		// Each plane's OrderIndex is its place in the source's order.
		static void Renumber(Source source)
		{
			for (int index = 0; index < source.PlaneOrder.Count; index++)
			{
				source.Planes[source.PlaneOrder[index]].OrderIndex = index;
			}
		}

		public void RemoveSourcePlane(string s, string p)
		{
			Source source = this.GetSource(s);
			if (source.Planes.Remove(p))
			{
				source.PlaneOrder.Remove(p);
				Renumber(source);
				this.Raise("SOURCE", s, "SOURCE_PLANE_REMOVED", p);
			}
		}

		public void SetSourcePlaneLength(string s, string p, float length)
		{
			this.GetPlane(s, p).Length = length;
			this.Raise("SOURCE", s, "SOURCE_PLANE_UPDATED", p);
		}

		/// <summary>
		/// Moves the plane by delta places in the order, within the ends, and renumbers the planes.
		/// </summary>
		public void UpdateSourcePlaneOrder(string s, string p, int delta)
		{
			Source source = this.GetSource(s);
			int index = source.PlaneOrder.IndexOf(p);
			if (index >= 0)
			{
				source.PlaneOrder.RemoveAt(index);
				source.PlaneOrder.Insert(Math.Clamp(index + delta, 0, source.PlaneOrder.Count), p);
				Renumber(source);
				this.Raise("SOURCE", s, "SOURCE_PLANE_UPDATED", p);
			}
		}

		/// <summary>
		/// The items and paths of toP are replaced by copies of those of fromP, under new keys. The
		/// copy is taken first, so a plane pasted onto itself keeps its content.
		/// </summary>
		public void PasteSourcePlane(string s, string fromP, string toP, bool value)
		{
			PlaneState from = CopyPlane(this.GetPlane(s, fromP));
			PlaneState to = this.GetPlane(s, toP);
			to.Items.Clear();
			to.Paths.Clear();
			foreach (PlaneItemState item in from.Items.Values)
			{
				item.Key = this.NextKey("PLANE_ITEM-");
				to.Items.Add(item.Key, item);
			}
			foreach (PlanePathState path in from.Paths.Values)
			{
				path.Key = this.NextKey("PLANE_PATH-");
				to.Paths.Add(path.Key, path);
			}
			this.Raise("SOURCE", s, "SOURCE_PLANE_UPDATED", toP);
		}

		public void SaveSourcePlane(string s, string p, string file)
		{
		}

		public void LoadSourcePlane(string s, string p, string file)
		{
		}

		public void StartActionSourcePlane(string s, string p)
		{
		}

		public void EndActionSourcePlane(string s, string p)
		{
		}

		public void UndoSourcePlane(string s, string p)
		{
		}

		public void RedoSourcePlane(string s, string p)
		{
		}

		public string GetSourcePlaneSvgText(string s, string p, string color)
		{
			return "";
		}

		public BoundingBoxState GetSourcePlaneBounds(string s, string p)
		{
			return new BoundingBoxState();
		}

		public void UpdateSvgItemGroup(SvgItemGroupState group)
		{
		}

		// Every item is drawn as the same plain box, 2 by 2 units unless its JSON gives a size.
		const string ItemSvgText = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"64\" height=\"64\"><rect x=\"1\" y=\"1\" width=\"62\" height=\"62\" fill=\"#F7F7F7\" stroke=\"#444444\" stroke-width=\"2\"/></svg>";

		public void AddSourcePlaneItem(string s, string p, string json)
		{
			PlaneItemState item = new PlaneItemState { Key = this.NextKey("PLANE_ITEM-"), SvgText = ItemSvgText, Width = 2, Height = 2 };
			ReadItem(item, json);
			this.GetPlane(s, p).Items.Add(item.Key, item);
			this.RaisePlane(p, "PLANE_ITEM_ADDED", item.Key);
		}

		public void AddSourcePlanePath(string s, string p, string json)
		{
			PlanePathState path = new PlanePathState { Key = this.NextKey("PLANE_PATH-"), SourceKey = s };
			ReadPath(path, json);
			this.GetPlane(s, p).Paths.Add(path.Key, path);
			this.RaisePlane(p, "PLANE_PATH_ADDED", path.Key);
		}

		public PlaneItemState GetSourcePlaneItemState(string s, string p, string key)
		{
			PlaneItemState item;
			return this.GetPlane(s, p).Items.TryGetValue(key, out item) ? CopyItem(item) : new PlaneItemState();
		}

		public PlanePathState GetSourcePlanePathState(string s, string p, string key)
		{
			PlanePathState path;
			return this.GetPlane(s, p).Paths.TryGetValue(key, out path) ? CopyPath(path) : new PlanePathState();
		}

		// Runs change on the plane's item with this key, if there is one, and raises
		// PLANE_ITEM_UPDATED.
		void UpdateItem(string s, string p, string key, Action<PlaneItemState> change)
		{
			PlaneItemState item;
			if (this.GetPlane(s, p).Items.TryGetValue(key, out item))
			{
				change(item);
				WriteItem(item);
				this.RaisePlane(p, "PLANE_ITEM_UPDATED", key);
			}
		}

		void UpdatePath(string s, string p, string key, Action<PlanePathState> change)
		{
			PlanePathState path;
			if (this.GetPlane(s, p).Paths.TryGetValue(key, out path))
			{
				change(path);
				WritePath(path);
				this.RaisePlane(p, "PLANE_PATH_UPDATED", key);
			}
		}

		public void UpdateSourcePlaneItem(string s, string p, string key, string json)
		{
			this.UpdateItem(s, p, key, item => ReadItem(item, json));
		}

		public void UpdateSourcePlanePath(string s, string p, string key, string json)
		{
			this.UpdatePath(s, p, key, path => ReadPath(path, json));
		}

		public void UpdateSourcePlaneItemBounds(string s, string p, string key, BoundingBoxState box, bool flipX, bool flipY)
		{
			this.UpdateItem(s, p, key, item =>
			{
				// The box is given by its lower corner; the item keeps its centre.
				item.X = box.X + box.Width * 0.5f;
				item.Y = box.Y + box.Height * 0.5f;
				item.Width = box.Width;
				item.Height = box.Height;
			});
		}

		public void UpdateSourcePlanePathBounds(string s, string p, string key, PointState delta, bool flipX, bool flipY)
		{
			this.UpdatePath(s, p, key, path =>
			{
				foreach (PointState point in path.Points)
				{
					point.X += delta.X;
					point.Y += delta.Y;
				}
			});
		}

		public void UpdateSourcePlaneItemName(string s, string p, string key, string name)
		{
			this.UpdateItem(s, p, key, item => item.Name = name);
		}

		public void UpdateSourcePlanePathName(string s, string p, string key, string name)
		{
			this.UpdatePath(s, p, key, path => path.Name = name);
		}

		public void UpdateSourcePlaneItemRotation(string s, string p, string key, float rotation)
		{
			this.UpdateItem(s, p, key, item => item.Rotation = rotation);
		}

		public void UpdateSourcePlanePathPoint(string s, string p, string key, int nodeIndex, PointState point)
		{
			this.UpdatePath(s, p, key, path =>
			{
				if (nodeIndex >= 0 && nodeIndex < path.Points.Count)
				{
					path.Points[nodeIndex] = new PointState { X = point.X, Y = point.Y };
				}
			});
		}

		public void RemovePlaneItemState(string s, string p, string key)
		{
			if (this.GetPlane(s, p).Items.Remove(key))
			{
				this.RaisePlane(p, "PLANE_ITEM_REMOVED", key);
			}
		}

		public void RemovePlaneItemsState(string s, string p, List<string> keys)
		{
			foreach (string key in keys)
			{
				this.RemovePlaneItemState(s, p, key);
			}
		}

		public void RemovePlanePathState(string s, string p, string key)
		{
			if (this.GetPlane(s, p).Paths.Remove(key))
			{
				this.RaisePlane(p, "PLANE_PATH_REMOVED", key);
			}
		}

		public string GetSourcePlaneItemsSvgText(string s, string p, List<string> keys, string color)
		{
			return "";
		}

		// Copies of the items and paths last copied, as they were then.
		List<PlaneItemState> _ClipboardItems = new List<PlaneItemState>();
		List<PlanePathState> _ClipboardPaths = new List<PlanePathState>();

		// The middle of the box around the points; 0, 0 for none.
		static PointState Middle(List<PointState> points)
		{
			PointState middle = new PointState();
			if (points.Count > 0)
			{
				middle.X = (points.Min(point => point.X) + points.Max(point => point.X)) / 2;
				middle.Y = (points.Min(point => point.Y) + points.Max(point => point.Y)) / 2;
			}
			return middle;
		}

		public void ClipboardCopySourcePlaneItems(string s, string p, List<string> keys)
		{
			PlaneState plane = this.GetPlane(s, p);
			this._ClipboardItems = keys.FindAll(plane.Items.ContainsKey).ConvertAll(key => CopyItem(plane.Items[key]));
		}

		public void ClipboardCopySourcePlanePaths(string s, string p, List<string> keys)
		{
			PlaneState plane = this.GetPlane(s, p);
			this._ClipboardPaths = keys.FindAll(plane.Paths.ContainsKey).ConvertAll(key => CopyPath(plane.Paths[key]));
		}

		public void ClipboardPasteSourcePlaneItems(string s, string p, float x, float y, bool shiftCopyDrag)
		{
			this.ClipboardPasteSourcePlaneItems(s, p, s, p, x, y);
		}

		/// <summary>
		/// Adds copies of the copied items under new keys, moved so that the middle of their
		/// centres lies at x, y. Paths paste the same way.
		/// </summary>
		public void ClipboardPasteSourcePlaneItems(string fromS, string fromP, string s, string p, float x, float y)
		{
			PointState middle = Middle(this._ClipboardItems.ConvertAll(item => new PointState { X = item.X, Y = item.Y }));
			foreach (PlaneItemState copied in this._ClipboardItems)
			{
				PlaneItemState item = CopyItem(copied);
				item.Key = this.NextKey("PLANE_ITEM-");
				item.X += x - middle.X;
				item.Y += y - middle.Y;
				WriteItem(item);
				this.GetPlane(s, p).Items.Add(item.Key, item);
				this.RaisePlane(p, "PLANE_ITEM_ADDED", item.Key);
			}
		}

		public void ClipboardPasteSourcePlanePaths(string s, string p, float x, float y)
		{
			this.ClipboardPasteSourcePlanePaths(s, p, s, p, x, y);
		}

		public void ClipboardPasteSourcePlanePaths(string fromS, string fromP, string s, string p, float x, float y)
		{
			PointState middle = Middle(this._ClipboardPaths.SelectMany(path => path.Points).ToList());
			foreach (PlanePathState copied in this._ClipboardPaths)
			{
				PlanePathState path = CopyPath(copied);
				path.Key = this.NextKey("PLANE_PATH-");
				path.SourceKey = s;
				foreach (PointState point in path.Points)
				{
					point.X += x - middle.X;
					point.Y += y - middle.Y;
				}
				WritePath(path);
				this.GetPlane(s, p).Paths.Add(path.Key, path);
				this.RaisePlane(p, "PLANE_PATH_ADDED", path.Key);
			}
		}

		public void CenterSourcePlaneItems(string s, string p, List<string> keys, float x, float y)
		{
		}

		public void CenterSourcePlanePaths(string s, string p, List<string> keys, float x, float y)
		{
		}

		public void AlignSourcePlaneItems(string s, string p, List<string> keys, string mode, float x, float y)
		{
		}

		public void MirrorSourcePlaneItems(string s, string p, List<string> keys, string mode, float midX, float midY)
		{
		}

		public void MirrorSourcePlanePaths(string s, string p, List<string> keys, string mode, float midX, float midY)
		{
		}

		public void FlipSourcePlaneItems(string s, string p, List<string> keys, bool x, bool y)
		{
		}

		public void FlipSourcePlanePaths(string s, string p, List<string> keys, bool x, bool y)
		{
		}

		public void UnionSourcePlaneItems(string s, string p, List<string> keys)
		{
		}

		public void DifferenceSourcePlaneItems(string s, string p, List<string> keysA, List<string> keysB)
		{
		}

		public void IntersectSourcePlaneItems(string s, string p, List<string> keysA, List<string> keysB)
		{
		}

		public void SymDifferenceSourcePlaneItems(string s, string p, List<string> keysA, List<string> keysB)
		{
		}

		public void SplitSourcePlaneItems(string s, string p, List<string> items, List<string> paths)
		{
		}

		public void RadialPlaceSourcePlaneItems(string s, string p, List<string> keys, float radius, int count, float startAngle, float midX, float midY)
		{
		}

		public void RadialPunchSourcePlaneItems(string s, string p, List<string> keys, float radius, int count, float startAngle, float midX, float midY)
		{
		}

		public void GridPlaceSourcePlaneItems(string s, string p, List<string> keys, int countX, int countY, float stepX, float stepY, float midX, float midY)
		{
		}

		public void GridPunchSourcePlaneItems(string s, string p, List<string> keys, int countX, int countY, float stepX, float stepY, float midX, float midY)
		{
		}

		public void ClearInteriorSourcePlaneItems(string s, string p, List<string> keys)
		{
		}

		public void BackplateSourcePlaneItems(string s, string p, List<string> keys, float distance)
		{
		}

		public void MorphSourcePlaneItems(string s, string p, List<string> keys, float distance)
		{
		}

		public void BorderSourcePlaneItems(string s, string p, List<string> keys, float wallThickness)
		{
		}

		public void RepeatSourcePlaneItems(string s, string p, List<string> keys, string direction, int count, float spacing)
		{
		}

		public void RoundSourcePlaneItems(string s, string p, List<string> keys, float distance, int circlePoints, bool maintainScale)
		{
		}

		public void SplitUpSourcePlaneItems(string s, string p, List<string> keys)
		{
		}

		public void MergeSourcePlaneItems(string s, string p, List<string> keys)
		{
		}

		public void InvertSourcePlaneItems(string s, string p, List<string> keys)
		{
		}

		public void SolidifySourcePlanePaths(string s, string p, List<string> keys)
		{
		}

		public void ConvexHullSourcePlaneItems(string s, string p, List<string> keys)
		{
		}

		public void CreateSourceBrush(string s, string p, List<string> keys)
		{
		}

		public void BrushPlaceSourcePlaneItems(string s, string p, List<string> keys, float scale, float rotation, float x, float y, bool flipX, bool flipY)
		{
		}

		public void BrushUnionSourcePlaneItems(string s, string p, List<string> keys, float scale, float rotation, float x, float y, bool flipX, bool flipY)
		{
		}

		public void BrushDifferenceSourcePlaneItems(string s, string p, List<string> keys, float scale, float rotation, float x, float y, bool flipX, bool flipY)
		{
		}

		public void GenerateSourcePlaneItems(string s, string p, string generator, string json)
		{
		}

		public void SmoothSourcePlaneItems(string s, string p, List<string> keys, float ratio, int count)
		{
		}

		public void SourcePlanePathsToShapes(string s, string p, List<string> keys, float thickness)
		{
		}
	}
}
