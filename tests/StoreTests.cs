// The store: prices from the server's catalog and store, a worduken pack bought with coins,
// a pack the player can't afford, and a coin pack that billing leaves unpaid.
using System;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using StandInServer;
using Xunit;

public class StoreTests : IClassFixture<ServerFixture>
{
    private readonly ServerFixture server;
    private readonly PlayFabApi api;

    public StoreTests(ServerFixture server)
    {
        this.server = server;
        this.api = server.App.Services.GetRequiredService<PlayFabApi>();
    }

    /// <summary>Signs a new player up on the host's device and gives the player coins on the server.</summary>
    private string SignUpWithCoins(HostProcess host, string name, int coins)
    {
        string output = host.Run(this.server.Url, "wait 3", "click SkipButton", "wait 1", "click SignUp", "wait 1",
            "type UserNameField " + name, "type MailField " + name + "@example.com", "type PasswordField secret12",
            "type PasswordVerifyField secret12", "click SubmitButton", "wait 3", "show");
        Assert.StartsWith("panel: MainMenuPanel", output);
        string playFabId;
        lock (this.api.Store)
        {
            playFabId = this.api.Store.ByUsername(name).PlayFabId;
        }
        this.api.AddVirtualCurrency(playFabId, "WC", coins);
        return playFabId;
    }

    private PlayerRecord Player(string playFabId)
    {
        lock (this.api.Store)
        {
            return this.api.Store.Get(playFabId);
        }
    }

    /// <summary>What each `show` printed, in order.</summary>
    private static string[] Shows(string output)
    {
        return output.Split(new[] { "panel: " }, StringSplitOptions.RemoveEmptyEntries);
    }

    [Fact]
    public void AWordukenPackBoughtWithCoinsLowersTheCoinsAndRaisesItsCountAlsoAfterARestart()
    {
        var host = new HostProcess();
        string id = SignUpWithCoins(host, "buyer", 100);

        string[] shows = Shows(host.Run(this.server.Url, "wait 4", "click Store", "wait 2", "show",
            "click WildCard-Small/Buy", "wait 1", "show", "click YES", "wait 2", "show"));
        Assert.Equal(3, shows.Length);
        // Prices and contents come from the server's store and catalog, the coin packs' prices from billing.
        foreach (string line in new[] { "BestMove-Big/PriceText: 200", "BestMove-Big/AmountText: x 25", "WildCard-Small/PriceText: 30",
            "WildCard-Small/AmountText: x 3", "CoinsMedium/PriceText: $4.99", "CoinsMedium/AmountText: x 500", "Coins/Count: 100" })
        {
            Assert.Contains(line, shows[0]);
        }
        Assert.Contains("ContentText: DO YOU WANT TO PURCHASE WILD CARD SMALL PACK?", shows[1]);
        Assert.StartsWith("StorePanel", shows[2]);
        Assert.Contains("Coins/Count: 70", shows[2]);
        PlayerRecord player = Player(id);
        Assert.Equal(70, player.VirtualCurrency["WC"]);
        Assert.Equal(3, player.Inventory.Single(i => i.ItemId.EndsWith(".Worduken.WildCard")).RemainingUses);

        // The next start: the menu's coins and the counts on the equip buttons before a game that spends them.
        shows = Shows(host.Run(this.server.Url, "wait 4", "show", "click Random", "wait 2", "show", "click Equip-WildCard", "click Equip-WildCard",
            "click Equip-WildCard", "click Equip-Shuffler", "click Shuffler", "wait 1", "show"));
        Assert.Contains("Coins/Count: 70", shows[0]);
        Assert.StartsWith("WordukensSelectorPanel", shows[1]);
        Assert.Contains("Equip-WildCard/Count: 3", shows[1]);
        Assert.Contains("Equip-Incrementor/Count: 0", shows[1]);
        // The three on the rack and a Shuffler fill it; taking the Shuffler off frees a slot, but no
        // WildCard is left to equip.
        Assert.Contains("Equip-WildCard/Count: 0", shows[2]);
        Assert.Contains("Equip-WildCard [button] (inactive)", shows[2]);
    }

    [Fact]
    public void APackThePlayerCantAffordShowsTheErrorAndACoinPackEndsUnpaid()
    {
        var host = new HostProcess();
        string id = SignUpWithCoins(host, "short", 20);

        string[] shows = Shows(host.Run(this.server.Url, "wait 4", "click Store", "wait 2",
            "click SingleColor-Small/Buy", "wait 1", "click YES", "wait 2", "show", "click DISMISS", "wait 1",
            "click CoinsBig/Buy", "wait 1", "click YES", "wait 2", "show"));
        Assert.Equal(2, shows.Length);
        Assert.StartsWith("GenericDialogPanel (over StorePanel)", shows[0]);
        Assert.Contains("ContentText: YOU DON'T HAVE ENOUGH WORDUCOINS TO GET THIS PACK.", shows[0]);
        Assert.StartsWith("StorePanel", shows[1]);
        Assert.Contains("Coins/Count: 20", shows[1]);
        Assert.Contains("worducoin.bigpack purchase Failed", host.Errors);
        PlayerRecord player = Player(id);
        Assert.Equal(20, player.VirtualCurrency["WC"]);
        Assert.Empty(player.Inventory);
    }
}
