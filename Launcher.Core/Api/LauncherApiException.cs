namespace Launcher.Core.Api;

/// <summary>Ошибка обращения к API; Message готово для показа пользователю.</summary>
public sealed class LauncherApiException(string message, Exception? inner = null) : Exception(message, inner);
