// Small replacement of GameFramework: IUIGroup / IUIForm, and the ObjectPool and Entity namespaces src imports.
namespace GameFramework.UI
{
    public interface IUIForm
    {
        int SerialId
        {
            get;
        }

        string UIFormAssetName
        {
            get;
        }

        /// <summary>
        /// The form's GameObject.
        /// </summary>
        object Handle
        {
            get;
        }

        IUIGroup UIGroup
        {
            get;
        }
    }

    public interface IUIGroup
    {
        string Name
        {
            get;
        }

        int Depth
        {
            get;
        }

        int UIFormCount
        {
            get;
        }

        /// <summary>
        /// The open forms of this group, in the order they were opened.
        /// </summary>
        IUIForm[] GetAllUIForms();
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
