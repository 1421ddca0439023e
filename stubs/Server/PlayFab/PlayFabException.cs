// Stand-in for the game's PlayFab back end: an error answer of the Client API, with PlayFab's public
// error name and number.
using System;
using System.Collections.Generic;

namespace StandInServer;

public class PlayFabException : Exception
{
    /// <summary>PlayFab's public error numbers of the errors that the stand-in answers.</summary>
    private static readonly Dictionary<string, int> Numbers = new Dictionary<string, int>
    {
        { "InvalidParams", 1000 },
        { "AccountNotFound", 1001 },
        { "InvalidUsernameOrPassword", 1003 },
        { "EmailAddressNotAvailable", 1006 },
        { "UsernameNotAvailable", 1009 },
        { "AccountAlreadyLinked", 1011 },
        { "LinkedAccountAlreadyClaimed", 1012 },
        { "AccountNotLinked", 1014 },
        { "InvalidReceipt", 1021 },
        { "ItemNotFound", 1047 },
        { "WrongVirtualCurrency", 1056 },
        { "WrongPrice", 1057 },
        { "NameNotAvailable", 1058 },
        { "InsufficientFunds", 1059 },
        { "NoRemainingUses", 1062 },
        { "NotAuthenticated", 1074 },
        { "APINotEnabledForGameClientAccess", 1082 },
        { "InvalidEmailOrPassword", 1142 },
        { "UsersAlreadyFriends", 1183 },
    };

    public readonly int HttpCode;
    public readonly string HttpStatus;
    public readonly string Error;
    public readonly Dictionary<string, string[]> Details;

    public PlayFabException(int httpCode, string httpStatus, string error, string message, Dictionary<string, string[]> details)
        : base(message)
    {
        this.HttpCode = httpCode;
        this.HttpStatus = httpStatus;
        this.Error = error;
        this.Details = details;
    }

    public int ErrorCode
    {
        get
        {
            int number;
            return Numbers.TryGetValue(this.Error, out number) ? number : 1000;
        }
    }

    /// <summary>A 400 BadRequest answer, as the Client API gives for a refused request.</summary>
    public static PlayFabException BadRequest(string error, string message, Dictionary<string, string[]> details = null)
    {
        return new PlayFabException(400, "BadRequest", error, message, details);
    }
}
