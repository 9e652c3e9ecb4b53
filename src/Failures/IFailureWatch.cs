namespace Misadex.Web.Components.Failures;

/// <summary>Hears, from the failures shown within it, whether they show anything (a <c>Tab</c> marks its panel so).</summary>
public interface IFailureWatch
{
    /// <summary>Whether <paramref name="reporter"/> shows failures now, and against what.</summary>
    void Report(object reporter, bool shows, object? source);

    /// <summary>The reporter leaves, with whatever it showed.</summary>
    void Forget(object reporter);
}
