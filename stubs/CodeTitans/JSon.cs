// Stand-in for the CodeTitans JSON library namespace (CodeTitans.JSon): the game names it only in
// using directives, so it holds nothing.
namespace CodeTitans.JSon
{
    /// <summary>Gives the namespace a type so that it exists.</summary>
    internal static class NamespacePlaceholder
    {
    }
}
