// Stand-in for ECommons: the screen and addon checks and the SelectYesno helper, over the stand-in game's dialogs.
using FFXIVClientStructs.FFXIV.Component.GUI;
using StandIn;

namespace ECommons
{
    public static unsafe class GenericHelpers
    {
        /// <summary>The stand-in game has no loading screens, so a running game's screen is always ready.</summary>
        public static bool IsScreenReady() => GameState.Current != null;

        public static bool IsAddonReady(AtkUnitBase* addon) => addon != null && addon->IsVisible;
    }
}

namespace ECommons.UIHelpers.AddonMasterImplementations
{
    public static partial class AddonMaster
    {
        public sealed unsafe class SelectYesno(AtkUnitBase* addon)
        {
            private readonly nint addon = (nint)addon;

            public string Text => GameState.Current!.DialogText((AtkUnitBase*)addon);

            public void Yes() => GameState.Current!.Answer((AtkUnitBase*)addon, yes: true);
        }
    }
}
