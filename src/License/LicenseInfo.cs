namespace Torteza.License;

public class LicenseInfo
{
    public LicenseInfo(bool isLicensed, DateTime trialPeriodEnd, LicenseData data)
    {
        IsLicensed = isLicensed;
        TrialPeriodEnd = trialPeriodEnd;
        Data = data;
    }

    public bool IsLicensed { get; }
    public bool IsTrial => !IsLicensed;

    /// <summary>
    /// The last day of the trial still counts; the day after it the program is restricted.
    /// </summary>
    public bool IsRestricted => IsTrial && DateTime.Today > TrialPeriodEnd.Date;

    public DateTime TrialPeriodEnd { get; }
    public LicenseData Data { get; }
}

/// <summary>
/// The readable JSON part of a licence text; the rest of the text is its signature.
/// </summary>
public class LicenseData
{
    public string Raw { get; set; }
    public int StationId { get; set; }

    /// <summary>
    /// Null when the text has no JSON part that can be read.
    /// </summary>
    public static LicenseData Parse(string raw)
    {
        var json = LicenseLogFormatter.JsonPart(raw);
        if (json.Length == 0) return null;
        try
        {
            var data = Newtonsoft.Json.JsonConvert.DeserializeObject<LicenseData>(json);
            if (data != null) data.Raw = raw;
            return data;
        }
        catch (Newtonsoft.Json.JsonException)
        {
            return null;
        }
    }
}
