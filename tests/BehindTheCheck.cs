using System.Reflection;
using System.Runtime.CompilerServices;

// The stand-ins and the channels' short timeouts share one machine: test classes run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace JaltaTec.Tests;

/// <summary>
/// Channels and listeners made without their licence-checking constructors, so that a test starts
/// behind the check: the object is created bare, only its base class's parameterless constructor runs,
/// and the test sets the fields that the skipped constructor would have set.
/// </summary>
internal static class BehindTheCheck
{
    public static T Create<T>() where T : class
    {
        T obj = (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
        typeof(T).BaseType?.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
            ?.Invoke(obj, null);
        return obj;
    }

    public static T With<T>(this T obj, string field, object value) where T : class
    {
        for (Type type = obj.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (info != null)
            {
                info.SetValue(obj, value);
                return obj;
            }
        }
        throw new MissingFieldException(obj.GetType().Name, field);
    }
}
