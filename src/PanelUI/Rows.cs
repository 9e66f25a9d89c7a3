/*
 * Defines a mass item record, made of a name, a weight, three center-of-gravity coordinates and a
 * show flag, plus a modal dialog that creates or edits one. The dialog copies the record into a
 * text box and four numeric steppers. OK checks the name, writes the values back into the same
 * record and closes with true, while Cancel closes with false and writes nothing. When an existing
 * record is passed, the caller's instance itself is changed.
 */
using Eto.Forms;
using System;

namespace FenreDex.PanelUI
{

    public class Record
    {
        public string Name { get; set; }
        public double Weight { get; set; }
        public double CGX { get; set; }
        public double CGY { get; set; }
        public double CGZ { get; set; }

        /// <summary>
        /// New records start hidden.
        /// </summary>
        public bool Show { get; set; } = false;

        public Record() {}
    }

    // Dialog per inserimento/modifica singola riga
    public class EditRecordDialog : Eto.Forms.Dialog<bool>
    {
        private readonly Eto.Forms.TextBox tbName;
        private readonly Eto.Forms.NumericStepper nsWeight, nsX, nsY, nsZ;

        /// <summary>
        /// Never null: it is either the caller's record or a new one, and its fields change only
        /// when OK succeeds.
        /// </summary>
        public Record ResultRow { get; private set; }

        public EditRecordDialog(Record existing = null)
        {
            Title = existing == null ? "Add Row" : "Edit Row";
            MinimumSize = new Eto.Drawing.Size(600, 350);
            Padding = 12;
            Owner = Rhino.UI.RhinoEtoApp.MainWindowForDocument(Rhino.RhinoDoc.ActiveDoc) ?? Rhino.UI.RhinoEtoApp.MainWindow;

            // Usa il record esistente (modificato in place) oppure ne crea uno nuovo
            ResultRow = existing ?? new Record();

            tbName = new Eto.Forms.TextBox { Text = ResultRow.Name ?? "" };
            // Each stepper accepts values from -1e9 to 1e9 with three decimal places.
            nsWeight = new Eto.Forms.NumericStepper { MinValue = -1e9, MaxValue = 1e9, DecimalPlaces = 3, Value = ResultRow.Weight, Width = 140 };
            nsX = new Eto.Forms.NumericStepper { MinValue = -1e9, MaxValue = 1e9, DecimalPlaces = 3, Value = ResultRow.CGX, Width = 140 };
            nsY = new Eto.Forms.NumericStepper { MinValue = -1e9, MaxValue = 1e9, DecimalPlaces = 3, Value = ResultRow.CGY, Width = 140 };
            nsZ = new Eto.Forms.NumericStepper { MinValue = -1e9, MaxValue = 1e9, DecimalPlaces = 3, Value = ResultRow.CGZ, Width = 140 };

            // Senza DocumentPanel: layout "Eto" semplice
            var root = new Eto.Forms.DynamicLayout { Spacing = new Eto.Drawing.Size(6, 6), Padding = new Eto.Drawing.Padding(6) };
            root.AddRow(new Eto.Forms.Label { Text = "Name" }, tbName);
            root.AddRow(new Eto.Forms.Label { Text = "Weight [Kg]" }, nsWeight);
            root.AddRow(new Eto.Forms.Label { Text = "CG.X" }, nsX);
            root.AddRow(new Eto.Forms.Label { Text = "CG.Y" }, nsY);
            root.AddRow(new Eto.Forms.Label { Text = "CG.Z" }, nsZ);
            root.Add(null);

            // Pulsanti
            var ok = new Eto.Forms.Button { Text = "OK" };
            var cancel = new Eto.Forms.Button { Text = "Cancel" };

            this.DefaultButton = ok;
            // Escape hits Cancel, so the dialog returns false.
            this.AbortButton = cancel;

            ok.Click += (s, e) =>
            {
                // A blank or whitespace-only name keeps the dialog open and leaves the record
                // unchanged.
                if (string.IsNullOrWhiteSpace(tbName.Text))
                {
                    Eto.Forms.MessageBox.Show(this, "Name is required.", Eto.Forms.MessageBoxType.Warning);
                    return;
                }
                // The name is stored trimmed, and the numbers are read from the steppers.
                ResultRow.Name = tbName.Text.Trim();
                ResultRow.Weight = nsWeight.Value;
                ResultRow.CGX = nsX.Value;
                ResultRow.CGY = nsY.Value;
                ResultRow.CGZ = nsZ.Value;
                Close(true);
            };

            cancel.Click += (s, e) => Close(false);

            // The leading null item takes up the free space, pushing OK and Cancel to the right.
            var buttons = new Eto.Forms.StackLayout
            {
                Orientation = Eto.Forms.Orientation.Horizontal,
                Spacing = 8,
                Items = { null, ok, cancel }
            };

            // Layout finale
            Content = new Eto.Forms.StackLayout
            {
                Items = { root, buttons }
            };
        }
    }
}
