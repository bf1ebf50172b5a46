/*
 * Lists the available widget sources, exposes which source ids are selected, sets selection per
 * id, and signals when sources change.
 */
using System;
using CYRINO.Contracts.Dtos.Widgets;
using System.Collections.Generic;

namespace CYRINO.App.Workspace;

public interface IWidgetSources
{
    IReadOnlyList<WidgetSourceDto> Sources { get; }
    IReadOnlyCollection<string> SelectedSources { get; }
    void SetSourceSelected(string id, bool selected);
    event Action? SourcesChanged;
}
