using Agent.Plugins.Snmp.Models;

namespace Agent.Plugins.Snmp.Services;

/// <summary>
/// Checks a task's configuration.
/// </summary>
public interface IValidationService
{
    void ValidateAndThrow(Config config);
}
