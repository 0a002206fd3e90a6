/*
 * Outcome of a connect attempt, built only through static factories. On success Error is null and
 * Code is 0. Errors always carry a message, and a numeric code only when one is given.
 */
namespace Torteza.Extensions
{
    public class ConnectResult
    {
        public uint Code { get; set; } = 0;
        private ConnectResult(string message)
        {
            Error = message;
        }

        private ConnectResult() { }
        public string Error { get; set; }

        public static ConnectResult SuccessResult() => new();
        public static ConnectResult ErrorResult(string msg) => new(msg);
        public static ConnectResult ErrorResult(uint code, string msg) => new()
        {
            Code = code,
            Error = msg
        };
    }
}
