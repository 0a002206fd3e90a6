namespace Torteza.Models
{
    using Torteza.Data;

    /// <summary>
    /// Dispatcher, the connection id and both flags are init-only, while DisplayName and Password
    /// can still be set after construction.
    /// </summary>
    public record RunSessionRequest
    {
        public Dispatcher Dispatcher { get; init; }

        public uint? RemoteHostConnectionId { get; init; }

        public bool? IgnoreInput { get; init; }

        public bool? LowQuality { get; init; }

        public string DisplayName { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Only Dispatcher is required; every other argument defaults to null, so a bare call
        /// leaves the id, flags, name and password unset.
        /// </summary>
        public RunSessionRequest(
           Dispatcher Dispatcher,
           string DisplayName = null,
           uint? RemoteHostConnectionId = null,
           string Password = null,
           bool? IgnoreInput = null,
           bool? LowQuality = null
        )
        {
           this.Dispatcher = Dispatcher;
           this.RemoteHostConnectionId = RemoteHostConnectionId;
           this.IgnoreInput = IgnoreInput;
           this.LowQuality = LowQuality;
           this.DisplayName = DisplayName;
           this.Password = Password;
        }

        /// <summary>
        /// Outputs follow the constructor's parameter order, not the property declaration order.
        /// For example, "var (d, name, id, pw, ignore, low) = request;" puts DisplayName second and
        /// Password fourth.
        /// </summary>
        public void Deconstruct(
           out Dispatcher Dispatcher,
           out string DisplayName,
           out uint? RemoteHostConnectionId,
           out string Password,
           out bool? IgnoreInput,
           out bool? LowQuality
        )
        {
           Dispatcher = this.Dispatcher;
           DisplayName = this.DisplayName;
           RemoteHostConnectionId = this.RemoteHostConnectionId;
           Password = this.Password;
           IgnoreInput = this.IgnoreInput;
           LowQuality = this.LowQuality;
        }
    }
}
