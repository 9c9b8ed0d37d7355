using System.Collections.Generic;

namespace Launcher.App.ViewModels;

/// <summary>Группа сборок в списке: вид игры (мини-игры / с модами / ивент).</summary>
public sealed record PackGroup(string Title, IReadOnlyList<PackItem> Items);
