/// <summary>
/// Store packs; worduken packs keep their WordukenType values, coin packs start at 6.
/// </summary>
public enum StorePackType
{
    BestMove = 1,
    Incrementor = 2,
    SingleColor = 3,
    WildCard = 4,
    CoinsSmall = 6,
    CoinsMedium = 7,
    CoinsBig = 8
}
