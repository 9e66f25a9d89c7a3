/*
 * Modal picker that shows the category, company and format filters as three checkbox trees and
 * returns the checked items. The constructor lays out the controls, fills each tree through
 * FilterTreeBuilder with preselected items already checked, then derives SelectedFilters from the
 * checks. Checking or unchecking a box copies that state to every descendant and recomputes the
 * selection. The selection also drives the status text and whether OK is enabled. OK returns a
 * copy of the selection; Cancel returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;

namespace FenreDex.Library
{
	public class FiltersDialog : Dialog<List<FilterItem>>
	{
		private readonly List<FilterItem> _allFilters;
		private readonly List<FilterItem> _preselectedFilters;

		private TreeGridView _gridCategory;
		private TreeGridView _gridCompany;
		private TreeGridView _gridFormat;

		private Label _status;
		private Button _ok;
		private Button _cancel;

		public List<FilterItem> SelectedFilters { get; private set; } = new List<FilterItem>();

		/// <summary>
		/// Set while a check is being cascaded, so edit events arriving during the cascade are
		/// ignored rather than cascading again.
		/// </summary>
		private bool _isUpdatingChecks;

		// DTO per la grid hierarchy.
		private class FilterTreeGridItem : TreeGridItem
		{
			public FilterItem Data { get; }

			/// <summary>
			/// Stored in Values[0], the slot the CheckBoxCell column binds to; a missing or null
			/// slot reads as unchecked.
			/// </summary>
			public bool Checked
			{
				get
				{
					if (Values == null || Values.Length < 1 || Values[0] == null)
						return false;
					return Convert.ToBoolean(Values[0]);
				}
				set
				{
					if (Values == null || Values.Length < 2)
						Values = new object[2];
					Values[0] = value;
				}
			}

			/// <summary>
			/// Stored in Values[1], the slot the TextBoxCell name column shows.
			/// </summary>
			public string DisplayName
			{
				get
				{
					if (Values == null || Values.Length < 2)
						return string.Empty;
					return Values[1]?.ToString() ?? string.Empty;
				}
				set
				{
					if (Values == null || Values.Length < 2)
						Values = new object[2];
					Values[1] = value;
				}
			}

			public FilterTreeGridItem(FilterItem data)
			{
				Data = data;
				// Every item starts unchecked; a null item is listed as "(no name)".
				Values = new object[] { false, data?.Name ?? "(no name)" };
			}
		}

		public FiltersDialog(List<FilterItem> allFilters, List<FilterItem> preselectedFilters = null)
		{
			_allFilters = allFilters ?? new List<FilterItem>();
			_preselectedFilters = preselectedFilters ?? new List<FilterItem>();

			Title = "Select Filters";
			ClientSize = new Size(1000, 600);
			Padding = 10;
			Resizable = true;

			// Order matters: PopulateTrees writes to the grids, OK button and status label that
			// BuildLayout creates, and RefreshSelectedFilters reads the filled trees so that
			// preselected checks enable OK at once.
			BuildLayout();
			PopulateTrees();
			RefreshSelectedFilters();
		}

		private bool IsPreselected(FilterItem item)
		{
			if (item == null)
				return false;

			// Matches on Type plus Guid, falling back to Name when Guid is null, ignoring case;
			// e.g. a preselected format with Guid "ABC" checks a format item whose Guid is "abc".
			return _preselectedFilters.Any(x => x.Type == item.Type
				&& string.Equals(x.Guid ?? x.Name, item.Guid ?? item.Name, StringComparison.OrdinalIgnoreCase));
		}

		private void BuildLayout()
		{
			_status = new Label { Text = "Ready.", TextColor = Colors.Gray };

			_gridCategory = CreateTreeGridView("Category");
			_gridCompany = CreateTreeGridView("Company");
			_gridFormat = CreateTreeGridView("Format");

			var leftBox = new DynamicLayout { Spacing = new Size(5, 5) };
			leftBox.AddRow(new Label { Text = "Category", Font = SystemFonts.Bold() });
			leftBox.AddRow(_gridCategory);

			var middleBox = new DynamicLayout { Spacing = new Size(5, 5) };
			middleBox.AddRow(new Label { Text = "Company", Font = SystemFonts.Bold() });
			middleBox.AddRow(_gridCompany);

			var rightBox = new DynamicLayout { Spacing = new Size(5, 5) };
			rightBox.AddRow(new Label { Text = "Format", Font = SystemFonts.Bold() });
			rightBox.AddRow(_gridFormat);

			var middle = new TableLayout
			{
				Spacing = new Size(10, 10),
				Rows =
				{
					new TableRow(
						new TableCell(leftBox, true),
						new TableCell(middleBox, true),
						new TableCell(rightBox, true)
					)
				}
			};

			// Stays disabled until RefreshSelectedFilters finds at least one checked item.
			_ok = new Button { Text = "OK", Enabled = false };
			_ok.Click += (s, e) =>
			{
				// Recomputed so the result reflects the trees at the moment of the click; the new
				// list keeps Result apart from later refreshes of SelectedFilters.
				RefreshSelectedFilters();
				Result = new List<FilterItem>(SelectedFilters);
				Close();
			};

			_cancel = new Button { Text = "Cancel" };
			_cancel.Click += (s, e) =>
			{
				// Null tells the caller to keep its current filters.
				Result = null;
				Close();
			};

			var bottomBar = new StackLayout
			{
				Orientation = Orientation.Horizontal,
				Spacing = 10,
				Items =
				{
					new StackLayoutItem(_status, expand: true),
					_cancel,
					_ok
				}
			};

			var main = new DynamicLayout { Spacing = new Size(10, 10) };
			main.AddRow(middle);
			main.AddRow(bottomBar);

			Content = main;
		}

		private TreeGridView CreateTreeGridView(string debugName)
		{
			var tv = new TreeGridView
			{
				ShowHeader = false,
				AllowMultipleSelection = true
			};

			// Column 0 binds to Values[0] and column 1 to Values[1], matching FilterTreeGridItem.
			tv.Columns.Add(new GridColumn
			{
				HeaderText = "",
				Editable = true,
				AutoSize = true,
				DataCell = new CheckBoxCell(0)
			});

			tv.Columns.Add(new GridColumn
			{
				HeaderText = "Name",
				AutoSize = true,
				DataCell = new TextBoxCell(1)
			});

			tv.CellEdited += (s, e) =>
			{
				if (_isUpdatingChecks)
					return;

				// Only clicks on the checkbox column cascade; the name column is ignored.
				if (e.Column != 0)
					return;

				if (e.Item is not FilterTreeGridItem item)
					return;

				try
				{
					_isUpdatingChecks = true;

					// The clicked item's new state is pushed to all descendants, so checking a
					// parent checks its whole subtree.
					SetCheckedRecursive(item, item.Checked);
				}
				finally
				{
					_isUpdatingChecks = false;
				}

				RefreshSelectedFilters();
				// Redraws so descendants changed in the data show their new check state.
				tv.Invalidate();
			};

			return tv;
		}

		private void PopulateTrees()
		{
			SelectedFilters = new List<FilterItem>();
			_ok.Enabled = false;

			// With no filters at all, the grids are emptied and OK stays disabled.
			if (_allFilters.Count == 0)
			{
				_status.Text = "No filters loaded.";
				_gridCategory.DataStore = null;
				_gridCompany.DataStore = null;
				_gridFormat.DataStore = null;
				return;
			}

			// Only these three type strings are shown; items of any other type never appear in the
			// dialog.
			var catRoots = FilterTreeBuilder.BuildTree(_allFilters, "category");
			var compRoots = FilterTreeBuilder.BuildTree(_allFilters, "company");
			var fmtRoots = FilterTreeBuilder.BuildTree(_allFilters, "format");

			_gridCategory.DataStore = BuildTreeGridCollection(catRoots);
			_gridCompany.DataStore = BuildTreeGridCollection(compRoots);
			_gridFormat.DataStore = BuildTreeGridCollection(fmtRoots);

			_status.Text = $"Loaded {_allFilters.Count} filters. Check one or more.";
		}

		private TreeGridItemCollection BuildTreeGridCollection(List<FilterNode> roots)
		{
			var coll = new TreeGridItemCollection();
			foreach (var root in roots)
				coll.Add(ToTreeGridItem(root));
			return coll;
		}

		private FilterTreeGridItem ToTreeGridItem(FilterNode node)
		{
			var item = new FilterTreeGridItem(node.Item);

			// Only the item itself is checked here; unlike a user click, a preselected parent does
			// not check its children.
			if (IsPreselected(node.Item))
				item.Checked = true;

			if (node.Children != null && node.Children.Count > 0)
			{
				foreach (var child in node.Children)
					item.Children.Add(ToTreeGridItem(child));
			}
			return item;
		}

		private void SetCheckedRecursive(FilterTreeGridItem item, bool isChecked)
		{
			if (item == null)
				return;

			item.Checked = isChecked;

			if (item.Children == null || item.Children.Count == 0)
				return;

			foreach (var child in item.Children)
			{
				// Children that are not FilterTreeGridItem are skipped along with their subtrees.
				if (child is FilterTreeGridItem childItem)
					SetCheckedRecursive(childItem, isChecked);
			}
		}

		private void RefreshSelectedFilters()
		{
			var tgcCategory = _gridCategory?.DataStore as TreeGridItemCollection;
			var tgcCompany = _gridCompany?.DataStore as TreeGridItemCollection;
			var tgcFormat = _gridFormat?.DataStore as TreeGridItemCollection;

			var checkedItems = new List<FilterItem>();

			CollectCheckedItems(tgcCategory, checkedItems);
			CollectCheckedItems(tgcCompany, checkedItems);
			CollectCheckedItems(tgcFormat, checkedItems);

			// GroupBy on the item itself keeps the first of any repeats under FilterItem's default
			// equality, in tree order: category, then company, then format, each parent before its
			// children.
			SelectedFilters = checkedItems
				.Where(x => x != null)
				.GroupBy(x => x)
				.Select(g => g.First())
				.ToList();

			_ok.Enabled = SelectedFilters.Count > 0;
			_status.Text = SelectedFilters.Count > 0
				? $"Selected {SelectedFilters.Count} filter(s)."
				: "No filters selected.";
		}

		private void CollectCheckedItems(TreeGridItemCollection roots, List<FilterItem> target)
		{
			if (roots == null)
				return;

			foreach (var obj in roots)
			{
				if (obj is FilterTreeGridItem item)
					CollectCheckedItemsRecursive(item, target);
			}
		}

		private void CollectCheckedItemsRecursive(FilterTreeGridItem item, List<FilterItem> target)
		{
			if (item == null)
				return;

			// Items with no Data are never collected, even when checked.
			if (item.Checked && item.Data != null)
				target.Add(item.Data);

			if (item.Children == null || item.Children.Count == 0)
				return;

			foreach (var child in item.Children)
			{
				if (child is FilterTreeGridItem childItem)
					CollectCheckedItemsRecursive(childItem, target);
			}
		}
	}
}
