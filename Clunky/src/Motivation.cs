namespace Clunky
{
    /// <summary>
    /// Named motivation levels for choices that need a certain motivation.
    /// </summary>
    public static class Motivation
    {
        public const int Strong = 5;
    }
}
