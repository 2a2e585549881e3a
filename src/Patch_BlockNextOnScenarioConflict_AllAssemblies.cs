/*
 * Harmony patch that puts a prefix on DoNext in Page and in every Page subclass, in any loaded
 * assembly, that declares its own DoNext. Harmony calls TargetMethods once to collect the targets.
 * Before each DoNext runs, the prefix resolves a scenario and asks RsbScenarioValidation for a
 * conflict message. If one is returned, it shows a rejected-input message and cancels the original
 * DoNext, so the page does not advance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using RimWorld;
using Verse;

namespace RimworldScenarioBackstory
{
    [HarmonyPatch]
    public static class Patch_BlockNextOnScenarioConflict_AllAssemblies
    {
        /// <summary>
        /// Returning false makes Harmony skip the original DoNext. Returning true lets it run.
        /// </summary>
        private static bool Prefix(Page __instance)
        {
            Scenario scenario = RsbScenarioValidation.TryGetScenarioFromPage(__instance);
            if (scenario == null)
            {
                // Used when the page yields no scenario; the result may still be null.
                scenario = RsbScenarioValidation.TryGetCurrentScenario();
            }
            if (RsbScenarioValidation.TryGetConflictMessage(scenario, out var msg))
            {
                Messages.Message(msg, MessageTypeDefOf.RejectInput, historical: false);
                return false;
            }
            return true;
        }

        private static IEnumerable<MethodBase> TargetMethods()
        {
            Type pageType = typeof(Page);
            // DeclaredOnly means a subclass yields only its own override, never the inherited one,
            // so each body is patched where it is defined.
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

            // Patch: DoNext declared in Page and its subclasses (any loaded assembly)
            HashSet<MethodBase> seen = new HashSet<MethodBase>();

            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            for (int a = 0; a < assemblies.Length; a++)
            {
                Assembly asm = assemblies[a];
                Type[] types;
                try
                {
                    types = asm.GetTypes();
                }
                catch (ReflectionTypeLoadException re)
                {
                    // Partly loadable assemblies still contribute the types that did load.
                    types = re.Types.Where(tt => tt != null).ToArray();
                }
                catch
                {
                    // Assemblies that cannot be reflected are skipped.
                    continue;
                }

                for (int i = 0; i < types.Length; i++)
                {
                    Type t = types[i];
                    if (t == null) continue;
                    if (!pageType.IsAssignableFrom(t)) continue;

                    var m = t.GetMethod("DoNext", flags);
                    if (m != null && seen.Add(m))
                    {
                        yield return m;
                    }
                }
            }

            // Fallback: ensure base Page.DoNext is patched
            {
                var m = pageType.GetMethod("DoNext", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // Page passes its own IsAssignableFrom check, so the loop usually finds this
                // method already and seen drops the duplicate.
                if (m != null && seen.Add(m))
                    yield return m;
            }
        }
    }
}
