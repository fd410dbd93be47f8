// Stand-in for Windows' COM class registration (Mono has no COM): Type.GetTypeFromProgID is patched with
// Harmony to return the public class whose [ProgId] matches, from the loaded assemblies or those beside the program.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using HarmonyLib;

namespace Brarovo.Front.Api.Hosting
{
    internal static class ProgIdRegistry
    {
        private static bool _installed;

        internal static void Install()
        {
            if (_installed)
                return;
            var harmony = new Harmony("Brarovo.Front.Api.Hosting.ProgIdRegistry");
            var prefix = new HarmonyMethod(typeof(ProgIdRegistry).GetMethod(nameof(Prefix), BindingFlags.Static | BindingFlags.NonPublic));
            foreach (var method in typeof(Type).GetMethods(BindingFlags.Public | BindingFlags.Static).Where(m => m.Name == nameof(Type.GetTypeFromProgID)))
                harmony.Patch(method, prefix);
            _installed = true;
        }

        private static bool Prefix(object[] __args, ref Type __result)
        {
            // Only the ProgID in __args[0] is read, so the server and throwOnError arguments of
            // the other overloads are ignored. An unknown ProgID yields null here, where Windows
            // throws when throwOnError is true.
            var progId = (string)__args[0];
            __result = Find(progId, AppDomain.CurrentDomain.GetAssemblies());
            if (__result == null)
            {
                var nearby = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll")
                    .Select(TryLoad).Where(a => a != null).ToArray();
                __result = Find(progId, nearby);
            }
            return false;
        }

        private static Type Find(string progId, Assembly[] assemblies) => assemblies
            .Where(a => !a.IsDynamic)
            .SelectMany(a => { try { return a.GetExportedTypes(); } catch (Exception) { return Type.EmptyTypes; } })
            .FirstOrDefault(t => t.GetCustomAttribute<ProgIdAttribute>()?.Value == progId);

        private static Assembly TryLoad(string path)
        {
            try { return Assembly.LoadFrom(path); }
            catch (Exception) { return null; }
        }
    }
}
