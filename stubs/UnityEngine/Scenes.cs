// Stand-in for Unity's scene manager and the Addressables package: scenes come from what the host
// registered; Addressables load them over a few frames.
using System;
using System.Linq;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal Host.SceneData data;

        public string name => data?.name;

        /// <summary>
        /// Root objects in creation order, active or not.
        /// </summary>
        public GameObject[] GetRootGameObjects() => data.objects.Where(g => g.transform.parent is null).ToArray();
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { data = Host.active };

        /// <summary>
        /// Takes effect at the start of the next frame.
        /// </summary>
        public static void LoadScene(string sceneName) => Host.LoadScene(sceneName);
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance { }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    internal class Operation
    {
        public float percent;
        public object result;
        public AsyncOperationStatus status;
        public bool released;
    }

    public struct AsyncOperationHandle<TObject> : IDone
    {
        internal Operation op;

        public bool IsValid() => op != null && !op.released;
        public bool IsDone => op != null && op.status != AsyncOperationStatus.None;
        public float PercentComplete => op?.percent ?? 0f;
        public TObject Result => op?.result is TObject result ? result : default;
        bool IDone.Done => IsDone;
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        /// <summary>
        /// The bytes a registered scene still has to download; 0 once it was loaded.
        /// </summary>
        public static AsyncOperationHandle<long> GetDownloadSizeAsync(object key) =>
            new AsyncOperationHandle<long> { op = new Operation { percent = 1f, result = Host.DownloadSize(key as string), status = AsyncOperationStatus.Succeeded } };

        /// <summary>
        /// Frees the operation; its handles are no longer valid.
        /// </summary>
        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) => handle.op.released = true;

        /// <summary>
        /// Loads over a few frames (more when bytes must be downloaded) with rising PercentComplete.
        /// </summary>
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode, bool activateOnLoad = true, int priority = 100)
        {
            var op = new Operation();
            var name = key as string;
            if (name == null || !Host.HasScene(name))
            {
                op.status = AsyncOperationStatus.Failed;
                Debug.LogError($"InvalidKeyException: No Location found for Key={key}");
                return new AsyncOperationHandle<SceneInstance> { op = op };
            }
            float step = Host.DownloadSize(name) > 0 ? 0.1f : 0.5f;
            Host.tickers.Add(() =>
            {
                op.percent = Math.Min(1f, op.percent + step);
                if (op.percent < 1f) return true;
                SceneManager.LoadScene(name);
                (op.result, op.status) = (new SceneInstance(), AsyncOperationStatus.Succeeded);
                return false;
            });
            return new AsyncOperationHandle<SceneInstance> { op = op };
        }
    }
}
