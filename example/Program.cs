// The host's part: loads the Swordfish plug-in as Rhino does, through the Rhino stand-in.
using FenreDex;
using FenreDex.PanelUI;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;

RhinoDoc.ActiveDoc = new RhinoDoc();          // a new millimetre document

var plugIn = new SFPlugin();                  // Rhino creates the plug-in class...
var code = PlugIn.HostLoad(plugIn, out string message);   // ...and calls OnLoad
Console.WriteLine($"Load result: {code}");
if (!string.IsNullOrEmpty(message))
    Console.WriteLine(message);

if (code != LoadReturnCode.Success)
    return 1;

var panel = new SFPanel();                    // the panel OnLoad registered
var result = Command.HostRun("Swordfish", RhinoDoc.ActiveDoc);
Console.WriteLine($"Command Swordfish: {result}");
return 0;
