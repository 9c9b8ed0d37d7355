/*
 * Formats counts, sizes, speeds, times and initials as Russian-culture display text. Pair and
 * Speed pick KB, MB or GB from one value through UnitFor and show one decimal below 10.
 */
using System.Globalization;

namespace Launcher.App.ViewModels;

/// Форматирование по-русски.
public static class Fmt
{
    private static readonly CultureInfo Ru = CultureInfo.GetCultureInfo("ru-RU");

    public static string Number(long n) => n.ToString("#,0", Ru);

    /// <summary>
    /// 2048 gives "2 ГБ" and 1536 gives "1,5 ГБ".
    /// </summary>
    public static string Gb(int mb) =>
        (mb / 1024.0).ToString(mb % 1024 == 0 ? "0" : "0.#", Ru) + " ГБ";

    // Порог привязан к единице, а не к байтам.
    private static (double div, string unit) UnitFor(long bytes) =>
        bytes >= 1L << 30 ? (1 << 30, "ГБ") :
        bytes >= 1L << 20 ? (1 << 20, "МБ") : (1 << 10, "КБ");

    private static string Scaled(long bytes, double div) =>
        (bytes / div).ToString(bytes / div < 10 ? "0.#" : "0", Ru);

    /// «824 / 1 520 МБ».
    /// Обе величины в одной единице, чтобы писать её один раз.
    public static string Pair(long done, long total)
    {
        // The unit follows total, so 500 KB of 2 GB shows as "0 / 2 ГБ".
        var (div, unit) = UnitFor(total);
        return $"{Scaled(done, div)} / {Scaled(total, div)} {unit}";
    }

    /// <summary>
    /// Always megabytes, with one decimal below 10 MB.
    /// </summary>
    public static string Mb(long bytes) =>
        (bytes / 1048576.0).ToString(bytes < 10L << 20 ? "0.0" : "0", Ru);

    public static string Speed(double bytesPerSecond)
    {
        // Speeds under 1 KB still use КБ, so 512 gives "0,5 КБ/с".
        var (div, unit) = UnitFor((long)bytesPerSecond);
        return Scaled((long)bytesPerSecond, div) + " " + unit + "/с";
    }

    public static string When(DateTimeOffset at, DateTimeOffset? now = null)
    {
        var local = at.ToLocalTime();
        var today = (now ?? DateTimeOffset.Now).ToLocalTime().Date;
        // Days are compared in local time, and older dates drop the periods of abbreviated months.
        var day =
            local.Date == today ? "Сегодня" :
            local.Date == today.AddDays(-1) ? "Вчера" :
            local.ToString("d MMM", Ru).Replace(".", "");
        return $"{day} · {local:HH:mm}";
    }

    /// <summary>
    /// Rounds up, so 95 s gives "~2 мин".
    /// </summary>
    public static string Eta(double seconds) =>
        seconds < 1 ? "меньше секунды" :
        seconds < 90 ? $"~{Math.Ceiling(seconds):0} с" :
        $"~{Math.Ceiling(seconds / 60):0} мин";

    public static string Initials(string title)
    {
        // Two or more words, split on space, hyphen or underscore, give the first letters of the
        // first two.
        var parts = title.Split([' ', '-', '_'], StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length >= 2) return $"{char.ToUpper(parts[0][0], Ru)}{char.ToUpper(parts[1][0], Ru)}";
        if (title.Length == 0) return "?";
        var a = char.ToUpper(title[0], Ru);
        // For a single word, the second initial is the next consonant letter, so "Minecraft" gives
        // "MN".
        var b = title.Skip(1).FirstOrDefault(c => char.IsLetter(c)
            && !"aeiouyаеёиоуыэюяй".Contains(char.ToLower(c, Ru)));
        return b == 0 ? a.ToString() : $"{a}{char.ToUpper(b, Ru)}";
    }
}
