/*
 * Checks the plugin configuration as soon as an instance is built and throws
 * PluginSettingsException carrying the validation error when the check fails.
 */
using Brarovo.Front.Api.Exceptions;
using System;

namespace Brarovo.Front.Api.MivoZo.Services.Cfg
{
    internal class SettingsService
    {
        /// <summary>
        /// Идентификатор модуля - уникальный идентификатор плагина
        /// </summary>
        internal const int ModuleId = 21107801;

        public SettingsService()
        {

            Validate validate = new Validate(this);

            if (!validate.IsValidConfig(out var error))
            {
                throw new PluginSettingsException(error);
            }
        }

        
        internal static readonly TimeSpan TrialPeriod = TimeSpan.FromDays(7);
    }
}
