/*
 * Checks a plugin Config before use and throws on the first problem it finds. It checks modules,
 * target and concurrency first, then credentials for the SNMP version, then duplicate metric names
 * in each custom module.
 */
using Monq.Plugins.Abstractions.Exceptions;
using Agent.Plugins.Snmp.Extensions;
using Agent.Plugins.Snmp.Models;

namespace Agent.Plugins.Snmp.Services.Implementation;

/// <summary>
/// Сервис для проверки файла конфигурации плагина.
/// </summary>
public class ValidationService : IValidationService
{
	/// <summary>
	/// Проверяет конфигурацию плагина на корректность; в случае ошибки - выбрасывает исключение.
	/// </summary>
	/// <param name="config">Конфиг плагина.</param>
	/// <exception cref="PluginNotConfiguredException"></exception>
	public void ValidateAndThrow(Config config)
	{
		// Checks run in this order and stop at the first failure, so only one problem is reported
		// per call.
		if (!config.Modules.Any())
		{
			throw new PluginNotConfiguredException($"Modules is empty.");
		}

		if (string.IsNullOrEmpty(config.Target))
		{
			throw new PluginNotConfiguredException($"Target is empty.");
		}

		// The range is inclusive: 1 through 4 pass, while 0 or 5 throw.
		if (config.Concurrency < 1 || config.Concurrency > 4)
		{
			throw new PluginNotConfiguredException($"{nameof(Config.Concurrency)} must be between 1 and 4.");
		}

		switch (config.Version)
		{
			// V1 uses the same community-string check as V2c.
			case SnmpVersions.V1:
				ValidateV2(config);
				break;
			case SnmpVersions.V2c:
				ValidateV2(config);
				break;
			case SnmpVersions.V3:
				ValidateV3(config);
				break;
			// An unrecognised version throws NotSupportedException rather than
			// PluginNotConfiguredException.
			default:
				throw new NotSupportedException($"{nameof(Config.Version)} {config.Version}");
		}

		// Duplicate metric names are checked only in CustomModules, not in Modules.
		foreach (var customModule in config.CustomModules)
		{
			ValidateCustomModule(customModule.Key, customModule.Value);
		}
	}

	private static bool ValidateV2(Config config)
	{
		if (string.IsNullOrEmpty(config.Community))
		{
			throw new PluginNotConfiguredException($"{nameof(config.Community)} is empty.");
		}

		return true;
	}

	private static bool ValidateV3(Config config)
	{
		if (config.Auth == null)
		{
			throw new PluginNotConfiguredException($"{nameof(config.Auth)} is empty.");
		}
		// V3 must name an explicit security level; None is rejected.
		if (config.Auth.SecurityLevel == SnmpV3SecurityLevels.None)
		{
			throw new PluginNotConfiguredException($"{nameof(config.Auth)}.{nameof(config.Auth.SecurityLevel)} not specified.");
		}
		if (string.IsNullOrEmpty(config.Auth.Username))
		{
			throw new PluginNotConfiguredException($"{nameof(config.Auth)}.{nameof(config.Auth.Username)} is empty.");
		}
		// The auth protocol and password are required for both AuthNoPriv and AuthPriv. The
		// privacy protocol and password below are required only for AuthPriv, so AuthNoPriv with
		// an empty PrivPassword passes.
		if (config.Auth.AuthProtocol == SnmpV3AuthProtocols.Unknown
			&& config.Auth.SecurityLevel is SnmpV3SecurityLevels.AuthNoPriv or SnmpV3SecurityLevels.AuthPriv)
		{
			throw new PluginNotConfiguredException($"{nameof(config.Auth)}.{nameof(config.Auth.AuthProtocol)} not specified.");
		}
		if (string.IsNullOrEmpty(config.Auth.AuthPassword)
			&& config.Auth.SecurityLevel is SnmpV3SecurityLevels.AuthNoPriv or SnmpV3SecurityLevels.AuthPriv)
		{
			throw new PluginNotConfiguredException($"{nameof(config.Auth)}.{nameof(config.Auth.AuthPassword)} is empty.");
		}
		if (config.Auth.PrivProtocol == SnmpV3PrivProtocols.Unknown
			&& config.Auth.SecurityLevel == SnmpV3SecurityLevels.AuthPriv)
		{
			throw new PluginNotConfiguredException($"{nameof(config.Auth)}.{nameof(config.Auth.PrivProtocol)} not specified.");
		}
		if (string.IsNullOrEmpty(config.Auth.PrivPassword)
			&& config.Auth.SecurityLevel == SnmpV3SecurityLevels.AuthPriv)
		{
			throw new PluginNotConfiguredException($"{nameof(config.Auth)}.{nameof(config.Auth.PrivPassword)} is empty.");
		}

		return true;
	}

	private static void ValidateCustomModule(string moduleName, SnmpModule moduleRequest)
	{
		// Metric names must be unique within a module; two metrics with the same Name reject the
		// whole config.
		if (moduleRequest.Metrics.HasDuplicatesBy(m => m.Name))
		{
			throw new PluginNotConfiguredException($"Module {moduleName} has metric duplicates.");
		}
	}
}
