/// <summary>
/// Ways of signing in that can be linked to an account.
/// </summary>
public enum LoginPathways
{
    Email = 0,
    Facebook = 1,
    Google = 2
}
