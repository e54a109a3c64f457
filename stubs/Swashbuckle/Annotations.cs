// Stand-in for the Swashbuckle.Core package (Swashbuckle.Swagger.Annotations), not the real package:
// the back end only imports this namespace and uses none of its attributes, so it holds a placeholder.
namespace Swashbuckle.Swagger.Annotations
{
    internal static class Placeholder { }
}
