/*
 * Handles the crawl/dive hotkey and blocks some movement actions on the client. Init builds
 * Animations, Crawl and Dive, registers the "cad-crawl" hotkey with Z as its default key, and
 * subscribes to InWorldAction and Crawl.StateChanged; Dispose undoes these. Pressing the key while
 * sprinting starts a dive unless Configs.DisableDive is set; otherwise it turns crawl on. If crawl
 * is already on, it marks exitOnKeyUp, and a per-tick watcher turns crawl off once the key is
 * released. While crawling, presses of sit, sprint and sneak are refused with an in-game error and
 * remembered until that key is released.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace CrawlAndDive;

internal sealed class Input {
    private ICoreClientAPI? capi;
    private Animations? animations;
    private Crawl? crawl;
    private Dive? dive;

    private bool registered;
    /// <summary>
    /// The three suppress flags are set when a press is refused during a crawl and cleared on that
    /// action's key-up.
    /// </summary>
    private bool suppressSitUntilUp;
    private bool suppressSprintUntilUp;
    private bool suppressSneakUntilUp;

    /// <summary>
    /// Stays true from the first handled press until the tick watcher sees the key up, so repeated
    /// handler calls for one held press are ignored.
    /// </summary>
    private bool crawlHotkeyHeld;
    private bool exitOnKeyUp;
    /// <summary>
    /// Id of the running tick listener; 0 means no watcher is active.
    /// </summary>
    private long crawlKeyWatchId;

    public void Init(ICoreClientAPI api) {
        capi = api;

        animations = new Animations(api);
        // Crawl is built before Dive because Dive takes it as a constructor argument.
        crawl = new Crawl(api, animations);
        dive = new Dive(api, animations, crawl);

        capi.Input.RegisterHotKey(
            "cad-crawl",
            "Crawl / Dive",
            GlKeys.Z,
            HotkeyType.CharacterControls,
            altPressed: false,
            ctrlPressed: false,
            shiftPressed: false
        );

        capi.Input.SetHotKeyHandler(
            "cad-crawl",
            (KeyCombination _) => OnCrawlHotkey(_)
        );

        capi.Input.InWorldAction += OnInWorldAction;
        crawl.StateChanged += OnCrawlStateChanged;
        registered = true;
    }

    /// <summary>
    /// When crawl ends while a refused sit or sprint key is still held, the matching SwallowNext
    /// call is made on crawl. Sneak has no such call. All flags and any pending exit are then
    /// reset.
    /// </summary>
    private void OnCrawlStateChanged(bool active) {
        if (!active) {
            if (suppressSitUntilUp) crawl!.SwallowNextSitOnce();
            if (suppressSprintUntilUp) crawl!.SwallowNextSprintOnce();
            suppressSitUntilUp = false;
            suppressSprintUntilUp = false;
            suppressSneakUntilUp = false;
            exitOnKeyUp = false;
        }
    }

    /// <summary>
    /// While crawling, the key-down edge of FloorSit, Sprint or Sneak is stopped with
    /// PreventSubsequent, and its key-up clears the flag. Any other action falls through to the
    /// cleanup below.
    /// </summary>
    private void OnInWorldAction(EnumEntityAction action, bool on, ref EnumHandling handling) {
        if (crawl?.IsActive == true) {
            if (action == EnumEntityAction.FloorSit) {
                if (on) {
                    suppressSitUntilUp = true;
                    capi!.TriggerIngameError(this, "cad_crawl_sit", "You can't sit while crawling.");
                    handling = EnumHandling.PreventSubsequent;
                }
                else {
                    suppressSitUntilUp = false;
                }
                return;
            }

            if (action == EnumEntityAction.Sprint) {
                if (on) {
                    suppressSprintUntilUp = true;
                    capi!.TriggerIngameError(this, "cad_crawl_sprint", "You can't sprint while crawling.");
                    handling = EnumHandling.PreventSubsequent;
                }
                else {
                    suppressSprintUntilUp = false;
                }
                return;
            }

            if (action == EnumEntityAction.Sneak) {
                if (on) {
                    suppressSneakUntilUp = true;
                    capi!.TriggerIngameError(this, "cad_crawl_sneak", "You can't sneak while crawling.");
                    handling = EnumHandling.PreventSubsequent;
                }
                else {
                    suppressSneakUntilUp = false;
                }
                return;
            }
        }

        // Key-ups still clear the flags when not crawling, for example when crawl ended while the
        // key was down.
        if (!on) {
            if (action == EnumEntityAction.FloorSit) suppressSitUntilUp = false;
            if (action == EnumEntityAction.Sprint) suppressSprintUntilUp = false;
            if (action == EnumEntityAction.Sneak) suppressSneakUntilUp = false;
        }
    }

    private bool OnCrawlHotkey(KeyCombination _) {
        // A repeat call while the key is still physically down is swallowed, so holding Z cannot
        // toggle crawl on every call.
        if (crawlHotkeyHeld && capi!.Input.IsHotKeyPressed("cad-crawl")) {
            return true;
        }

        crawlHotkeyHeld = true;
        StartCrawlHotkeyWatch();

        EntityAgent? ea = capi?.World?.Player?.Entity;
        // Sprinting is read from the SprintMode bit of the player's current controls; with no
        // entity it counts as not sprinting.
        bool sprinting = ea != null && (ea.CurrentControls & EnumEntityActivity.SprintMode) != 0;

        if (sprinting && !Configs.DisableDive) {
            dive!.Start();
            return true;
        }

        // Leaving a crawl is deferred to key release, which the watcher handles.
        if (crawl!.IsActive) {
            exitOnKeyUp = true;
            return true;
        }

        crawl.Toggle();
        return true;
    }

    /// <summary>
    /// Registers at most one listener with a zero interval, so it runs every tick. It polls the
    /// key, and on release it clears crawlHotkeyHeld, performs a deferred crawl exit, and
    /// unregisters itself.
    /// </summary>
    private void StartCrawlHotkeyWatch() {
        if (crawlKeyWatchId != 0) return;
        crawlKeyWatchId = capi!.Event.RegisterGameTickListener(dt => {
            bool phys = capi!.Input.IsHotKeyPressed("cad-crawl");
            if (phys) return;

            crawlHotkeyHeld = false;

            if (exitOnKeyUp && crawl?.IsActive == true) {
                exitOnKeyUp = false;
                crawl.Toggle();
            }
            StopCrawlHotkeyWatch();
        }, 0, 0);
    }

    private void StopCrawlHotkeyWatch() {
        if (crawlKeyWatchId != 0) {
            capi!.Event.UnregisterGameTickListener(crawlKeyWatchId);
            crawlKeyWatchId = 0;
        }
    }


    /// <summary>
    /// Detaches the handlers, stops the watcher, and disposes dive before the crawl it was built
    /// with. A second call finds registered false and null references, so it only resets the flags.
    /// </summary>
    public void Dispose() {
        if (registered) {
            if (capi != null) {
                capi.Input.SetHotKeyHandler("cad-crawl", null);
                capi.Input.InWorldAction -= OnInWorldAction;
                suppressSneakUntilUp = false;
            }
        }

        if (crawl != null) crawl.StateChanged -= OnCrawlStateChanged;

        suppressSitUntilUp = false;
        suppressSprintUntilUp = false;
        StopCrawlHotkeyWatch();
        crawlHotkeyHeld = false;
        exitOnKeyUp = false;

        dive?.Dispose();
        dive = null;

        crawl?.Dispose();
        crawl = null;

        animations = null;
        capi = null;

        registered = false;
    }
}
