/*
 * Small selectable view models for the settings screen: menu sections and window resolution
 * choices. Each stores its IsSelected flag through ViewModelBase's Set helper.
 */
namespace Launcher.App.ViewModels;

/// <summary>Пункт левого меню настроек.</summary>
public sealed class SettingsSection : ViewModelBase
{
    private bool _isSelected;

    public SettingsSection(int index, string title, string heading)
    {
        Index = index;
        Title = title;
        Heading = heading;
    }

    public int Index { get; }
    public string Title { get; }
    public string Heading { get; }

    public bool IsSelected
    {
        get => _isSelected;
        set => Set(ref _isSelected, value);
    }
}

/// <summary>Один вариант разрешения окна игры. Ширина 0 — «Свой…»: берётся из полей ниже списка.</summary>
public sealed class ResolutionOption : ViewModelBase
{
    private bool _isSelected;

    public ResolutionOption(string label, int width, int height)
    {
        Label = label;
        Width = width;
        Height = height;
    }

    public string Label { get; }
    public int Width { get; }
    public int Height { get; }
    /// <summary>
    /// Only the width is checked, so a zero width marks the custom entry whatever its height.
    /// </summary>
    public bool IsCustom => Width == 0;

    public bool IsSelected
    {
        get => _isSelected;
        set => Set(ref _isSelected, value);
    }
}
