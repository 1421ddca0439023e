/// <summary>
/// Power-ups; the rack's equip buttons map to the values from 1, and the value travels as "wt".
/// </summary>
public enum WordukenType
{
    None = 0,
    NoWorduken = 0,
    BestMove = 1,
    Incrementor = 2,
    SingleColor = 3,
    WildCard = 4,
    Shuffler = 5
}
