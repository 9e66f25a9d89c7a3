(function () {
  const overlay = document.getElementById('overlay');
  function showError(msg) { overlay.style.display = 'block'; overlay.textContent = 'ERROR: ' + String(msg); }

  // Sends a message to the host through an app:// navigation (read by ChartWebPanel.OnDocumentLoading).
  function send(url) { window.location.href = url; }

  try {
    if (typeof Plotly === 'undefined') throw new Error('Plotly is undefined. Script not loaded.');

    const heelAngles = {{HEEL_ANGLES}};

    const traceY1 = {
      x:    heelAngles,
      y:    {{Y1_DATA}},
      mode: {{Y1_MODE}},
      name: {{Y1_LABEL}},
      legendgroup: 'y1',
      line: { color: {{Y1_COLOR}}, width: 2, dash: {{Y1_DASH}} }
    };
    {{Y2_TRACE}}
    {{GZ_GMT_REFERENCE_TRACE}}
    {{GZ_GMT_LABEL_TRACE}}
    {{GZ_MAX_LABEL_TRACE}}
    {{RM_MAX_LABEL_TRACE}}

    const layout = {
      title: { text: {{CHART_TITLE}} },
      margin: { l: 70, r: {{MARGIN_R}}, t: 50, b: 60 },
      xaxis: { title: { text: 'Heel angle [°]' } },
      yaxis: { title: { text: {{Y1_AXIS_TITLE}} }, automargin: true },
      {{Y2_AXIS_DEF}}
      shapes: {{DF_SHAPES}},
      annotations: {{ALL_ANNOTATIONS}}
    };

    Plotly.newPlot('chart', [{{ALL_TRACES}}], layout, { responsive: true, displaylogo: false })
      .catch(function (err) { showError('Plotly.newPlot failed: ' + err); });

    // Renders the chart to PNG and sends it back in chunks: png-export-start, -chunk?d=..., -end.
    window.sf_requestPng = function (w, h) {
      Plotly.toImage(document.getElementById('chart'), { format: 'png', width: w, height: h, scale: 2 })
        .then(function (url) {
          const data = url.substring(url.indexOf(',') + 1);
          const size = 30000;
          const parts = [];
          for (let i = 0; i < data.length; i += size) parts.push(data.substring(i, i + size));
          const urls = ['app://png-export-start']
            .concat(parts.map(function (p) { return 'app://png-export-chunk?d=' + encodeURIComponent(p); }))
            .concat(['app://png-export-end']);
          (function next(i) { if (i < urls.length) { send(urls[i]); setTimeout(function () { next(i + 1); }, 10); } })(0);
        })
        .catch(function (err) { send('app://png-export-error?error=' + encodeURIComponent(String(err))); });
    };
  } catch (ex) {
    showError(ex && ex.stack ? ex.stack : ex);
  }
})();
