using System;
using System.Linq;
using System.Reflection;
using UnityGameFramework.Runtime;

namespace Tests
{
    /// <summary>Reaches the live forms and the private members the rule tests drive.</summary>
    internal static class Rules
    {
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        /// <summary>The logic of the open form of type T, or null.</summary>
        public static T Form<T>() where T : UIFormLogic
        {
            return TelroDor.GameEntry.UI.GetAllUIGroups().SelectMany(g => g.GetAllUIForms())
                .Select(f => f.Logic).OfType<T>().FirstOrDefault();
        }

        public static object Call(object target, string method, params object[] args)
        {
            Type type = target as Type ?? target.GetType();
            MethodInfo info = type.GetMethod(method, Any);
            try
            {
                return info.Invoke(target is Type ? null : target, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        public static T Get<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, Any).GetValue(target);
        }

        /// <summary>Stands for the time that passed in the run (Scene.GameTime has a private setter).</summary>
        public static void SetGameTime(TelroDor.Scene scene, float seconds)
        {
            typeof(TelroDor.Scene).GetProperty("GameTime").SetValue(scene, seconds);
        }
    }
}
