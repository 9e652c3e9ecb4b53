using System.Globalization;

namespace Misadex.Application.Dates;

/// <summary>A moment kept in UTC, as the day and time a clock shows in one time zone, and back.</summary>
public static class LocalMoment
{
    /// <summary>The zone's name as a person reads it.</summary>
    public static string ZoneName(TimeZoneInfo zone)
    {
        ArgumentNullException.ThrowIfNull(zone);
        return zone.DisplayName;
    }

    /// <summary>The zone's offset from UTC at the moment, "UTC+2", "UTC-3:30", or "UTC" where there is none.</summary>
    public static string Offset(DateTime utc, TimeZoneInfo zone)
    {
        ArgumentNullException.ThrowIfNull(zone);
        TimeSpan offset = zone.GetUtcOffset(AsUtc(utc));
        if (offset == TimeSpan.Zero)
        {
            return "UTC";
        }
        TimeSpan length = offset.Duration();
        string hours = ((int)length.TotalHours).ToString(CultureInfo.InvariantCulture);
        return "UTC" + (offset < TimeSpan.Zero ? "-" : "+") + hours
            + (length.Minutes == 0 ? "" : ":" + length.Minutes.ToString("00", CultureInfo.InvariantCulture));
    }

    /// <summary>The day and time the zone's clocks show at the moment.</summary>
    public static (DateOnly Day, TimeOnly Time) FromUtc(DateTime utc, TimeZoneInfo zone)
    {
        ArgumentNullException.ThrowIfNull(zone);
        DateTime local = TimeZoneInfo.ConvertTimeFromUtc(AsUtc(utc), zone);
        return (DateOnly.FromDateTime(local), TimeOnly.FromDateTime(local));
    }

    /// <summary>
    /// The moment, in UTC, at which the zone's clocks show the day and time. A time the clocks skip as they are put forward
    /// is taken as the moment they skip at plus as much as it is past it; a time they show twice, as the later of the two.
    /// </summary>
    public static DateTime ToUtc(DateOnly day, TimeOnly time, TimeZoneInfo zone)
    {
        ArgumentNullException.ThrowIfNull(zone);
        DateTime local = day.ToDateTime(time, DateTimeKind.Unspecified);
        if (!zone.IsInvalidTime(local))
        {
            return TimeZoneInfo.ConvertTimeToUtc(local, zone);
        }

        // Read with the offset from before the clocks were put forward.
        return DateTime.SpecifyKind(local - zone.GetUtcOffset(local.AddDays(-1)), DateTimeKind.Utc);
    }

    /// <summary>A moment given without its kind is taken as UTC, as every moment here is.</summary>
    private static DateTime AsUtc(DateTime moment) =>
        moment.Kind == DateTimeKind.Local ? moment.ToUniversalTime() : DateTime.SpecifyKind(moment, DateTimeKind.Utc);
}
