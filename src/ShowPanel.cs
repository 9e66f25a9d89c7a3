/*
 * A Rhino command whose English name is "Swordfish". Running it shows a warning message box and
 * echoes the same text to the command line. The text depends only on whether the Rhino version is
 * at least 8.19; the .NET runtime is named in the text but never checked.
 */
using System;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.UI;


namespace FenreDex
{

    public class ShowPanel : Rhino.Commands.Command
    {
        public ShowPanel()
        {
            // Each construction overwrites the static Instance, so it holds the most recently
            // created command object.
            Instance = this;
        }
        public static ShowPanel Instance { get; private set; }
        public override string EnglishName => "Swordfish";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            try
            {
                RhinoApp.WriteLine(LoadDialog());
                return Result.Success;
            }
            catch (System.Exception e)
            {
                RhinoApp.WriteLine(e.ToString());
                // The inner exception is printed only when present, after the outer one; the
                // command still reports Failure.
                if (e.InnerException != null) {
                    RhinoApp.WriteLine(e.InnerException.ToString());
                }
                return Result.Failure;
            }
        }


        public string LoadDialog()
        {
            // Rhino version guard (numeric)
            var ver = RhinoApp.Version ?? new Version(0, 0);
            // Checks major and minor version numbers, so 8.18 fails, while 8.19 and 9.0 pass; a
            // null version becomes 0.0 and fails.
            bool rhinoOk = (ver.Major > 8) ||
                        (ver.Major == 8 && ver.Minor >= 19);

            string msg;
            if (!rhinoOk)
            {
                
                msg =
        "Swordfish is compatible only with Rhino 8.19 or newer, and only when Rhino is running on the .NET Core runtime.\n\n" +
        $"Your Rhino version: {ver}\n\n" +
        "Please update Rhino to version 8.19+.\n" +
        "Then make sure Rhino is running on .NET Core:\n" +
        "- Windows: run SetDotNetRuntime → Runtime → NetCore, then restart Rhino.\n" +
        "- macOS: Rhino 8 runs on .NET Core by default.";
                // show dialog
                MessageBox.Show(
                    RhinoEtoApp.MainWindow,
                    msg,
                    ("Swordfish - Compatibility"),
                    MessageBoxButtons.OK,
                    MessageBoxType.Warning,
                    MessageBoxDefaultButton.Default
                    );
            } else
            {
                // This branch only passes the version check, so the runtime reminder is still
                // shown.
                msg =
        "Swordfish requires Rhino to run on the .NET Core runtime.\n\n" +
        "Windows: run SetDotNetRuntime → Runtime → NetCore, then restart Rhino.\n" +
        "macOS: Rhino 8 runs on .NET Core by default.";
                MessageBox.Show(
                    RhinoEtoApp.MainWindow,
                    msg,
                    ("Swordfish - Compatibility"),
                    MessageBoxButtons.OK,
                    MessageBoxType.Warning,
                    MessageBoxDefaultButton.Default
                    );
            }
            // Both branches assign msg, so the caller always gets the text the box displayed.
            return msg;
        }
    }
}
