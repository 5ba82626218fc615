// Stand-in for the CMS host's Sitecore.Collections.Pair: two values.
namespace Sitecore.Collections
{
  public class Pair<T1, T2>
  {
    public Pair(T1 part1, T2 part2)
    {
      Part1 = part1;
      Part2 = part2;
    }

    public T1 Part1 { get; }

    public T2 Part2 { get; }
  }
}
