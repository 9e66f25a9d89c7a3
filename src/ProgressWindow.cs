/*
 * Shows a fixed-size progress dialog owned by Rhino's main window, with an optional image, a count
 * label and a progress bar. When an ad item is supplied, its image is shown, and building the
 * window logs one impression. Each press on that image opens the ad's URL and logs a click.
 * Increment sends each update to the UI thread through AsyncInvoke, clamps the value into the
 * range and redraws the active view.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.UI;
using FenreDex.Adv;
using FenreDex.Telemetry;
using static FenreDex.Adv.Adv_Main;

public class ProgressWindow : Form
{
    private int _min;
    private int _max;
    private readonly ProgressBar _bar;
    private readonly Label _label;
    private readonly string _baseText;
    private readonly ImageView _image;
    private readonly AdvItem _ad;

    public ProgressWindow(int min, int max, string title, string label, string resourceId = null, AdvItem ad = null)
    {
        this.UseRhinoStyle();

        _min = min;
        _max = max;
        _baseText = label;
        _ad = ad;
        Title = title;
        ClientSize = new Size(550, 400);
        ShowInTaskbar = false;
        Resizable = false;
        Maximizable = false;
        Minimizable = false;
        // Falls back to the application main window when the active document has no window of its
        // own.
        Owner = RhinoEtoApp.MainWindowForDocument(RhinoDoc.ActiveDoc) ?? RhinoEtoApp.MainWindow;

        // image comes from the ad, from a resource, or is absent
        Image img = null;
        if (_ad != null && _ad.Image != null) img = _ad.Image;
        else if (!string.IsNullOrEmpty(resourceId)) img = Bitmap.FromResource(resourceId);

        _image = new ImageView { Image = img };
        // Only an image backed by an ad is clickable. Impressions and clicks are logged only when
        // the ad carries a non-blank Guid.
        if (_ad != null)
        {
            _image.Cursor = Cursors.Pointer;
            _image.ToolTip = _ad.Tooltip;
            _image.MouseDown += (s, e) =>
            {
                // open URL (safe)
                OpenUrlSafe(_ad.Url);
                // log click
                if (!string.IsNullOrWhiteSpace(_ad.Guid))
                    UsageLogManager.AddClick(_ad.Guid);
            };

            // log impression
            if (!string.IsNullOrWhiteSpace(_ad.Guid))
                UsageLogManager.AddImpression(_ad.Guid);
        }

        _bar = new ProgressBar { MinValue = min, MaxValue = max, Value = min };
        // The label is joined straight onto the count, so it should carry its own separator. For
        // example, "Hulls: " gives "Hulls: 0 / 10".
        _label = new Label { Text = $"{label}{min} / {max}" };

        var layout = new DynamicLayout { Padding = 20, Spacing = new Size(10, 8) };

        // centered image row
        layout.AddRow(new StackLayout
        {
            HorizontalContentAlignment = HorizontalAlignment.Center,
            Items = { _image }
        });

        layout.AddRow(_label);
        layout.AddRow(_bar);

        layout.AddRow(new Control[] { new Label { Text = "Press Esc button to stop the analysis...", Font = new Font("Times New Roman", 10, FontStyle.Italic) } });

        // A null entry adds flexible empty space, which keeps the rows above packed at the top.
        layout.Add(null);

        Content = layout;

        // Make sure this dialog belongs to Rhino
        Owner = RhinoEtoApp.MainWindow;
        ShowInTaskbar = false;
    }

    // Custom image from code
    public ProgressWindow(int min, int max, string title, string label, Image image)
        : this(min, max, title, label, null, null)
    {
        // The chained constructor has already built _image with no ad and no resource, so its
        // image is null until this line replaces it.
        _image.Image = image;
    }

    public void Increment(int step)
    {
        Application.Instance.AsyncInvoke(() =>
        {
            // The bar's current value is read inside the UI callback, so each queued step builds
            // on the previous one. With max 100, a value of 98 and a step of 5 gives 100.
            int value = Math.Min(Math.Max(_bar.Value + step, _min), _max);
            _bar.Value = value;
            _label.Text = $"{_baseText}{value} / {_max}";
            RhinoDoc.ActiveDoc?.Views.Redraw();
        });
    }
}
