/*
 * Serializable ScriptableObject holding admin switches for environment, version limits and local
 * or remote sources; S3Bucket picks a bucket name from the environment.
 */
using System;
using UnityEngine;

namespace Pellabex.Quaneno.Admin
{
	[global::System.Serializable]
	public class QuanenoAdminModel : ScriptableObject
	{
		public static readonly string[] S3_BUCKETS =
		{
			"aitedev",
			"aitesta",
			"aiteprod"
		};

	    public int maxVersion;
	    public int version;
	    public Environment environment;
	    public bool useLocalConfig;
	    public bool useLocalStaticModel;
	    public bool useLocalAssetBundles;
		public bool useVersionedAssetBundles;
		public bool useLocalBackEnd;
		public bool disableTLS;
		public int staticModelMaxVersion;

	    public string S3Bucket
	    {
	        // The environment's integer value indexes S3_BUCKETS, so it must be 0, 1 or 2.
	        get { return S3_BUCKETS[(int)environment]; }
	    }
	}
}
