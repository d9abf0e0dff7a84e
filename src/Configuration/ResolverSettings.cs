namespace Dalronia.Configuration
{
  /// <summary>
  /// The settings section of resource resolution.
  /// </summary>
  internal class ResolverSettings
  {
  }
}
