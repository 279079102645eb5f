/*
 * An immutable flag whose enabled state is fixed at construction and defaults to disabled.
 */
using Newtonsoft.Json;

namespace ZenmeTix
{
  public class FeatureFlag : IFeatureFlag
  {
    [JsonConstructor]
    public FeatureFlag(bool isEnabled = false)
    {
      IsEnabled = isEnabled;
    }

    /// <inheritdoc />
    public bool IsEnabled { get; }
  }
}
