using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Forms;
using Eto.Drawing;
using System.Text;
using Rhino;
using Rhino.Geometry;
using Rhino.UI;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Reflection;

namespace FenreDex.Library
{
	public class LibraryGalleryForm : Form
	{
		private readonly List<FilterItem> _allFilters;
		/// <summary>
		/// Replaced by the filters dialog, grown by add-company, shrunk by remove-filter, and
		/// turned into request fields by BuildModelsRequest.
		/// </summary>
		private readonly List<FilterItem> _activeFilters = new();

		private WebView _web;

		private const string GetModelsUrl =
	 "https://www.model-catalog.example/api/lib-fe/getModels.php";

		/// <summary>
		/// Offset of the first model on the current page; reset to 0 whenever filters, page size or
		/// sort change.
		/// </summary>
		private int _currentSkip = 0;
		private int _currentLimit = 20;
		private string _currentSort = null;
		/// <summary>
		/// False until the page has loaded; RenderAll does nothing before then, and fetch results
		/// are dropped while it is false.
		/// </summary>
		private bool _pageReady;
		private bool _isHandlingWebCommand;
		/// <summary>
		/// Incremented for each fetch; a response is rendered only if no later fetch has started,
		/// e.g. if fetch 3 returns after fetch 4 began, its items are discarded.
		/// </summary>
		private int _fetchSeq;

		public LibraryGalleryForm(List<FilterItem> allFilters)
		{
			_allFilters = allFilters ?? new List<FilterItem>();

			Title = "Library Gallery";
			ClientSize = new Size(1200, 760);
			Padding = 0;
			Resizable = true;
			Owner = RhinoEtoApp.MainWindowForDocument(RhinoDoc.ActiveDoc) ?? RhinoEtoApp.MainWindow;
			Icon = SFPlugin.SFEtoIcon;
			BuildLayout();
			LoadPage();
		}

		private void BuildLayout()
		{
			_web = new WebView();
			_web.DocumentLoading += Web_DocumentLoading;
			_web.DocumentLoaded += Web_DocumentLoaded;

			Content = _web;
		}

		private void LoadPage()
		{
			// Cleared first so no scripts run against the page until DocumentLoaded fires for this
			// load.
			_pageReady = false;

			_web.LoadHtml(BuildHtml(), new Uri("http://localhost/"));
		}

		private void Web_DocumentLoaded(object sender, WebViewLoadedEventArgs e)
		{
			_pageReady = true;
			// First render of chips and models, once the page scripts exist.
			RenderAll();
		}

		private void Web_DocumentLoading(object sender, WebViewLoadingEventArgs e)
		{
			string url = e.Uri?.ToString() ?? "";

			if (!url.StartsWith("app://", StringComparison.OrdinalIgnoreCase))
				return;

			// Cancelled so the WebView never leaves the gallery page.
			e.Cancel = true;

			// While a command is queued or running, further commands are dropped, not queued. For
			// fetches the flag covers only the work before the first await, since HandleAppUrl
			// does not await them; the modal filters dialog keeps it set until it closes.
			if (_isHandlingWebCommand)
				return;

			_isHandlingWebCommand = true;

			// Posted to the UI loop so the handler runs after the navigation event has returned.
			Application.Instance.AsyncInvoke(() =>
			{
				try
				{
					HandleAppUrl(url);
				}
				finally
				{
					_isHandlingWebCommand = false;
				}
			});
		}

		private void HandleAppUrl(string url)
		{
			var uri = new Uri(url);

			if (uri.Host.Equals("open-filters", StringComparison.OrdinalIgnoreCase))
			{
				OpenFiltersDialog();
				return;
			}

			if (uri.Host.Equals("remove-filter", StringComparison.OrdinalIgnoreCase))
			{
				string name = GetQueryValue(uri, "name");
				if (!string.IsNullOrWhiteSpace(name))
					RemoveFilterByName(name);

				return;
			}

			if (uri.Host.Equals("add-company", StringComparison.OrdinalIgnoreCase))
			{
				string name = GetQueryValue(uri, "name");
				string code = GetQueryValue(uri, "code");
				AddCompanyFilter(code, name);
				return;
			}
			if (uri.Host.Equals("search-models", StringComparison.OrdinalIgnoreCase))
			{
				string pageStr = GetQueryValue(uri, "page");
				// A missing or non-numeric page falls back to page 1, offset 0.
				if (!int.TryParse(pageStr, out int page))
					page = 1;

				_currentSkip = (page - 1) * _currentLimit;
				FetchAndRenderModelsAsync(BuildModelsRequest());
				return;
			}

			if (uri.Host.Equals("set-page", StringComparison.OrdinalIgnoreCase))
			{
				string pageStr = GetQueryValue(uri, "page");
				int page = int.TryParse(pageStr, out int p) ? p : 1;

				_currentSkip = (page - 1) * _currentLimit;
				FetchAndRenderModelsAsync(BuildModelsRequest());
				return;
			}

			if (uri.Host.Equals("set-limit", StringComparison.OrdinalIgnoreCase))
			{
				string limitStr = GetQueryValue(uri, "limit");
				// Only a positive number changes the page size, which keeps Limit above zero for
				// the page count; the offset always returns to the first page.
				if (int.TryParse(limitStr, out int limit) && limit > 0)
					_currentLimit = limit;
				_currentSkip = 0;

				FetchAndRenderModelsAsync(BuildModelsRequest());
				return;
			}

			if (uri.Host.Equals("set-sort", StringComparison.OrdinalIgnoreCase))
			{
				_currentSort = GetQueryValue(uri, "sort");
				_currentSkip = 0;


				FetchAndRenderModelsAsync(BuildModelsRequest());
				return;
			}

			if (uri.Host.Equals("download-model", StringComparison.OrdinalIgnoreCase))
			{
				string modelId = GetQueryValue(uri, "modelId");
				string guid = GetQueryValue(uri, "guid");
				string format = GetQueryValue(uri, "format");
				string modelName = GetQueryValue(uri, "modelName");
				DownloadModelAsync(guid, format, modelId, modelName);
				return;
			}
		}

		/// <summary>
		/// Shared by downloads and model fetches across every form instance.
		/// </summary>
		static readonly HttpClient _http = new HttpClient();
		private async Task DownloadModelAsync(string guid, string format, string modelId, string modelName)
		{
			// Both the URL path and the temp file name come from query values supplied by the
			// page.
			string fileUrl = SFPlugin.LibraryBaseUrl + $"/models/{modelId}/{guid}.{format}";
			string tempDir = Path.GetTempPath();
			string tempFile = Path.Combine(tempDir, guid + "." + format);

			try
			{
				// Rejects a name whose full path resolves outside the temp directory, e.g. a guid
				// containing '..' segments; the added trailing separator stops a sibling folder
				// whose name merely begins with the temp path from passing.
				string fullTempDir = Path.TrimEndingDirectorySeparator(Path.GetFullPath(tempDir)) + Path.DirectorySeparatorChar;
				string fullTempFile = Path.GetFullPath(tempFile);
				if (!fullTempFile.StartsWith(fullTempDir, StringComparison.OrdinalIgnoreCase))
					throw new InvalidOperationException("Invalid model file name: " + guid + "." + format);

				using var response = await _http.GetAsync(fileUrl);
				response.EnsureSuccessStatusCode();

				// FileMode.Create overwrites any earlier file with the same name.
				using (var fs = new FileStream(tempFile, FileMode.Create, FileAccess.Write, FileShare.None))
					await response.Content.CopyToAsync(fs);

				// Import as block in the document
				try
				{
					// An import failure is logged, not rethrown, so the temp file is still deleted
					// and the detail view still closed.
					Guid blockId = BlockImportUtil.ImportFileAsBlock(
						RhinoDoc.ActiveDoc, tempFile, modelName, Point3d.Origin);

					if (blockId != Guid.Empty)
					{
						RhinoApp.WriteLine("Model imported as block: " + modelName);
						RhinoDoc.ActiveDoc.Objects.Select(blockId);
						RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ZoomExtentsSelected();
						RhinoDoc.ActiveDoc.Views.Redraw();
					}
					else
					{
						RhinoApp.WriteLine("Failed to import model as block: " + modelName);
					}
				}
				catch (Exception ex)
				{
					RhinoApp.WriteLine("Error importing model: " + ex.Message);
				}

				try
				{
					// A failed delete is ignored and the file stays in the temp folder.
					File.Delete(tempFile);
				}
				catch
				{
				}
				// Runs on the UI thread through Invoke; it is skipped when the download itself
				// fails, leaving the detail view open.
				Application.Instance.Invoke(() =>
				{
					_web.ExecuteScript($"closeModelDetail()");
				});
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, "Error downloading model: " + ex.Message, MessageBoxType.Error);
			}

			await Task.CompletedTask;
		}

		private string GetQueryValue(Uri uri, string key)
		{
			// Pairs are split before unescaping, so an encoded '=' or '&' inside a value survives;
			// a pair without exactly one raw '=' is skipped, the first key match ignoring case
			// wins, and '+' is not turned into a space.
			string query = uri.Query;
			if (string.IsNullOrWhiteSpace(query))
				return null;

			if (query.StartsWith("?"))
				query = query.Substring(1);

			var pairs = query.Split('&');
			foreach (var pair in pairs)
			{
				var kv = pair.Split('=');
				if (kv.Length != 2)
					continue;

				string k = Uri.UnescapeDataString(kv[0]);
				string v = Uri.UnescapeDataString(kv[1]);

				if (string.Equals(k, key, StringComparison.OrdinalIgnoreCase))
					return v;
			}

			return null;
		}
		private void OpenFiltersDialog()
		{
			var dlg = new FiltersDialog(_allFilters, _activeFilters);
			var result = dlg.ShowModal(this);

			// Null means the dialog was cancelled; the active filters stay as they were.
			if (result == null)
				return;

			// The result replaces the whole selection, since the dialog started from the current
			// filters as its preselection.
			_activeFilters.Clear();
			_activeFilters.AddRange(result);

			_currentSkip = 0;

			RenderAll();
		}

		private void AddCompanyFilter(string companyCode, string displayName)
		{
			if (string.IsNullOrWhiteSpace(displayName))
				return;

			// The company code goes into Guid, which is what BuildModelsRequest sends; with a null
			// code the chip appears but nothing is added to the request.
			var item = new FilterItem
			{
				Name = displayName,
				Guid = companyCode,
				Type = "company"
			};

			// Duplicates are judged by Name alone, ignoring case, through SameFilter.
			if (ContainsFilter(item))
				return;

			_activeFilters.Add(item);
			_currentSkip = 0;
			RenderAll();
		}

		private void RemoveFilterByName(string name)
		{
			// Only the first filter with that name is removed.
			var found = _activeFilters.FirstOrDefault(x =>
				string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));

			if (found == null)
				return;

			_activeFilters.Remove(found);
			_currentSkip = 0;
			RenderAll();
		}

		private bool ContainsFilter(FilterItem filter)
		{
			return _activeFilters.Any(x => SameFilter(x, filter));
		}

		private bool SameFilter(FilterItem a, FilterItem b)
		{
			if (a == null || b == null)
				return false;

			return string.Equals(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);
		}

		private void RenderAll()
		{
			if (!_pageReady)
				return;

			RenderChips();
			RenderModels();
		}


		private void RenderChips()
		{
			var sb = new StringBuilder();

			// Sends only names, e.g. window.renderChips([{ name: 'Wood' }]);
			sb.Append("window.renderChips([");
			sb.Append(string.Join(",",
				_activeFilters.Select(f =>
					"{ " +
					"name: " + Js(f.Name) +
					" }")));
			sb.Append("]);");

			_web.ExecuteScript(sb.ToString());
		}

		private void RenderModels()
		{
			FetchAndRenderModelsAsync(BuildModelsRequest());
		}


		private GetModelsRequest BuildModelsRequest()
		{
			// Format filters go to Format and every other type to Metadata, each as its Guid;
			// filters with a null Guid are left out of both.
			var metadata = _activeFilters
	.Where(f => f.Type != "format" && f.Guid != null)
	.Select(f => f.Guid)
	.ToList();

			var format = _activeFilters
				.Where(f => f.Type == "format" && f.Guid != null)
				.Select(f => f.Guid)
				.ToList();

			return new GetModelsRequest
			{
				Metadata = metadata,
				Format = format,
				Sort = _currentSort,
				Skip = _currentSkip,
				Limit = _currentLimit
			};
		}

		private async Task FetchAndRenderModelsAsync(GetModelsRequest request)
		{
			int seq = ++_fetchSeq;
			try
			{
				var json = JsonConvert.SerializeObject(request);
				using var content = new StringContent(json, Encoding.UTF8, "application/json");

				using var response = await _http.PostAsync(GetModelsUrl, content);
				response.EnsureSuccessStatusCode();

				string raw = await response.Content.ReadAsStringAsync();

				// A leading byte-order mark and whitespace are stripped before parsing.
				raw = raw.TrimStart('\uFEFF', ' ', '\t', '\r', '\n');

				var data = JsonConvert.DeserializeObject<GetModelsResponse>(raw);
				// A null body or Success false is handled like a network failure: logged, then an
				// empty gallery.
				if (data == null || !data.Success)
					throw new Exception("getModels: risposta non valida");

				// Only enabled items reach the page.
				var itemsJson = JsonConvert.SerializeObject(data.Items.Where(m => m.Enabled));

				// Ceiling division: 45 models at 20 per page give (45 + 19) / 20 = 3 pages.
				int totalPages = (data.Total + request.Limit - 1) / request.Limit;

				Application.Instance.Invoke(() =>
				{
					if (!_pageReady || seq != _fetchSeq)
						return;
					_web.ExecuteScript("window.renderModels(" + itemsJson + ");");
					_web.ExecuteScript("window.updatePageSelect(" + totalPages + ");");

				});
			}
			catch (Exception ex) {
				RhinoApp.WriteLine("*** SWORDFISH ERROR: Library models could not be loaded: " + ex.Message);
				Application.Instance.Invoke(() =>
				{
					if (_pageReady && seq == _fetchSeq)
						_web.ExecuteScript("window.renderModels([]);");
				});
			}
		}

		private void UpdatePageSelect(int pages)
		{
			_web.ExecuteScript("window.updatePageSelect(" + pages + ");");
		}


		private string Js(string value)
		{
			// Produces a single-quoted script literal: backslashes and quotes are escaped,
			// carriage returns dropped and newlines written as \n, e.g. It's becomes 'It\'s'; null
			// becomes ''.
			if (value == null)
				return "''";

			return "'" +
				value
					.Replace("\\", "\\\\")
					.Replace("'", "\\'")
					.Replace("\r", "")
					.Replace("\n", "\\n") +
				"'";
		}

		private string BuildHtml()
		{
			var asm = System.Reflection.Assembly.GetExecutingAssembly();

			string html = ReadResource(asm,
				"FenreDex.Library.Resources.LibraryGallery.html");

			string css = ReadResource(asm,
				"FenreDex.Library.Resources.LibraryGallery.css");

			string js = ReadResource(asm,
				"FenreDex.Library.Resources.LibraryGallery.js");

			// The {STYLE} and {SCRIPT} placeholders in the HTML are replaced with the stylesheet
			// and script text.
			return html
				.Replace("{STYLE}", css)
				.Replace("{SCRIPT}", js);
		}
		private static string ReadResource(Assembly asm, string name)
		{
			using (var s = asm.GetManifestResourceStream(name))
			{
				// A missing resource makes the form's constructor throw, since BuildHtml runs from
				// LoadPage there.
				if (s == null)
					throw new InvalidOperationException(
						"Embedded resource not found: " + name);

				using (var sr = new StreamReader(s))
					return sr.ReadToEnd();
			}
		}


	}
}
