/*
 * Loads Unity assets named by FeatureSkinElementSlugs and caches them by path string.
 * ResourceOptions pairs a slug bundle with a type and pool warmup count. NodeResources keeps an
 * ordered list of these options with duplicate paths removed. The ResourceLoader component keeps
 * one static instance, which owns the cache and merges the resource lists of every node announced
 * through a RegisterNode event. The static API resolves slugs in this order: a direct reference if
 * one is set, otherwise a feature inventory asset at buildFolderResources/featureSlug and then a
 * skin inside it. With no live instance, the static calls go straight to Resources.Load and
 * nothing is cached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;

namespace Jalbelio.ResourceLoading
{
    /// <summary>
    /// Identity is the path alone: Equals, ==, != and GetHashCode all ignore type and
    /// poolWarmupCount, so two options with the same slugs but different counts are equal.
    /// </summary>
    public class ResourceOptions
    {
        public bool Equals(ResourceOptions p)
        {
            if (p == null)
            {
                return false;
            }

            return this.path == p.path;
        }

        public override bool Equals(System.Object obj)
        {
            if (obj == null)
            {
                return false;
            }

            ResourceOptions p = obj as ResourceOptions;
            // Casting to object makes this a plain reference null check instead of a call to the
            // overloaded operator below.
            if ((object)p == null)
            {
                return false;
            }

            return this.path == p.path;
        }

        public override int GetHashCode()
        {
            // The hash comes from path because equality does, which keeps equal options in the
            // same hash bucket.
            return this.path.GetHashCode();
        }

        public static bool operator ==(ResourceOptions a, ResourceOptions b)
        {
            // This catches the case where both sides are null, which then compare as equal.
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            return a.path == b.path;
        }

        public static bool operator !=(ResourceOptions a, ResourceOptions b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return string.Format("[ResourceOptions: path={0}, type={1}, count={2}]", path, type, poolWarmupCount);
        }

        public FeatureSkinElementSlugs path;

        public ResourceType type;

        public int poolWarmupCount = 1;

        public ResourceOptions()
        {

        }

        public ResourceOptions(FeatureSkinElementSlugs path, ResourceType type = ResourceType.Required, int poolWarmupCount = 1)
        {
            this.path = path;
            this.type = type;
            this.poolWarmupCount = poolWarmupCount;
        }
    }

    public class NodeResources
    {
        private List<ResourceOptions> resources = new List<ResourceOptions>();

        public int Count
        {
            get { return resources.Count; }
        }


        public NodeResources()
        {

        }

        public NodeResources(List<ResourceOptions> required)
        {
            // Copies the caller's list, so later changes to that list do not reach this instance.
            resources = new List<ResourceOptions>(required);
        }

        public void AddResource(FeatureSkinElementSlugs path, ResourceType type = ResourceType.Required, int poolWarmupCount = 1)
        {
            AddResource(new ResourceOptions(path, type, poolWarmupCount));
        }

        public void AddResource(ResourceOptions resource)
        {
            if (resources == null)
            {
                resources = new List<ResourceOptions>();
            }

            // Contains compares paths only, so the first entry for a path wins: adding (p,
            // Optional, 5) after (p, Required, 1) leaves the count at 1.
            if (!resources.Contains(resource))
            {
                resources.Add(resource);
            }
        }

        public void Append(NodeResources newPaths)
        {
            if (newPaths == null)
            {
                return;
            }

            if (newPaths.resources != null)
            {
                if (resources == null)
                {
                    resources = new List<ResourceOptions>();
                }

                // Merges in order and drops any entry whose path is already present, using the
                // same first-wins rule as AddResource.
                foreach (ResourceOptions r in newPaths.resources)
                {
                    if (!resources.Contains(r))
                    {
                        resources.Add(r);
                    }
                }
            }
        }

        public List<ResourceOptions> GetResources()
        {
            // Returns a copy so callers cannot change the internal list, although the
            // ResourceOptions objects inside it are shared.
            return new List<ResourceOptions>(resources);
        }
    }

    /// <summary>
    /// Resource loader. Use it to load resources in our code!
    /// Some resources like buttons contain event handlers for one or more buttons they have 
    /// inside their prefab. (Just use the Load function and instantiate it.)
    /// 
    /// Some resources like fonts are already fine once they are loaded anywhere in your code.
    /// 
    /// <para>
    /// The resource loader get called once on start and caches the whole resources folder structure on startup.
    /// </para>
    /// </summary>
    public class ResourceLoader : MHMonoBehaviour
    {
        // =========================================================================
        #region Cache related.
        // =========================================================================
        private static ResourceLoader instance;

        /// <summary>
        /// Cache dictionary. Maps a resource name to its object reference.
        /// </summary>
        private Dictionary<string, UnityEngine.Object> resourceCache = new Dictionary<string, UnityEngine.Object>();

        /// <summary>
        /// Stupid gameobject holder ... we cant track nodes registered single so we collect it all.
        /// Elements can be also dynamically added by code (lazy pattern) but most of the paths are provided
        /// via nodes and be loaded when the app starts.
        /// </summary>
        private NodeResources nodeResourcePaths = new NodeResources();
        // =========================================================================
        #endregion
        #region Private Functions for live cycle.
        // =========================================================================

        /// <summary>
        /// Load asset and store in cache.
        /// </summary>
        /// <param name="path">Resource name inside the Resource folder</param>
        /// <typeparam name="T">The generic type of the resource (UnityEngine.GameObject,..)</typeparam>
        /// <returns>The resource with the given type</returns>
        private T LoadI<T>(string path) where T : UnityEngine.Object
        {
            // The cache is keyed by the raw path string. A hit returns the stored object, and a
            // miss loads it synchronously from Resources and stores the result.
            try
            {
                UnityEngine.Object asset;
                // check if it is already cached.
                if (resourceCache.TryGetValue(path, out asset))
                {
                    if (enabledLogging)
                    {
                        Logger.Info("Loading " + path + " from cache!");
                    }

                    // If the cached object is not a T, the as cast gives null; for example, a path
                    // first cached as UnityEngine.Object by GetFeatureInBuild and later requested
                    // as GameObject.
                    return asset as T;
                }

                asset = Resources.Load<T>(path);

                // The result is stored even when the load found nothing, so later calls for that
                // path return the stored null without calling Resources.Load again.
                resourceCache.Add(path, asset);


                if (enabledLogging)
                {
                    // A missing asset becomes an exception only when logging is on. The catch logs
                    // it and returns null, and with logging off null comes back silently.
                    if (!asset)
                    {
                        throw new UnityEngine.UnityException("Could not find asset at " + path);
                    }

                    Logger.Info("Found asset at " + path + " => " + asset.ToString());
                }

                return asset as T;
            }
            catch (Exception ex)
            {
                if (enabledLogging)
                {
                    Logger.Exception(ex);
                }

                return null;
            }
        }

        /// <summary>
        /// Executed on live cycle. Load the structure of prepared in game resources.
        /// </summary>
        private void Start()
        {
            base.Start();

            //singleton stuff
            if (instance == null)
            {
                // The first loader to start becomes the shared instance that the static methods
                // use.
                instance = this;

            }
            else
            {
                if (enabledLogging)
                {
                    Logger.Warn("ResourceLoader instance already available! Destroying new one!");
                }

                // A later loader destroys its own GameObject and returns before subscribing, so
                // only the first instance gathers node paths.
                Destroy(gameObject);
                return;
            }

            // Each registered node's resource list is merged into nodeResourcePaths by
            // AtNodeRegister.
            eventBus.AddListener<StickyChannel.RegisterNode>(this, AtNodeRegister);

            // need to provide please!
            eventBus.Publish(new StickyChannel.ProviderRequestAsync<ResourceLoader>(this));
        }
        // =========================================================================
        #endregion
        // =========================================================================
        #region Public API for Cache related.
        // =========================================================================
        /// <summary>
        /// Check if a given resource name is cached.
        /// </summary>
        /// <param name="path">Name of the resource in the Resource directory</param>
        /// <returns>True if resource is cached, else false.</returns>
        public bool IsCached(FeatureSkinElementSlugs path)
        {
            // Feature assets are keyed as buildFolderResources + "/" + featureSlug, matching
            // GetFeatureInBuild and LoadAsync. Direct references are keyed by their instance ID in
            // decimal text.
            if (path == null)
            {
                Debug.LogError($"IsCached - path is null");
                return false;
            }

            if (path.directReference == null)
            {
                if (path.featureSlug == null)
                {
                    Debug.LogError($"IsCached - path.featureSlug is null");
                    return false;
                }

                if (resourceCache == null)
                {
                    Debug.LogError($"IsCached - resourceCache is null");
                    return false;
                }

                try
                {
                    // For a featureSlug of "shop", the key is buildFolderResources followed by
                    // "/shop".
                    string skinInventoryPath = FeatureInventory.buildFolderResources + "/" + path.featureSlug;
                    return resourceCache.ContainsKey(skinInventoryPath);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    return false;
                }
            }

            try
            {
                return resourceCache.ContainsKey(path.directReference.GetInstanceID().ToString());
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }
        // =========================================================================
        #endregion
        #region Jalbelio Specifics.
        // =========================================================================
        public IEnumerator LoadAsync(FeatureSkinElementSlugs path)
        {
            // Coroutine that yields once per frame until the request finishes. Only a non-null
            // asset is added to the cache, under the same key that GetFeatureInBuild uses.
            string skinInventoryPath = FeatureInventory.buildFolderResources + "/" + path.featureSlug;
            ResourceRequest rr = Resources.LoadAsync(skinInventoryPath);
            while (!rr.isDone)
            {
                yield return true;
            }

            if (rr.asset)
            {
                resourceCache.Add(skinInventoryPath, rr.asset);
            }
        }
        public static GameObject LoadPrefab(string featureSlug, string resourceSlug, string skinSlug = null)
        {
            return LoadPrefab(new FeatureSkinElementSlugs(featureSlug, resourceSlug, skinSlug));
        }

        public static GameObject LoadPrefab(FeatureSkinElementSlugs slugs)
        {
            // Returns null when the resolved asset is not a GameObject.
            return GetSkinAsset(slugs) as GameObject;
        }

        public static T Load<T>(FeatureSkinElementSlugs slugs) where T : UnityEngine.Object
        {
            return GetSkinAsset(slugs) as T;
        }

        public static T Load<T>(string path) where T : UnityEngine.Object
        {
            // With a live instance the load goes through the cache; otherwise Resources.Load is
            // called directly and its result is kept nowhere.
            if (instance != null)
            {
                return instance.LoadI<T>(path);
            }
            return Resources.Load<T>(path);
        }

        public NodeResources GetNodePaths()
        {
            // Returns the live collection, not a copy, so nodes registered later still show up in
            // it.
            return nodeResourcePaths;
        }

        #region private methods
        private void AtNodeRegister(StickyChannel.RegisterNode e)
        {
            // A null node is ignored, and a node returning null paths is skipped by Append.
            if (e.node != null)
            {
                NodeResources node = e.node.GetResourcePaths();

                nodeResourcePaths.Append(node);
            }
        }

        #endregion

        /// <summary>
        /// Resolution order: directReference if set, otherwise the feature inventory, then the
        /// first skin when skinSlug is null, otherwise the named skin.
        /// </summary>
        public static UnityEngine.Object GetSkinAsset(FeatureSkinElementSlugs slugs)
        {
            if (slugs.directReference != null)
            {
                return slugs.directReference;
            }
            else
            {
                FeatureInventory feature = GetFeatureInBuild(slugs);
                FeatureSkinInventory skin = null;

                // With no skin slug, the element comes from the feature's first skin.
                if (slugs.skinSlug == null)
                {
                    // Load first available skin.
                    return feature.GetResourceReferenceFromFirstSkin(slugs.resourceSlug);
                }

                skin = feature.GetSkin(slugs.skinSlug);

                // A named skin that the feature does not contain is an error here, not a null
                // result.
                if (skin == null)
                {
                    throw new UnityException("Feature skins missing from build (no skin) " + slugs.featureSlug + " " + slugs.skinSlug);
                }

                return skin.GetResourceReference(slugs.resourceSlug);
            }
        }

        /// <summary>
        /// Loads the feature inventory asset at buildFolderResources/featureSlug, through the cache
        /// when an instance exists. It throws unless that asset exists and has one or more skins.
        /// </summary>
        public static FeatureInventory GetFeatureInBuild(FeatureSkinElementSlugs slugs)
        {
            UnityEngine.Object asset = null;

            string skinInventoryPath = FeatureInventory.buildFolderResources + "/" + slugs.featureSlug;

            if (instance == null)
            {
                asset = Resources.Load(skinInventoryPath);
            }
            else
            {
                asset = instance.LoadI<UnityEngine.Object>(skinInventoryPath);
            }

            // An explicit cast: null stays null and is reported below, while an asset of a
            // different type throws InvalidCastException.
            FeatureInventory feature = (FeatureInventory)asset;

            if (feature == null)
            {
                throw new UnityException("Feature skins missing from build (no SO) " + slugs.featureSlug + " in " + skinInventoryPath);
            }

            if (feature.Skins == null || feature.Skins.Count == 0)
            {
                throw new UnityException("Feature skins missing from build (no skins) " + slugs.featureSlug + " in " + skinInventoryPath);
            }

            return feature;
        }

        public static T GetSkinAsset<T>(FeatureSkinElementSlugs slugs) where T : UnityEngine.Object
        {
            // Generic form of GetSkinAsset; gives null when the asset is not a T.
            return GetSkinAsset(slugs) as T;
        }
        #endregion
    }
}
