namespace Rewired.Platforms
{
    public enum Platform { Unknown, Linux, OSX }

    /// <summary>Where an OSX map element reads a stick's value: X, Y or one of its other axes.</summary>
    public enum OSXAxis { None, X, Y, Other }
}
