// Stand-in for Unity's Addressables package: one resource locator over a key -> asset registry that the content set
// fills, and loads that complete at once (Completed handlers run when added).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public class InvalidKeyException : Exception
    {
        public object Key { get; }
        public Type Type { get; }
        public InvalidKeyException(object key, Type type) : base("No Location found for Key=" + key + ", Type=" + type) { Key = key; Type = type; }
    }

    public static class Addressables
    {
        sealed class Registry : IResourceLocator
        {
            internal readonly List<object> Order = new List<object>();
            internal readonly Dictionary<object, Object> Assets = new Dictionary<object, Object>();
            public IEnumerable<object> Keys => Order.ToArray();
        }
        static readonly Registry s_registry = new Registry();

        public static IEnumerable<IResourceLocator> ResourceLocators => new IResourceLocator[] { s_registry };

        // Not a Unity API: registers (or replaces) the asset loaded for a key; null removes the key.
        public static void RegisterAsset(object key, Object asset)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            if ((object)asset == null) { s_registry.Order.Remove(key); s_registry.Assets.Remove(key); return; }
            if (!s_registry.Assets.ContainsKey(key)) s_registry.Order.Add(key);
            s_registry.Assets[key] = asset;
        }

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            if (key != null && s_registry.Assets.TryGetValue(key, out var asset) && asset)
            {
                object result = asset;
                if (!(result is TObject) && asset is GameObject go && typeof(Component).IsAssignableFrom(typeof(TObject))) result = go.GetComponent(typeof(TObject));
                if (result is TObject t) return new AsyncOperationHandle<TObject>(t, AsyncOperationStatus.Succeeded, null);
            }
            // A failed load only carries its InvalidKeyException in the returned handle here,
            // while Unity's Addressables also logs the failure through its exception handler.
            return new AsyncOperationHandle<TObject>(default, AsyncOperationStatus.Failed, new InvalidKeyException(key, typeof(TObject)));
        }

        // Ends a load. The stand-in's assets stay in the registry, so there is nothing to unload.
        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) { }
    }
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
        IEnumerable<object> Keys { get; }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None = 0, Succeeded = 1, Failed = 2 }

    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        readonly bool m_valid;
        public TObject Result { get; }
        public AsyncOperationStatus Status { get; }
        public Exception OperationException { get; }
        internal AsyncOperationHandle(TObject result, AsyncOperationStatus status, Exception exception)
        {
            m_valid = true; Result = result; Status = status; OperationException = exception;
        }
        public bool IsDone => m_valid;
        public TObject WaitForCompletion() => Result;
        public event Action<AsyncOperationHandle<TObject>> Completed { add { value?.Invoke(this); } remove { } }
        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }
    }
}
