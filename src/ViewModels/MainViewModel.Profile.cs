/*
 * Fills the account header from the server profile: rank, both balances, email, and a player head
 * cut from the skin texture. LoadProfileAsync needs both the API client and a session. It picks
 * the profile matching the session, or the first one, and LoadHeadAsync crops the face and hat
 * layers. ClearProfile resets these values on logout.
 */
using Launcher.Core.Api;

namespace Launcher.App.ViewModels;

public sealed partial class MainViewModel
{
    private string _playerName = "";
    private string _playerInitial = "?";
    private string _coins = "";
    private string _coinCode = "";
    private string _tokens = "";
    private string _tokenCode = "";
    private string _email = "";
    private string? _rank;
    private Avalonia.Media.IImage? _headFace;
    private Avalonia.Media.IImage? _headHat;

    public string PlayerName { get => _playerName; private set => Set(ref _playerName, value); }
    public string PlayerInitial { get => _playerInitial; private set => Set(ref _playerInitial, value); }

    public string? Rank
    {
        get => _rank;
        private set { if (Set(ref _rank, value)) Raise(nameof(HasRank)); }
    }

    public bool HasRank => !string.IsNullOrEmpty(Rank);

    public string Coins
    {
        get => _coins;
        private set { if (Set(ref _coins, value)) Raise(nameof(HasBalance)); }
    }

    public bool HasBalance => !string.IsNullOrEmpty(Coins);

    public string CoinCode { get => _coinCode; private set => Set(ref _coinCode, value); }
    public string Tokens { get => _tokens; private set => Set(ref _tokens, value); }
    public string TokenCode { get => _tokenCode; private set => Set(ref _tokenCode, value); }
    public string Email { get => _email; private set => Set(ref _email, value); }

    public Avalonia.Media.IImage? HeadFace
    {
        get => _headFace;
        private set { if (Set(ref _headFace, value)) Raise(nameof(HasHead), nameof(NoHead)); }
    }

    public Avalonia.Media.IImage? HeadHat { get => _headHat; private set => Set(ref _headHat, value); }

    public bool HasHead => HeadFace is not null;
    public bool NoHead => HeadFace is null;

    private async Task LoadProfileAsync()
    {
        if (_api is null || _session is null) return;
        try
        {
            var profile = await _api.GetProfileAsync(_session);

            // No tier leaves Rank null, which turns HasRank off.
            Rank = profile.Loyalty.Tier?.ToUpperInvariant();
            Coins = Fmt.Number(profile.Balances.Premium.Amount);
            CoinCode = profile.Balances.Premium.Code;
            Tokens = Fmt.Number(profile.Balances.Game.Amount);
            TokenCode = profile.Balances.Game.Code;
            Email = profile.User.Email;

            // Uses the profile with the signed-in profile id, else the first. With no profiles the
            // skin URL is null and the head is cleared.
            var mc = profile.Profiles.FirstOrDefault(p => p.Id == _session.Profile.Id)
                     ?? profile.Profiles.FirstOrDefault();

            await LoadHeadAsync(mc?.Skin?.Url);
        }
        catch (Exception ex) when (ex is LauncherApiException or System.Text.Json.JsonException)
        {
            // профиль — не критичен для входа: просто оставляем прежние значения
        }
    }

    /// <summary>
    /// Skins go stale after 10 minutes, instead of the 6 hours used for brand images.
    /// </summary>
    private static readonly TimeSpan SkinMaxAge = TimeSpan.FromMinutes(10);

    private async Task LoadHeadAsync(string? skinUrl)
    {
        var bitmap = await LoadBitmapAsync(skinUrl, SkinMaxAge);
        // Textures narrower than 64 pixels cannot hold the face region, so both layers are
        // cleared.
        if (bitmap is null || bitmap.PixelSize.Width < 64)
        {
            HeadFace = null;
            HeadHat = null;
            return;
        }

        // Лицо на (8,8), слой с шапкой — на (40,8) в масштабе ширины 64.
        var scale = bitmap.PixelSize.Width / 64;
        // Scale is integer division. A 128-wide texture gives 2, so the face rect is (16,16,16,16)
        // and the hat rect starts at x 80.
        HeadFace = new Avalonia.Media.Imaging.CroppedBitmap(bitmap,
            new Avalonia.PixelRect(8 * scale, 8 * scale, 8 * scale, 8 * scale));
        HeadHat = new Avalonia.Media.Imaging.CroppedBitmap(bitmap,
            new Avalonia.PixelRect(40 * scale, 8 * scale, 8 * scale, 8 * scale));
    }

    private void ClearProfile()
    {
        Rank = null;
        // An empty Coins turns HasBalance off, and a null HeadFace switches NoHead on.
        Coins = Tokens = Email = "";
        HeadFace = HeadHat = null;
    }
}
