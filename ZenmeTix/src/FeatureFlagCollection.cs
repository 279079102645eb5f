/*
 * Maps string keys to feature flags. Looking up a missing key returns Default without storing it,
 * and Default is a disabled flag unless replaced.
 */
using System.Collections.Generic;

namespace ZenmeTix
{
  public class FeatureFlagCollection : IFeatureFlagCollection
  {
    /// <inheritdoc />
    public IFeatureFlag this[string key]
    {
      get => _inner.TryGetValue(key, out IFeatureFlag flag) ? flag : Default;
      set => _inner[key] = value;
    }

    /// <inheritdoc />
    public IFeatureFlag Default { get; set; }  = new FeatureFlag();

    readonly Dictionary<string, IFeatureFlag> _inner = new Dictionary<string, IFeatureFlag>();
  }
}
