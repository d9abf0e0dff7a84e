/*
 * Builds optional-content entries and expressions for one RenderContext. Entries go into the
 * groups set, with an integer key supplied when none is given. The builder methods each create a
 * policy, record it in policies and return it; And alone first simplifies away a lone operand or
 * an all-null list. Named groups are kept in a map created on first use, and a default group is
 * made in the constructor.
 */
using Dalronia.Collections;
using Dalronia.Drawing.OptionalContent;
using Dalronia.Export.Svg;

namespace Dalronia.Pdf.OptionalContent.Collections
{
  internal class OptionalContentConfiguration
  {
    private RenderContext document;
    /// <summary>
    /// The constructor replaces this initializer's set with its argument, so entries are added to
    /// the caller's set.
    /// </summary>
    private readonly Set<OptionalContentEntry> groups = new Set<OptionalContentEntry>();
    private readonly Set<OptionalContentPolicy> policies = new Set<OptionalContentPolicy>();
    private int nextKey;
    /// <summary>
    /// Stays null until the first Add(OptionalContentGroup), so the indexer returns null before
    /// then.
    /// </summary>
    private CountedMap<string, OptionalContentGroup> namedGroups;
    private OptionalContentGroup defaultGroup;

    public OptionalContentConfiguration(RenderContext document, Set<OptionalContentEntry> groups)
    {
      this.document = document;
      this.groups = groups;
      defaultGroup = new OptionalContentGroup();
    }

    internal RenderContext Document
    {
      get { return document; }
    }

    internal Set<OptionalContentEntry> Groups
    {
      get { return groups; }
    }

    internal Set<OptionalContentPolicy> Policies
    {
      get { return policies; }
    }

    /// <summary>
    /// A null key is replaced by the next counter value (0, then 1, and so on) for this
    /// configuration; the method returns whatever groups.Add returns.
    /// </summary>
    public OptionalContentEntry Add(string name, object key)
    {
      if (key == null) key = nextKey++;
      OptionalContentEntry entry = new OptionalContentEntry(name, key, document);
      return groups.Add(entry);
    }

    /// <summary>
    /// Returns the only non-null item, or null when there are none or more than one; for example,
    /// [null, a, null] gives a, and [a, b] gives null.
    /// </summary>
    private OptionalContentExpression FindSingle(OptionalContentExpression[] items)
    {
      int count = 0;
      int last = -1;
      for (int i = 0; i < items.Length; i++)
      {
        if (items[i] != null)
        {
          count++;
          last = i;
        }
      }
      if (count == 1) return items[last];
      else return null;
    }

    /// <summary>
    /// AllOn, AnyOn, AllOff and AnyOff each record a new policy over the given entries and return
    /// it, without checking the items.
    /// </summary>
    public OptionalContentExpression AllOn(params OptionalContentEntry[] items)
    {
      OptionalContentPolicy policy = new OptionalContentPolicy(OptionalContentPolicy.PolicyKind.AllOn, items);
      policies.Add(policy);
      return policy;
    }

    public OptionalContentExpression AnyOn(params OptionalContentEntry[] items)
    {
      OptionalContentPolicy policy = new OptionalContentPolicy(OptionalContentPolicy.PolicyKind.AnyOn, items);
      policies.Add(policy);
      return policy;
    }

    public OptionalContentExpression AllOff(params OptionalContentEntry[] items)
    {
      OptionalContentPolicy policy = new OptionalContentPolicy(OptionalContentPolicy.PolicyKind.AllOff, items);
      policies.Add(policy);
      return policy;
    }

    public OptionalContentExpression AnyOff(params OptionalContentEntry[] items)
    {
      OptionalContentPolicy policy = new OptionalContentPolicy(OptionalContentPolicy.PolicyKind.AnyOff, items);
      policies.Add(policy);
      return policy;
    }

    /// <summary>
    /// With exactly one non-null operand, that operand is returned as it is and no policy is
    /// recorded. With none, including an empty array, null is returned. Otherwise the policy holds
    /// the full array with its nulls, so And(null, a, b) keeps all three.
    /// </summary>
    public OptionalContentExpression And(params OptionalContentExpression[] items)
    {
      OptionalContentExpression single = FindSingle(items);
      if (single != null) return single;
      // Reached only when zero or at least two items are non-null, so this scan makes the method
      // return null only in the zero case.
      bool allNull = true;
      foreach (OptionalContentExpression item in items)
      {
        if (item != null)
        {
          allNull = false;
          break;
        }
      }
      if (allNull) return null;
      else
      {
        OptionalContentPolicy policy = new OptionalContentPolicy(OptionalContentPolicy.PolicyKind.And, items);
        policies.Add(policy);
        return policy;
      }
    }

    /// <summary>
    /// Unlike And, Or and Xor always record a policy, even for zero or one operand.
    /// </summary>
    public OptionalContentExpression Or(params OptionalContentExpression[] items)
    {
      OptionalContentPolicy policy = new OptionalContentPolicy(OptionalContentPolicy.PolicyKind.Or, items);
      policies.Add(policy);
      return policy;
    }

    public OptionalContentExpression Xor(params OptionalContentExpression[] items)
    {
      OptionalContentPolicy policy = new OptionalContentPolicy(OptionalContentPolicy.PolicyKind.Xor, items);
      policies.Add(policy);
      return policy;
    }

    public OptionalContentGroup Default
    {
      get { return defaultGroup; }
    }

    public OptionalContentGroup this[string name]
    {
      get { return namedGroups != null ? namedGroups[name] : null; }
    }

    /// <summary>
    /// Creates the map on first use and keys each group by group.Name.
    /// </summary>
    public void Add(OptionalContentGroup group)
    {
      if (namedGroups == null)
        namedGroups = new CountedMap<string, OptionalContentGroup>();
      namedGroups.Add(group.Name, group);
    }
  }
}
