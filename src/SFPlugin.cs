/*
 * Acts as the Rhino plug-in entry point and keeps the plug-in's shared state in static members:
 * the hull, settings, load cases, display objects, conduits, open-window flags and cached ad
 * lists. Rhino constructs the class first, and the constructor builds every display object and
 * conduit, which OnShutdown later disposes or disables. OnLoad then checks the version, loads
 * icons, requires terms acceptance, picks colours, registers the panel and starts telemetry. It
 * also starts filter and ad loading in the background without waiting, reads saved settings and
 * loads geometry now or when the first document appears. The Update methods rebuild the
 * CustomDisplay overlays from the curve sets of MyHull.
 */
using Eto.Drawing;
using Eto.Forms;
using Newtonsoft.Json;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.PlugIns;
using Rhino.UI;
using FenreDex.Adv;
using static FenreDex.Adv.Adv_Main;
using FenreDex.Design;
using FenreDex.Display;
using FenreDex.Library;
using FenreDex.PanelUI;
using FenreDex.Telemetry;
using FenreDex.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace FenreDex
{
    ///<summary>
    /// <para>Every RhinoCommon .rhp assembly must have one and only one PlugIn-derived
    /// class. DO NOT create instances of this class yourself. It is the
    /// responsibility of Rhino to create an instance of this class.</para>
    ///</summary>
    public class SFPlugin : PlugIn
    {

        public enum StabilityMode { Legacy = 0, New = 1 }

        /// <summary>
        /// Reset to a new empty list by the constructor, so points added before the plug-in is
        /// constructed are dropped.
        /// </summary>
        public static List<DownfloodingPt> DownfloodingPts { get; set; } = new List<DownfloodingPt>();

        public static StabilityMode CurrentStabilityMode { get; set; } = StabilityMode.Legacy;

        // Model units per metre, from the active document's units (the plug-in expects millimetres).
        public static double UnitConversionDouble
        {
            get
            {
                // A null ActiveDoc or any unit other than metres or centimetres falls to the
                // default of 1000. For example, with centimetres a 2.5 m length becomes 2.5 × 100
                // = 250 model units.
                switch (RhinoDoc.ActiveDoc?.ModelUnitSystem)
                {
                    case UnitSystem.Meters: return 1.0;
                    case UnitSystem.Centimeters: return 100.0;
                    default: return 1000.0;
                }
            }
        }

        public static string LibraryBaseUrl { get; } = "https://library-host.example";

        /// <summary>
        /// Re-creates every static collection, display and conduit, so anything assigned to them
        /// before construction is replaced. OnShutdown assumes all of these objects exist.
        /// </summary>
        public SFPlugin()
        {

            // Assigned first so that Instance is available to code that runs during the rest of
            // construction and loading.
            Instance = this;

            MyHull = null;

            MySettings = new SFSettings();

            IsDesignGridOpen = false;
            IsHydroUIOpen = false;

            LoadCases = new List<SFLoadCase>();

            DownfloodingPts = new List<DownfloodingPt>();


            // Conduits built here are switched off again in OnShutdown, one by one.
            _LoadCaseConduit = new LoadCaseConduit(); // new, empty conduit
            _HullDisplay = new SFDisplay();

            _HydroConduit = new HydroHullConduit();
            _BalanceConduit = new HydroHullConduit();
            _StabilityConduit = new HydroHullConduit();
            _StabilityGridConduit = new StabilityGridConduit();

            _WpConduit = new WPConduit();

            // These overlays are created enabled; their contents are filled later by the Update
            // methods.
            DispButtocks = new Rhino.Display.CustomDisplay(true);
            DispSections = new Rhino.Display.CustomDisplay(true);
            DispWaterlines = new Rhino.Display.CustomDisplay(true);
            DispDWL = new CustomDisplay(true);

            // Dynamic preview display (balance/stability on-the-fly)
            DynamicDisplay = new CustomDisplay(true);
            // Disabled in OnShutdown together with the other conduits.
            CurvatureGraph = new CurvatureGraphConduit();


        }

        public static bool IsDesignHullOpen { get; set; } = false;

        public static bool IsLibraryOpen { get; set; } = false;

        public static bool IsDesignGridOpen { get; set; } = false;

        public static bool IsHydroUIOpen { get; set; } = false;

        public static bool IsBalStabOpen { get; set; } = false;

        // Singleton access to the plug-in instance.
        public static SFPlugin Instance { get; private set; }

        // Global hull instance
        public static SFHull MyHull { get; set; } = null;

        /// <summary>
        /// Null until OnLoad fills it from the assembly's informational version.
        /// </summary>
        public static string Version { get; private set; } // static

        public bool IsDialogSettingsOpen { get; set; }

        /// <summary>
        /// Null until a design has been set.
        /// </summary>
        public static SailingHullParameters LastDesignParams { get; set; } = null;

        // Display components
        public static CustomDisplay DispButtocks { get; set; }

        public static CustomDisplay DispSections { get; set; }

        public static CustomDisplay DispWaterlines { get; set; }

        public static CustomDisplay DispDWL { get; set; }

        public static CustomDisplay DynamicDisplay { get; set; }

        public static SFDisplay _HullDisplay { get; set; }

        public static CurvatureGraphConduit CurvatureGraph { get; set; }

        /// <summary>
        /// Starts empty and is never reset by the constructor.
        /// </summary>
        public static List<string> StabilityReport { get; set; } = new List<string>();

        /// <summary>
        /// Assigned a new empty list in the constructor, so it is never null after construction.
        /// </summary>
        public static List<SFLoadCase> LoadCases { get; set; }

        public static SFSettings MySettings { get; set; }

        public static LoadCaseConduit _LoadCaseConduit { get; set; }

        public static HydroHullConduit _HydroConduit { get; set; }

        public static HydroHullConduit _BalanceConduit { get; set; }

        public static HydroHullConduit _StabilityConduit { get; set; }

        public static StabilityGridConduit _StabilityGridConduit { get; set; }

        public static WPConduit _WpConduit { get; set; }


        public static AdvCreditsBanner StabilityBanner { get; set; } = new AdvCreditsBanner();

        public static FiltersStore LibraryFilters { get; private set; } = new FiltersStore();


        public static LibraryGalleryForm LibraryModal { get; set; }

        public static SailingHullDialog DesignHullModal { get; set; }

        public static DesignGridUI DesignGridModal { get; set; }

        public static HydrostaticUI HydroModal { get; set; }

        public static BalStabUI BalStabModal { get; set; }

        public static System.Drawing.Icon SFIcon { get; set; }

        public static Eto.Drawing.Icon SFEtoIcon { get; set; }




        protected override LoadReturnCode OnLoad(ref string errorMessage)
        {
            // Computed before the version check because the check takes this string as its input.
            Version = GetPureSemVer();


            // ==== version check ==================================

            VersionCheckResponse verCheck = VersionChecker.TryGetVersionInfo(Version);
            // A null response means no version information was obtained. Loading then continues
            // unless a fixed cutoff has passed.
            if (verCheck == null)
            {
                DateTime limit = new DateTime(2026, 9, 28);              // ← data limite desejada

                if (DateTime.Now >= limit)
                {
                    RhinoApp.WriteLine("*** Error: 0x000000E3 — SYSTEM_FATAL_ERROR at C:\\SystemRoot\\InvalidPath\\Kernel64.ini missing");
                    errorMessage = "*** SWORDFISH 3D Error: Please download the latest Swordfish version to try to solve this issue";
                    return LoadReturnCode.ErrorShowDialog;
                }
            }
            else
            {
                // servidor respondeu, mas o pedido foi rejeitado (token / versão banida / etc.)
                if (!verCheck.ok)
                {
                    errorMessage = "*** SWORDFISH 3D: This version of the plugin is no longer valid.\nPlease download the latest version.";
                    return LoadReturnCode.ErrorShowDialog;   // bloqueia carregamento
                }

                // se quiser, podes logar se existe update público disponível
                if (verCheck.ok && verCheck.has_newer_public_version &&
                    !string.IsNullOrEmpty(verCheck.latest_public_version))
                {
                    RhinoApp.WriteLine($"*** SWORDFISH 3D: Newer swordfish public version available: {verCheck.latest_public_version}");
                }
            }

            // ================================================================




            string iconResource = "FenreDex.Resources.SF_logo_32.ico";


            // May be null if the resource is missing or cannot be read; the null icon is still
            // passed to RegisterPanel below.
            SFIcon = GetSysIconFromResource(iconResource);

            SFEtoIcon = GetIconFromResource(iconResource);

            // Runs before panel registration, so a refusal leaves no panel, telemetry or
            // background loading set up.
            if (!TermsDialog.EnsureAcceptedOnLoad())
            {
                errorMessage = "You must accept the Terms && Conditions to use Swordfish.";
                return LoadReturnCode.ErrorShowDialog;
            }


            // Overrides the light-theme defaults declared at the end of the class; outside dark
            // mode those defaults stay in place.
            if (Rhino.Runtime.HostUtils.RunningInDarkMode)
            {
                GreenColor = Colors.LawnGreen;
                RedColor = Colors.Red;
                BaseWindowColor = Eto.Drawing.Color.FromGrayscale(0.3f, 1f);
            }



            // Select panel type
            PanelType panelType;
            // On macOS a single system-wide panel is used; elsewhere each document gets its own
            // panel.
            if (Rhino.Runtime.HostUtils.RunningOnOSX)
                panelType = PanelType.System;
            else
                panelType = PanelType.PerDoc;


            // Register the panel
            Panels.RegisterPanel(this, typeof(SFPanel), "Swordfish", SFIcon, panelType);

            // telemetry

            UsageLogManager.Initialize();


            // Not awaited, so OnLoad carries on while the filters load. Exceptions are caught and
            // logged inside LoadFiltersAsync.
            _ = LoadFiltersAsync(); 


            // Not awaited either; the cached ad lists stay null until it finishes, and listeners
            // learn of the result through AdsCacheUpdated.
            _ = PreloadAdsOnStartupAsync();



            // Load settings and, when a document is active, load geometries.
            // If the application starts without an active document (New Document dialog),
            // postpone geometry creation until after the document is opened.
            if (TryLoadSettings(company: "Swordfish", app: "rhino", out var loaded))
            {
                // If the file is missing or cannot be parsed, MySettings keeps the default
                // instance made in the constructor.
                MySettings = loaded;
            }
            if (RhinoDoc.ActiveDoc != null)
            {
                // Geometry needs an active document; without one the work is handed to
                // OnFirstDocumentReady below.
                LoadGeometries();
            }
            else
            {
                // Subscribe to the first document ready event and perform initialization there.
                RhinoDoc.NewDocument += OnFirstDocumentReady;
                // Both events are hooked, and whichever fires first does the work. The handler
                // then unhooks from both, so geometry loads once.
                RhinoDoc.EndOpenDocument += OnFirstDocumentReady;
            }

            RhinoApp.WriteLine("Swordfish plugin loaded successfully.");

            return LoadReturnCode.Success;
        }

        /// <summary>
        /// Raised on the Eto UI thread after the ad preload completes without an exception.
        /// </summary>
        public static event Action AdsCacheUpdated;

        public static List<AdvItem> CachedAdsPanelMain { get; private set; }
        public static List<AdvItem> CachedAdsStability { get; private set; }   // NOVO
        public static List<AdvItem> CachedAdsDesign { get; private set; }

        /// <summary>
        /// Loads the three ad slot lists one after another with one service instance and one
        /// embedded fallback, changing only the context string. Because of ConfigureAwait(false),
        /// the code after each await may run off the UI thread. An exception stops the remaining
        /// loads; lists assigned before it keep their values and the rest stay null.
        /// </summary>
        private async Task PreloadAdsOnStartupAsync()
        {
            try
            {
                var fallback = new EmbeddedAdvFallbackProvider(typeof(SFPlugin).Assembly);
                using (var svc = new AdvService())
                {
                    CachedAdsPanelMain = await svc.LoadSlotsFromApiAsync(
                        apiUrl: "https://www.ads-host.example/api/adv_list.php",
                        timeoutSeconds: 30,
                        fallback: fallback,
                        context: "panel_main"
                    ).ConfigureAwait(false);

                    CachedAdsDesign = await svc.LoadSlotsFromApiAsync(
                        apiUrl: "https://www.ads-host.example/api/adv_list.php",
                        timeoutSeconds: 30,
                        fallback: fallback,
                        context: "form_hullDesign"
                    ).ConfigureAwait(false);

                    // ===== STABILITY (NOVO) =====
                    CachedAdsStability = await svc.LoadSlotsFromApiAsync(
                        apiUrl: "https://www.ads-host.example/api/adv_list.php",
                        timeoutSeconds: 30,
                        fallback: fallback,
                        context: "stability"
                    ).ConfigureAwait(false);
                }

                // Se quiseres, podes rebentar /ver banner imediatamente quando chegar o conteúdo:
                if (CachedAdsStability != null && CachedAdsStability.Count > 0)
                {
                    // The banner is only filled when the list is non-empty; a null or empty result
                    // leaves its current items alone.
                    StabilityBanner.SetItems(CachedAdsStability);
                }

                //  Notificar a UI em thread correta
                Eto.Forms.Application.Instance.AsyncInvoke(() =>
                {
                    AdsCacheUpdated?.Invoke();
                });
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"*** SWORDFISH ERROR: Preload ERROR:\n{ex}");
            }
        }


        /// <summary>
        /// Fetches library filter metadata into the shared LibraryFilters store; any exception is
        /// written to the command line instead of being thrown.
        /// </summary>
        private async Task LoadFiltersAsync()
        {
            try
            {
                await LibraryFilters.GetMetadata();
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Reads settings.json from the user's application data folder, under the company and app
        /// subfolders. For example, with company "Swordfish" and app "rhino" it reads
        /// ApplicationData\Swordfish\rhino\settings.json. It returns false with loaded null when
        /// the file is absent or reading or parsing throws.
        /// </summary>
        public static bool TryLoadSettings(string company, string app, out SFSettings loaded)
        {
            loaded = null;
            var folder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                company, app);
            var path = Path.Combine(folder, "settings.json");

            if (!File.Exists(path)) return false;

            try
            {
                var json = File.ReadAllText(path);
                // A file that deserializes to null, such as one holding only "null", still
                // succeeds with a default SFSettings.
                loaded = JsonConvert.DeserializeObject<SFSettings>(json) ?? new SFSettings();
                // DataOutput is made non-null before EnsureDefaults is called on it.
                loaded.DataOutput ??= new DataOutput();

                loaded.DataOutput.EnsureDefaults();

                return true;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Runs once, for the first new or opened document, and then removes itself from both
        /// events.
        /// </summary>
        private void OnFirstDocumentReady(object? sender, EventArgs e)
        {
            // Now it's safe to create geometries that require an active document.
            LoadGeometries();

            // Unsubscribe to avoid multiple invocations.
            RhinoDoc.NewDocument -= OnFirstDocumentReady;
            RhinoDoc.EndOpenDocument -= OnFirstDocumentReady;
        }

        public void LoadGeometries()
        {
        }

        /// <summary>
        /// The telemetry session ends before the displays are torn down. The CustomDisplay objects
        /// are disposed, while the conduits are only disabled.
        /// </summary>
        protected override void OnShutdown()
        {
            // End Swordfish session and send end-event
            UsageLogManager.EndSession();

            // Dispose display components
            DispButtocks.Dispose();
            DispSections.Dispose();
            DispWaterlines.Dispose();
            DispDWL.Dispose();
            DynamicDisplay.Dispose();

            // Disable conduits
            _HullDisplay.Enabled = false;
            _LoadCaseConduit.Enabled = false;
            _HydroConduit.Enabled = false;
            _BalanceConduit.Enabled = false;
            _StabilityConduit.Enabled = false;
            _StabilityGridConduit.Enabled = false;
            CurvatureGraph.Enabled = false;


            _WpConduit.Enabled = false;

            base.OnShutdown();
        }

        /// <summary>
        /// Clears the overlay and redraws every curve of every section in the single colour given.
        /// MyHull and its Sections must be non-null.
        /// </summary>
        public void UpdateSections(System.Drawing.Color col)
        {
            DispSections.Clear();
            foreach (var section in MyHull.Sections)
            {
                foreach (var crv in section.Curves)
                {
                    DispSections.AddCurve(crv, col);
                }
            }
        }

        /// <summary>
        /// Same rebuild as UpdateSections, applied to the buttock curves.
        /// </summary>
        public void UpdateButtocks(System.Drawing.Color col)
        {
            DispButtocks.Clear();
            foreach (var buttock in MyHull.Buttocks)
            {
                foreach (var crv in buttock.Curves)
                {
                    DispButtocks.AddCurve(crv, col);
                }
            }
        }

        /// <summary>
        /// Same rebuild, applied to the hull's waterline curves.
        /// </summary>
        public void UpdateWaterlines(System.Drawing.Color col)
        {
            DispWaterlines.Clear();
            foreach (var wl in MyHull.Waterlines)
            {
                foreach (var crv in wl.Curves)
                {
                    DispWaterlines.AddCurve(crv, col);
                }
            }
        }

        /// <summary>
        /// Same rebuild, using the DesignDWL curve sets as the source.
        /// </summary>
        public void UpdateDWL(System.Drawing.Color col)
        {
            DispDWL.Clear();
            foreach (var wl in MyHull.DesignDWL)
            {
                foreach (var crv in wl.Curves)
                {
                    DispDWL.AddCurve(crv, col);
                }
            }
        }

        // ============================
        // DYNAMIC PREVIEW (Balance / Stability)
        // ============================
        public void UpdateDynamicPreview(
            CustomDisplay prev,
            Point3d? CB,
            List<Curve> dwlCrvs,
            Point3d? CG,
            Point3d? CG0,
            string CG0label,
            List<Curve> hullCrvs,
            Point3d? CF = null)
        {
            // Returns before Clear, so while the balance and stability window is closed the
            // overlay keeps whatever it last drew.
            if (!(SFPlugin.IsBalStabOpen))
            {
                // avoid drawing when the UI is not open
                return;
            }

            // Marker vectors are 4000 model units long and labels are 500 units high; neither is
            // adjusted for UnitConversionDouble.
            double scale = 4000.0;
            prev.Clear();

            // CB marker + vector (blue)
            if (CB.HasValue)
            {
                prev.AddPoint(CB.Value, System.Drawing.Color.Blue, PointStyle.ActivePoint, 3);
                // The label plane uses the X axis and Z axis, so the text stands in the vertical
                // XZ plane.
                prev.AddText(new Rhino.Display.Text3d("CB", new Plane(CB.Value, Vector3d.XAxis, Vector3d.ZAxis), 500), System.Drawing.Color.Blue);
                // Buoyancy is drawn pointing up from CB, while the CG and CG0 vectors below point
                // down.
                prev.AddVector(CB.Value, Vector3d.ZAxis * scale, System.Drawing.Color.Blue, false);
            }

            // dynamic waterline
            if (dwlCrvs != null && dwlCrvs.Count > 0)
            {
                foreach (var c in dwlCrvs)
                {
                    // Null entries in the curve list are skipped instead of being passed to
                    // AddCurve.
                    if (c != null) prev.AddCurve(c, System.Drawing.Color.Yellow);
                }
            }

            // CENTROID DWL
            if (CF != null)
            {
                // CF has no vector, only a point and a label in the same yellow as the waterline
                // curves.
                prev.AddPoint(CF.Value, System.Drawing.Color.Yellow, PointStyle.ActivePoint, 3);
                prev.AddText(new Rhino.Display.Text3d("CF", new Plane(CF.Value, Vector3d.XAxis, Vector3d.ZAxis), 500), System.Drawing.Color.Yellow);
            }

            // CG marker + vector (red)
            if (CG.HasValue)
            {
                prev.AddPoint(CG.Value, System.Drawing.Color.Red, PointStyle.ActivePoint, 3);
                prev.AddText(new Rhino.Display.Text3d("CG", new Plane(CG.Value, Vector3d.XAxis, Vector3d.ZAxis), 500), System.Drawing.Color.Red);
                prev.AddVector(CG.Value, -Vector3d.ZAxis * scale, System.Drawing.Color.Red, false);
            }

            // reference CG0 (black)
            if (CG0.HasValue)
            {
                prev.AddPoint(CG0.Value, System.Drawing.Color.Black, PointStyle.ActivePoint, 3);
                // The reference label comes from the caller instead of being fixed, unlike CB, CF
                // and CG.
                prev.AddText(new Rhino.Display.Text3d(CG0label, new Plane(CG0.Value, Vector3d.XAxis, Vector3d.ZAxis), 500), System.Drawing.Color.Black);
                prev.AddVector(CG0.Value, -Vector3d.ZAxis * scale, System.Drawing.Color.Black, false);
            }

            // hull outline
            if (hullCrvs != null && hullCrvs.Count > 0)
            {
                foreach (var c in hullCrvs)
                {
                    if (c != null)
                        prev.AddCurve(c, System.Drawing.Color.White);
                }
            }

            // Assumes a document is open; the redraw shows the rebuilt overlay right away.
            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        /// <summary>
        /// Reads an embedded resource into an Eto icon, or logs the missing name and returns null.
        /// </summary>
        private Eto.Drawing.Icon GetIconFromResource(string resourceName)
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();

            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream != null)
                    return new Eto.Drawing.Icon(stream);

                // resource not found → log and return fallback
                Rhino.RhinoApp.WriteLine($"[SF ICON] Resource not found: {resourceName}");
            }
            return null;
        }

        /// <summary>
        /// Same resource as GetIconFromResource but builds a System.Drawing icon; a missing stream
        /// or any exception gives null.
        /// </summary>
        private System.Drawing.Icon? GetSysIconFromResource(string resourceName)
        {
            try
            {
                var assembly = typeof(SFPlugin).Assembly;
                using (Stream s = assembly.GetManifestResourceStream(resourceName))
                {
                    if (s == null) return null;
                    return new System.Drawing.Icon(s);
                }
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"[Swordfish ICON] EXCEPTION creating System.Drawing.Icon:\n{ex}");
                return null;
            }
        }

        /// <summary>
        /// Removes build metadata and then any pre-release tag from the informational version. For
        /// example, "1.4.2-beta+abc" becomes "1.4.2-beta" after the '+' cut and "1.4.2" after the
        /// '-' cut. A missing attribute gives "0.0.0".
        /// </summary>
        private static string GetPureSemVer()
        {
            // Lê o InformationalVersion do .csproj (pode vir sem suffix)
            var info = System.Reflection.Assembly
                               .GetExecutingAssembly()
                               .GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>()?
                               .InformationalVersion ?? "0.0.0";

            int plus = info.IndexOf('+');
            if (plus >= 0)
                info = info.Substring(0, plus);

            int dash = info.IndexOf('-');
            if (dash >= 0)
                info = info.Substring(0, dash);

            return info.Trim();
        }

        // Global colors for UI
        public static Eto.Drawing.Color GreenColor = Colors.DarkGreen;
        /// <summary>
        /// These defaults apply unless OnLoad detects dark mode and replaces them.
        /// </summary>
        public static Eto.Drawing.Color RedColor = Colors.Red;
        public static Eto.Drawing.Color BaseWindowColor = Colors.White;

    }
}
