// Stand-in for the PlayFab client SDK (PlayFab): the error that a failed call hands to its error callback.
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace PlayFab
{
    /// <summary>The error names of the Client API (the wire's "error" field); a name not listed here reads as Unknown.</summary>
    public enum PlayFabErrorCode
    {
        Success = 0,
        Unknown = 1,
        ConnectionError = 2,
        JsonParseError = 3,
        /// <summary>
        /// From here the values run on from 4, unlike the PlayFab SDK, whose codes match the
        /// service's numeric error codes (InvalidParams is 1000 there), so an integer error read by
        /// the converter maps to a different name in this stub.
        /// </summary>
        InvalidParams,
        AccountNotFound,
        AccountBanned,
        InvalidUsernameOrPassword,
        InvalidTitleId,
        InvalidEmailAddress,
        InvalidUsername,
        InvalidPassword,
        EmailAddressNotAvailable,
        UsernameNotAvailable,
        NameNotAvailable,
        InvalidEmailOrPassword,
        InvalidSessionTicket,
        NotAuthenticated,
        NotAuthorized,
        ServiceUnavailable,
        InsufficientFunds,
        ItemNotFound,
        StoreNotFound,
        CatalogNotFound,
        WrongVirtualCurrency,
        WrongPrice,
        InvalidReceipt,
        ReceiptAlreadyUsed,
        UsersAlreadyFriends,
        InvalidFacebookToken,
        InvalidGoogleToken,
        AccountAlreadyLinked,
        LinkedAccountAlreadyClaimed,
        AccountNotLinked,
        LinkedDeviceAlreadyClaimed,
        DeviceAlreadyLinked,
        CloudScriptNotFound,
        CloudScriptAPIRequestError,
        APIRequestLimitExceeded
    }

    public class PlayFabError
    {
        [JsonProperty("code")]
        public int HttpCode;
        [JsonProperty("status")]
        public string HttpStatus;
        [JsonConverter(typeof(ErrorNameConverter))]
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        public Dictionary<string, List<string>> ErrorDetails;
        [JsonIgnore]
        public object CustomData;

        /// <summary>The message followed by each detail, one a line.</summary>
        public string GenerateErrorReport()
        {
            var report = new StringBuilder(ErrorMessage);
            if (ErrorDetails != null)
            {
                foreach (var pair in ErrorDetails)
                {
                    foreach (var message in pair.Value)
                    {
                        report.Append('\n').Append(pair.Key).Append(": ").Append(message);
                    }
                }
            }
            return report.ToString();
        }

        /// <summary>Reads an error name of the wire; a name not listed reads as Unknown.</summary>
        internal static PlayFabErrorCode ParseName(string name)
        {
            PlayFabErrorCode code;
            if (!string.IsNullOrEmpty(name) && Enum.TryParse(name, false, out code))
            {
                return code;
            }
            return PlayFabErrorCode.Unknown;
        }

        private class ErrorNameConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(PlayFabErrorCode);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Integer)
                {
                    return (PlayFabErrorCode)Convert.ToInt32(reader.Value);
                }
                return ParseName(reader.Value as string);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteValue(value.ToString());
            }
        }
    }
}
