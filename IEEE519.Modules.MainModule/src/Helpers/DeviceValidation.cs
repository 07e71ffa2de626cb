/*
 * Checks that a connected meter suits the IEEE 519 feature by polling seven identity parameters in
 * one call. The meter-type check runs first and can end the process, so the firmware comparison
 * decides the result only if the meter passes or the type check is overridden. Parameters are
 * looked up in the model's configuration; the firmware check reads polled values by position,
 * while the meter-type check finds them by name.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using MvvmHelpers;
using RENVETRO.DataModels.Config;
using RENVETRO.DataModels.DB;
using RENVETRO.DialogueService;
using RENVETRO.Services.Interfaces.ConfigService;
using RENVETRO.Services.Interfaces.Modbus;
using RENVETRO.Services.Interfaces.OptionsService;
using Prism.Services.Dialogs;
using Renvetro.Utils;
using CommunicationParameters = Utils.CommunicationParameters;

namespace IEEE519.Modules.MainModule.Helpers
{
  internal static class DeviceValidation
  {
    /// <summary>
    /// Validates that device is online and reports parameters to compare with the restrictions
    /// </summary>
    /// <returns>
    /// True if validation succeeded false otherwise
    /// </returns>
    internal static async Task<bool> ValidateDeviceOnlineAsync(IConfigProvider configProvider, IParameterProvider modbusProvider, IOptionsProvider optionsProvider, IDialogService dialogService, CommunicationParameters cp, CommunicationTypes protocol)
    {
      // Every name must resolve for the model, or a ConfigurationErrorsException is thrown before
      // anything is polled.
      Parameter[] parameters = new string[] {
        "Device firmware version number",
        "FW Build Major number",
        "FW Build Minor number",
        "Device model ID",
        "PQ option",
        "Device options (bitmap)",
        "HW info"}.Select(
        name =>
          configProvider.GetParameterByName(cp.ModelName, name) ?? throw new ConfigurationErrorsException())
          .ToArray();
      ConfigValue[] polled = (await modbusProvider.GetValues(cp, protocol, parameters)).ToArray();
      ValidateMeterType(polled, configProvider, optionsProvider, cp.ModelName);
      return ValidateFirmwareVersion(polled, optionsProvider, dialogService);
    }

    /// <summary>
    /// Reads firmware version, build major and build minor from positions 0 to 2, so the polled
    /// values must keep the order of the requested names.
    /// </summary>
    private static bool ValidateFirmwareVersion(ConfigValue[] polled, IOptionsProvider optionsProvider,
      IDialogService dialogService)
    {
      uint[] currentValues =
      [
        Tools.Int2Version(polled[0].GetValueAsModbusNativeType()?.ToString()).Item2,
        Convert.ToUInt32(polled[1].GetValueAsModbusNativeType()),
        Convert.ToUInt32(polled[2].GetValueAsModbusNativeType()),
      ];
      string minimalVersionText = optionsProvider.GetOption("MinimalFirmwareVersion");
      // Each dot-separated part is parsed on its own, and a non-numeric part becomes 0, so "2.x.1"
      // gives 2.0.1. A two-part text such as "2.1" fails the length check.
      uint[] minimalValues = minimalVersionText.Split('.').Select(n => uint.TryParse(n, out uint r) ? r : 0).ToArray();
      if (minimalValues.Length != currentValues.Length)
      {
        // The error dialog is started on a worker task and not awaited, so false is returned at
        // once.
        Task.Run(() =>
        {
          dialogService
            .ShowDialogAsync("Configuration error",
              $"MinimalFirmwareVersion [{minimalVersionText}] is wrong or missed.\nDevice with firmware [{string.Join('.', currentValues[..3])}] interactions may be incorrect.",
              MessageBoxImage.Error, MessageBoxButton.OK).SafeFireAndForget();
        });
        return false;
      }

      // Compared as a whole version, the first differing part deciding: current 2.1.9 passes against
      // minimal 1.5.0.
      return currentValues.Zip(minimalValues, (current, minimal) => current.CompareTo(minimal)).FirstOrDefault(c => c != 0) >= 0;
    }


    /// <summary>
    /// Four checks must all pass: the model ID is in the listed set, bit 0 of HW info is set, bit
    /// 0x40 of the options bitmap is set, and the PQ option equals the index configured for
    /// EN50160:2022.
    /// </summary>
    private static void ValidateMeterType(ConfigValue[] polled, IConfigProvider configProvider, IOptionsProvider optionsProvider, string modelName)
    {
      ConfigValue? cvDeviceModelId = polled.FirstOrDefault(cv => cv.ParameterName == "Device model ID");
      // A missing model ID value reads as 0 and matches no listed ID, so the meter counts as unsuitable.
      var v81P = new List<uint> { 13250, 13550, 17250, 17550, 72050 }.Contains(Convert.ToUInt32(cvDeviceModelId?.GetValueAsModbusNativeType()));

      ConfigValue? cvHwInfo = polled.FirstOrDefault(cv => cv.ParameterName == "HW info");
      // A missing HW info value converts to 0, which leaves the bit clear.
      var hw81Pplus = (Convert.ToInt64(cvHwInfo?.GetValueAsModbusNativeType()) &
                       1) ==
                       1;

      ConfigValue? cvDeviceOption = polled.FirstOrDefault(cv => cv.ParameterName == "Device options (bitmap)");
      var optionsIEEE519 = (Convert.ToInt64(cvDeviceOption?.GetValueAsModbusNativeType()) & 0x40) == 0x40;

      IEnumerable<ModbusFunctionOption>? pqModes = configProvider.GetFunctionOptionsList("PQoption", modelName);
      ConfigValue? cvModeIndex = polled.FirstOrDefault(cv => cv.ParameterName == "PQ option");
      // False when the PQ option was not polled, when the model has no PQoption list, or when that
      // list has no EN50160:2022 entry, since a number never equals null.
      var modeSupported = cvModeIndex is not null && Convert.ToInt64(cvModeIndex.GetValueAsModbusNativeType()) == pqModes?.FirstOrDefault(mf => mf.Value == "EN50160:2022")?.FunctionItemIndex;
      if (!v81P || !hw81Pplus || !optionsIEEE519 || !modeSupported)
      {
        // The message box is modal, so the override option is read only after the user closes it.
        MessageBox.Show("This device does not support IEEE 519 feature.", "Warning",
          MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK,
          MessageBoxOptions.DefaultDesktopOnly);
        // Only option text that parses as true keeps the application running; a missing or
        // unparsable value leads to exit code 7.
        var ignoreDeviceType = bool.TryParse(optionsProvider.GetOption("IgnoreDeviceType"), out bool result) && result;
        if (!ignoreDeviceType)
          Environment.Exit(7);
      }
    }
  }
}
