// Stand-in for the Swashbuckle.Core package (Swashbuckle.Swagger.Annotations), not the real package:
// the back end only imports this namespace, so it holds one plain attribute that documents a response.
using System;

namespace Swashbuckle.Swagger.Annotations
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class SwaggerResponseAttribute : Attribute
    {
        public SwaggerResponseAttribute(int statusCode, string description = null, Type type = null)
        { StatusCode = statusCode; Description = description; Type = type; }
        public int StatusCode { get; }
        public string Description { get; }
        public Type Type { get; }
    }
}
