using UnityEngine;
using System.Collections.Generic;

namespace MELDENEX
{
	/// <summary>
	/// Resource manager.
	/// </summary>
	public static class ResourceManager
	{
		/// <summary>
		/// Resource info.
		/// </summary>
		private class ResourceInfo
		{
			/// <summary>
			/// The resource.
			/// </summary>
			public readonly Object m_resource ;
			/// <summary>
			/// The load count.
			/// </summary>
			public int m_loadCount ;

			/// <summary>
			/// Initializes a new instance of the <see cref="MELDENEX.ResourceManager+ResourceInfo"/> class.
			/// </summary>
			/// <param name="res">Res.</param>
			public ResourceInfo(Object res)
			{
				m_resource = res ;
				m_loadCount = 1 ;
			}
		}
		/// <summary>
		/// The s_resources.
		/// </summary>
		private static Dictionary<string, ResourceInfo> s_resources = new Dictionary<string, ResourceInfo>() ;

		/// <summary>
		/// Reverse map from a loaded asset to its path, so Unload(Object) can reach the same
		/// reference count as Unload(string).
		/// </summary>
		private static Dictionary<Object, string> s_resToPath = new Dictionary<Object, string>() ;

		/// <summary>
		/// Load the specified path.
		/// </summary>
		/// <param name="path">Path.</param>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
		public static T Load<T>(string path) where T : Object
		{
			// A path loaded before only gets its count raised; Resources.Load runs once per path
			// until the count drops to zero.
			if (s_resources.ContainsKey(path) == false)
			{
				T resource = Resources.Load<T>(path) ;
				// A failed load is not cached, so the next call for that path tries Resources.Load
				// again.
				if (resource == null) return null ;
				s_resources.Add(path, new ResourceInfo(resource)) ;
				s_resToPath.Add(resource, path) ;
				return resource ;
			}
			ResourceInfo info = s_resources[path] ;
			info.m_loadCount ++ ;
			return (T)info.m_resource ;
		}

		/// <summary>
		/// Unload the specified path.
		/// </summary>
		/// <param name="path">Path.</param>
		public static void Unload(string path)
		{
			if ( s_resources.ContainsKey(path) == false) return ;
			ResourceInfo info = s_resources[path] ;
			info.m_loadCount -- ;
			// Only the last Unload for a path really releases the asset; each Load needs one
			// matching Unload.
			if (info.m_loadCount < 1)
			{
				// The reverse entry is removed before the asset is unloaded, while it can still
				// serve as a key.
				s_resToPath.Remove(info.m_resource) ;
				Resources.UnloadAsset(info.m_resource) ;
				s_resources.Remove(path) ;
			}
		}

		public static void Unload(Object asset)
		{
			// Assets that did not come through Load are ignored.
			if (s_resToPath.ContainsKey(asset) == false) return ;
			string path = s_resToPath[asset] ;
			Unload(path) ;
		}
	}
}
