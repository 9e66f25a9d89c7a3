/*
 * Builds the Eto panel that loads hull geometry from the Rhino document into the shared
 * SFPlugin.MyHull and reports how each build step went. A Load click asks the user to pick objects
 * for the chosen import mode. One of the Run* routines then joins, closes, unions or appends them
 * into a fresh SFHull and writes a status text into the four result labels, and UpdateDiagnostic
 * turns the marks in those labels into the header text. Source object IDs are kept in tracking
 * lists, and document replace and delete events queue a single Idle-time rebuild through
 * QueueRecalc. The preview checkboxes and the expander drive SFPlugin._HullDisplay, and hull
 * changes close or refresh the dependent modal windows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Forms;
using Eto.Drawing;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Commands;
using Rhino.UI;
using FenreDex;
using FenreDex.Telemetry;

namespace FenreDex.PanelUI
{
	public class HullBlock : Panel
	{
			/// <summary>
			/// Document IDs of every source object of the current hull, in selection order. Event
			/// handlers test membership against this list. A replace event swaps an entry in place,
			/// a confirmed delete removes it, and Unload empties it.
			/// </summary>
			List<Guid> _trackedIds = new List<Guid>();
			/// <summary>
			/// Only the mixed import fills this list. Each of its IDs is also in _trackedIds, so
			/// membership checks made on _trackedIds alone still see these objects.
			/// </summary>
			List<Guid> _trackedIdsHalf = new List<Guid>();  // For half-starboard breps (polysurface/mixed modes)
			/// <summary>
			/// Like _trackedIdsHalf, this is filled only by the mixed import and is a subset of
			/// _trackedIds. The mixed rebuild reads it to get the breps passed to the boolean
			/// union.
			/// </summary>
			List<Guid> _trackedIdsClosed = new List<Guid>(); // For closed polysurface breps (mixed mode)
			/// <summary>
			/// IDs reported by delete events that are not yet removed from the tracking lists. A
			/// HashSet is used so repeated events for one object leave a single entry. A replace
			/// event for the same ID cancels the entry, and ReconcileAndRefresh empties the set
			/// after it is applied.
			/// </summary>
			readonly HashSet<Guid> _pendingDeletes = new HashSet<Guid>();

			// THIS BLOCK
			public TextBox nameBox = new TextBox();
			/// <summary>
			/// Its Click runs BtnGeo_Click, which may overwrite the current hull after a
			/// confirmation.
			/// </summary>
			public Button btnGeo = new Button { Text = "Load Geometries" };
			public Button btnGeoUnload = new Button { Text = "Unload" };
			/// <summary>
			/// These item texts act as keys. GetObjects and the tooltip handlers compare
			/// SelectedKey against the exact same strings, so renaming an item means changing every
			/// matching case as well.
			/// </summary>
			public DropDown importMode = new DropDown
			{
				Items = { "Half Stb Polysurface", "Closed Polysurfaces", "Mesh", "Half Stb + Closed Polysurfaces" },
				SelectedIndex = 0,
				ToolTip = "Select surfaces or polysurfaces of the half starboard of your hull"
			};
			/// <summary>
			/// These two buttons open their own dialogs and pass themselves in, and they do not
			/// depend on the import state.
			/// </summary>
			public Button btnLoadCase = new Button { Text = "Load Cases" };
			public Button btnDownflooding = new Button { Text = "Downflooding Points" };
			// Collapsible block
			public Label labHH = new Label { Text = "Half Stb", Width = 50, ToolTip = "Half starboard of the hull" };
			public Label labFH = new Label { Text = "Solid", Width = 50, ToolTip = "Closed Solid Hull" };
			public Label labMesh = new Label { Text = "Mesh", Width = 50, ToolTip = "Mesh" };
			public Label labHS = new Label { Text = "Sections", Width = 50, ToolTip = "Hydro Sections" };
			/// <summary>
			/// UpdateDiagnosticPreview reads the Checked value of these four checkboxes and passes
			/// it to the hull display.
			/// </summary>
			public CheckBox prevHH = new CheckBox { Width = 20 };
			public CheckBox prevFH = new CheckBox { Width = 20 };
			public CheckBox prevMesh = new CheckBox { Width = 20 };
			public CheckBox prevHS = new CheckBox { Width = 20 };
			/// <summary>
			/// Each Bake button copies the matching hull part into the document, and only when a
			/// hull is loaded.
			/// </summary>
			public Button btnHH = new Button { Text = "Bake" };
			public Button btnFH = new Button { Text = "Bake" };
			public Button btnMesh = new Button { Text = "Bake", Width = 50 };
			public Button btnHS = new Button { Text = "Bake", Width = 50 };
			/// <summary>
			/// UpdateDiagnostic reads only the first character of each result text. A leading ⚠
			/// counts as a warning, a leading ✗ counts as an error, and anything else, such as ✓ or
			/// -, counts as neither.
			/// </summary>
			public Label resHH = new Label
			{
				Text = "-",
				Width = 150,
				ToolTip = "Result of joining operation"
			};
			public Label resFH = new Label
			{
				Text = "-",
				Width = 150,
				ToolTip = "Result of boolean union operation"
			};
			public Label resMesh = new Label
			{
				Text = "-",
				Width = 150,
				ToolTip = "Result of mesh joining operation"
			};
			public Label resHS = new Label
			{
				Text = "-",
				Width = 150,
				ToolTip = "Result of hydro sections generation or check"
			};

			// BORDER STUFF
			public Label HeaderText = new Label { Text = "Diagnostic" };
			/// <summary>
			/// Wraps HeaderText so it can serve as the expander header. UpdateDiagnostic rewrites
			/// HeaderText to show the overall status even while the expander is collapsed.
			/// </summary>
			public Panel CustomHeader = new Panel { Padding = 2 };
			public Expander expander = new Expander();

			// Flag to prevent queuing multiple Idle handlers
			bool _recalcQueued;

			/// <summary>
			/// Builds the diagnostic table and the main layout, and attaches every handler. No hull
			/// work happens here: geometry is only read when the user clicks Load.
			/// </summary>
			public HullBlock()
			{
				// THIS BLOCK --------------
				CustomHeader.Content = HeaderText;
				// The diagnostic table starts collapsed, and its ExpandedChanged handler below
				// turns the hull display on and off.
				expander.Header = CustomHeader;

				// Four rows, each with a preview checkbox, a name, a status and a Bake button. The
				// trailing null row takes up spare height so the rows stay at the top.
				var layoutMyHull = new TableLayout
				{
					Spacing = new Size(5, 5),
					Rows = {
						new TableRow(
							prevHH, labHH, resHH, btnHH
						),
						new TableRow(
							prevFH, labFH, resFH, btnFH
						),
						new TableRow(
							prevMesh, labMesh, resMesh, btnMesh
						),
						new TableRow(
							prevHS, labHS, resHS, btnHS
						),
						null
					}
				};

				// Adds the joined half hull to the document as a new object. When no hull is
				// loaded, the click does nothing.
				btnHH.Click += (s, e) =>
				{
					if (SFPlugin.MyHull != null)
					{
						RhinoDoc.ActiveDoc.Objects.AddBrep(SFPlugin.MyHull.HalfHull);
						RhinoDoc.ActiveDoc.Views.Redraw();
					}
				};
				// Adds the closed hull solid, in the same way as the half-hull Bake button.
				btnFH.Click += (s, e) =>
				{
					if (SFPlugin.MyHull != null)
					{
						RhinoDoc.ActiveDoc.Objects.AddBrep(SFPlugin.MyHull.Hull);
						RhinoDoc.ActiveDoc.Views.Redraw();
					}
				};
				// Bakes the hydro sections as curves. When the list is empty, the sections are
				// first created with spacing 1 and the quality number from the settings, and resHS
				// receives the status.
				btnHS.Click += (s, e) =>
				{
					if (SFPlugin.MyHull != null)
					{
						// If no sections exist, generate with default settings
						if (SFPlugin.MyHull.HydroSections.Count == 0 || SFPlugin.MyHull.HydroSections == null)
						{
							SFPlugin.MyHull.CreateHydroSections(1, SFPlugin.MySettings.SectionQualityNumber, SFPlugin.DynamicDisplay, resHS, false);
						}

						// Every click calls Groups.Add and puts that click's curves into the
						// returned group, so the curves from one bake can be selected together.
						int gId = RhinoDoc.ActiveDoc.Groups.Add("HydroSections");
						foreach (Curve section in SFPlugin.MyHull.HydroSections)
						{
							var attributes = new ObjectAttributes();
							attributes.AddToGroup(gId);
							RhinoDoc.ActiveDoc.Objects.AddCurve(section, attributes);
						}
						RhinoDoc.ActiveDoc.Views.Redraw();
					}
				};
				// Bakes the joined mesh that RunMeshJoin built. In brep modes that mesh is never
				// set by this panel.
				btnMesh.Click += (s, e) =>
				{
					if (SFPlugin.MyHull != null)
					{
						RhinoDoc.ActiveDoc.Objects.AddMesh(SFPlugin.MyHull.HullMesh);
						RhinoDoc.ActiveDoc.Views.Redraw();
					}
				};
				// The first three checkboxes only recompute the preview. The sections checkbox has
				// extra work before it.
				prevHH.CheckedChanged += (s, e) => UpdateDiagnosticPreview();
				prevFH.CheckedChanged += (s, e) => UpdateDiagnosticPreview();
				prevMesh.CheckedChanged += (s, e) => UpdateDiagnosticPreview();
				// Checking the box regenerates the sections from the current hull before the
				// preview is recomputed, so the preview shows sections for the latest geometry.
				// Unchecking only recomputes the preview.
				prevHS.CheckedChanged += (s, e) =>
				{
					if (SFPlugin.MyHull != null)
					{
						if (prevHS.Checked.Value)
						{
							SFPlugin.MyHull.CreateHydroSections(1, SFPlugin.MySettings.SectionQualityNumber, SFPlugin.DynamicDisplay, resHS, false);
						}
					}
					UpdateDiagnosticPreview();
				};

				// The content is set while collapsed, so the hull display stays off until the user
				// expands the table.
				expander.Expanded = false;
				expander.Content = layoutMyHull;
				// On expand, the preview geometry is recomputed before the display is enabled, so
				// the first redraw does not show geometry from an earlier hull.
				expander.ExpandedChanged += (s, e) =>
				{
					if (expander.Expanded)
					{
						UpdateDiagnosticPreview();
						SFPlugin._HullDisplay.Enabled = true;
						RhinoDoc.ActiveDoc.Views.Redraw();
					}
					else
					{
						SFPlugin._HullDisplay.Enabled = false;
						RhinoDoc.ActiveDoc.Views.Redraw();
					}
				};

				// ------------------------- LAYOUT
				var group = new GroupBox { Text = "My Hull" };
				// Name and import mode fields first, then the Load and Unload buttons. The
				// expander and dialog buttons are appended below.
				var layout = new TableLayout
				{
					Padding = Padding.Empty,
					Spacing = new Size(5, 8),
					Rows = {
						new TableRow(
							new TableLayout {
								Spacing = new Size(5, 5),
								Rows = {
									new TableRow(
										new Label { Text = "Name: ", Width = 80 },
										nameBox
									),
									new TableRow(
										new Label { Text = "Import from: ", Width = 80 },
										importMode
									),
									new TableRow(
										new Panel { Width = 80 },
										new Label { Text = "Mouseover on dropdown menu for more info", Wrap = WrapMode.Word, Font = new Font("Arial", 8, FontStyle.Italic) }
									)
								}
							}
						),
						new TableRow(
							new TableLayout {
								Spacing = new Size(5, 5),
								Rows = { new TableRow(
									new TableCell(btnGeo, true),
									new TableCell(btnGeoUnload, false)
								)}
							}
						)
					}
				};

				// Only the Load button cell is scaled (true), so the Unload button keeps its
				// natural width beside it.
				layout.Rows.Add(new TableRow(new TableCell(expander, true)));
				layout.Rows.Add(new TableRow(new TableCell(btnLoadCase, true)));
				layout.Rows.Add(new TableRow(new TableCell(btnDownflooding, true)));
				// A null row in an Eto TableLayout absorbs extra height and keeps the rows above
				// it compact.
				layout.Rows.Add(null);

				// The inner padded panel carries the plugin's background color inside the group
				// box.
				var myStuff = new Panel { Padding = new Padding(8), Content = layout };
				myStuff.BackgroundColor = SFPlugin.BaseWindowColor;
				group.Content = myStuff;
				Content = group;

				// ------------------------- EVENTS
				importMode.SelectedIndexChanged += (s, e) =>
				{
					// Shows a tooltip that describes what to select in the chosen mode. The
					// strings must match the dropdown item texts exactly.
					if (importMode.SelectedKey == "Half Stb Polysurface") importMode.ToolTip = "Select surfaces or polysurfaces of the half starboard of your hull";
					else if (importMode.SelectedKey == "Closed Polysurfaces") importMode.ToolTip = "Select closed polysurfaces to create a closed boolean union";
					else if (importMode.SelectedKey == "Mesh") importMode.ToolTip = "Select one or more closed meshes to join into one single mesh";
					else if (importMode.SelectedKey == "Half Stb + Closed Polysurfaces") importMode.ToolTip = "First select open half-starboard surfaces to mirror and join, then select closed polysurfaces to boolean union together";
				};

				// Clearing Command leaves the Click handler as the only action bound to the
				// button.
				btnGeo.Command = null;
				btnGeo.Click += BtnGeo_Click;

				btnGeoUnload.Click += BtnGeoUnload_Click;

				// Keeps the hull name in step with the box. Each Run* routine also copies
				// nameBox.Text into the new SFHull it creates, so the name survives rebuilds.
				nameBox.TextChanged += (s, e) =>
				{
					if (SFPlugin.MyHull != null) SFPlugin.MyHull.Name = nameBox.Text;
				};

				// Opens the load-case dialog for the active document. The load-case display
				// conduit is enabled once the ShowSemiModal call returns.
				btnLoadCase.Click += (s, e) =>
				{
					LoadCaseDialog loadCaseModal = new LoadCaseDialog(btnLoadCase);
					Window mainWindow = RhinoEtoApp.MainWindowForDocument(RhinoDoc.ActiveDoc);
					loadCaseModal.ShowSemiModal(RhinoDoc.ActiveDoc, mainWindow);
					SFPlugin._LoadCaseConduit.Enabled = true;
				};

				// Opens the downflooding-points dialog in the same way, without enabling a
				// conduit.
				btnDownflooding.Click += (s, e) =>
				{
					var modal = new DownfloodingPtsDialog(btnDownflooding);
					Window mainWindow = RhinoEtoApp.MainWindowForDocument(RhinoDoc.ActiveDoc);
					modal.ShowSemiModal(RhinoDoc.ActiveDoc, mainWindow);
				};
			}

			// Button LOAD GEOMETRIES __________________________________________________________________________
			private void BtnGeo_Click(object s, EventArgs e)
			{
				// Selection goes ahead straight away when no hull exists. Otherwise the user must
				// confirm the overwrite.
				bool proceed = false;
				if (SFPlugin.MyHull == null)
				{
					proceed = true;
				}
				else
				{
					// The dialog's default button is OK, so pressing Enter confirms the overwrite.
					var response = MessageBox.Show(
						"You are about to overwrite the current hull.\nAre you sure you want to proceed?",
						MessageBoxButtons.OKCancel, MessageBoxType.Warning, MessageBoxDefaultButton.Default);

					// After OK, the balance/stability, design-grid and hydro windows are closed
					// before selection starts. They stay closed even if the user then cancels the
					// selection.
					if (response == DialogResult.Ok)
					{
						proceed = true;
						// reset modal windows
						if (SFPlugin.IsBalStabOpen && SFPlugin.BalStabModal != null) SFPlugin.BalStabModal.Close();
						if (SFPlugin.IsDesignGridOpen && SFPlugin.DesignGridModal != null) SFPlugin.DesignGridModal.Close();
						if (SFPlugin.IsHydroUIOpen && SFPlugin.HydroModal != null) SFPlugin.HydroModal.Close();
					}
				}

				// The dropdown text picks the selection prompts and the build routine in
				// GetObjects.
				if (proceed)
				{
					GetObjects(importMode.SelectedKey);
				}
			}
			// _________________________________________________________________________________________________
			// Button UNLOAD GEOMETRIES ________________________________________________________________________
			private void BtnGeoUnload_Click(object s, EventArgs e)
			{
				// Show confirmation dialog
				var response = MessageBox.Show(
					"You are about to unload the current hull geometries.\nAre you sure you want to proceed?",
					MessageBoxButtons.OKCancel, MessageBoxType.Warning, MessageBoxDefaultButton.Default);

				// Cancel leaves the hull, the tracking lists and all windows unchanged.
				if (response == DialogResult.Ok)
				{
					// The hull is cleared before UpdateUI runs, so UpdateUI skips refreshing the
					// windows. UpdateDiagnostic then sees a null hull and resets all four labels
					// to "-".
					SFPlugin.MyHull = null;

					// Stop tracking the source objects of the unloaded hull
					_trackedIds.Clear();
					// Once the lists are empty, later replace and delete events for the old
					// objects fail the membership test and return at once. An Idle rebuild that is
					// already queued finds no IDs and only leaves MyHull null.
					_trackedIdsHalf.Clear();
					_trackedIdsClosed.Clear();
					_pendingDeletes.Clear();

					// The order is fixed: UpdateUI first, then UpdateDiagnostic, which reads the
					// label marks before resetting them, then the preview, which now has no hull
					// to draw.
					UpdateUI();
					UpdateDiagnostic();
					UpdateDiagnosticPreview();

					// Close all modal windows that depend on hull data
					if (SFPlugin.IsDesignGridOpen && SFPlugin.DesignGridModal != null)
					{
						// These windows read hull data, so they are closed rather than left with a
						// null hull.
						SFPlugin.DesignGridModal.Close();
					}
					if (SFPlugin.IsBalStabOpen && SFPlugin.BalStabModal != null)
					{
						SFPlugin.BalStabModal.Close();
					}
					if (SFPlugin.IsHydroUIOpen && SFPlugin.HydroModal != null)
					{
						SFPlugin.HydroModal.Close();
					}

					// Reset BalancedHull and StabTempHull in BalStabModal so they don't contain stale data.
					// This also ensures that the next Use Hull click forces a fresh load.
					if (SFPlugin.BalStabModal != null)
					{
						// The BalStab window object is reset even after it is closed, so stale
						// plots and cached hulls are gone the next time it opens.
						SFPlugin.BalStabModal.Output1.Content = new Label { Text = "" };
						SFPlugin.BalStabModal.Output2.Content = new Label { Text = "" };
						// Reset baG plot
						SFPlugin.BalStabModal.UpdateBalancePreview(null);
						// Reset stability plot
						SFPlugin.BalStabModal.UpdateStabilityPreview(null);
						// Reset cached hulls
						SFPlugin.BalStabModal.BalancedHull = null;
						SFPlugin.BalStabModal.StabTempHull = null;
					}
				}
			}
			// _________________________________________________________________________________________________
			
			// Data functions for import modes
			bool GetObjects(string type)
			{
				// ask user to select objects
				var go = new GetObject();
				// Whole objects only. Picking sub-objects such as single faces of a polysurface is
				// turned off.
				go.SubObjectSelect = false;

				// Customize enable
				switch (type)
				{
					// The modes differ only in prompt text and geometry filter. GetMultiple(1, 0)
					// requires at least one object and sets no upper limit.
					case "Half Stb Polysurface":
						go.SetCommandPrompt("Set the half hull polysurfaces to be joined into one closed brep...");
						go.GeometryFilter = Rhino.DocObjects.ObjectType.PolysrfFilter;
						go.GetMultiple(1, 0);
						break;
					case "Closed Polysurfaces":
						go.SetCommandPrompt("Set closed polysurfaces to make a boolean union...");
						go.GeometryFilter = Rhino.DocObjects.ObjectType.PolysrfFilter;
						go.GetMultiple(1, 0);
						break;
					case "Mesh":
						go.SetCommandPrompt("Set closed meshes to be joined into one single boolean union...");
						go.GeometryFilter = Rhino.DocObjects.ObjectType.Mesh;
						go.GetMultiple(1, 0);
						break;
					case "Half Stb + Closed Polysurfaces":
						go.SetCommandPrompt("Select open half-starboard polysurfaces to mirror and join...");
						go.GeometryFilter = Rhino.DocObjects.ObjectType.PolysrfFilter;
						go.GetMultiple(1, 0);
						break;
					// For an unknown key, no selection is run and only an error line is written.
					default:
						RhinoApp.WriteLine("*** SWORDFISH ERROR: from Import Geometries: importType case undefined");
						break;
				}

				// The user completed the selection. Escape or no pick takes the "No object
				// selected" path at the end and leaves the current hull in place.
				if (go.CommandResult() == Result.Success)
				{
					// Create SFHull object each time selection is made
					var previousHull = SFPlugin.MyHull;
					// The previous hull is kept so the mixed mode can restore it if its second
					// prompt is cancelled. In each case, the Run* routine replaces this object
					// with its own SFHull and sets Source and the tracking flag itself.
					SFPlugin.MyHull = new SFHull();

					// The ObjRef array gives both the geometry to build from and the object IDs to
					// track.
					ObjRef[] rhinoObjects = go.Objects();

					switch (type)
					{
						case "Half Stb Polysurface":
							// In half-hull mode the other three labels are reset to "-". resHH is
							// left for RunClosingHull to set.
							SFPlugin.MyHull.Source = 0;
							resFH.Text = "-";
							resFH.TextColor = Colors.DarkGray;
							resMesh.Text = "-";
							resMesh.TextColor = Colors.DarkGray;
							resHS.Text = "-";
							resHS.TextColor = Colors.DarkGray;

							// ObjRef.Brep() returns the picked object's geometry as a brep. These
							// breps go straight into the join.
							var breps = new List<Brep>();
							foreach (var objRef in rhinoObjects)
							{
								breps.Add(objRef.Brep());
							}

							// Builds first, then logs and starts tracking, so the tracked IDs
							// belong to the hull that was just built.
							RunClosingHull(breps);
							// Telemetry records the import mode number and the number of picked
							// objects, not the geometry.
							UsageLogManager.AddEvent("Import Geometries", new Dictionary<string, string> {
								{ "source", "0" },
								{ "count", breps.Count.ToString() }
							});

							// Store the selected object IDs for tracking
							_trackedIds.Clear();
							// Replaces the tracked IDs with the objects from this selection.
							foreach (ObjRef objRef in rhinoObjects)
							{
								_trackedIds.Add(objRef.ObjectId);
							}

							// Subscribe to RhinoDoc events (unsubscribe first to avoid duplicates)
							RhinoDoc.ReplaceRhinoObject -= RhinoDoc_ReplaceRhinoObject;
							// Removing a handler before adding it leaves exactly one subscription
							// per event for this panel, however many imports are made.
							RhinoDoc.ReplaceRhinoObject += RhinoDoc_ReplaceRhinoObject;
							RhinoDoc.DeleteRhinoObject -= RhinoDoc_DeleteRhinoObject;
							RhinoDoc.DeleteRhinoObject += RhinoDoc_DeleteRhinoObject;

							// Update UI to reflect changes
							UpdateUI();
							UpdateDiagnostic();
							UpdateDiagnosticPreview();
							break;
						// For closed polysurfaces, the half-hull, mesh and section labels are
						// reset. RunFullHull reports in resFH.
						case "Closed Polysurfaces":
							SFPlugin.MyHull.Source = 1;
							resHH.Text = "-";
							resHH.TextColor = Colors.DarkGray;
							resMesh.Text = "-";
							resMesh.TextColor = Colors.DarkGray;
							resHS.Text = "-";
							resHS.TextColor = Colors.DarkGray;

							var breps2 = new List<Brep>();
							foreach (var objRef in rhinoObjects)
							{
								breps2.Add(objRef.Brep());
							}
							UsageLogManager.AddEvent("Import Geometries", new Dictionary<string, string> {
								{ "source", "1" },
								{ "count", breps2.Count.ToString() }
							});

							// Here telemetry is logged before the build, unlike the other modes.
							// The order does not change the hull that is built.
							RunFullHull(breps2);

							// Store the selected object IDs for tracking
							_trackedIds.Clear();
							foreach (ObjRef objRef in rhinoObjects)
							{
								_trackedIds.Add(objRef.ObjectId);
							}

							// Subscribe to RhinoDoc events (unsubscribe first to avoid duplicates)
							RhinoDoc.ReplaceRhinoObject -= RhinoDoc_ReplaceRhinoObject;
							RhinoDoc.ReplaceRhinoObject += RhinoDoc_ReplaceRhinoObject;
							RhinoDoc.DeleteRhinoObject -= RhinoDoc_DeleteRhinoObject;
							RhinoDoc.DeleteRhinoObject += RhinoDoc_DeleteRhinoObject;

							// Update UI to reflect changes
							UpdateUI();
							UpdateDiagnostic();
							UpdateDiagnosticPreview();
							break;
						case "Mesh":
							// For the mesh mode, the three brep and section labels are reset.
							// RunMeshJoin reports in resMesh.
							SFPlugin.MyHull.Source = 2;
							resHH.Text = "-";
							resHH.TextColor = Colors.DarkGray;
							resFH.Text = "-";
							resFH.TextColor = Colors.DarkGray;
							resHS.Text = "-";
							resHS.TextColor = Colors.DarkGray;
							// This list is cleared again after the join, so only the later Clear
							// decides the tracked IDs.
							_trackedIds.Clear();

							var meshes = new List<Mesh>();
							foreach (var objRef in rhinoObjects)
							{
								meshes.Add(objRef.Mesh());
							}

							// The meshes are appended without any boolean operation, as
							// RunMeshJoin shows.
							RunMeshJoin(meshes);
							UsageLogManager.AddEvent("Import Geometries", new Dictionary<string, string> {
								{ "source", "2" },
								{ "count", meshes.Count.ToString() }
							});

							// Store the selected object IDs for tracking
							_trackedIds.Clear();
							foreach (ObjRef objRef in rhinoObjects)
							{
								_trackedIds.Add(objRef.ObjectId);
							}

							// Subscribe to RhinoDoc events (unsubscribe first to avoid duplicates)
							RhinoDoc.ReplaceRhinoObject -= RhinoDoc_ReplaceRhinoObject;
							RhinoDoc.ReplaceRhinoObject += RhinoDoc_ReplaceRhinoObject;
							RhinoDoc.DeleteRhinoObject -= RhinoDoc_DeleteRhinoObject;
							RhinoDoc.DeleteRhinoObject += RhinoDoc_DeleteRhinoObject;

							// Update UI to reflect changes
							UpdateUI();
							UpdateDiagnostic();
							UpdateDiagnosticPreview();
							break;
						case "Half Stb + Closed Polysurfaces":
							// Mixed imports keep Source 1 and set IsMixedTracking. The rebuild
							// handlers test IsMixedTracking before Source, so they take the mixed
							// path.
							SFPlugin.MyHull.Source = 1; // Mixed mode
							SFPlugin.MyHull.IsMixedTracking = true; // Flag indicates the parametric hull is treated as mixed feature
							var halfBreps = new List<Brep>();
							// Pick half-stb surfaces
							foreach (var objRef in rhinoObjects)
							{
								halfBreps.Add(objRef.Brep());
							}

							// Now select closed polysurfaces to do boolean union
							var go2 = new GetObject();
							// The second prompt takes the closed polysurfaces that are united with
							// the mirrored half hull.
							go2.SubObjectSelect = false;
							go2.SetCommandPrompt("Now select closed polysurfaces to boolean union...");
							go2.GeometryFilter = Rhino.DocObjects.ObjectType.PolysrfFilter;
							go2.GetMultiple(1, 0);

							// Cancelling here restores the previous hull and returns false. The
							// tracking lists, subscriptions and labels stay as they were before
							// this import.
							if (go2.CommandResult() != Result.Success)
							{
								RhinoApp.WriteLine("No closed polysurfaces selected. Operation cancelled.");
								SFPlugin.MyHull = previousHull;
								return false;
							}

							// Breps from the two prompts stay in separate lists, because the half
							// breps are closed first and only then united with these.
							ObjRef[] closedObjects = go2.Objects();
							var closedBreps = new List<Brep>();
							foreach (var objRef in closedObjects)
							{
								closedBreps.Add(objRef.Brep());
							}

							// Clear other result fields and run the mixed routine
							resHH.Text = "-";
							resHH.TextColor = Colors.DarkGray;
							resMesh.Text = "-";
							resMesh.TextColor = Colors.DarkGray;
							resHS.Text = "-";
							resHS.TextColor = Colors.DarkGray;

							// Telemetry logs mode number 4 with the total object count from both
							// prompts. The hull's Source stays 1.
							RunMixedHull(halfBreps, closedBreps);
							// The count adds both selections. For example, 3 half-hull surfaces
							// and 2 solids give "5".
							UsageLogManager.AddEvent("Import Geometries", new Dictionary<string, string> {
								{ "source", "4" },
								{ "count", (halfBreps.Count + closedBreps.Count).ToString() }
							});

							// Store the selected object IDs for tracking
							_trackedIds.Clear();
							// All three lists are rebuilt. The combined list serves membership
							// tests and the split lists serve the mixed rebuild.
							_trackedIdsHalf.Clear();
							_trackedIdsClosed.Clear();
							// Every first-prompt object goes into both _trackedIds and the half
							// list.
							foreach (ObjRef objRef in rhinoObjects)
							{
								_trackedIds.Add(objRef.ObjectId);
								_trackedIdsHalf.Add(objRef.ObjectId);
							}
							// Every second-prompt object goes into both _trackedIds and the closed
							// list.
							foreach (ObjRef objRef in closedObjects)
							{
								_trackedIds.Add(objRef.ObjectId);
								_trackedIdsClosed.Add(objRef.ObjectId);
							}

							// Subscribe to RhinoDoc events (unsubscribe first to avoid duplicates)
							RhinoDoc.ReplaceRhinoObject -= RhinoDoc_ReplaceRhinoObject;
							RhinoDoc.ReplaceRhinoObject += RhinoDoc_ReplaceRhinoObject;
							RhinoDoc.DeleteRhinoObject -= RhinoDoc_DeleteRhinoObject;
							RhinoDoc.DeleteRhinoObject += RhinoDoc_DeleteRhinoObject;

							// Update UI to reflect changes
							UpdateUI();
							UpdateDiagnostic();
							UpdateDiagnosticPreview();
							break;
						default:
							RhinoApp.WriteLine("*** SWORDFISH ERROR: from Import Geometries: ImportType case undefined");
							break;
					}

					// True means a selection was made, even if the build reported errors in the
					// labels.
					return true;
				}

				// Reached when the first prompt ends without success. The current hull is left
				// untouched.
				RhinoApp.WriteLine("No object selected");
				return false;
			}

			// RhinoDoc event handlers
			// ---------------------

			void RhinoDoc_DeleteRhinoObject(object sender, RhinoObjectEventArgs e)
			{
				// Deletes of objects that are not tracked, which is most document edits, are
				// ignored here.
				if (!_trackedIds.Contains(e.ObjectId))
					return;

				// Record pending delete; removal will be completed during the idle-based reconcile.
				_pendingDeletes.Add(e.ObjectId);

				// Throttle recalculation and actual list modification to Idle to avoid reentrancy.
				QueueRecalc(() =>
				{
					// Removal waits for Idle. ReconcileAndRefresh then removes only IDs the
					// document no longer finds, so an object that is deleted and then present
					// again stays tracked.
					ReconcileAndRefresh(RhinoDoc.ActiveDoc);
				});
			}

			/// <summary>
			/// Rebuilds the hull when a tracked source object is replaced in the document, for
			/// example after an edit.
			/// </summary>
			void RhinoDoc_ReplaceRhinoObject(object sender, RhinoReplaceObjectEventArgs e)
			{
				// If the replaced object isn't one of our tracked ids, nothing to do
				if (!_trackedIds.Contains(e.ObjectId))
					return;

				// These values are captured by the Idle closure below, so the rebuild uses this
				// event's object even though the event arguments are gone by then.
				var doc = RhinoDoc.ActiveDoc;
				// The event's ObjectId is matched against the tracking lists before any swap.
				var changedOldId = e.ObjectId; // this is now the OLD id
				var newObj = e.NewRhinoObject;

				// UPDATE the actual tracked ID to the new one so future recalcs find the object
				int idx = _trackedIds.IndexOf(changedOldId);
				// The swap happens only when the new object has a non-empty ID that differs from
				// the old one. When the IDs are equal, the lists already point at the right
				// object.
				if (idx >= 0)
				{
					// A null NewRhinoObject gives Guid.Empty, which the check below treats as
					// "keep the old ID".
					Guid newId = newObj?.Id ?? Guid.Empty;
					// The same position is updated in every list that holds the old ID, so all
					// three lists keep matching IDs.
					if (newId != Guid.Empty && newId != changedOldId)
					{
						_trackedIds[idx] = newId;
						
						// Also update in separate tracking lists if applicable
						int idxHalf = _trackedIdsHalf.IndexOf(changedOldId);
						if (idxHalf >= 0)
						{
							_trackedIdsHalf[idxHalf] = newId;
						}
						
						int idxClosed = _trackedIdsClosed.IndexOf(changedOldId);
						if (idxClosed >= 0)
						{
							_trackedIdsClosed[idxClosed] = newId;
						}
					}
				}

				// If this old id was scheduled for deletion, cancel it because it was replaced
				_pendingDeletes.Remove(changedOldId);

				// Throttle actual work to Idle to avoid reentrancy
				QueueRecalc(() =>
				{
					// For the mixed workflow, rebuild using separated ID lists
					if (SFPlugin.MyHull.IsMixedTracking)
					{
						// When the ID was swapped, the lists no longer hold changedOldId, and the
						// new object is found through FindId instead. When the ID was unchanged,
						// newObj's geometry is used for that entry directly.
						var halfBreps = GetUpdatedBrepsFromIds(doc, _trackedIdsHalf, changedOldId, newObj);
						var closedBreps = GetUpdatedBrepsFromIds(doc, _trackedIdsClosed, changedOldId, newObj);
						RunMixedHull(halfBreps, closedBreps);
					}
					else
					{
						// Build up-to-date collections of geometry from current document state.
						if (SFPlugin.MyHull.Source == 0 && SFPlugin.MyHull.IsMixedTracking == false)
						{
							// Non-mixed brep modes rebuild from all tracked IDs, with the replaced
							// object's new geometry put in its place.
							var updatedBreps = GetUpdatedBreps(doc, changedOldId, newObj);
							RunClosingHull(updatedBreps);
						}
						else if (SFPlugin.MyHull.Source == 1 && SFPlugin.MyHull.IsMixedTracking == false)
						{
							var updatedBreps = GetUpdatedBreps(doc, changedOldId, newObj);
							RunFullHull(updatedBreps);
						}
						else if (SFPlugin.MyHull.Source == 2)
						{
							// Mesh mode rebuilds from the same tracked IDs but collects only mesh
							// geometry.
							var updatedMeshes = GetUpdatedMeshes(doc, changedOldId, newObj);
							RunMeshJoin(updatedMeshes);
						}
					}

					// After any rebuild, the open windows, the diagnostic header and the preview
					// are refreshed, in that order, and the views are redrawn.
					UpdateUI();
					UpdateDiagnostic();
					UpdateDiagnosticPreview();
					doc.Views.Redraw();
				});
			}
			// _________________________________________________________________________________________________

			// Resume rebuilding document-driven object

			// Try to apply pending deletes now (objects are already out of the primary RhinoObject list),
			// then see if any tracked ids remain and rebuild the hull. If nothing remains, clear MyHull.
			void ReconcileAndRefresh(RhinoDoc doc)
			{
				// 1) Finalize pending deletes: remove any ids that are no longer present in the document
				if (_pendingDeletes.Count > 0)
				{
					// An ID that the document still finds is kept. Only objects that are really
					// gone leave all three lists.
					foreach (var id in _pendingDeletes)
					{
						if (doc.Objects.FindId(id) != null) continue;
						_trackedIds.Remove(id);
						_trackedIdsHalf.Remove(id);
						_trackedIdsClosed.Remove(id);
					}
					// The set is emptied whether or not its IDs were removed, so each delete is
					// checked only once.
					_pendingDeletes.Clear();
				}

				// 2) If no tracked ids remain, clear hull and return
				if (_trackedIds.Count == 0)
				{
					// With no sources left, the hull is cleared. UpdateDiagnostic then resets the
					// labels to "-" and marks the header red.
					SFPlugin.MyHull = null;
					UpdateDiagnostic();
					UpdateDiagnosticPreview();
					doc.Views.Redraw();
					return;
				}

				// 3) Otherwise rebuild from remaining tracked objects using previous import mode.
				// Build basic breps list for non-mixed workflows
				var updatedBreps = GetUpdatedBreps(doc);

				// updatedBreps above is built from the combined list in every mode, but only the
				// non-mixed brep branches use it.
				if (SFPlugin.MyHull.IsMixedTracking)
				{
					// Rebuild using split id lists
					var halfBreps = GetUpdatedBrepsFromIds(doc, _trackedIdsHalf);
					// Example: if one of two closed solids is deleted, the closed list keeps one
					// ID and the union runs with the closed half hull plus the remaining solid.
					var closedBreps = GetUpdatedBrepsFromIds(doc, _trackedIdsClosed);
					RunMixedHull(halfBreps, closedBreps);
				}
				else if (SFPlugin.MyHull.Source == 0)
				{
					RunClosingHull(updatedBreps);
				}
				else if (SFPlugin.MyHull.Source == 1)
				{
					RunFullHull(updatedBreps);
				}
				else if (SFPlugin.MyHull.Source == 2)
				{
					// Passing Guid.Empty and null makes every tracked mesh be read from the
					// current document.
					RunMeshJoin(GetUpdatedMeshes(doc, Guid.Empty, null));
				}

				// Same refresh sequence as after a replace, so the windows reflect the rebuilt
				// hull.
				UpdateUI();
				UpdateDiagnostic();
				UpdateDiagnosticPreview();
				doc.Views.Redraw();
			}

			// Query the document for the current/updated geometry and return Brep list.
			List<Brep> GetUpdatedBreps(RhinoDoc doc)
			{
				// Reads each tracked object, in tracked order, from the document.
				var updatedBreps = new List<Brep>();
				foreach (var id in _trackedIds)
				{
					// IDs the document cannot find are skipped, so the list can be shorter than
					// _trackedIds.
					var obj = doc.Objects.FindId(id);
					if (obj == null) continue;

					Brep brep = null;
					// Breps are duplicated so that the build routines work on copies rather than
					// the document's geometry. Extrusions are converted to breps, and other
					// geometry types such as meshes give null and are dropped.
					if (obj.Geometry is Brep b)
						brep = b.DuplicateBrep();
					else if (obj.Geometry is Extrusion ex)
						brep = ex.ToBrep();

					// Invalid breps are dropped silently. The joined result therefore reflects
					// only the objects that survive this filter.
					if (brep != null && brep.IsValid)
						updatedBreps.Add(brep);
				}
				return updatedBreps;
			}

			// Overload: When a replace event occurs, use the new object for the changed id (if provided)
			List<Brep> GetUpdatedBreps(RhinoDoc doc, Guid changedOldId, RhinoObject newObj)
			{
				// Same as the single-argument overload, except that the entry for changedOldId
				// takes its geometry from newObj instead of the document.
				var updatedBreps = new List<Brep>();
				foreach (var id in _trackedIds)
				{
					Brep brep = null;
					// This matches only when the replace kept the same ID. After an ID swap the
					// loop no longer sees changedOldId.
					if (id == changedOldId)
					{
						// Use the new object's geometry when available
						if (newObj?.Geometry is Brep b)
							brep = b.DuplicateBrep();
						else if (newObj?.Geometry is Extrusion ex)
							brep = ex.ToBrep();
					}
					else
					{
						// Objects other than the replaced one are read from the current document
						// and skipped when they are missing.
						var obj = doc.Objects.FindId(id);
						if (obj == null) continue;
						if (obj.Geometry is Brep b2)
							brep = b2.DuplicateBrep();
						else if (obj.Geometry is Extrusion ex2)
							brep = ex2.ToBrep();
					}

					if (brep != null && brep.IsValid)
						updatedBreps.Add(brep);
				}
				return updatedBreps;
			}

			// Overload: mesh update helper that honours the replaced object when provided
			List<Mesh> GetUpdatedMeshes(RhinoDoc doc, Guid changedOldId, RhinoObject newObj)
			{
				// The mesh counterpart of the brep readers. Only Mesh geometry is collected, and
				// each mesh is duplicated.
				var updatedMeshes = new List<Mesh>();
				foreach (var id in _trackedIds)
				{
					Mesh m = null;
					// The entry for the replaced object uses the new object's mesh when there is
					// one. Non-mesh geometry gives null and is dropped.
					if (id == changedOldId)
					{
						// Mesh geometry is duplicated here, as the brep readers duplicate breps.
						if (newObj?.Geometry is Mesh mm)
							m = mm.DuplicateMesh();
					}
					else
					{
						var obj = doc.Objects.FindId(id);
						if (obj?.Geometry is Mesh mesh)
							m = mesh.DuplicateMesh();
					}

					if (m != null && m.IsValid)
						updatedMeshes.Add(m);
				}
				return updatedMeshes;
			}
			// _________________________________________________________________________________________________

			// Modal WINDOWS alerts update ______________________________________________________________________
			void UpdateUI()
			{
				// If modal windows are open, update them
				if (SFPlugin.IsDesignGridOpen)
				{
					// The open windows are refreshed only when a hull exists, so the unload path,
					// which clears the hull first, skips them.
					if (SFPlugin.MyHull != null && SFPlugin.DesignGridModal != null)
					{
						// Update design grid
						SFPlugin.DesignGridModal.DrawCurrentState();
					}
				}

				// The hydro window needs both a hull and its window object before it is refreshed.
				if (SFPlugin.IsHydroUIOpen)
				{
					// When the hydro window's type selector is at index 1, the sections are
					// regenerated before the hydrostatics, so that calculation reads sections from
					// the new hull.
					if (SFPlugin.MyHull != null && SFPlugin.HydroModal != null)
					{
						// Check if section button
						if (SFPlugin.HydroModal.typeRadio.SelectedIndex == 1) SFPlugin.MyHull.CreateHydroSections(1, SFPlugin.MySettings.SectionQualityNumber, SFPlugin.DynamicDisplay, resHS, false);
						
						// Update hydrostatics and preview
						SFPlugin.HydroModal.UpdateHydrostatics();
						// The preview is updated after the hydrostatics, so it draws the freshly
						// computed values.
						SFPlugin.HydroModal.UpdateHydroPreview();
					}
				}
			}
			/// <summary>
			/// Merges a burst of document events into one run at the next Idle. While a run is
			/// pending, further actions are dropped, so only the first action queued since the last
			/// run executes.
			/// </summary>
			void QueueRecalc(Action action)
			{
				// For example, a delete followed by a replace before Idle runs only the delete's
				// reconcile.
				if (_recalcQueued)
					return;

				// Set before subscribing, so a request made during the same event burst sees the
				// flag.
				_recalcQueued = true;

				EventHandler handler = null;
				// The handler is stored in a variable so that it can remove itself from
				// RhinoApp.Idle.
				handler = (s, e) =>
				{
					// Unsubscribe immediately to ensure single-run
					RhinoApp.Idle -= handler;

					// Reset flag then run the action (which will call ReconcileAndRefresh etc.)
					_recalcQueued = false;
					// The flag is already reset at this point, so the action itself may queue
					// another run.
					action?.Invoke();
				};

				// RhinoApp.Idle fires when Rhino has no other work, which is after the current
				// document event has finished.
				RhinoApp.Idle += handler;
			}
			// _________________________________________________________________________________________________
			
			// Rebuild tie-up functions ________________________________________________________________________
			List<Brep> GetUpdatedBrepsFromIds(RhinoDoc doc, List<Guid> ids)
			{
				// Reads the given ID list, in order, from the document. Missing objects, non-brep
				// geometry and invalid breps are skipped.
				var updatedBreps = new List<Brep>();
				foreach (var id in ids)
				{
					var obj = doc.Objects.FindId(id);
					if (obj == null) continue;

					Brep brep = null;
					if (obj.Geometry is Brep b)
						brep = b.DuplicateBrep();
					else if (obj.Geometry is Extrusion ex)
						brep = ex.ToBrep();

					if (brep != null && brep.IsValid)
						updatedBreps.Add(brep);
				}
				return updatedBreps;
			}

			/// <summary>
			/// The replace-aware version of the ID-list reader. It matches changedOldId in the
			/// given list, as GetUpdatedBreps does for _trackedIds.
			/// </summary>
			List<Brep> GetUpdatedBrepsFromIds(RhinoDoc doc, List<Guid> ids, Guid changedOldId, RhinoObject newObj)
			{
				// The mixed replace path calls this once for the half list and once for the closed
				// list.
				var updatedBreps = new List<Brep>();
				foreach (var id in ids)
				{
					Brep brep = null;
					if (id == changedOldId)
					{
						// Use the new object's geometry when available
						if (newObj?.Geometry is Brep b)
							brep = b.DuplicateBrep();
						else if (newObj?.Geometry is Extrusion ex)
							brep = ex.ToBrep();
					}
					else
					{
						var obj = doc.Objects.FindId(id);
						if (obj == null) continue;
						if (obj.Geometry is Brep b2)
							brep = b2.DuplicateBrep();
						else if (obj.Geometry is Extrusion ex2)
							brep = ex2.ToBrep();
					}

					if (brep != null && brep.IsValid)
						updatedBreps.Add(brep);
				}
				return updatedBreps;
			}
			// _________________________________________________________________________________________________
			
			// Modality functions ______________________________________________________________________________
			void RunClosingHull(List<Brep> breps)
			{
				// Each call replaces the shared hull with a new one, so a failed rebuild leaves a
				// hull with only the parts that succeeded.
				SFPlugin.MyHull = new SFHull();
				SFPlugin.MyHull.Source = 0;
				SFPlugin.MyHull.IsMixedTracking = false;
				SFPlugin.MyHull.Name = nameBox.Text;
				// Join half hull geometry
				Brep[] joinedBreps = Brep.JoinBreps(breps, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
				// The join must give exactly one valid brep before it becomes HalfHull. For
				// example, three surfaces joining into one polysurface give "✓ Imported!".
				if (joinedBreps != null && joinedBreps.Length == 1 && joinedBreps[0].IsValid)
				{
					resHH.Text = "✓ Imported!";
					resHH.TextColor = SFPlugin.GreenColor;
					SFPlugin.MyHull.HalfHull = joinedBreps[0];

					List<Brep> closedBreps = new List<Brep>();
					string err = "";
					string errLong = "";

					// CloseHull turns the joined half brep into a list of closed breps. A
					// non-empty err means it failed, and errLong holds the text written to the
					// command line.
					SFPlugin.MyHull.CloseHull(joinedBreps[0], out closedBreps, out err, out errLong);

					// Only an empty err string counts as success.
					if (err == "")
					{
						// The solid hull is accepted only when there is exactly one brep and it is
						// solid.
						if (closedBreps.Count == 1 && closedBreps[0].IsSolid) // ALL OK
						{
							SFPlugin.MyHull.Hull = closedBreps[0];
							resFH.Text = "✓ Auto-Generated!";
							resFH.TextColor = SFPlugin.GreenColor;
						}
						else if (closedBreps.Count > 1) // MORE THAN ONE POLYSURFACE
						{
							// With several pieces, the first one is still kept as Hull, but the
							// label shows an error.
							RhinoApp.WriteLine("*** SWORDFISH Closing hull message: Something went wrong. Resulting multiple geometries.");
							SFPlugin.MyHull.Hull = closedBreps[0];
							resFH.Text = "✗ Resulting multiple geometries!";
							resFH.TextColor = Colors.Red;
						}
						else if (closedBreps.Count == 1 && !closedBreps[0].IsSolid) // OPEN BREP
						{
							// An open result is kept as Hull too, and the label shows it in red
							// with a ⚠ mark, so it is counted as a warning.
							RhinoApp.WriteLine("*** SWORDFISH Closing hull message: Something went wrong. Resulting brep is open.");
							SFPlugin.MyHull.Hull = closedBreps[0];
							resFH.Text = "⚠ Not Closed!";
							resFH.TextColor = Colors.Red;
						}
					}
					else // ERROR IN FUNCTION CLOSE HULL
					{
						// When the closing step fails, Hull stays unset and only the solid-hull
						// label reports it.
						RhinoApp.WriteLine(errLong);
						resFH.Text = "✗ Auto-Generation Failed!";
						resFH.TextColor = Colors.Red;
					}
				}
				else
				{
					// Here the join itself failed. Neither HalfHull nor Hull is set, and resHH
					// says why.
					if (joinedBreps == null)
					{
						RhinoApp.WriteLine("*** SWORDFISH ERROR: Joining breps result is null");
						resHH.Text = "✗ Failed!";
						resHH.TextColor = Colors.Red;
					}
					else
					{
						// For example, surfaces that do not share edges within the model tolerance
						// can join into 2 breps, which gives "✗ Resulting multiple geometries!".
						if (joinedBreps.Length > 1)
						{
							RhinoApp.WriteLine("*** SWORDFISH ERROR: Joining breps result contains more than one brep.");
							resHH.Text = "✗ Resulting multiple geometries!";
							resHH.TextColor = Colors.Red;
						}
						else
						{
							RhinoApp.WriteLine("*** SWORDFISH ERROR: Joining breps result gave error for unknown reasons.");
							resHH.Text = "✗ Failed!";
							resHH.TextColor = Colors.Red;
						}
					}
				}
			}
			/// <summary>
			/// Builds the solid hull from closed polysurfaces by boolean union, and sets Hull only
			/// when the union gives a single valid brep.
			/// </summary>
			void RunFullHull(List<Brep> breps)
			{
				// This creates a new hull, as RunClosingHull does. HalfHull is never set in this
				// mode.
				SFPlugin.MyHull = new SFHull();
				SFPlugin.MyHull.Source = 1;
				SFPlugin.MyHull.IsMixedTracking = false;
				SFPlugin.MyHull.Name = nameBox.Text;
				// Join hull geometry
				bool anyOpen = false;
				// The loop stops at the first brep that is not solid.
				foreach (var b in breps) if (!b.IsSolid) { anyOpen = true; break; }

				Brep[] joinedBreps;
				// Open input is joined first, in the hope of closing it. When every input is
				// solid, the join is skipped and the breps go to the union unchanged.
				if (anyOpen)
				{
					joinedBreps = Brep.JoinBreps(breps, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
				}
				else
				{
					// The all-solid path passes the input list through unchanged.
					joinedBreps = breps.ToArray();
				}

				// Warn user if any geometry is still not closed
				if (joinedBreps != null)
				{
					// The warning is written once for each brep that is still open after the join.
					foreach (var nb in joinedBreps)
					{
						if (!nb.IsSolid)
						{
							RhinoApp.WriteLine("*** SWORDFISH WARNING: One or more geometries are not closed. The result may be as not expected.");
						}
					}
				}
				else
				{
					// fallback to original array if join failed
					joinedBreps = breps.ToArray();
				}

				// The union uses the model's absolute tolerance. A null result or more than one
				// output brep is reported as an error below, and Hull is left unset.
				Brep[] unionBreps = Brep.CreateBooleanUnion(joinedBreps, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
				// The union must give exactly one valid brep before the solid check below is made.
				if (unionBreps != null && unionBreps.Length == 1 && unionBreps[0].IsValid)
				{
					// A solid result gives "✓ Ok!". A valid but open result is still stored, with
					// an orange warning.
					if (unionBreps[0].IsValid && unionBreps[0].IsSolid)
					{
						SFPlugin.MyHull.Hull = unionBreps[0];
						resFH.Text = "✓ Ok!";
						resFH.TextColor = SFPlugin.GreenColor;
					}
					else
					{
						if (!unionBreps[0].IsValid)
						{
							RhinoApp.WriteLine("*** SWORDFISH ERROR: Importing Full Hull Brep: Resulting geometry is not valid.");
							resFH.Text = "✗ Not Valid!";
							resFH.TextColor = Colors.Red;
						}
						else
						{
							if (!unionBreps[0].IsSolid)
							{
								// The open union is kept as the hull, and the ⚠ mark makes
								// UpdateDiagnostic count a warning.
								SFPlugin.MyHull.Hull = unionBreps[0];
								RhinoApp.WriteLine("*** SWORDFISH WARNING: Importing Full Hull Brep: Resulting geometry is not closed.");
								resFH.Text = "⚠ Not Closed!";
								resFH.TextColor = Colors.Orange;
							}
						}
					}
				}
				else
				{
					// Each failure leaves Hull unset and puts a ✗ text in resFH, so
					// UpdateDiagnostic counts an error.
					if (unionBreps == null)
					{
						RhinoApp.WriteLine("*** SWORDFISH ERROR: Joining breps result is null");
						resFH.Text = "✗ Resulting brep is null!";
						resFH.TextColor = Colors.Red;
					}
					else
					{
						// For example, a union that returns two separate breps gives "✗ Resulting
						// multiple geometries!".
						if (unionBreps.Length > 1)
						{
							RhinoApp.WriteLine("*** SWORDFISH ERROR: Joining breps result contains more than one brep.");
							resFH.Text = "✗ Resulting multiple geometries!";
							resFH.TextColor = Colors.Red;
						}
						else
						{
							RhinoApp.WriteLine("*** SWORDFISH ERROR: Joining breps result gave error for unknown reasons.");
							resFH.Text = "✗ Failed!";
							resFH.TextColor = Colors.Red;
						}
					}
				}
			}
			/// <summary>
			/// Closes the joined half hull, then unites it with the extra closed breps. Each early
			/// return leaves the rest of the hull unset and keeps the last label text.
			/// </summary>
			void RunMixedHull(List<Brep> halfBreps, List<Brep> closedBreps)
			{
				// Source 1 with IsMixedTracking set is what the rebuild handlers test for.
				SFPlugin.MyHull = new SFHull();
				SFPlugin.MyHull.Source = 1;
				SFPlugin.MyHull.IsMixedTracking = true;
				SFPlugin.MyHull.Name = nameBox.Text;
				// Try to join half breps
				var joinedHalf = Brep.JoinBreps(halfBreps, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
				// A failure at any of these three join checks stops the routine. resFH then keeps
				// whatever text it had before.
				if (joinedHalf == null || joinedHalf.Length == 0)
				{
					RhinoApp.WriteLine("*** SWORDFISH ERROR: Joining half-hull breps result is null");
					resHH.Text = "✗ Failed!";
					resHH.TextColor = Colors.Red;
					return;
				}
				// More than one joined piece is rejected here, whereas RunClosingHull would report
				// the same case on resHH.
				if (joinedHalf.Length > 1)
				{
					RhinoApp.WriteLine("*** SWORDFISH ERROR: Joining half-hull breps result contains more than one brep.");
					resHH.Text = "✗ Resulting multiple geometries!";
					resHH.TextColor = Colors.Red;
					return;
				}
				// A single but invalid joined brep is also rejected.
				if (!joinedHalf[0].IsValid)
				{
					RhinoApp.WriteLine("*** SWORDFISH ERROR: Joining half-hull breps result is not valid.");
					resHH.Text = "✗ Failed!";
					resHH.TextColor = Colors.Red;
					return;
				}

				// Mirror and union ----------------
				resHH.Text = "✓ Imported!";
				resHH.TextColor = SFPlugin.GreenColor;
				// The half hull is stored before closing, so it stays available even when a later
				// step fails.
				SFPlugin.MyHull.HalfHull = joinedHalf[0];

				// These are outputs of CloseHull and are overwritten by the call.
				List<Brep> closedHalfBrep = new List<Brep>();
				string err = "";
				string errLong = "";

				SFPlugin.MyHull.CloseHull(joinedHalf[0], out closedHalfBrep, out err, out errLong);
				// A non-empty err stops the routine, with errLong written to the command line.
				if (err != "")
				{
					RhinoApp.WriteLine(errLong);
					resFH.Text = "✗ Half-hull closing failed!";
					resFH.TextColor = Colors.Red;
					return;
				}
				
				// An empty closing result is treated as a failure too, so that the union gets at
				// least the closed half hull.
				if (closedHalfBrep.Count == 0)
				{
					RhinoApp.WriteLine("*** SWORDFISH ERROR: Closing half-hull produced no geometry.");
					resFH.Text = "✗ Half-hull closing failed!";
					resFH.TextColor = Colors.Red;
					return;
				}
	
				// Merge the closed half hull with provided closed breps and union
				var toUnion = new List<Brep>();
				// The closed half hull goes first, then the breps from the second selection, in
				// selection order.
				toUnion.AddRange(closedHalfBrep);
				toUnion.AddRange(closedBreps);

				// Join if any geometry is open
				bool anyOpen = false;
				// Same rule as RunFullHull: join only when some input is not solid.
				foreach (var b in toUnion) if (!b.IsSolid) { anyOpen = true; break; }

				Brep[] joinedBreps;
				// Open input is joined first. When every brep is solid, the join is skipped.
				if (anyOpen)
				{
					joinedBreps = Brep.JoinBreps(toUnion, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
				}
				else
				{
					// The all-solid path passes the combined list to the union unchanged.
					joinedBreps = toUnion.ToArray();
				}

				// Warn user if any geometry is still not closed
				if (joinedBreps == null)
				{
					// When the join returns null, the unjoined list is used for the union.
					joinedBreps = toUnion.ToArray();
				}
				else
				{
					// One warning line is written for each brep that is still open after the join.
					foreach (var nb in joinedBreps)
					{
						if (!nb.IsSolid)
						{
							RhinoApp.WriteLine("*** SWORDFISH WARNING: One or more geometries are not closed. The result may be as not expected.");
						}
					}
				}

				// Example: a closed half hull plus one keel solid that overlaps it should unite
				// into one solid. If they do not touch, the union can return more than one brep,
				// which is reported as an error.
				Brep[] unionBreps = Brep.CreateBooleanUnion(joinedBreps, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
				// Only a single valid brep reaches the solid check below.
				if (unionBreps != null && unionBreps.Length == 1 && unionBreps[0].IsValid)
				{
					// A solid union becomes Hull with "✓ Ok!".
					if (unionBreps[0].IsSolid)
					{
						SFPlugin.MyHull.Hull = unionBreps[0];
						resFH.Text = "✓ Ok!";
						resFH.TextColor = SFPlugin.GreenColor;
					}
					else
					{
						if (!unionBreps[0].IsValid)
						{
							RhinoApp.WriteLine("*** SWORDFISH ERROR: Importing Mixed Hull Brep: Resulting geometry is not valid.");
							resFH.Text = "✗ Not Valid!";
							resFH.TextColor = Colors.Red;
						}
						else
						{
							// A valid but open union is still stored as the hull, with an orange ⚠
							// warning.
							SFPlugin.MyHull.Hull = unionBreps[0];
							RhinoApp.WriteLine("*** SWORDFISH WARNING: Importing Mixed Hull Brep: Resulting geometry is not closed.");
							resFH.Text = "⚠ Not Closed!";
							resFH.TextColor = Colors.Orange;
						}
					}
				}
				else
				{
					// Null and multi-brep unions leave Hull unset, and resFH reports a ✗ error.
					if (unionBreps == null)
					{
						RhinoApp.WriteLine("*** SWORDFISH ERROR: Boolean union result is null");
						resFH.Text = "✗ Resulting brep is null!";
						resFH.TextColor = Colors.Red;
					}
					else
					{
						if (unionBreps.Length > 1)
						{
							RhinoApp.WriteLine("*** SWORDFISH ERROR: Boolean union result contains more than one brep.");
							resFH.Text = "✗ Resulting multiple geometries!";
							resFH.TextColor = Colors.Red;
						}
						else
						{
							RhinoApp.WriteLine("*** SWORDFISH ERROR: Boolean union result gave error for unknown reasons.");
							resFH.Text = "✗ Failed!";
							resFH.TextColor = Colors.Red;
						}
					}
				}
			}

			void RunMeshJoin(List<Mesh> meshList)
			{
				// The success text is set first and is replaced only when an open mesh is found.
				resMesh.Text = "✓ One joined closed mesh";
				resMesh.TextColor = SFPlugin.GreenColor;
				// anyOpen makes sure the warning text and tooltip are set only once, for the first
				// open mesh.
				var anyOpen = false;
				// Meshes are appended into this single mesh with no boolean operation, so overlaps
				// between inputs stay as they are.
				var joinedMesh = new Mesh();
				// An empty list gives an empty joined mesh with the green success text still
				// shown.
				foreach (var m in meshList)
				{
					// An open mesh is still appended. It only changes the label to an orange ⚠
					// warning.
					if (!m.IsClosed && !anyOpen)
					{
						resMesh.Text = "⚠ Not Closed!";
						resMesh.TextColor = Colors.Orange;
						resMesh.ToolTip = "This could generate open HydroSections";
						anyOpen = true;
					}
					// Every mesh, open or closed, is appended in list order.
					joinedMesh.Append(m);
				}
				// The hull is created after the loop, with only HullMesh set, so the brep parts
				// stay empty in mesh mode.
				SFPlugin.MyHull = new SFHull();
				SFPlugin.MyHull.Source = 2;
				SFPlugin.MyHull.IsMixedTracking = false;
				SFPlugin.MyHull.HullMesh = joinedMesh;
				SFPlugin.MyHull.Name = nameBox.Text;
			}
			// _________________________________________________________________________________________________
			
			// Diagnostics funcitons ___________________________________________________________________________
			void UpdateDiagnostic()
			{
				// Counts ⚠ and ✗ marks over the four result labels to build the header. For
				// example, "✓ Imported!", "⚠ Not Closed!", "-" and "-" give 1 warning and 0
				// errors, so the header turns orange.
				int warnings = 0;
				int errors = 0;
				// Only the first character is compared, so the text after the mark does not
				// matter.
				if (resHH.Text.Substring(0, 1) == "⚠") warnings++;
				if (resFH.Text.Substring(0, 1) == "⚠") warnings++;
				if (resMesh.Text.Substring(0, 1) == "⚠") warnings++;
				if (resHS.Text.Substring(0, 1) == "⚠") warnings++;
				// The ✗ marks are counted separately from the ⚠ marks. The counts decide the
				// header branch below.
				if (resHH.Text.Substring(0, 1) == "✗") errors++;
				if (resFH.Text.Substring(0, 1) == "✗") errors++;
				if (resMesh.Text.Substring(0, 1) == "✗") errors++;
				if (resHS.Text.Substring(0, 1) == "✗") errors++;

				// The null-hull check comes after the counting, so the counts are ignored in this
				// case.
				if (SFPlugin.MyHull == null)
				{
					// The labels are reset to "-" after counting, so the next call counts zero
					// marks until a build writes new text.
					HeaderText.Text = "Diagnostic: SFHull is null";
					HeaderText.TextColor = Colors.Red;
					resHH.Text = "-";
					resFH.Text = "-";
					resMesh.Text = "-";
					resHS.Text = "-";
				}
				else if (warnings == 0 && errors == 0)
				{
					// Shown only when the hull exists and no label starts with ⚠ or ✗.
					HeaderText.Text = "Diagnostic: ✓ SFHull is valid ";
					HeaderText.TextColor = SFPlugin.GreenColor;
				}
				else if (warnings > 0 && errors == 0)
				{
					// Warnings alone turn the header orange.
					HeaderText.Text = $"Diagnostic: ⚠ {warnings} Warnings ";
					HeaderText.TextColor = Colors.Orange;
				}
				else if (warnings == 0 && errors > 0)
				{
					HeaderText.Text = $"Diagnostic: ✗ {errors} Errors ";
					HeaderText.TextColor = Colors.Red;
				}
				else if (warnings > 0 && errors > 0)
				{
					// Any error makes the header red, whether or not there are warnings.
					HeaderText.Text = $"Diagnostic: ⚠ {warnings} Warnings and ✗ {errors} Errors ";
					HeaderText.TextColor = Colors.Red;
				}
			}
			// _________________________________________________________________________________________________
			
			// Sections distance dialog ________________________________________________________________________
			public double? AskSectionsDistance()
			{
				// Asks for a section spacing in a modal dialog. It returns the stepper value on OK
				// and null on Cancel.
				var dlg = new Dialog<double?>();
				dlg.Title = "Sections";
				dlg.Padding = 10;
				dlg.Resizable = false;

				// The stepper allows values from 0 to 1e9 with three decimals, and starts at 1.0.
				var txt = new NumericStepper 
				{ 
					MinValue = 0,
					MaxValue = 1000000000,
					DecimalPlaces = 3,
					Value = 1.0,
					Width = 120
				};

				var ok = new Button { Text = "OK" };
				var cancel = new Button { Text = "Cancel" };

				// OK closes the dialog with the stepper's current value, and Cancel closes it with
				// null.
				ok.Click += (_, __) => dlg.Close(txt.Value);
				cancel.Click += (_, __) => dlg.Close(null);

				// Enter triggers OK, and the abort key triggers Cancel, which returns null.
				dlg.DefaultButton = ok;
				dlg.AbortButton = cancel;

				var layout = new DynamicLayout
				{
					Padding = 10,
					Spacing = new Size(6, 6)
				};

				layout.AddRow(new Label { Text = "Insert sections distance:" }, txt);
				layout.AddRow(null, ok, cancel);

				dlg.Content = layout;

				// ShowModal blocks until the dialog closes and returns the value passed to Close.
				return dlg.ShowModal(RhinoEtoApp.MainWindow);
			}
			// _________________________________________________________________________________________________

			// Implement DRAW PREVIEW and CHANGED_EVENT methods ----------------------------------------------
			public void UpdateDiagnosticPreview()
			{
				// Passes the four checkbox states to the hull display and then redraws. The
				// display's Enabled flag, set by the expander, decides whether anything is drawn.
				SFPlugin._HullDisplay.ComputeGeometries(prevHH.Checked.Value, prevFH.Checked.Value, prevMesh.Checked.Value, prevHS.Checked.Value);
				RhinoDoc.ActiveDoc.Views.Redraw();
			}
			// ---------------------------------------
			// Event handlers must match delegate signature: (object, EventArgs)
			void OnPrevHHChanged(object s, EventArgs e)
			{
				// Does the same as the lambda attached to prevHH in the constructor.
				UpdateDiagnosticPreview();
			}

			/// <summary>
			/// Does the same as the lambda attached to prevFH in the constructor.
			/// </summary>
			void OnPrevFHChanged(object s, EventArgs e)
			{
				UpdateDiagnosticPreview();
			}

			void OnPrevMeshChanged(object s, EventArgs e)
			{
				UpdateDiagnosticPreview();
			}

			/// <summary>
			/// Does the same as the prevHS lambda in the constructor: the sections are regenerated
			/// only when the box becomes checked.
			/// </summary>
			void OnPrevHSChanged(object s, EventArgs e)
			{
				if (SFPlugin.MyHull != null)
				{
					if (prevHS.Checked.Value)
					{
						SFPlugin.MyHull.CreateHydroSections(1, SFPlugin.MySettings.SectionQualityNumber, SFPlugin.DynamicDisplay, resHS, false);
					}
				}
				UpdateDiagnosticPreview();
			}
			
			/// <summary>
			/// Does the same as the expander lambda in the constructor. The preview is recomputed
			/// before the display is enabled.
			/// </summary>
			void OnExpanderChanged	(object s, EventArgs e)
			{
				if (expander.Expanded)
				{
					// Show
					UpdateDiagnosticPreview();
					SFPlugin._HullDisplay.Enabled = true;
					RhinoDoc.ActiveDoc.Views.Redraw();
				}
				else
				{
					// Hide
					SFPlugin._HullDisplay.Enabled = false;
					RhinoDoc.ActiveDoc.Views.Redraw();
				}
			}
			
			/// <summary>
			/// Sets the same tooltip texts as the SelectedIndexChanged lambda in the constructor,
			/// keyed by the same item strings.
			/// </summary>
			void OnImportModeClick(object s, EventArgs e)
			{
				// Update tooltip when selection changes
				if (importMode.SelectedKey == "Half Stb Polysurface")
					importMode.ToolTip = "Select surfaces or polysurfaces of the half starboard of your hull";
				else if (importMode.SelectedKey == "Closed Polysurfaces")
					importMode.ToolTip = "Select closed polysurfaces to create a closed boolean union";
				else if (importMode.SelectedKey == "Mesh")
					importMode.ToolTip = "Select one or more closed meshes to join into one single mesh";
				else if (importMode.SelectedKey == "Half Stb + Closed Polysurfaces")
					importMode.ToolTip = "First select open half-starboard surfaces to mirror and join, then select closed polysurfaces to boolean union together";
			}
			
			/// <summary>
			/// Copies the box text to the current hull. Without a hull it does nothing.
			/// </summary>
			void OnUpdateName(object s, EventArgs e)
			{
				if (SFPlugin.MyHull != null) SFPlugin.MyHull.Name = nameBox.Text;
			}

			/// <summary>
			/// Does the same as the load-case lambda in the constructor, and enables the conduit
			/// after the call returns.
			/// </summary>
			void OnBtnLoadCase(object s, EventArgs e)
			{
				LoadCaseDialog loadCaseModal = new LoadCaseDialog(btnLoadCase);
				var mainWindow = RhinoEtoApp.MainWindowForDocument(RhinoDoc.ActiveDoc);
				loadCaseModal.ShowSemiModal(RhinoDoc.ActiveDoc, mainWindow);

				SFPlugin._LoadCaseConduit.Enabled = true;

			}

			/// <summary>
			/// Does the same as the downflooding lambda in the constructor.
			/// </summary>
			void OnBtnDownFlooding(object s, EventArgs e)
			{
				var modal = new DownfloodingPtsDialog(btnDownflooding);
				var mainWindow = RhinoEtoApp.MainWindowForDocument(RhinoDoc.ActiveDoc);
				modal.ShowSemiModal(RhinoDoc.ActiveDoc, mainWindow);
			}
			// ---------------------------------------
	}
}
