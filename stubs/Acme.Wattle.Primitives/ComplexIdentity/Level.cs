// Stand-in for the maker's Acme.Wattle.Primitives library (not available here): only what the generators call.
namespace Acme.Wattle.Primitives.ComplexIdentity
{
    /// <summary>
    /// Количество уровней секций партиционирования.
    /// </summary>
    public enum Level
    {
        One = 1,
        Two = 2,
        Three = 3
    }
}
