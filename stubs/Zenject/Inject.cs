// Stand-in for Zenject: the [Inject] attribute, IInitializable and InjectContext.
using System;

namespace Zenject
{
    /// <summary>Marks fields, properties and methods the container fills or calls when it injects an object.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
    public class InjectAttribute : Attribute { }

    /// <summary>Bound instances implementing this get Initialize() once, after the installers ran.</summary>
    public interface IInitializable
    {
        void Initialize();
    }

    /// <summary>Passed to FromMethod factories; carries nothing here.</summary>
    public class InjectContext { }
}
