// Stand-in for the Addressables package's IResourceLocator (UnityEngine.AddressableAssets.ResourceLocators): what a loaded content catalog answers.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
        bool Locate(object key, Type type, out IList<IResourceLocation> locations);
    }
}
