namespace Evrerel.Sky
{
	/// <summary>
	/// Where a resource is read from. Callers name the same places in three ways, so some members
	/// are other names of the one before them.
	/// </summary>
	public enum ResourceSourceType
	{
		Resources,
		LocalAssetBundle, Bundle = LocalAssetBundle,
		StreamingAssetsAssetBundle, StreamingAssets = StreamingAssetsAssetBundle, StreamingAsset = StreamingAssetsAssetBundle,
		LocalFile,
		StreamingAssetsFile
	}
}
