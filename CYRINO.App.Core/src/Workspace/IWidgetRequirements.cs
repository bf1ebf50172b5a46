/*
 * Reports the broker capabilities a widget needs and signals when that requirement changes.
 */
using System;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Workspace;

public interface IWidgetRequirements
{
    BrokerCapabilities RequiredCapabilities { get; }
    event Action? RequirementsChanged;
}
