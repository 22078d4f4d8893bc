// Stand-in for Boo.Lang, the Boo runtime that UnityScript compiles against, which no registry
// serves: only the string addition that carroscript calls.
namespace Boo.Lang.Runtime
{
    public static class RuntimeServices
    {
        /// <summary>The string followed by the value's text.</summary>
        public static string op_Addition(string lhs, object rhs)
        {
            return lhs + rhs;
        }
    }
}
