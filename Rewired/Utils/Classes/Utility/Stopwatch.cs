namespace Rewired.Utils.Classes.Utility
{
    /// <summary>Measures elapsed real time.</summary>
    public abstract class StopwatchBase
    {
        public abstract double elapsedSeconds { get; }
    }

    /// <summary>A stopwatch started when first used; Global is shared by the library.</summary>
    public sealed class Stopwatch : StopwatchBase
    {
        static readonly Stopwatch _global = new Stopwatch();

        readonly System.Diagnostics.Stopwatch _watch = System.Diagnostics.Stopwatch.StartNew();

        public static Stopwatch Global { get { return _global; } }

        public override double elapsedSeconds { get { return _watch.Elapsed.TotalSeconds; } }
    }
}
