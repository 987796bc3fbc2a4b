// Stand-in for Zenject: the DiContainer with the binding forms the game calls, injection and initialization.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Zenject
{
    public class DiContainer
    {
        private const BindingFlags Members =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private readonly DiContainer parent;
        private readonly Dictionary<Type, Binding> byType = new Dictionary<Type, Binding>();
        private readonly List<Binding> bindings = new List<Binding>();
        private bool initialized;

        /// <param name="parent">Container asked for types not bound here (null for the project container).</param>
        public DiContainer(DiContainer parent = null)
        {
            this.parent = parent;
            Bind<DiContainer>().FromInstance(this).AsSingle();
        }

        public Binder<T> Bind<T>() => new Binder<T>(this, new[] {typeof(T)});

        /// <summary>Binds T and every interface it implements to one binding.</summary>
        public Binder<T> BindInterfacesAndSelfTo<T>() =>
            new Binder<T>(this, new[] {typeof(T)}.Concat(typeof(T).GetInterfaces()).ToArray());

        internal void Add(Binding binding, Type[] types)
        {
            bindings.Add(binding);
            foreach (var type in types) byType[type] = binding;
        }

        public object Resolve(Type type)
        {
            for (var container = this; container != null; container = container.parent)
                if (container.byType.TryGetValue(type, out var binding))
                    return binding.Get();
            // Zenject throws ZenjectException here and on circular dependencies; this stub throws
            // InvalidOperationException in both cases.
            throw new InvalidOperationException("Zenject stand-in: nothing is bound to " + type);
        }

        /// <summary>New instance through the public constructor with the most parameters, then injected.</summary>
        internal object Instantiate(Type type)
        {
            var ctor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            var instance = ctor == null
                ? Activator.CreateInstance(type)
                : ctor.Invoke(ctor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
            Inject(instance);
            return instance;
        }

        /// <summary>Fills [Inject] fields and properties, then calls every [Inject] method (base classes first).</summary>
        public void Inject(object target)
        {
            var types = new List<Type>();
            for (var type = target.GetType(); type != null && type != typeof(object); type = type.BaseType)
                types.Insert(0, type);

            foreach (var type in types)
            {
                foreach (var field in type.GetFields(Members))
                    if (field.IsDefined(typeof(InjectAttribute)))
                        field.SetValue(target, Resolve(field.FieldType));
                foreach (var property in type.GetProperties(Members))
                    if (property.IsDefined(typeof(InjectAttribute)))
                        property.SetValue(target, Resolve(property.PropertyType));
            }
            foreach (var type in types)
            foreach (var method in type.GetMethods(Members))
                if (method.IsDefined(typeof(InjectAttribute)))
                    method.Invoke(target, method.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }

        /// <summary>Clones the prefab, injects every MonoBehaviour of the copy, awakens it, returns its T.</summary>
        public T InstantiatePrefabForComponent<T>(Object prefab, Transform parent)
        {
            return InstantiatePrefab(prefab, parent).GetComponentInChildren<T>(true);
        }

        internal GameObject InstantiatePrefab(Object prefab, Transform parentTransform)
        {
            var copy = Engine.Clone(prefab, parentTransform, false);
            var root = copy as GameObject ?? ((Component) copy).gameObject;
            if (this.parent == null && parentTransform == null) Object.DontDestroyOnLoad(root);
            foreach (var behaviour in root.GetComponentsInChildren<MonoBehaviour>(true)) Inject(behaviour);
            Engine.Awaken(root);
            return root;
        }

        /// <summary>Injects every MonoBehaviour of the scene, inactive ones too.</summary>
        internal void InjectScene(Scene scene)
        {
            foreach (var root in scene.GetRootGameObjects())
            foreach (var behaviour in root.GetComponentsInChildren<MonoBehaviour>(true))
                Inject(behaviour);
        }

        /// <summary>Once: resolves NonLazy bindings, then calls Initialize on the bound IInitializable instances.</summary>
        internal void Initialize()
        {
            if (initialized) return;
            initialized = true;
            // Any binding whose concrete type implements IInitializable is resolved and
            // initialized here, even one bound only to itself, whereas Zenject calls Initialize
            // only on instances bound to IInitializable, as BindInterfacesAndSelfTo does.
            foreach (var binding in bindings.ToList())
                if (binding.nonLazy || typeof(IInitializable).IsAssignableFrom(binding.concrete))
                    binding.Get();
            var done = new HashSet<object>(ReferenceEqualityComparer.Instance);
            foreach (var binding in bindings.ToList())
                if (binding.instance is IInitializable initializable && done.Add(initializable))
                    initializable.Initialize();
        }
    }

    internal class Binding
    {
        public Type concrete;
        public Func<object> factory;
        public bool single, nonLazy, creating;
        public object instance;

        public object Get()
        {
            if (!single) return factory();
            if (instance != null) return instance;
            if (creating) throw new InvalidOperationException("Zenject stand-in: circular dependency on " + concrete);
            creating = true;
            try { instance = factory(); }
            finally { creating = false; }
            return instance;
        }
    }

    /// <summary>Fluent binder returned by Bind; without a From* call the type is built through its constructor.</summary>
    public class Binder<T>
    {
        private readonly DiContainer container;
        private readonly Binding binding = new Binding();

        internal Binder(DiContainer container, Type[] types)
        {
            this.container = container;
            binding.concrete = typeof(T);
            binding.factory = () => container.Instantiate(typeof(T));
            container.Add(binding, types);
        }

        public Binder<T> FromInstance(T instance)
        {
            binding.concrete = instance == null ? typeof(T) : instance.GetType();
            binding.factory = () => instance;
            return this;
        }

        public Binder<T> FromMethod(Func<InjectContext, T> method)
        {
            binding.factory = () => method(new InjectContext());
            return this;
        }

        public Binder<T> FromNew() => this;

        public Binder<T> FromComponentInNewPrefab(Object prefab)
        {
            binding.factory = () => container.InstantiatePrefab(prefab, null).GetComponentInChildren<T>(true);
            return this;
        }

        public Binder<T> AsSingle()
        {
            binding.single = true;
            return this;
        }

        public Binder<T> NonLazy()
        {
            binding.nonLazy = true;
            return this;
        }
    }
}
