// Small replacement of GameFramework: the UI, ObjectPool and Entity namespaces src imports.
namespace GameFramework.UI
{
    internal static class UINamespaceMarker
    {
    }
}

namespace GameFramework.ObjectPool
{
    internal static class ObjectPoolNamespaceMarker
    {
    }
}

namespace GameFramework.Entity
{
    internal static class EntityNamespaceMarker
    {
    }
}
