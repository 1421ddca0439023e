/// <summary>
/// Game languages; the value travels as "l" in game data and indexes the language toggles from 1.
/// </summary>
public enum Languages
{
    Undefined = 0,
    Unknown = 0,
    En = 1,
    Fr = 2
}
