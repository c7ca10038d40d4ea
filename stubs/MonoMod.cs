// Stand-in for MonoMod's HookEndpointManager: Harmony really detours each hooked method.
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace MonoMod.RuntimeDetour.HookGen
{
  public static class HookEndpointManager
  {
    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static;
    static readonly Harmony harmony = new Harmony("MonoMod.RuntimeDetour.HookGen");
    static readonly MethodInfo prefix = typeof(HookEndpointManager).GetMethod(nameof(Prefix), Private);
    static readonly Dictionary<MethodBase, Delegate> hooks = new Dictionary<MethodBase, Delegate>();
    // The method that an orig is running, so that one call passes the hook to the original body.
    static MethodBase origCalling;

    public static void Add(MethodBase method, Delegate hook)
    {
      hooks[method] = hook;
      harmony.Patch(method, new HarmonyMethod(prefix));
    }

    public static void Remove(MethodBase method, Delegate hook)
    {
      harmony.Unpatch(method, prefix);
      hooks.Remove(method);
    }

    // Runs the hook with orig and the instance in place of the original, which is then skipped.
    static bool Prefix(object __instance, MethodBase __originalMethod)
    {
      if (origCalling == __originalMethod)
      {
        origCalling = null;
        return true;
      }

      Delegate hook = hooks[__originalMethod];
      Delegate orig = Delegate.CreateDelegate(hook.Method.GetParameters()[0].ParameterType, __originalMethod, typeof(HookEndpointManager).GetMethod(nameof(RunOriginal), Private));
      hook.DynamicInvoke(orig, __instance);
      return false;
    }

    static void RunOriginal(MethodBase method, object self)
    {
      origCalling = method;
      method.Invoke(self, null);
    }
  }
}
