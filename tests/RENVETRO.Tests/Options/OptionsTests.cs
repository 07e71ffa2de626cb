/*
 * Checks state that outlives one provider instance, because a second OptionsProvider must read
 * what the first wrote. That state includes plain, nullable and dictionary options, and the
 * per-device menu state MenuStateService keeps on top of them. The last test covers
 * DeviceConnectionStateService, which holds the last known online flag and the last successful
 * communication per device id, plus a gate that lets one caller at a time access devices.
 */
using System.Globalization;
using RENVETRO.OptionsService;
using RENVETRO.Services.Interfaces.MenuService;

namespace RENVETRO.Tests.Options;

public class OptionsTests
{
    [Fact]
    public void OptionsAreStoredInTheProgramsConfigFileAndReadBackInAnyCulture()
    {
        var culture = CultureInfo.CurrentCulture;
        // de-DE writes 1.5 as "1,5", so a value written or parsed with the current culture would
        // not come back as 1.5; the finally block restores the culture for other tests.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
        try
        {
            var options = new OptionsProvider();
            options.SetOption<double>("Test.Ratio", 1.5);
            options.SetOption<double>("Test.Nullable", (double?)2.25);
            // A null is stored as well, and reading it back must give null rather than 0.
            options.SetOption<int>("Test.Missing", (int?)null);
            options.SetDictOption("Test.Map", new Dictionary<string, string> { ["a"] = "1", ["b"] = "2" });

            // A fresh instance, so each assertion checks a value that went through storage.
            var reopened = new OptionsProvider();
            Assert.Equal(1.5, reopened.GetOption<double>("Test.Ratio"));
            Assert.Equal(2.25, reopened.GetOption<double>("Test.Nullable"));
            Assert.Null(reopened.GetOption<int>("Test.Missing"));
            Assert.Equal("2", reopened.GetDictOption("Test.Map")["b"]);
            // The options file is named after the entry assembly's file plus ".config" and lies in
            // the base directory.
            Assert.True(File.Exists(Path.Combine(AppContext.BaseDirectory, Path.GetFileName(System.Reflection.Assembly.GetEntryAssembly()!.Location) + ".config")));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void MenuStateIsPersistedPerDeviceThroughTheOptions()
    {
        var service = new MenuStateService(new OptionsProvider());
        // Device 9001 gets a saved state; 9002 never does, so its read must fall back to
        // DeviceMenuState.DefaultMenuItemId.
        service.SaveMenuState(new DeviceMenuState { DeviceId = 9001, LastVisitedMenuItemId = "measurements", ExpandedGroupIds = ["setup"] });
        service.SaveGlobalMenuExpanded(false);

        var reread = new MenuStateService(new OptionsProvider());
        var state = reread.GetMenuState(9001);
        Assert.Equal("measurements", state.LastVisitedMenuItemId);
        Assert.Equal(["setup"], state.ExpandedGroupIds);
        Assert.False(reread.GetGlobalMenuExpanded());
        Assert.Equal(DeviceMenuState.DefaultMenuItemId, reread.GetMenuState(9002).LastVisitedMenuItemId);

        // Clearing must reach storage, since a brand-new service no longer sees the state.
        reread.ClearMenuState(9001);
        Assert.False(new MenuStateService(new OptionsProvider()).HasMenuState(9001));
    }

    [Fact]
    public async Task DeviceAccessIsExclusiveAndCommunicationIsRecentWithinTheThreshold()
    {
        using var service = new DeviceConnectionStateService(TimeProvider.System);
        // A device with no recorded state gives null, which keeps "unknown" apart from "offline".
        Assert.Null(service.GetLastKnownIsOnline(1));
        service.SetConnectionState(1, false);
        service.RecordSuccessfulCommunication(1);

        Assert.False(service.GetLastKnownIsOnline(1));
        // Communication recorded just now falls within a one-minute threshold; device 2 has none
        // recorded, so it is never recent.
        Assert.True(service.IsRecentlyCommunicated(1, TimeSpan.FromMinutes(1)));
        Assert.False(service.IsRecentlyCommunicated(2, TimeSpan.FromMinutes(1)));

        // The first acquire completes at once. The second stays pending until ReleaseDeviceAccess,
        // and each acquire needs its own release to leave the gate free.
        await service.AcquireDeviceAccessAsync();
        var second = service.AcquireDeviceAccessAsync();
        Assert.False(second.IsCompleted);
        service.ReleaseDeviceAccess();
        await second;
        service.ReleaseDeviceAccess();
    }
}
