namespace Torteza.Updates;

/// <summary>
/// The user's answers to update notices.
/// </summary>
public class UpdatingData
{
    public bool IsAutoCheckEnabled { get; set; } = true;
    public DateTimeOffset RemindLaterLastClick { get; set; }
    public long IgnoredUpdate { get; set; }
}
