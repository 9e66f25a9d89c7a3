using Eto.Drawing;
using Eto.Forms;
using Rhino.UI;
using System;
using System.IO;
using System.Reflection;

namespace FenreDex.PanelUI
{
    // Terms & Conditions: shown at the first load of each version (acceptance stored beside settings.json)
    // and from the panel's "Terms && Conditions" button.
    public class TermsDialog : Dialog<bool>
    {
        /// <summary>
        /// Stored in the roaming base folder next to settings.json and holds the JSON string of the
        /// accepted version.
        /// </summary>
        const string AcceptedFile = "terms_accepted.json";

        /// <summary>
        /// Accept is the only button that closes with true. The read-only form offers Close alone
        /// and always returns false.
        /// </summary>
        private TermsDialog(bool readOnly)
        {
            Title = "Swordfish - Terms && Conditions";
            Padding = 10;
            Resizable = true;
            MinimumSize = new Size(500, 400);

            var text = new TextArea { Text = LoadTerms(), ReadOnly = true, Wrap = true };
            var buttons = new StackLayout { Orientation = Orientation.Horizontal, Spacing = 10 };
            if (readOnly)
            {
                var close = new Button { Text = "Close" };
                close.Click += (s, e) => Close(false);
                buttons.Items.Add(close);
                DefaultButton = close;
                AbortButton = close;
            }
            else
            {
                var accept = new Button { Text = "Accept" };
                var decline = new Button { Text = "Decline" };
                accept.Click += (s, e) => Close(true);
                decline.Click += (s, e) => Close(false);
                buttons.Items.Add(accept);
                buttons.Items.Add(decline);
                DefaultButton = accept;
                AbortButton = decline;
            }

            var layout = new DynamicLayout { Spacing = new Size(10, 10) };
            layout.AddRow(text);
            layout.AddRow(buttons);
            Content = layout;
        }

        // True when this version's terms are already accepted; else asks, and stores an acceptance.
        public static bool EnsureAcceptedOnLoad()
        {
            // A null version becomes an empty string, which is then both compared and stored.
            string version = SFPlugin.Version ?? "";
            string path = Path.Combine(RoamingStorage.GetRoamingBase("Swordfish", "rhino"), AcceptedFile);
            // Any read or parse failure counts as not accepted, so the dialog is shown again.
            try
            {
                if (File.Exists(path) && Newtonsoft.Json.JsonConvert.DeserializeObject<string>(File.ReadAllText(path)) == version)
                    return true;
            }
            catch { }

            // Decline or closing the window stores nothing, so the terms are asked for again on
            // the next load.
            if (!new TermsDialog(false).ShowModal(RhinoEtoApp.MainWindow))
                return false;

            RoamingStorage.SaveJson("Swordfish", "rhino", AcceptedFile, version);
            return true;
        }

        // Shows the terms of the given version; readOnly: only a Close button.
        public static bool ShowFromButton(string version, bool readOnly)
        {
            // Replaces the title set in the constructor with one that names the version.
            var dialog = new TermsDialog(readOnly) { Title = $"Swordfish {version} - Terms && Conditions" };
            return dialog.ShowModal(RhinoEtoApp.MainWindow);
        }

        private static string LoadTerms()
        {
            // The name must match the embedded resource exactly. If no resource is found, the
            // dialog shows empty text instead of failing.
            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("FenreDex.Resources.Terms.txt"))
            {
                return s == null ? "" : new StreamReader(s).ReadToEnd();
            }
        }
    }
}
