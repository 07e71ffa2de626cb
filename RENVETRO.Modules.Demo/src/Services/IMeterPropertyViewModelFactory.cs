/*
 * Declares a factory that returns a MeterPropertyViewModelBase for a model and a chapter name,
 * built from pairs of a parameter and an optional config value, with an optional valueChanged
 * handler.
 */
using System;
using System.Collections.Generic;
using RENVETRO.DataModels.Config;
using RENVETRO.DataModels.DB;
using RENVETRO.Modules.Demo.ViewModels.MeterProperties;

namespace RENVETRO.Modules.Demo.Services
{
    public interface IMeterPropertyViewModelFactory
    {
        MeterPropertyViewModelBase GetAppropriateMeterViewModel(
            string model,
            string chapterName,
            IReadOnlyList<(ViewParameter ViewParameter, ConfigValue? ConfigValue)> parameterValues, EventHandler? valueChanged);
    }
}
