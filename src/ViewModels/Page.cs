/*
 * Defines the page view models. Each one holds the MainViewModel shell it was built with, and the
 * five concrete pages add nothing beyond that.
 */
namespace Launcher.App.ViewModels;

/// <summary>Страница — ViewModel, принадлежащая оболочке <c>MainViewModel</c>.</summary>
public abstract class Page(MainViewModel shell) { public MainViewModel Shell { get; } = shell; }

public sealed class LoginPage(MainViewModel shell) : Page(shell) { }
public sealed class HomePage(MainViewModel shell) : Page(shell) { }
public sealed class LoadingPage(MainViewModel shell) : Page(shell) { }
public sealed class SettingsPage(MainViewModel shell) : Page(shell) { }
public sealed class NewsPage(MainViewModel shell) : Page(shell) { }
