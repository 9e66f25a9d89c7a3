/*
 * Produces the HTML page for a Plotly chart from a GraphConfig and an array of heel angles. Build
 * loads the embedded chart.html template and fills in the Plotly script URI and a script made by
 * BuildJs, which fills the embedded chart.js template with JavaScript literals for the Y1 series,
 * an optional Y2 series and axis, an optional GM_t reference trace, leader-line labels for GZ
 * maximum, GM_t and RM maximum, and vertical lines with rotated captions for downflooding markers
 * and the AVS angle. Numbers are formatted with the invariant culture so the script does not
 * change with the user's locale. BuildError is a separate path returning a self-contained error
 * page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using Eto.Drawing;

namespace FenreDex.GraphEditor
{
    internal static class PlotlyHtmlBuilder
    {
        public static string Build(GraphConfig config, double[] heelAngles, Uri plotlyUri)
        {
            if (config == null) throw new ArgumentNullException(nameof(config));
            // An empty angle array is rejected because heel angles supply the x values of the
            // traces built here.
            if (heelAngles == null || heelAngles.Length == 0) throw new ArgumentException(nameof(heelAngles));
            if (plotlyUri == null) throw new ArgumentNullException(nameof(plotlyUri));

            // Y2 is drawn only when it exists and has a non-empty metric key.
            bool hasY2 = config.Y2 != null
                         && !string.IsNullOrEmpty(config.Y2.MetricKey);

            string jsSrc = BuildJs(config, heelAngles, hasY2);
            // Placeholders are filled by plain string substitution; a placeholder absent from the
            // template is left as is without error, and one appearing twice is filled at both
            // places.
            return LoadTemplate("chart.html")
                .Replace("{{PLOTLY_SRC}}", plotlyUri.AbsoluteUri)
                .Replace("{{CHART_SCRIPT}}", jsSrc);
        }

        /// <summary>
        /// Builds its page without the templates, so it does not depend on any embedded resource;
        /// title and details are HTML-encoded and null details show as empty.
        /// </summary>
        public static string BuildError(string title, string details)
        {
            return $@"<!DOCTYPE html>
<html>
<head><meta charset=""utf-8""/>
<style>body{{font-family:sans-serif;padding:20px;}}.box{{border:1px solid #c00;background:#fff0f0;padding:12px;}}</style>
</head>
<body>
<div class=""box"">
<h3>{WebUtility.HtmlEncode(title)}</h3>
<pre>{WebUtility.HtmlEncode(details ?? "")}</pre>
</div>
</body></html>";
        }

        static string BuildJs(GraphConfig config, double[] heelAngles, bool hasY2)
        {
            // Returns max minus min over the finite values, or 0 when the array is null, empty or
            // has none; it scales the spacing of label lanes.
            double getSeriesSpan(double[] values)
            {
                if (values == null || values.Length == 0)
                    return 0;

                bool found = false;
                double min = 0;
                double max = 0;

                for (int i = 0; i < values.Length; i++)
                {
                    double v = values[i];
                    if (double.IsNaN(v) || double.IsInfinity(v))
                        continue;
                    if (!found)
                    {
                        min = v;
                        max = v;
                        found = true;
                        continue;
                    }
                    if (v < min) min = v;
                    if (v > max) max = v;
                }

                return found ? Math.Abs(max - min) : 0;
            }

            // Each label kind gets its own lane so GZ, GM_t and RM labels on the same axis stack
            // at different heights; unknown ids share lane 0 with GZ.
            int getLabelLane(string labelId)
            {
                switch (labelId)
                {
                    case "gz":
                        return 0;
                    case "gm":
                        return 1;
                    case "rm":
                        return 2;
                    default:
                        return 0;
                }
            }

            double getAxisLabelStep(string axis)
            {
                double span = 0;
                if (string.Equals(axis, "y2", StringComparison.OrdinalIgnoreCase))
                    span = getSeriesSpan(config?.Y2?.Data);
                else
                    span = getSeriesSpan(config?.Y1?.Data);

                // The span is taken from the Y1 or Y2 series of the named axis, not from the
                // labelled series, and the step is 8% of it with a floor of 1.5. Example: Y1 data
                // from 0 to 500 gives a step of 40.
                return Math.Max(span * 0.08, 1.5);
            }

            double applyLabelLaneOffset(double yBase, string axis, string labelId)
            {
                double step = getAxisLabelStep(axis);
                int lane = getLabelLane(labelId);
                // Example: with step 40, an RM label (lane 2) moves up 80 while a GZ label (lane
                // 0) keeps its base height.
                return yBase + (lane * step);
            }

            SeriesConfig y1Series = config.Y1;
            string y1Label = GetMetricDisplayName(y1Series);
            string y2Trace = "";
            string y2AxisDef = "";
            string allTraces = "traceY1";
            // The right margin stays 20 without a second axis and widens to 80 when yaxis2 is
            // drawn on the right.
            string marginR = "20";
            string gmGzLabelTrace = "";
            string gzMaxLabelTrace = "";
            string rmMaxLabelTrace = "";

            // Y2 series (optional)
            string gzGmtReferenceTrace = "";
            // Records the axis of the GZ max label so the GM_t label can move aside when it shares
            // that axis; stays null when no GZ label is built.
            string? gzMaxAxis = null;
            if (hasY2)
            {
                SeriesConfig y2Series = config.Y2;
                string y2Label = GetMetricDisplayName(y2Series);
                string y2Color = JsColor(y2Series.LineColor);
                // Each trace is emitted as a JavaScript const, and its name then goes into
                // allTraces, which fills {{ALL_TRACES}}, so that list names only consts declared
                // in this output.
                y2Trace = $@"const traceY2 = {{
      x:    heelAngles,
      y:    {ToJsArray(y2Series.Data)},
      mode: {JsMode(y2Series.Style)},
      name: {JsString(y2Label)},
      legendgroup: 'y2',
      yaxis: 'y2',
      line: {{ color: {y2Color}, width: 2, dash: {JsDash(y2Series.Style)} }}
    }};";
                y2AxisDef = $@"yaxis2: {{
            title: {{ text: {JsString(y2Label)}, standoff: 6 }},
            overlaying: 'y',
            side: 'right',
            automargin: true,
            showgrid: false
          }},";
                allTraces = "traceY1, traceY2";
                marginR = "80";
            }

            if (config?.GmTReference != null && config.GmTReference.Data != null)
            {
                SeriesConfig reference = config.GmTReference;
                // Any GmTReferenceAxis other than "y2" (case-insensitive), null included, places
                // the reference on the primary axis.
                string refAxis = string.Equals(config.GmTReferenceAxis, "y2", StringComparison.OrdinalIgnoreCase) ? "y2" : "y";
                string refLegendGroup = refAxis == "y2" ? "y2" : "y1";
                string refColor = JsColor(reference.LineColor);
                string refLabel = GetMetricDisplayName(reference);
                gzGmtReferenceTrace = $@"const traceGmTReference = {{
      x:    heelAngles,
      y:    {ToJsArray(reference.Data)},
      mode: {JsMode(reference.Style)},
      name: {JsString(refLabel)},
      legendgroup: '{refLegendGroup}',
      yaxis: '{refAxis}',
      line: {{ color: {refColor}, width: 2, dash: {JsDash(reference.Style)} }}
    }};";
                allTraces += ", traceGmTReference";
            }
            // The GZ max label is built only when Y1 or Y2 carries the "gz" metric and its data
            // has a finite value; Y1 wins when both carry it.
            if (TryGetMetricSeries(config, "gz", out SeriesConfig gzSeries, out string gzAxis, out string gzLegendGroup)
                && TryFindMax(heelAngles, gzSeries.Data, out double gzXMax, out double gzYMax))
            {
                // The label sits above the peak by 8% of its absolute value, at least 0.8.
                // Example: a 400 mm peak gives 32, so with lane 0 the label is at 432.
                double stackStep = Math.Max(Math.Abs(gzYMax) * 0.08, 0.8);
                double labelY = applyLabelLaneOffset(gzYMax + stackStep, gzAxis, "gz");
                gzMaxAxis = gzAxis;
                gzMaxLabelTrace = BuildMetricMaxLabelTrace(
                    traceName: "traceGzMaxLabel",
                    x: gzXMax, yLabel: labelY, yPoint: gzYMax,
                    text: string.Format(CultureInfo.InvariantCulture, "GZ Max = {0:0} mm @ {1:0.#}°", gzYMax, gzXMax),
                    axis: gzAxis, legendGroup: gzLegendGroup, color: gzSeries.LineColor,
                    xMax: heelAngles != null && heelAngles.Length > 0 ? heelAngles[heelAngles.Length - 1] : 180);
                allTraces += ", traceGzMaxLabel";
            }

            SeriesConfig gmSeries;
            string gmAxis;
            string gmLegendGroup;
            // The GM_t label follows the reference trace when one is configured, otherwise a Y1 or
            // Y2 series keyed "gmt"; when neither exists gmSeries is null and no label is made.
            if (config?.GmTReference != null && config.GmTReference.Data != null)
            {
                gmSeries = config.GmTReference;
                gmAxis = string.Equals(config.GmTReferenceAxis, "y2", StringComparison.OrdinalIgnoreCase) ? "y2" : "y";
                gmLegendGroup = gmAxis == "y2" ? "y2" : "y1";
            }
            else
            {
                TryGetMetricSeries(config, "gmt", out gmSeries, out gmAxis, out gmLegendGroup);
            }
            if (gmSeries != null)
            {
                double xMax = heelAngles != null && heelAngles.Length > 0
                    ? heelAngles[heelAngles.Length - 1]
                    : 180;
                // When the GM_t and GZ max labels share an axis, the GM_t text moves to the top
                // left and 2° further left, the opposite side from the default top right.
                bool gmUsesSameAxisAsGzMax = !string.IsNullOrEmpty(gzMaxAxis)
                    && string.Equals(gmAxis, gzMaxAxis, StringComparison.OrdinalIgnoreCase);
                string gmLabelPos = gmUsesSameAxisAsGzMax ? "top left" : "top right";
                double gmLabelX = gmUsesSameAxisAsGzMax ? -2 : 0;
                // The label is anchored at the last finite point of the series, not at its
                // maximum.
                if (TryFindLastValidPoint(heelAngles, gmSeries.Data, out double gmX, out double gmY))
                {
                    // The lift is 5% of that value with a 0.5 minimum, then one lane step for lane
                    // 1.
                    double stackStep = Math.Max(Math.Abs(gmY) * 0.05, 0.5);
                    double labelY = applyLabelLaneOffset(gmY + stackStep, gmAxis, "gm");
                    double gmInitialY = double.NaN;
                    // The displayed initial GM_t is read from
                    // SFPlugin.BalStabModal.StabComputedHull.Stability[0], not from the series;
                    // the series only decides whether it is read, needing a non-NaN value at index
                    // 1, and otherwise the text shows 0 mm.
                    if (gmSeries.Data != null && gmSeries.Data.Length > 1 && !double.IsNaN(gmSeries.Data[1]))
                    {
                        gmInitialY=SFPlugin.BalStabModal.StabComputedHull.Stability[0].GM_t;
                    }

                    gmGzLabelTrace = BuildMetricMaxLabelTrace(
                        traceName: "traceGmTLabel",
                        x: gmX, yLabel: labelY, yPoint: gmY,
                        text: string.Format(CultureInfo.InvariantCulture, "GM_t initial = {0:0} mm", double.IsNaN(gmInitialY) ? 0 : gmInitialY),
                        axis: gmAxis, legendGroup: gmLegendGroup, color: gmSeries.LineColor,
                        xMax: xMax,
                        forcedTextPosition: gmLabelPos,
                        labelXExtra: gmLabelX);
                    allTraces += ", traceGmTLabel";
                }
            }

            if (TryGetMetricSeries(config, "rm", out SeriesConfig rmSeries, out string rmAxis, out string rmLegendGroup)
                && TryFindMax(heelAngles, rmSeries.Data, out double rmXMax, out double rmYMax))
            {
                // RM uses a larger lift, 24% of the peak with a minimum of 2, plus two lane steps.
                // Example: a 1000 kg*m peak lifts by 240 before the lane offset; the text is asked
                // at the bottom right and shifted 1.5 further along x.
                double stackStep = Math.Max(Math.Abs(rmYMax) * 0.24, 2.0);
                double labelY = applyLabelLaneOffset(rmYMax + stackStep, rmAxis, "rm");
                rmMaxLabelTrace = BuildMetricMaxLabelTrace(
                    traceName: "traceRmMaxLabel",
                    x: rmXMax, yLabel: labelY, yPoint: rmYMax,
                    text: string.Format(CultureInfo.InvariantCulture, "RM Max = {0:0} kg*m @ {1:0.#}°", rmYMax, rmXMax),
                    axis: rmAxis, legendGroup: rmLegendGroup, color: rmSeries.LineColor,
                    xMax: heelAngles != null && heelAngles.Length > 0 ? heelAngles[heelAngles.Length - 1] : 180,
                    forcedTextPosition: "bottom right",
                    labelXExtra: 1.5);
                allTraces += ", traceRmMaxLabel";
            }

            // Shapes and annotations come from the same markers and AVS angle, in the same order.
            string dfShapes = BuildDfShapes(config.DownfloodingMarkers, config.AvsAngle, config.AvsColor);
            string dfAnno = BuildDfAnnotations(config.DownfloodingMarkers, config.AvsAngle, config.AvsColor);

            // Y1 falls back to an empty array, a solid line and DodgerBlue when config.Y1 is null.
            return LoadTemplate("chart.js")
                .Replace("{{HEEL_ANGLES}}", ToJsArray(heelAngles))
                .Replace("{{Y1_DATA}}", ToJsArray(y1Series?.Data))
                .Replace("{{Y1_MODE}}", JsMode(y1Series?.Style ?? LineStyle.Line))
                .Replace("{{Y1_LABEL}}", JsString(y1Label))
                .Replace("{{Y1_COLOR}}", JsColor(y1Series?.LineColor ?? Colors.DodgerBlue))
                .Replace("{{Y1_DASH}}", JsDash(y1Series?.Style ?? LineStyle.Line))
                .Replace("{{Y1_AXIS_TITLE}}", JsString(y1Label))
                .Replace("{{Y2_TRACE}}", y2Trace)
                .Replace("{{Y2_AXIS_DEF}}", y2AxisDef)
                .Replace("{{ALL_TRACES}}", allTraces)
                .Replace("{{CHART_TITLE}}", JsString(config.Title ?? ""))
                .Replace("{{MARGIN_R}}", marginR)
                .Replace("{{DF_SHAPES}}", dfShapes)
                .Replace("{{ALL_ANNOTATIONS}}", dfAnno)
                .Replace("{{GZ_GMT_REFERENCE_TRACE}}", gzGmtReferenceTrace)
                .Replace("{{GZ_GMT_LABEL_TRACE}}", gmGzLabelTrace)
                .Replace("{{GZ_MAX_LABEL_TRACE}}", gzMaxLabelTrace)
                .Replace("{{RM_MAX_LABEL_TRACE}}", rmMaxLabelTrace);
        }

        static string GetMetricDisplayName(SeriesConfig series)
        {
            if (series == null)
                return "";
            // An explicit AxisLabel wins; otherwise the catalogue label whose key matches
            // case-insensitively, then the raw key, then an empty string.
            if (!string.IsNullOrWhiteSpace(series.AxisLabel))
                return series.AxisLabel;

            foreach (var kv in HullMetricProvider.AvailableMetricsFull)
            {
                if (string.Equals(kv.Value, series.MetricKey, StringComparison.OrdinalIgnoreCase))
                    return kv.Key;
            }

            return series.MetricKey ?? "";
        }

        static bool TryGetMetricSeries(GraphConfig config, string metricKey, out SeriesConfig series, out string axis, out string legendGroup)
        {
            // Y1 is checked first, so when both axes carry the same metric the Y1 series and axis
            // "y" are returned.
            if (config?.Y1 != null && string.Equals(config.Y1.MetricKey, metricKey, StringComparison.OrdinalIgnoreCase))
            {
                series = config.Y1;
                axis = "y";
                legendGroup = "y1";
                return true;
            }
            if (config?.Y2 != null && string.Equals(config.Y2.MetricKey, metricKey, StringComparison.OrdinalIgnoreCase))
            {
                series = config.Y2;
                axis = "y2";
                legendGroup = "y2";
                return true;
            }

            series = null;
            axis = null;
            legendGroup = null;
            return false;
        }

        static bool TryFindLastValidPoint(double[] xValues, double[] yValues, out double xLast, out double yLast)
        {
            xLast = 0;
            yLast = 0;
            if (xValues == null || yValues == null || xValues.Length == 0 || yValues.Length == 0)
                return false;

            int count = Math.Min(xValues.Length, yValues.Length);
            // Only indices both arrays share are scanned, from the end, so a series longer than
            // the angle array stops at the last angle.
            for (int i = count - 1; i >= 0; i--)
            {
                double y = yValues[i];
                if (double.IsNaN(y) || double.IsInfinity(y))
                    continue;
                xLast = xValues[i];
                yLast = y;
                return true;
            }

            return false;
        }

        #region Data Preadapt

        static string BuildDfShapes(
    List<DownfloodingMarker> markers,
    double? avsAngle, Color avsColor)
        {
            // Returns a JavaScript array literal of Plotly shapes, or "[]" when there is nothing
            // to draw.
            bool hasMarkers = markers != null && markers.Count > 0;
            bool hasAvs = avsAngle.HasValue;
            if (!hasMarkers && !hasAvs) return "[]";

            var sb = new System.Text.StringBuilder();
            sb.Append('[');
            // first tells whether a comma is needed before the next element, so the literal has no
            // leading or trailing comma.
            bool first = true;

            if (hasMarkers)
            {
                foreach (var m in markers)
                {
                    if (!first) sb.Append(',');
                    first = false;
                    // Each marker becomes a dotted vertical line from bottom to top of the plot
                    // area (yref 'paper', 0 to 1) at its heel angle, in the marker colour at 80%
                    // opacity.
                    var xs = m.HeelAngle.ToString(CultureInfo.InvariantCulture);
                    var color = $"rgba({m.Color.Rb},{m.Color.Gb},{m.Color.Bb},0.8)";
                    sb.AppendFormat(
                        "{{type:'line',x0:{0},x1:{0},y0:0,y1:1,yref:'paper'," +
                        "line:{{color:'{1}',width:2,dash:'dot'}}}}",
                        xs, color);
                }
            }

            // AVS shape
            if (hasAvs)
            {
                if (!first) sb.Append(',');
                // The AVS line is dashed and nearly opaque, with the angle kept to three decimals.
                string xs = avsAngle.Value.ToString("0.###", CultureInfo.InvariantCulture);
                string color = $"rgba({avsColor.Rb},{avsColor.Gb},{avsColor.Bb},0.95)";
                sb.AppendFormat(
                    "{{type:'line',x0:{0},x1:{0},y0:0,y1:1,yref:'paper'," +
                    "line:{{color:'{1}',width:2,dash:'dash'}}}}",
                    xs, color);
            }

            sb.Append(']');
            return sb.ToString();
        }

        static string BuildDfAnnotations(
            List<DownfloodingMarker> markers,
            double? avsAngle, Color avsColor)
        {
            // Each marker gets a caption rotated -90° near the bottom of the plot area and the AVS
            // a caption near the top, matching the lines from BuildDfShapes.
            bool hasMarkers = markers != null && markers.Count > 0;
            bool hasAvs = avsAngle.HasValue;
            if (!hasMarkers && !hasAvs) return "[]";

            var sb = new System.Text.StringBuilder();
            sb.Append('[');
            bool first = true;

            // Downflooding annotations
            if (hasMarkers)
                foreach (var m in markers)
                {
                    if (!first) sb.Append(',');
                    first = false;
                    var x = m.HeelAngle.ToString(CultureInfo.InvariantCulture);
                    // Marker names go through JsString, so quotes and line breaks in a name cannot
                    // break the literal; the angle is shown to one decimal.
                    var text = JsString(m.Name + " @ " + m.HeelAngle.ToString("0.#", CultureInfo.InvariantCulture) + "°");
                    var color = $"rgba({m.Color.Rb},{m.Color.Gb},{m.Color.Bb},1)";
                    sb.AppendFormat(
                        "{{x:{0},y:0.06,yref:'paper',xanchor:'left',yanchor:'bottom'," +
                        "text:{1},showarrow:false,font:{{size:11,color:'{2}'}},textangle:-90}}",
                        x, text, color);
                }

            // AVS annotation
            if (hasAvs)
            {
                if (!first) sb.Append(',');
                string x = avsAngle.Value.ToString("0.###", CultureInfo.InvariantCulture);
                // The AVS caption is built from the number alone, so it is inserted without
                // JsString.
                string text = avsAngle.Value.ToString("0.#", CultureInfo.InvariantCulture);
                string color = $"rgba({avsColor.Rb},{avsColor.Gb},{avsColor.Bb},1)";
                sb.AppendFormat(
                    "{{x:{0},y:0.98,yref:'paper',xanchor:'left',yanchor:'top'," +
                    "text:'AVS @ {1}°',showarrow:false,font:{{size:11,color:'{2}'}},textangle:-90}}",
                    x, text, color);
            }

            sb.Append(']');
            return sb.ToString();
        }


        #endregion

        #region Template Loader

        /// <summary>
        /// Loads an embedded HTML/JS template resource from the given filename
        /// </summary>
        static string LoadTemplate(string fileName)
        {
            var asm = Assembly.GetExecutingAssembly();
            // The first resource name ending with the file name, case-insensitive, is taken, which
            // lets the lookup ignore any prefix on the resource name.
            var name = Array.Find(asm.GetManifestResourceNames(),
                                  n => n.EndsWith(fileName, StringComparison.OrdinalIgnoreCase));
            if (name == null)
                throw new FileNotFoundException("Template embedded non trovato: " + fileName);

            using (var s = asm.GetManifestResourceStream(name))
            using (var r = new StreamReader(s, Encoding.UTF8))
                return r.ReadToEnd();
        }

        #endregion

        #region JS Snippet Helpers

        static string ToJsArray(double[] v)
        {
            if (v == null || v.Length == 0) return "[]";
            // Values carry up to twelve decimals in the invariant culture, so the decimal
            // separator is always a dot; NaN and infinities print as NaN and Infinity, which
            // JavaScript reads as literals.
            return "[" + string.Join(",", v.Select(x => x.ToString("0.############", CultureInfo.InvariantCulture))) + "]";
        }

        /// <summary>
        /// Quotes and backslashes are escaped, line breaks dropped and "&lt;/" written as "&lt;\/"
        /// so the text cannot end an enclosing script element; null becomes an empty string
        /// literal.
        /// </summary>
        static string JsString(string s) => s == null ? "''" : "'" + s.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "").Replace("\n", "").Replace("</", "<\\/") + "'";

        static string JsColor(Color c) => $"'rgb({c.Rb},{c.Gb},{c.Bb})'";

        /// <summary>
        /// Only MarkersAndLine adds markers; Solid and Dashed both draw plain lines and differ only
        /// through JsDash.
        /// </summary>
        static string JsMode(LineStyle style)
        {
            return style == LineStyle.MarkersAndLine
                ? "'lines+markers'"
                : "'lines'";
        }

        static string JsDash(LineStyle style)
        {
            return style == LineStyle.Dashed
                ? "'dash'"
                : "'solid'";
        }

        internal static bool TryFindMax(double[] xValues, double[] yValues, out double xMax, out double yMax)
        {
            xMax = 0;
            yMax = 0;
            if (xValues == null || yValues == null || xValues.Length == 0 || yValues.Length == 0)
                return false;

            int count = Math.Min(xValues.Length, yValues.Length);
            bool found = false;
            double bestX = 0;
            double bestY = 0;

            for (int i = 0; i < count; i++)
            {
                double y = yValues[i];
                if (double.IsNaN(y) || double.IsInfinity(y))
                    continue;
                // Non-finite values are skipped, and the strict comparison keeps the first index
                // of the largest value when later ones tie; false when no finite value lies in the
                // shared length.
                if (!found || y > bestY)
                {
                    found = true;
                    bestY = y;
                    bestX = xValues[i];
                }
            }

            if (!found)
                return false;

            xMax = bestX;
            yMax = bestY;
            return true;
        }

        internal static string BuildMetricMaxLabelTrace(string traceName, double x, double yLabel, double yPoint, string text, string axis, string legendGroup, Color color, double xMax, string? forcedTextPosition = null, double labelXExtra = 0)
        {
            // The label is pushed sideways by 2% of the x range, at least 0.5: to the right
            // normally, to the left when the point is within 0.5 of xMax. Example: xMax 180 gives
            // 3.6, so a point at 40 labels at 43.6 and one at 180 at 176.4.
            double edgeOffset = Math.Max(xMax * 0.02, 0.5);
            bool nearRightEdge = x >= xMax - 0.5;
            double xLabel = nearRightEdge ? Math.Max(0, x - edgeOffset) : Math.Min(xMax, x + edgeOffset);
            // labelXExtra is added after the edge shift, and the result is clamped to 0..xMax so
            // the label stays inside the x range.
            xLabel = Math.Max(0, Math.Min(xMax, xLabel + labelXExtra));
            string textPosition = forcedTextPosition ?? (nearRightEdge ? "top left" : "top right");
            // Near the right edge a right-side position, even a forced one, becomes its left form,
            // so "bottom right" turns into "bottom left".
            if (nearRightEdge && textPosition.EndsWith("right", StringComparison.OrdinalIgnoreCase))
                textPosition = textPosition.Substring(0, textPosition.Length - "right".Length) + "left";
            // Two points: the first, at the label position, carries the text with a zero-size
            // marker; the second, at the real point, has an 8-pixel marker, and the width-1 line
            // between them forms a leader that stays out of the legend and hover but follows its
            // legend group.
            return string.Format(
                CultureInfo.InvariantCulture,
                @"const {0} = {{
      x: [{1:0.###},{2:0.###}],
      y: [{3:0.###},{4:0.###}],
      mode: 'lines+markers+text',
      text: [{5},''],
      textposition: ['{6}','top center'],
      showlegend: false,
      hoverinfo: 'skip',
      cliponaxis: false,
      legendgroup: '{7}',
      yaxis: '{8}',
      line: {{ color: {9}, width: 1 }},
      marker: {{
        color: [{9},{9}],
        size: [0,8],
        symbol: ['circle','circle']
      }},
      textfont: {{ size: 11, color: {9} }}
    }};",
                traceName, xLabel, x, yLabel, yPoint, JsString(text), textPosition, legendGroup, axis, JsColor(color));
        }
        #endregion
    }
}
