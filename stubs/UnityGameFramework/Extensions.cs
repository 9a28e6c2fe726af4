// Small replacement of UnityGameFramework.Runtime: UnityExtension.GetOrAddComponent and BinaryReaderExtension.Read7BitEncodedInt32.
using System.IO;
using UnityEngine;

namespace UnityGameFramework.Runtime
{
    public static class UnityExtension
    {
        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
        {
            T component;
            if (gameObject.TryGetComponent<T>(out component))
            {
                return component;
            }

            return gameObject.AddComponent<T>();
        }
    }

    public static class BinaryReaderExtension
    {
        public static int Read7BitEncodedInt32(this BinaryReader binaryReader)
        {
            return binaryReader.Read7BitEncodedInt();
        }
    }
}
