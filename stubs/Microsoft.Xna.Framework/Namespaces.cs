// Stand-in for XNA Framework 3.x: the namespaces SimpleXNARenderer imports without using a type from them (an internal marker makes each exist).

namespace Microsoft.Xna.Framework
{
	internal static class NamespaceMarker
	{
	}
}

namespace Microsoft.Xna.Framework.Input
{
	internal static class NamespaceMarker
	{
	}
}

namespace Microsoft.Xna.Framework.Content
{
	internal static class NamespaceMarker
	{
	}
}

namespace Microsoft.Xna.Framework.Design
{
	internal static class NamespaceMarker
	{
	}
}
