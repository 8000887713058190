// Stand-in for the Facebook SDK's JSON helper namespace (Facebook.MiniJSON): the game names it
// only in a using directive, so it holds nothing.
namespace Facebook.MiniJSON
{
    /// <summary>Gives the namespace a type so that it exists.</summary>
    internal static class NamespacePlaceholder
    {
    }
}
