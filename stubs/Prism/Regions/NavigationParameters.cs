// Stand-in for Prism's NavigationParameters (Prism is not served here): only what Torteza calls.
using Prism.Common;

namespace Prism.Regions;

/// <summary>
/// Key/value pairs passed with a navigation request.
/// </summary>
public class NavigationParameters : ParametersBase
{
}
