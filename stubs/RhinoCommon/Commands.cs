// Stand-in for Rhino (RhinoCommon): namespace Rhino.Commands. Written from the callers in src/ and the
// host's needs (tests, example), not from RhinoCommon's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Rhino.Commands
{
    public enum Result { Success = 0, Cancel = 1, Nothing = 2, Failure = 3, UnknownCommand = 4, CancelModelessDialog = 5, ExitRhino = 0x0fffffff }

    public enum RunMode { Interactive = 0, Scripted = 1 }

    public abstract class Command
    {
        public abstract string EnglishName { get; }
        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        /// <summary>
        /// Host-side: runs the command with this English name as Rhino does (interactive). It is looked for
        /// in the assemblies of the loaded plug-ins, then in every loaded assembly.
        /// </summary>
        public static Result HostRun(string englishName, RhinoDoc doc)
        {
            var assemblies = PlugIns.PlugIn.LoadedPlugIns.Select(p => p.GetType().Assembly)
                .Concat(AppDomain.CurrentDomain.GetAssemblies()).Distinct();
            foreach (var asm in assemblies)
            {
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                {
                    if (t.IsAbstract || !typeof(Command).IsAssignableFrom(t) || t.GetConstructor(Type.EmptyTypes) == null) continue;
                    var cmd = (Command)Activator.CreateInstance(t);
                    if (string.Equals(cmd.EnglishName, englishName, StringComparison.OrdinalIgnoreCase))
                        return cmd.RunCommand(doc, RunMode.Interactive);
                }
            }
            return Result.UnknownCommand;
        }
    }
}
